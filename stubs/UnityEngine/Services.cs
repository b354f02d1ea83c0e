// Stand-in for Unity's engine: Application, Debug, SystemInfo, Screen, Input, Resources and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
	public enum KeyCode { None = 0, Escape = 27, Q = 113 }
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback s_LogCallback;
		[ThreadStatic] static bool s_InCallback;

		public static void RegisterLogCallback(LogCallback handler) => s_LogCallback = handler;

		internal static void Emit(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = s_LogCallback;
			if (cb == null || s_InCallback) return;
			s_InCallback = true;
			try { cb(condition, stackTrace, type); }
			catch { }
			finally { s_InCallback = false; }
		}

		/// <summary>
		/// Fixed here; Unity returns the identifier set for the built app.
		/// </summary>
		public static string bundleIdentifier => "com.Company.ProductName";

		/// <summary>
		/// Unity returns a per-platform folder of the app; this one reads
		/// GAME_PERSISTENT_DATA_PATH, falls back to a folder under the temp path, and creates it on
		/// every read.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "coinpusher-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		/// <summary>
		/// Always true here, while Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying => true;
		/// <summary>
		/// Always Android here, whatever the machine runs.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static NetworkReachability internetReachability => EngineHost.InternetReachability;
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Only sets a flag for the host; Unity closes the player.
		/// </summary>
		public static void Quit() => EngineHost.QuitRequested = true;
		/// <summary>
		/// Only records the URL for the host; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
	}

	// Messages reach the callback registered with Application.RegisterLogCallback and nowhere else.
	public static class Debug
	{
		static string Text(object message) => message == null ? "Null" : message.ToString();
		static string Trace() => new System.Diagnostics.StackTrace(2, false).ToString();
		public static void Log(object message) => Application.Emit(Text(message), Trace(), LogType.Log);
		public static void LogWarning(object message) => Application.Emit(Text(message), Trace(), LogType.Warning);
		public static void LogError(object message) => Application.Emit(Text(message), Trace(), LogType.Error);
		public static void LogException(Exception exception) =>
			Application.Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier =>
			Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
		public static string operatingSystem => RuntimeInformation.OSDescription;
	}

	public static class Screen
	{
		internal static int s_Width = 640, s_Height = 960;
		public static int width => s_Width;
		public static int height => s_Height;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Fed by the host (EngineHost.KeyUp/SetTouches/SetMouse) and read during the next frame. A touch that is not
	// fed again stays down as Stationary until it is fed as Ended or Canceled.
	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_PendingKeysUp = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		internal static Touch[] s_PendingTouches;
		static Touch[] s_Touches = new Touch[0];
		internal static Vector3 s_MousePosition;
		internal static bool s_PendingMouse;
		static bool s_Mouse, s_MouseDown, s_MouseUp;

		internal static void BeginFrame()
		{
			s_KeysUp.Clear();
			s_KeysUp.UnionWith(s_PendingKeysUp);
			s_PendingKeysUp.Clear();
			if (s_PendingTouches != null) { s_Touches = s_PendingTouches; s_PendingTouches = null; }
			else s_Touches = s_Touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				.Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
			s_MouseDown = s_PendingMouse && !s_Mouse;
			s_MouseUp = !s_PendingMouse && s_Mouse;
			s_Mouse = s_PendingMouse;
		}

		internal static void EndFrame()
		{
			s_KeysUp.Clear();
			s_MouseDown = s_MouseUp = false;
		}

		internal static void Clear()
		{
			s_PendingKeysUp.Clear();
			s_KeysUp.Clear();
			s_PendingTouches = null;
			s_Touches = new Touch[0];
			s_MousePosition = Vector3.zero;
			s_PendingMouse = s_Mouse = s_MouseDown = s_MouseUp = false;
		}

		public static bool GetKeyUp(KeyCode key) => s_KeysUp.Contains(key);
		public static int touchCount => s_Touches.Length;
		public static Touch GetTouch(int index) => s_Touches[index];
		public static Vector3 mousePosition => s_MousePosition;
		/// <summary>
		/// Only button 0 is tracked, so the other buttons always read false, unlike Unity.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
		public static bool GetMouseButton(int button) => button == 0 && s_Mouse;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_MouseUp;
	}

	// Objects the host registered under a path first; else a text asset from <app base>/Resources/<path>.<ext>; else null.
	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (Engine.s_Resources.TryGetValue(path, out Object o))
			{
				Object m = Match(o, systemTypeInstance);
				if (!Object.IsNull(m)) return m;
			}
			return systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? LoadText(path) : null;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = path.Trim('/');
			var r = new List<Object>();
			foreach (var kv in Engine.s_Resources.OrderBy(k => k.Key, StringComparer.Ordinal))
				if (dir == "" || kv.Key == dir || kv.Key.StartsWith(dir + "/"))
				{
					Object m = Match(kv.Value, systemTypeInstance);
					if (!Object.IsNull(m)) r.Add(m);
				}
			string full = Path.Combine(Root, dir);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(full))
				foreach (string f in Directory.GetFiles(full, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
					string asset = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
					if (!f.EndsWith(".meta") && !Engine.s_Resources.ContainsKey(asset)) r.Add(LoadText(asset));
				}
			return r.ToArray();
		}

		/// <summary>
		/// Frees nothing here; Unity unloads assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		static Object Match(Object o, Type type)
		{
			if (type.IsInstanceOfType(o)) return o;
			return o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
		}

		static TextAsset LoadText(string path)
		{
			if (Engine.s_TextAssets.TryGetValue(path, out TextAsset cached)) return cached;
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
			if (file == "" || !Directory.Exists(dir)) return null;
			string hit = Directory.GetFiles(dir, file + ".*").Where(f => !f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == file)
				.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			if (hit == null) return null;
			var t = new TextAsset { m_Bytes = File.ReadAllBytes(hit), m_Name = file };
			return Engine.s_TextAssets[path] = t;
		}
	}
}
