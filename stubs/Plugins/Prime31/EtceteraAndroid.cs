// Stand-in for the Android alert and notification service plug-in (Prime31 Etcetera): records calls; the host answers alerts and delivers notifications.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EtceteraAndroid
{
	public record Alert(string Title, string Message, string PositiveButton, string NegativeButton)
	{
		public bool Answered { get; internal set; }
	}

	public record Notification(int Id, long SecondsFromNow, string Title, string Subtitle, string TickerText, string ExtraData);

	public record ReviewRequest(int LaunchesUntilPrompt, int HoursUntilFirstPrompt, int HoursBetweenPrompts, string Title, string Message, bool IsAmazonAppStore);

	public static readonly List<Alert> Alerts = new List<Alert>();
	public static readonly List<Notification> Notifications = new List<Notification>();
	public static readonly List<ReviewRequest> ReviewRequests = new List<ReviewRequest>();
	static int lastNotificationId;

	static EtceteraAndroid()
	{
		EngineHost.Resetting += () => { Alerts.Clear(); Notifications.Clear(); ReviewRequests.Clear(); lastNotificationId = 0; };
	}

	/// <summary>
	/// Only appends to Alerts and shows no dialog; a button event comes only when AnswerAlert or
	/// CancelAlert is called, and then a frame later.
	/// </summary>
	public static void showAlert(string title, string message, string positiveButton)
	{
		Alerts.Add(new Alert(title, message, positiveButton, null));
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		Alerts.Add(new Alert(title, message, positiveButton, negativeButton));
	}

	// Host/test hook: the user taps a button of the latest open alert.
	public static void AnswerAlert(string buttonText)
	{
		Alert alert = Alerts.FindLast(a => !a.Answered);
		if (alert == null || buttonText == null || (buttonText != alert.PositiveButton && buttonText != alert.NegativeButton))
			throw new InvalidOperationException("No open alert has the button " + buttonText);
		alert.Answered = true;
		EtceteraAndroidManager.alertButtonClicked(buttonText);
	}

	// Host/test hook: the user dismisses the latest open alert (back key).
	public static void CancelAlert()
	{
		Alert alert = Alerts.FindLast(a => !a.Answered);
		if (alert == null)
			throw new InvalidOperationException("No open alert");
		alert.Answered = true;
		EtceteraAndroidManager.alertCancelled();
	}

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		Notifications.Add(new Notification(++lastNotificationId, secondsFromNow, title, subtitle, tickerText, extraData));
		return lastNotificationId;
	}

	public static void cancelNotification(int notificationId)
	{
		Notifications.RemoveAll(n => n.Id == notificationId);
	}

	// Host/test hook: the user opens the app from a scheduled notification.
	public static void DeliverNotification(int notificationId)
	{
		Notification notification = Notifications.Find(n => n.Id == notificationId);
		if (notification == null)
			throw new InvalidOperationException("No scheduled notification " + notificationId);
		Notifications.Remove(notification);
		EtceteraAndroidManager.notificationReceived(notification.ExtraData);
	}

	/// <summary>
	/// Only recorded: no prompt ever appears and no launches or hours are counted, while the real
	/// plug-in uses these numbers to decide when to prompt.
	/// </summary>
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		ReviewRequests.Add(new ReviewRequest(launchesUntilPrompt, hoursUntilFirstPrompt, hoursBetweenPrompts, title, message, isAmazonAppStore));
	}
}

public class EtceteraAndroidManager : MonoBehaviour
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
	public static event Action<string> notificationReceivedEvent;

	static EtceteraAndroidManager()
	{
		EngineHost.Resetting += () => { alertButtonClickedEvent = null; alertCancelledEvent = null; notificationReceivedEvent = null; };
	}

	internal static void alertButtonClicked(string buttonText) { NextFrame.Run(() => alertButtonClickedEvent?.Invoke(buttonText)); }
	internal static void alertCancelled() { NextFrame.Run(() => alertCancelledEvent?.Invoke()); }
	internal static void notificationReceived(string extraData) { NextFrame.Run(() => notificationReceivedEvent?.Invoke(extraData)); }
}
