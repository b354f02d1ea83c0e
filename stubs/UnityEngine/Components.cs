// Stand-in for Unity's engine: cameras, rigidbodies and colliders as state, raycasts, renderers, assets, audio and particles (no rendering, sound or simulation).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

	public class Camera : Behaviour
	{
		float m_FieldOfView = 60f, m_OrthographicSize = 5f, m_Near = 0.3f, m_Far = 1000f;
		bool m_Orthographic;
		Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

		/// <summary>
		/// When no enabled camera is tagged MainCamera, this falls back to the first enabled camera
		/// with any tag; Unity's Camera.main gives null in that case.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject g in Engine.s_GameObjects)
				{
					if (g.m_Destroyed || !g.activeInHierarchy) continue;
					foreach (Component c in g.m_Components)
						if (c is Camera cam && cam.m_Enabled && !cam.m_Destroyed)
						{
							if (g.m_Tag == "MainCamera") return cam;
							first ??= cam;
						}
				}
				return first;
			}
		}

		public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
		public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
		public float nearClipPlane { get => m_Near; set => m_Near = value; }
		public float farClipPlane { get => m_Far; set => m_Far = value; }
		/// <summary>
		/// This aspect is read-only and always the screen's width over its height (1 when the
		/// height is 0); Unity's aspect can be set and follows the camera's viewport rect.
		/// </summary>
		public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
		public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfView(float depth)
		{
			float h = m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 h = HalfView(c.z);
			return new Vector3(0.5f + 0.5f * Ratio(c.x, h.x), 0.5f + 0.5f * Ratio(c.y, h.y), c.z);
		}
		static float Ratio(float a, float b) => b == 0f ? 0f : a / b;

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 h = HalfView(position.z);
			var c = new Vector3((position.x - 0.5f) * 2f * h.x, (position.y - 0.5f) * 2f * h.y, position.z);
			return transform.position + transform.rotation * c;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		static Vector3 ScreenToViewport(Vector3 p) => new Vector3(Ratio(p.x, Screen.width), Ratio(p.y, Screen.height), p.z);

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_Near));
			return new Ray(near, m_Orthographic ? transform.forward : near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));
	}

	public class Rigidbody : Component
	{
		[NonSerialized] Vector3 m_Velocity, m_AngularVelocity;
		bool m_IsKinematic, m_UseGravity = true;
		float m_Mass = 1f;
		CollisionDetectionMode m_CollisionDetectionMode;

		public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
		public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
		public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
		public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
		public float mass { get => m_Mass; set => m_Mass = value; }
		public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetectionMode; set => m_CollisionDetectionMode = value; }
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		/// <summary>
		/// This moves the body at once, whereas Unity's MovePosition takes effect during the next
		/// physics step.
		/// </summary>
		public void MovePosition(Vector3 position) => transform.position = position;

		/// <summary>
		/// The change lands on velocity immediately, whereas Unity applies added forces during the
		/// next physics step. A kinematic body ignores them in both.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (m_IsKinematic) return;
			float m = m_Mass > 0f ? m_Mass : 1f, dt = Time.fixedDeltaTime;
			velocity += mode switch
			{
				ForceMode.Force => force * (dt / m),
				ForceMode.Acceleration => force * dt,
				ForceMode.Impulse => force / m,
				_ => force
			};
		}

		public void Sleep() => m_Velocity = m_AngularVelocity = Vector3.zero;
		/// <summary>
		/// This is empty here because no sleep state is kept; Unity's WakeUp forces a sleeping
		/// rigidbody awake.
		/// </summary>
		public void WakeUp() { }
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { m_Name = name; }
	}

	public class Collider : Component
	{
		bool m_Enabled = true, m_IsTrigger;
		PhysicMaterial m_Material;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
		public PhysicMaterial material { get => m_Material; set => m_Material = value; }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; !(t is null); t = t.m_Parent)
				{
					Rigidbody r = t.m_GameObject.GetComponent<Rigidbody>();
					if (!(r is null)) return r;
				}
				return null;
			}
		}
		/// <summary>
		/// A plain Collider is a zero-size box at its object's position, so a ray hits it only by
		/// passing exactly through that point. Unity computes real bounds for each collider shape.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			bool hit = Hit(ray, out float t, out Vector3 n) && t <= distance;
			hitInfo = hit ? new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this } : default;
			return hit;
		}

		// World-space hit of the ray against this collider's box (its bounds here); t is the distance along the ray.
		internal virtual bool Hit(Ray ray, out float t, out Vector3 normal) => Physics.HitBox(ray.origin, ray.direction, bounds.min, bounds.max, out t, out normal);
	}

	public class BoxCollider : Collider
	{
		Vector3 m_Center, m_Size = Vector3.one;
		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Size; set => m_Size = value; }

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 e = m_Size * 0.5f;
				var corners = new List<Vector3>();
				for (int i = 0; i < 8; i++)
					corners.Add(t.TransformPoint(m_Center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return Bounds.FromPoints(corners);
			}
		}

		internal override bool Hit(Ray ray, out float t, out Vector3 normal)
		{
			Transform tr = transform;
			Vector3 o = tr.InverseTransformPoint(ray.origin), d = tr.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 e = m_Size * 0.5f;
			bool hit = Physics.HitBox(o, d, m_Center - e, m_Center + e, out t, out Vector3 n);
			normal = (tr.rotation * n).normalized;
			return hit;
		}
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; set; }
		public Collider collider { get; set; }
		public GameObject gameObject => collider?.gameObject;
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.attachedRigidbody;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.attachedRigidbody;
	}

	// Raycasts test the enabled colliders of active objects as boxes; nothing moves by itself.
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public static int solverIterationCount { get; set; } = 6;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool any = false;
			foreach (GameObject g in Engine.s_GameObjects)
			{
				if (g.m_Destroyed || !g.activeInHierarchy || ((1 << g.m_Layer) & layerMask) == 0) continue;
				foreach (Component c in g.m_Components)
					if (c is Collider col && col.enabled && !col.m_Destroyed && col.Raycast(ray, out RaycastHit h, distance) && (!any || h.distance < hitInfo.distance))
					{
						hitInfo = h;
						any = true;
					}
			}
			return any;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);

		// Slab test of o + t*d against the box [lo, hi]; misses when the origin is inside, as a physics raycast does.
		internal static bool HitBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 normal)
		{
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			normal = Vector3.zero;
			t = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-12f)
				{
					if (os[i] < los[i] || os[i] > his[i]) return false;
					continue;
				}
				float a = (los[i] - os[i]) / ds[i], b = (his[i] - os[i]) / ds[i];
				if (a > b) (a, b) = (b, a);
				if (a > tmin) { tmin = a; axis = i; }
				if (b < tmax) tmax = b;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f) return false;
			t = tmin;
			float s = ds[axis] > 0f ? -1f : 1f;
			normal = axis == 0 ? new Vector3(s, 0f, 0f) : axis == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s);
			return true;
		}
	}

	public class Material : Object
	{
		[NonSerialized] readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

		internal Material() { }
		/// <summary>
		/// The shader source is ignored, and the material starts with no colours set.
		/// </summary>
		public Material(string contents) { }
		public Material(Material source)
		{
			m_Name = source.m_Name;
			foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
		}

		public Color color { get => m_Colors.TryGetValue("_Color", out Color c) ? c : Color.white; set => m_Colors["_Color"] = value; }
		public void SetColor(string propertyName, Color color) => m_Colors[propertyName] = color;
	}

	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>
		/// This returns and stores the shared instance, so a change to it reaches every renderer
		/// holding that material. Unity's Renderer.material getter hands back a copy for this
		/// renderer.
		/// </summary>
		public Material material { get => m_Material; set => m_Material = value; }
	}

	public class MeshRenderer : Renderer { }

	public sealed class Mesh : Object
	{
		Bounds m_Bounds;
		public Mesh() { }
		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
		/// <summary>
		/// This is the same object as sharedMesh; Unity's mesh getter clones the shared mesh on
		/// first access.
		/// </summary>
		public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
	}

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		internal Texture() { }
		public virtual int width => m_Width;
		public virtual int height => m_Height;
	}

	public sealed class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
	}

	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];
		public TextAsset() { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
		public byte[] bytes => m_Bytes;
	}

	public sealed class AudioClip : Object
	{
		float m_Length;
		internal AudioClip() { }
		/// <summary>
		/// Unity has no public constructor like this (clips come from AudioClip.Create or from
		/// assets); here the name and length are simply set.
		/// </summary>
		public AudioClip(string name, float length) { m_Name = name; m_Length = length; }
		public float length => m_Length;
	}

	// Playback is state only: a clip "plays" for its length in game time.
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f, m_Pitch = 1f;
		bool m_Loop;
		[NonSerialized] bool m_Playing, m_Paused;
		[NonSerialized] float m_StartTime, m_PausedAt;

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public float pitch { get => m_Pitch; set => m_Pitch = value; }
		public bool loop { get => m_Loop; set => m_Loop = value; }

		float Elapsed => (m_Paused ? m_PausedAt : Time.time - m_StartTime) * Math.Abs(m_Pitch);
		public bool isPlaying => m_Playing && !m_Paused && !(m_Clip is null) && (m_Loop || Elapsed < m_Clip.length);
		public float time
		{
			get
			{
				if (!m_Playing || m_Clip is null || m_Clip.length <= 0f) return 0f;
				float e = Math.Max(0f, Elapsed);
				return m_Loop ? e % m_Clip.length : Math.Min(e, m_Clip.length);
			}
			set { m_StartTime = Time.time - value / (m_Pitch == 0f ? 1f : Math.Abs(m_Pitch)); m_PausedAt = value; }
		}

		public void Play() => PlayDelayed(0f);
		public void Play(ulong delay) => PlayDelayed(delay / 44100f);
		public void PlayDelayed(float delay)
		{
			if (m_Clip is null) return;
			if (m_Paused) { m_StartTime = Time.time - m_PausedAt; m_Paused = false; return; }
			m_Playing = true;
			m_StartTime = Time.time + delay;
		}
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause()
		{
			if (!m_Playing || m_Paused) return;
			m_PausedAt = Time.time - m_StartTime;
			m_Paused = true;
		}
	}

	// Emission is state only: a non-looping system plays for duration.
	public sealed class ParticleSystem : Component
	{
		float m_Duration = 5f, m_StartLifetime = 5f;
		bool m_Loop = true, m_PlayOnAwake = true;
		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_Since = float.NegativeInfinity, m_StoppedAt = float.NegativeInfinity;

		public float duration { get => m_Duration; set => m_Duration = value; }
		public float startLifetime { get => m_StartLifetime; set => m_StartLifetime = value; }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

		public bool isPlaying => m_Playing && (m_Loop || Time.time - m_Since < m_Duration);

		public void Play(bool withChildren = true) => Each(withChildren, p => { if (!p.isPlaying) { p.m_Playing = true; p.m_Since = Time.time; } return false; });
		public void Stop(bool withChildren = true) => Each(withChildren, p =>
		{
			if (p.m_Playing) p.m_StoppedAt = p.m_Loop ? Time.time : Math.Min(Time.time, p.m_Since + p.m_Duration);
			p.m_Playing = false;
			return false;
		});
		public void Clear(bool withChildren = true) => Each(withChildren, p => { p.m_StoppedAt = float.NegativeInfinity; return false; });

		bool Each(bool withChildren, Func<ParticleSystem, bool> f)
		{
			bool any = false;
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) any |= f(p);
			return any;
		}

		internal override void OnActivate() { if (m_PlayOnAwake) Play(false); }
		internal override void OnDeactivate() { m_Playing = false; m_StoppedAt = float.NegativeInfinity; }
	}

	public static class Gizmos
	{
		/// <summary>
		/// This draws nothing; in Unity the line shows only in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
