// Stand-in for Unity's engine: the player loop (driven by the host through EngineHost), Time, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The host's API (the stand-in's own, not Unity's): a test or a start program drives the frames with it.
	public static class EngineHost
	{
		public static event Action Resetting;
		public static float FrameTime { get; set; } = 1f / 30f;
		public static bool QuitRequested { get; internal set; }
		public static List<string> OpenedUrls { get; } = new List<string>();
		public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void Reset()
		{
			foreach (GameObject g in Engine.s_GameObjects)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components) c.m_Destroyed = true;
			}
			Engine.s_GameObjects.Clear();
			Engine.s_Behaviours.Clear();
			Engine.s_Coroutines.Clear();
			Engine.s_Destroys.Clear();
			Engine.s_Resources.Clear();
			Engine.s_TextAssets.Clear();
			Engine.s_Time = Engine.s_FixedTime = Engine.s_Unscaled = Engine.s_DeltaTime = 0;
			Engine.s_Frame = Engine.s_FixedSteps = Engine.s_EndPhases = 0;
			Engine.s_InFixed = false;
			Time.fixedDeltaTime = 0.02f;
			Time.maximumDeltaTime = 1f / 3f;
			Time.timeScale = 1f;
			FrameTime = 1f / 30f;
			Input.Clear();
			Screen.s_Width = 640;
			Screen.s_Height = 960;
			Application.s_LogCallback = null;
			Application.targetFrameRate = -1;
			Physics.solverIterationCount = 6;
			LayerMask.s_Registered.Clear();
			UnityEngine.Random.seed = 0;
			InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			QuitRequested = false;
			OpenedUrls.Clear();
			Resetting?.Invoke();
		}

		public static void Step() => Engine.Frame();
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
		public static void RunSeconds(float s) => RunFrames((int)Math.Ceiling(s / FrameTime - 1e-4));
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			double end = Engine.s_Unscaled + maxSeconds - 1e-6;
			while (!done())
			{
				if (Engine.s_Unscaled >= end) return false;
				Engine.Frame();
			}
			return true;
		}

		public static void ApplicationPause(bool paused) => Engine.SendToAll("OnApplicationPause", paused);
		public static void ApplicationQuit() => Engine.SendToAll("OnApplicationQuit", null);

		// Resources.Load(path) returns obj from now on. A GameObject registered here is a prefab: it leaves the scene
		// (its components get no lifecycle calls; Instantiate it to use it).
		public static void RegisterResource(string path, Object obj)
		{
			Engine.s_Resources[path] = obj;
			GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
			if (g is null) return;
			GameObject root = g.m_Transform.root.m_GameObject;
			root.m_OutsideScene = true;
			Engine.Refresh(root);
		}

		// A GameObject built outside the scene, as a prefab is: components added to it get no Awake/OnEnable/Start.
		public static GameObject CreatePrefab(string name) => new GameObject(name, true);

		public static void RegisterLayer(string name, int layer) => LayerMask.s_Registered[name] = layer;
		public static void SetScreenSize(int width, int height) { Screen.s_Width = width; Screen.s_Height = height; }

		public static void KeyUp(KeyCode key) => Input.s_PendingKeysUp.Add(key);
		public static void SetTouches(params Touch[] touches) => Input.s_PendingTouches = touches ?? new Touch[0];
		public static void SetMouse(Vector3 position, bool down) { Input.s_MousePosition = position; Input.s_PendingMouse = down; }
	}

	static class Engine
	{
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, double time)> s_Destroys = new List<(Object, double)>();
		internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, TextAsset> s_TextAssets = new Dictionary<string, TextAsset>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		internal static double s_Time, s_FixedTime, s_Unscaled, s_DeltaTime;
		internal static int s_Frame, s_FixedSteps, s_EndPhases;
		internal static bool s_InFixed;
		internal static void Frame()
		{
			s_Frame++;
			s_Unscaled += EngineHost.FrameTime;
			s_DeltaTime = Math.Min(EngineHost.FrameTime * Time.timeScale, Time.maximumDeltaTime);
			s_Time += s_DeltaTime;
			Input.BeginFrame();
			StartPass();
			while (Time.fixedDeltaTime > 0f && s_FixedTime + Time.fixedDeltaTime <= s_Time + 1e-6)
			{
				s_FixedTime += Time.fixedDeltaTime;
				s_InFixed = true;
				Broadcast("FixedUpdate");
				s_FixedSteps++;
				RunCoroutines(Phase.Fixed);
				s_InFixed = false;
			}
			StartPass();
			Broadcast("Update");
			RunCoroutines(Phase.Update);
			Broadcast("LateUpdate");
			ProcessDestroys();
			s_EndPhases++;
			RunCoroutines(Phase.End);
			ProcessDestroys();
			Input.EndFrame();
		}

		static void StartPass()
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_EnabledNotified && !b.m_Started && !b.m_Destroyed)
				{
					b.m_Started = true;
					Send(b, "Start");
				}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_EnabledNotified && b.m_Started && !b.m_Destroyed) Send(b, message);
		}

		internal static void SendToAll(string message, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Awoken && !b.m_Destroyed && b.m_GameObject.m_ActiveState) Send(b, message, arg);
		}

		// Activation: announces activeInHierarchy changes below g (Awake/OnEnable or OnDisable).
		internal static void Refresh(GameObject g)
		{
			bool now = g.activeInHierarchy;
			if (now != g.m_ActiveState)
			{
				g.m_ActiveState = now;
				foreach (Component c in g.m_Components.ToArray())
				{
					if (g.m_ActiveState != now) break;
					if (c.m_Destroyed) continue;
					if (now) c.OnActivate(); else c.OnDeactivate();
				}
			}
			foreach (Transform ch in g.m_Transform.m_Children.ToArray()) Refresh(ch.m_GameObject);
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type k = type; k != null && k != typeof(MonoBehaviour) && k != typeof(Object); k = k.BaseType)
			{
				foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) { found = m; break; }
				if (found != null) break;
			}
			return s_Methods[(type, name)] = found;
		}

		internal static object[] Args(MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) return null;
			Type t = ps[0].ParameterType;
			return new[] { value == null && t.IsValueType ? Activator.CreateInstance(t) : value };
		}

		// Calls a message method by name (public or private, inherited); an exception goes to Debug.LogException.
		internal static bool Send(MonoBehaviour b, string name, object value = null) => SendAny(b, name, value);

		internal static bool SendAny(object target, string name, object value = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, Args(m, value), null);
				if (r is IEnumerator e && target is MonoBehaviour b) StartCoroutine(b, e, null);
			}
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float delay) => s_Destroys.Add((obj, s_Time + Math.Max(0f, delay)));

		static void ProcessDestroys()
		{
			bool any = false;
			for (int i = 0; i < s_Destroys.Count; i++)
			{
				if (s_Destroys[i].time > s_Time + 1e-6) continue;
				Object o = s_Destroys[i].obj;
				s_Destroys.RemoveAt(i--);
				DestroyNow(o);
				any = true;
			}
			if (!any) return;
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			switch (o)
			{
				case GameObject g:
					g.m_Dying = true;
					Refresh(g);
					DestroyTree(g);
					g.m_Transform.m_Parent?.m_Children.Remove(g.m_Transform);
					g.m_Transform.m_Parent = null;
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is MonoBehaviour b)
					{
						c.OnDeactivate();
						if (b.m_Awoken) Send(b, "OnDestroy");
					}
					c.m_GameObject?.m_Components.Remove(c);
					c.m_Destroyed = true;
					break;
				default:
					o.m_Destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Component c in g.m_Components.ToArray())
				if (c is MonoBehaviour b && !b.m_Destroyed)
				{
					StopCoroutines(b, null);
					if (b.m_Awoken) Send(b, "OnDestroy");
				}
			foreach (Transform ch in g.m_Transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
			g.m_Destroyed = true;
			foreach (Component c in g.m_Components) c.m_Destroyed = true;
		}

		// ---- coroutines ----

		enum Phase { Fixed, Update, End }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
			if (owner.m_Destroyed || owner.m_GameObject is null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Method = method };
			s_Coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string method)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)owner && (method == null || c.m_Method == method))
				{
					c.m_Done = true;
					s_Coroutines.Remove(c);
				}
		}

		static void Resume(Coroutine c)
		{
			if (c.m_Done) return;
			bool more;
			try { more = c.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.m_Done) return;
			if (!more) { Finish(c); return; }
			object y = c.m_Routine.Current;
			c.m_WaitFrame = s_Frame;
			c.m_WaitStep = s_FixedSteps;
			c.m_WaitEnd = s_EndPhases;
			if (y is WaitForSeconds w) c.m_Until = Time.time + w.m_Seconds;
			if (y is IEnumerator nested) y = StartCoroutine(c.m_Owner, nested, null);
			if (y is Coroutine child && child.m_Done) y = null;
			c.m_Wait = y;
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_Coroutines.Remove(c);
			foreach (Coroutine w in s_Coroutines.ToArray())
				if (w.m_Wait == (object)c) Resume(w);
		}

		static void RunCoroutines(Phase phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				bool next = s_Frame > c.m_WaitFrame, ready;
				switch (c.m_Wait)
				{
					case WaitForFixedUpdate _: ready = phase == Phase.Fixed && s_FixedSteps > c.m_WaitStep; break;
					case WaitForEndOfFrame _: ready = phase == Phase.End && s_EndPhases > c.m_WaitEnd; break;
					case Coroutine child: ready = phase == Phase.Update && child.m_Done; break;
					case WaitForSeconds _: ready = phase == Phase.Update && next && Time.time >= c.m_Until - 1e-5f; break;
					case WWW www:
						ready = phase == Phase.Update && next;
						if (ready) www.WaitDone();
						break;
					default: ready = phase == Phase.Update && next; break;
				}
				if (ready) Resume(c);
			}
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Method;
		internal bool m_Done;
		internal object m_Wait;
		internal int m_WaitFrame, m_WaitStep, m_WaitEnd;
		internal float m_Until;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone is fixed at true in this stub, so every operation reads as finished at once; in
		/// Unity it stays false until the load or request completes.
		/// </summary>
		public bool isDone => true;
	}

	public static class Time
	{
		public static float time => (float)(Engine.s_InFixed ? Engine.s_FixedTime : Engine.s_Time);
		public static float deltaTime => Engine.s_InFixed ? fixedDeltaTime : (float)Engine.s_DeltaTime;
		public static float fixedTime => (float)Engine.s_FixedTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		// Unscaled game time of the frames run so far (the loop runs on a fixed frame time, so this is deterministic).
		public static float realtimeSinceStartup => (float)Engine.s_Unscaled;
		/// <summary>
		/// Returns Time.time unchanged in this stub, while Unity counts this value from the most
		/// recent scene load, so the two differ after a load.
		/// </summary>
		public static float timeSinceLevelLoad => time;
	}
}
