// Fills a prefab's components as the engine's serializer and an editor would leave them: every serialized reference
// field still null gets a child object named after the field with that component (a field named "...Prefab" gets a
// separate prefab), arrays and lists of them a few, strings "", curves a 0..1 line, [Serializable] classes an instance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

static class Filler
{
	const int MaxDepth = 4;
	public const int ArrayCount = 4;
	// What a component of the type always sits with in the editor (2D Toolkit's buttons are hit through a collider,
	// a sprite from a texture shows through a sprite).
	static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
	{
		[typeof(tk2dUIItem)] = new[] { typeof(BoxCollider) },
		[typeof(tk2dSpriteFromTexture)] = new[] { typeof(tk2dSprite), typeof(MeshRenderer) },
	};

	// skip: names of fields (at any depth) that the game's code sets at run time, so the prefab leaves them null.
	public static T Fill<T>(T c, params string[] skip) where T : Component
	{
		FillFields(c, c.gameObject, 0, new HashSet<Type> { c.GetType() }, skip);
		return c;
	}

	// A child (or separate prefab) object outside the scene: its components get no lifecycle calls until instantiated.
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject g = EngineHost.CreatePrefab(name);
		if (parent != null) g.transform.parent = parent.transform;
		return g;
	}

	public static T Add<T>(GameObject parent, string name) where T : Component => Fill(Child(parent, name).AddComponent<T>());

	static void FillFields(object o, GameObject owner, int depth, HashSet<Type> path, string[] skip)
	{
		for (Type k = o.GetType(); k != null && k.Assembly != typeof(Object).Assembly && k != typeof(object); k = k.BaseType)
			foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(o) != null || Array.IndexOf(skip, f.Name) >= 0)
					continue;
				object v = Make(f.FieldType, f.Name, owner, depth, path, skip, f.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase));
				if (v != null) f.SetValue(o, v);
			}
	}

	static object Make(Type t, string name, GameObject owner, int depth, HashSet<Type> path, string[] skip, bool prefab)
	{
		if (t == typeof(string)) return "";
		if (t == typeof(AnimationCurve)) return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		if (e != null)
		{
			int n = Fillable(e) ? ArrayCount : 0;
			IList list = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
			for (int i = 0; i < n; i++)
			{
				object x = Make(e, name + " " + i, owner, depth, path, skip, prefab);
				if (t.IsArray) list[i] = x; else list.Add(x);
			}
			return list;
		}
		if (depth >= MaxDepth) return null;
		if (t == typeof(GameObject)) return Child(prefab ? null : owner, name);
		if (t == typeof(Transform)) return Child(prefab ? null : owner, name).transform;
		if (typeof(Component).IsAssignableFrom(t))
		{
			Type c = t == typeof(Collider) ? typeof(BoxCollider) : t == typeof(Renderer) ? typeof(MeshRenderer) : t;
			if (c.IsAbstract || path.Contains(c)) return null;
			Component comp = Child(prefab ? null : owner, name).AddComponent(c);
			if (Companions.TryGetValue(c, out Type[] with)) foreach (Type w in with) comp.gameObject.AddComponent(w);
			FillFields(comp, comp.gameObject, depth + 1, new HashSet<Type>(path) { c }, skip);
			return comp;
		}
		if (Serializable(t))
		{
			object o = RuntimeHelpers.GetUninitializedObject(t);
			ConstructorInfo ctor = t.GetConstructor(Type.EmptyTypes);
			ctor?.Invoke(o, null);
			FillFields(o, owner, depth + 1, path, skip);
			return o;
		}
		return null;
	}

	static bool Fillable(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || Serializable(t);

	static bool Serializable(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
		&& !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly;
}
