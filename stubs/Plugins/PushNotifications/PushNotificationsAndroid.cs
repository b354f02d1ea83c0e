// Stand-in for the Pushwoosh push notification service plug-in (the game's modified PushNotificationsAndroid): records what it is told.
public class PushNotificationsAndroid
{
	public static PushNotificationsAndroid instance = new PushNotificationsAndroid();
	public static int SetGuidCalls;
	public int ClearLocalNotificationsCalls;

	static PushNotificationsAndroid()
	{
		UnityEngine.EngineHost.Resetting += () => { instance = new PushNotificationsAndroid(); SetGuidCalls = 0; };
	}

	public static void SetGuid()
	{
		SetGuidCalls++;
	}

	public void clearLocalNotifications()
	{
		ClearLocalNotificationsCalls++;
	}
}
