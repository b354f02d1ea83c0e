// Replacement for the HOTween v1 Unity plug-in: HOTween.To tweens fields/properties by name on the engine loop; Kill, Delay, Ease, OnUpdate, OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic
	}

	public enum UpdateType
	{
		Update,
		TimeScaleIndependentUpdate
	}

	public class TweenEvent
	{
		readonly object[] _parms;

		internal TweenEvent(object[] parms)
		{
			_parms = parms;
		}

		public object[] parms
		{
			get { return _parms; }
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal float delay;
		internal EaseType easeType = EaseType.Linear;
		internal AnimationCurve easeCurve;
		internal UpdateType updateType = Holoville.HOTween.UpdateType.Update;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms Prop(string p_propName, object p_endVal)
		{
			props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}

		public TweenParms Prop(string p_propName, ABSTweenPlugin p_plugin)
		{
			return Prop(p_propName, p_plugin.endValue);
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			easeCurve = null;
			return this;
		}

		public TweenParms Ease(AnimationCurve p_easeAnimationCurve)
		{
			easeCurve = p_easeAnimationCurve;
			return this;
		}

		public TweenParms UpdateType(UpdateType p_updateType)
		{
			updateType = p_updateType;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			onUpdate = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onCompleteWParms = p_function;
			onCompleteParms = p_funcParms;
			return this;
		}
	}

	public class Tweener
	{
		class PropTween
		{
			internal MemberInfo member;
			internal object start;
			internal object end;
		}

		internal readonly object target;
		readonly float _duration;
		readonly TweenParms _parms;
		readonly List<PropTween> _props = new List<PropTween>();
		float _elapsed;
		bool _started;
		internal bool done;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			_duration = duration;
			_parms = parms;
			foreach (KeyValuePair<string, object> p in parms.props)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				MemberInfo member = (MemberInfo)target.GetType().GetProperty(p.Key, flags) ?? target.GetType().GetField(p.Key, flags);
				if (member == null)
					throw new ArgumentException("HOTween: " + target.GetType().Name + " has no property or field " + p.Key);
				_props.Add(new PropTween { member = member, end = p.Value });
			}
		}

		internal bool timeScaleIndependent
		{
			get { return _parms.updateType == UpdateType.TimeScaleIndependentUpdate; }
		}

		// Advances by dt seconds; the start values are read when the delay has passed.
		internal void Step(float dt)
		{
			_elapsed += dt;
			if (_elapsed < _parms.delay)
				return;
			if (!_started)
			{
				_started = true;
				foreach (PropTween p in _props)
					p.start = Get(p.member);
			}
			float t = _duration > 0f ? Mathf.Min((_elapsed - _parms.delay) / _duration, 1f) : 1f;
			float e = Ease(t);
			foreach (PropTween p in _props)
				Set(p.member, Lerp(p.start, p.end, e));
			if (_parms.onUpdate != null)
				_parms.onUpdate();
			if (t >= 1f)
			{
				done = true;
				if (_parms.onComplete != null)
					_parms.onComplete();
				if (_parms.onCompleteWParms != null)
					_parms.onCompleteWParms(new TweenEvent(_parms.onCompleteParms));
			}
		}

		float Ease(float t)
		{
			if (_parms.easeCurve != null)
				return _parms.easeCurve.Evaluate(t);
			switch (_parms.easeType)
			{
				case EaseType.EaseInCubic:
					return t * t * t;
				case EaseType.EaseOutCubic:
					return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
				case EaseType.EaseInOutCubic:
					return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				default:
					return t;
			}
		}

		/// <summary>
		/// Only float, Vector2, Vector3 and Color are handled, where the real HOTween also tweens
		/// ints, quaternions, rects, strings and more; any other type throws here, and Update
		/// catches it, logs it and ends that tween.
		/// </summary>
		static object Lerp(object a, object b, float e)
		{
			if (a is float)
				return (float)a + ((float)b - (float)a) * e;
			if (a is Vector2)
				return (Vector2)a + ((Vector2)b - (Vector2)a) * e;
			if (a is Vector3)
				return (Vector3)a + ((Vector3)b - (Vector3)a) * e;
			if (a is Color)
			{
				Color c = (Color)a, d = (Color)b;
				return new Color(c.r + (d.r - c.r) * e, c.g + (d.g - c.g) * e, c.b + (d.b - c.b) * e, c.a + (d.a - c.a) * e);
			}
			throw new NotSupportedException("HOTween: cannot tween a " + a.GetType().Name);
		}

		object Get(MemberInfo m)
		{
			return m is PropertyInfo ? ((PropertyInfo)m).GetValue(target, null) : ((FieldInfo)m).GetValue(target);
		}

		void Set(MemberInfo m, object value)
		{
			if (m is PropertyInfo)
				((PropertyInfo)m).SetValue(target, value, null);
			else
				((FieldInfo)m).SetValue(target, value);
		}
	}

	public class HOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();
		static HOTweenRunner runner;

		static HOTween()
		{
			EngineHost.Resetting += () => { tweens.Clear(); runner = null; };
		}

		/// <summary>
		/// Empty: the flags are ignored, and the runner object is made by the first To call
		/// instead. The real Init creates its manager object with these options.
		/// </summary>
		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
		{
		}

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("HOTween");
				runner = go.AddComponent<HOTweenRunner>();
			}
			Tweener tween = new Tweener(p_target, p_duration, p_parms);
			tweens.Add(tween);
			return tween;
		}

		public static int Kill(object p_target)
		{
			int count = 0;
			foreach (Tweener tween in tweens)
			{
				if (!tween.done && ReferenceEquals(tween.target, p_target))
				{
					tween.done = true;
					count++;
				}
			}
			tweens.RemoveAll(t => t.done);
			return count;
		}

		// Called by the runner once a frame with the scaled and the unscaled frame time.
		internal static void Update(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tweener tween in tweens.ToArray())
			{
				if (tween.done)
					continue;
				UnityEngine.Object obj = tween.target as UnityEngine.Object;
				if (!ReferenceEquals(obj, null) && obj == null)
				{
					tween.done = true;
					continue;
				}
				try
				{
					tween.Step(tween.timeScaleIndependent ? unscaledDeltaTime : deltaTime);
				}
				catch (Exception e)
				{
					tween.done = true;
					Debug.LogException(e);
				}
			}
			tweens.RemoveAll(t => t.done);
		}
	}
}

namespace Holoville.HOTween.Core
{
	public static class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	// The object whose Update drives every tween; realtimeSinceStartup gives the frame's unscaled time.
	sealed class HOTweenRunner : MonoBehaviour
	{
		float _lastRealtime = Time.realtimeSinceStartup;

		void Update()
		{
			float now = Time.realtimeSinceStartup;
			Holoville.HOTween.HOTween.Update(Time.deltaTime, now - _lastRealtime);
			_lastRealtime = now;
		}
	}
}

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		internal readonly object endValue;

		protected ABSTweenPlugin(object p_endVal)
		{
			endValue = p_endVal;
		}
	}

	public class PlugVector2 : ABSTweenPlugin
	{
		public PlugVector2(Vector2 p_endVal) : base(p_endVal)
		{
		}
	}
}
