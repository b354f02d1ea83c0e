// Stand-in for the Tango messenger service plug-in (TangoSDK): sign-in, profile, friends and messages answered from an account file, a frame later, by SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TangoSDK
{
	public static class SessionFactory
	{
		static Session session;

		static SessionFactory()
		{
			EngineHost.Resetting += () => { session = null; Session.SentMessages.Clear(); Session.InstallRequests = 0; };
		}

		public static Session getSession()
		{
			if (session == null)
				session = new Session();
			return session;
		}
	}

	public record SentMessage(List<string> To, string Headline, string Image, string Message, Dictionary<Platform, MessagingAction> Actions);

	public class Session
	{
		public static readonly List<SentMessage> SentMessages = new List<SentMessage>();
		public static int InstallRequests;

		// What the host launched the app with (the SDK's launch options); set by the host.
		public string LaunchOptions { get; set; }

		string objectName;
		JObject account;
		ErrorCode error = ErrorCode.PACKAGE_NOT_INSTALLED;
		int requestId;

		public bool init(string appName, string appKey, string callbackObjectName)
		{
			objectName = callbackObjectName;
			return true;
		}

		public void uninit()
		{
			account = null;
		}

		public bool isAuthenticated()
		{
			return account != null;
		}

		public void installTango()
		{
			InstallRequests++;
		}

		public void authenticate(string callbackMethod)
		{
			Answer(callbackMethod, () => {
				string path = Environment.GetEnvironmentVariable("TANGO_ACCOUNT_FILE");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Path.GetDirectoryName(typeof(Session).Assembly.Location), "sample-account.json");
				JObject a = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
				// An account file may instead name the error that the sign-in answers with ("Error": 2).
				error = (ErrorCode)(int)(a?["Error"] ?? 1);
				if (a == null || a["Error"] != null)
					return null;
				account = a;
				return new JObject();
			});
		}

		public void getMyProfile(string callbackMethod)
		{
			Answer(callbackMethod, () => account == null ? null : new JObject(new JProperty("Profile", new JArray(account["Profile"]))));
		}

		public void getFriendsProfiles(string callbackMethod)
		{
			Answer(callbackMethod, () => account == null ? null : new JObject(new JProperty("Friends", account["Friends"] ?? new JArray())));
		}

		public void sendMessageToRecipients(List<string> to, string headline, string image, string message, Dictionary<Platform, MessagingAction> actions, string callbackMethod)
		{
			Answer(callbackMethod, () => {
				if (account == null)
					return null;
				SentMessages.Add(new SentMessage(to, headline, image, message, actions));
				return new JObject();
			});
		}

		// The result is made on the later frame; null stands for "no signed-in account" (or the sign-in's error).
		void Answer(string callbackMethod, Func<JObject> result)
		{
			string id = (++requestId).ToString();
			NextFrame.Run(() => {
				JObject r = result();
				JObject answer = new JObject(
					new JProperty("requestId", id),
					new JProperty("errorCode", ((int)(r == null ? error : ErrorCode.SUCCESS)).ToString()),
					new JProperty("errorText", r == null ? (error == ErrorCode.PACKAGE_NOT_INSTALLED ? "No Tango account on this device." : "Tango error " + (int)error) : ""),
					new JProperty("result", r));
				GameObject target = objectName == null ? null : GameObject.Find(objectName);
				if (target == null)
					Debug.LogWarning("Tango: callback object " + objectName + " not found");
				else
					target.SendMessage(callbackMethod, answer.ToString(Formatting.None));
			});
		}
	}

	public class Response
	{
		public ErrorCode errorCode { get; private set; }
		public string errorText { get; private set; }
		public string result { get; private set; }

		public Response(string message)
		{
			JObject o = JObject.Parse(message);
			errorCode = (ErrorCode)(int)o["errorCode"];
			errorText = (string)o["errorText"];
			JToken r = o["result"];
			if (r != null && r.Type != JTokenType.Null)
				result = r.Type == JTokenType.String ? (string)r : r.ToString(Formatting.None);
		}
	}

	public enum ErrorCode
	{
		SUCCESS = 0,
		PACKAGE_NOT_INSTALLED = 1,
		PACKAGE_NEEDS_UPGRADING = 2,
	}

	public enum Platform
	{
		ANDROID_USER,
		IOS_USER,
	}

	public class MessagingAction
	{
		public readonly string title, url, mimeType;

		public MessagingAction(string title, string url, string mimeType)
		{
			this.title = title;
			this.url = url;
			this.mimeType = mimeType;
		}
	}
}
