// Stand-in for Unity's engine: GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_OutsideScene;   // a root outside the scene: a registered prefab or a clone under construction
		internal bool m_ActiveState;    // activeInHierarchy as last announced to the components
		internal bool m_Dying;
		internal int m_Layer;
		internal string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { m_ActiveState = activeInHierarchy; }
		internal GameObject(string name, bool outsideScene)
		{
			m_Name = name ?? "";
			m_OutsideScene = outsideScene;
			m_Transform = new Transform();
			Attach(m_Transform);
			Engine.s_GameObjects.Add(this);
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour b) Engine.s_Behaviours.Add(b);
		}

		public GameObject gameObject => this;
		public Transform transform => m_Transform;
		public int layer { get => m_Layer; set => m_Layer = value; }
		/// <summary>
		/// Any string is accepted here, whereas Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get => m_Tag; set => m_Tag = value; }
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && !m_Dying && (m_Transform.m_Parent is null ? !m_OutsideScene : m_Transform.m_Parent.m_GameObject.activeInHierarchy);
		internal bool ActiveChain => m_ActiveSelf && (m_Transform.m_Parent is null || m_Transform.m_Parent.m_GameObject.ActiveChain);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			// Only the attribute's first type is added here, whereas Unity adds each type a
			// RequireComponent names.
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Cloner.New(componentType);
			Attach(c);
			if (m_ActiveState) c.OnActivate();
			return c;
		}

		public T GetComponent<T>() { foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) return t; return default; }
		public Component GetComponent(Type type) { foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }
		public T[] GetComponents<T>() { var r = new List<T>(); Collect(r, true, false); return r.ToArray(); }
		public T GetComponentInChildren<T>() { var r = new List<T>(); Collect(r, false, true); return r.Count > 0 ? r[0] : default; }
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var r = new List<T>(); Collect(r, includeInactive, true); return r.ToArray(); }

		internal void Collect<T>(List<T> into, bool includeInactive, bool children)
		{
			if (!includeInactive && !ActiveChain) return;
			foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) into.Add(t);
			if (children) foreach (Transform ch in m_Transform.m_Children) ch.m_GameObject.Collect(into, includeInactive, true);
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = (rooted ? name.Substring(1) : name).Split('/');
			foreach (GameObject g in Engine.s_GameObjects.ToArray())
				if (!g.m_Destroyed && g.activeInHierarchy && PathMatches(g.m_Transform, parts, rooted)) return g;
			return null;
		}

		static bool PathMatches(Transform t, string[] parts, bool rooted)
		{
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t is null || t.m_GameObject.m_Name != parts[i]) return false;
				t = t.m_Parent;
			}
			return !rooted || t is null;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour b && !b.m_Destroyed && Engine.Send(b, methodName, value)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		internal override string GetName() => m_GameObject is null ? m_Name : m_GameObject.m_Name;
		internal override void SetName(string value) { if (m_GameObject is null) m_Name = value; else m_GameObject.m_Name = value; }

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

		public T GetComponent<T>() => m_GameObject is null ? default : m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject?.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject?.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_GameObject is null ? default : m_GameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => m_GameObject?.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject?.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

		internal virtual void OnActivate() { }
		internal virtual void OnDeactivate() { }
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
		[NonSerialized] internal Vector3 m_LocalPosition;
		[NonSerialized] internal Quaternion m_LocalRotation = Quaternion.identity;
		[NonSerialized] internal Vector3 m_LocalScale = Vector3.one;

		public Transform parent
		{
			get => m_Parent;
			set
			{
				if (ReferenceEquals(value, m_Parent)) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				m_Parent?.m_Children.Remove(this);
				m_Parent = value;
				value?.m_Children.Add(this);
				position = p;
				rotation = r;
				Vector3 ps = value is null ? Vector3.one : value.lossyScale;
				m_LocalScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				Engine.Refresh(m_GameObject);
			}
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Transform root { get { Transform t = this; while (!(t.m_Parent is null)) t = t.m_Parent; return t; } }
		public int childCount => m_Children.Count;
		/// <summary>
		/// An out-of-range index throws List's ArgumentOutOfRangeException here, whereas Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) => m_Children[index];
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		/// <summary>
		/// This is internal here; Unity exposes lossyScale as a public read-only property.
		/// </summary>
		internal Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent is null ? m : m_Parent.localToWorldMatrix * m;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent is null ? v : m_Parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * ((m_Parent is null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulerAngles), relativeTo);
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(xAngle, yAngle, zAngle), relativeTo);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
		void Turn(Quaternion q, Space relativeTo)
		{
			if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}

	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; OnEnabledChanged(); }
		}
		internal virtual void OnEnabledChanged() { }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Started, m_EnabledNotified;

		internal override void OnActivate()
		{
			if (!m_Awoken) { m_Awoken = true; Engine.Send(this, "Awake"); }
			if (m_Enabled && !m_EnabledNotified && !m_Destroyed && m_GameObject.activeInHierarchy) { m_EnabledNotified = true; Engine.Send(this, "OnEnable"); }
		}
		internal override void OnDeactivate()
		{
			if (m_EnabledNotified) { m_EnabledNotified = false; Engine.Send(this, "OnDisable"); }
			Engine.StopCoroutines(this, null);
		}
		internal override void OnEnabledChanged()
		{
			if (!m_Awoken || m_Destroyed || m_GameObject is null || !m_GameObject.m_ActiveState) return;
			if (m_Enabled && !m_EnabledNotified) { m_EnabledNotified = true; Engine.Send(this, "OnEnable"); }
			else if (!m_Enabled && m_EnabledNotified) { m_EnabledNotified = false; Engine.Send(this, "OnDisable"); }
		}

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			try { return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, Engine.Args(m, value), null), methodName); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
	}
}
