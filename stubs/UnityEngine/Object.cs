// Stand-in for Unity's engine: Object (names, ids, Instantiate, Destroy, the destroyed-equals-null rule), ScriptableObject, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		[NonSerialized] internal int m_Id = NextId();
		internal static int NextId() => ++s_NextId;
		[NonSerialized] internal string m_Name = "";
		[NonSerialized] internal bool m_Destroyed;

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) => m_Name = value;

		public override int GetHashCode() => m_Id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static bool IsNull(Object o) => o is null || o.m_Destroyed;
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);

		public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t);
		}

	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Cloner.New(type);
			Engine.SendAny(o, "Awake");
			Engine.SendAny(o, "OnEnable");
			return o;
		}
	}

	// Instantiate: copies what Unity serializes (public fields and [SerializeField] ones, not [NonSerialized], static or
	// readonly; arrays, List<T> and [Serializable] classes get new copies) and points references into the copied
	// hierarchy at the clones.
	static class Cloner
	{
		/// <summary>
		/// Serializable values nested deeper than this are not copied, and a skipped field keeps
		/// the value the copy was created with; Unity's nesting limit is 10 levels.
		/// </summary>
		const int MaxDepth = 7;
		static readonly object Skip = new object();

		internal static object New(Type t)
		{
			object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			if (o is Object u && u.m_Id == 0) u.m_Id = Object.NextId();
			return o;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null)
			{
				var copy = (Object)New(original.GetType());
				CopyFields(original, copy, map, 0);
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}
			var pairs = new List<(Component, Component)>();
			GameObject root = CopyTree(src, null, map, pairs);
			foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
			root.m_Name = src.name + "(Clone)";
			root.m_Transform.m_LocalPosition = position ?? src.transform.position;
			root.m_Transform.m_LocalRotation = rotation ?? src.transform.rotation;
			root.m_OutsideScene = false;
			Engine.Refresh(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(src.m_Name, parent is null);
			g.m_ActiveSelf = src.m_ActiveSelf;
			g.m_Layer = src.m_Layer;
			g.m_Tag = src.m_Tag;
			map[src] = g;
			Transform st = src.m_Transform, t = g.m_Transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			if (!(parent is null)) { t.m_Parent = parent; parent.m_Children.Add(t); }
			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed) continue;
				var n = (Component)New(c.GetType());
				g.Attach(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in st.m_Children.ToArray()) CopyTree(child.gameObject, t, map, pairs);
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type k = from.GetType(); k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f)) continue;
					object v = CopyValue(f.GetValue(from), f.FieldType, map, depth);
					if (v != Skip) f.SetValue(to, v);
				}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) return false;
			if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = t.GetGenericArguments()[0];
				return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && SerializableType(e);
			}
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
			string asm = t.Assembly.GetName().Name;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType
				&& !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !asm.StartsWith("System") && !asm.StartsWith("Microsoft");
		}

		static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type vt = v.GetType();
			if (vt.IsPrimitive || vt.IsEnum || v is string) return v;
			if (depth > MaxDepth) return Skip;
			if (v is Array a)
			{
				Type e = vt.GetElementType();
				Array r = Array.CreateInstance(e, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object x = CopyValue(a.GetValue(i), e, map, depth + 1);
					// A list or array element past the depth limit keeps the original's own
					// object, so original and clone share it; Unity gives a clone its own copies
					// of serializable class instances.
					r.SetValue(x == Skip ? a.GetValue(i) : x, i);
				}
				return r;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = vt.GetGenericArguments()[0];
				var r = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
				{
					object x = CopyValue(item, e, map, depth + 1);
					r.Add(x == Skip ? item : x);
				}
				return r;
			}
			if (!SerializableType(vt)) return Skip;
			if (vt.IsValueType && vt.Assembly == typeof(Object).Assembly) return v;
			object copy = vt.IsValueType ? v : New(vt);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Only the one-type form exists here; Unity also has two- and three-type constructors that
		/// fill m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
