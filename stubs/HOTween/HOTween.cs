// Stand-in for HOTween (tweens public fields and properties over game time).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween.Core {

	public class TweenDelegate {
		public delegate void TweenCallback();
	}

	public class TweenRunner : MonoBehaviour {
		/// <summary>
		/// Tweens advance only in Update by scaled delta time; HOTween can also update in
		/// LateUpdate, in FixedUpdate or independent of time scale.
		/// </summary>
		void Update() {
			HOTween.Tick(Time.deltaTime);
		}
	}

	public abstract class ABSTweenComponent {

		internal float position;
		internal bool autoKill = true, paused, done, killed;
		internal TweenDelegate.TweenCallback onComplete;

		internal abstract float span { get; }
		internal abstract void Apply(float t);

		public bool isPaused { get { return paused; } }
		public bool isComplete { get { return done; } }
		public bool destroyed { get { return killed; } }

		public void Play() { paused = false; }
		public void Pause() { paused = true; }
		public void Kill() { killed = true; }

		public void Complete() {
			if (!killed && !done) Goto(span);
		}

		internal void Goto(float t) {
			position = Math.Min(t, span);
			Apply(position);
			if (position < span || done || killed) return;
			done = true;
			if (onComplete != null) onComplete();
			if (autoKill) killed = true;
		}
	}
}

namespace Holoville.HOTween {

	/// <summary>
	/// Only ten ease curves exist here; HOTween's EaseType also has others, such as the elastic,
	/// back and bounce curves.
	/// </summary>
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic }

	public static class HOTween {

		static GameObject runner;
		static List<ABSTweenComponent> tweens = new List<ABSTweenComponent>();

		public static void Init() {
			if (runner != null) return;
			tweens.Clear();
			runner = new GameObject("HOTween");
			UnityEngine.Object.DontDestroyOnLoad(runner);
			runner.AddComponent<TweenRunner>();
		}

		public static Tweener To(object target, float duration, TweenParms parms) {
			Init();
			var tw = new Tweener(target, duration, parms);
			tweens.Add(tw);
			return tw;
		}

		public static int Complete(object target) {
			return Each(target, c => c.Complete());
		}

		public static int Kill(object target) {
			return Each(target, c => c.Kill());
		}

		static int Each(object target, Action<ABSTweenComponent> act) {
			if (target is ABSTweenComponent) {
				act((ABSTweenComponent)target);
				return 1;
			}
			var found = tweens.FindAll(c => c is Tweener && ((Tweener)c).target == target && !c.killed);
			found.ForEach(act);
			return found.Count;
		}

		internal static void Add(ABSTweenComponent c) { tweens.Add(c); }
		internal static void Remove(ABSTweenComponent c) { tweens.Remove(c); }

		internal static void Tick(float dt) {
			foreach (var c in tweens.ToArray()) {
				if (!c.paused && !c.done && !c.killed) c.Goto(c.position + dt);
			}
			tweens.RemoveAll(c => c.killed);
		}

		internal static float Ease(EaseType e, float t) {
			switch (e) {
			case EaseType.Linear: return t;
			case EaseType.EaseInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
			case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
			case EaseType.EaseInOutSine: return (1 - (float)Math.Cos(t * Math.PI)) / 2;
			case EaseType.EaseInQuad: return t * t;
			case EaseType.EaseInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
			case EaseType.EaseInCubic: return t * t * t;
			case EaseType.EaseOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
			case EaseType.EaseInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
			default: return t * (2 - t);
			}
		}
	}

	/// <summary>
	/// Offers only Prop, Ease, Delay and OnComplete; HOTween's TweenParms also has settings such as
	/// Loops and UpdateType.
	/// </summary>
	public class TweenParms {

		internal List<PropTween> props = new List<PropTween>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal TweenDelegate.TweenCallback onComplete;

		public TweenParms Prop(string propName, object endValue) { return Prop(propName, endValue, false); }

		public TweenParms Prop(string propName, object endValue, bool isRelative) {
			props.Add(new PropTween { name = propName, to = endValue, relative = isRelative });
			return this;
		}

		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms Delay(float seconds) { delay = seconds; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
	}

	public class SequenceParms {

		internal bool autoKill = true;
		internal TweenDelegate.TweenCallback onComplete;

		public SequenceParms AutoKill(bool active) { autoKill = active; return this; }
		/// <summary>
		/// Only AutoKill and OnComplete are offered; HOTween's SequenceParms also has settings such
		/// as Loops.
		/// </summary>
		public SequenceParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
	}

	public class Tweener : ABSTweenComponent {

		internal object target;
		float duration, delay;
		EaseType ease;
		List<PropTween> props;
		bool started;

		internal Tweener(object target, float duration, TweenParms parms) {
			this.target = target;
			this.duration = duration;
			delay = parms.delay;
			ease = parms.ease;
			onComplete = parms.onComplete;
			props = parms.props;
		}

		internal override float span { get { return delay + duration; } }

		internal override void Apply(float t) {
			if (t < delay) return;
			var uo = target as UnityEngine.Object;
			if (target is UnityEngine.Object && uo == null) {
				Kill();
				return;
			}
			if (!started) {
				started = true;
				foreach (var p in props) p.Start(target);
			}
			float k = duration > 0 ? HOTween.Ease(ease, Math.Min((t - delay) / duration, 1)) : 1;
			foreach (var p in props) p.Set(target, k);
		}
	}

	public class Sequence : ABSTweenComponent {

		List<ABSTweenComponent> items = new List<ABSTweenComponent>();
		List<float> starts = new List<float>();
		float length;

		public Sequence(SequenceParms parms) {
			autoKill = parms.autoKill;
			onComplete = parms.onComplete;
			paused = true;
			HOTween.Add(this);
		}

		internal override float span { get { return length; } }

		/// <summary>
		/// Append is the only way to add items here; HOTween's Sequence also has Insert, Prepend
		/// and AppendInterval.
		/// </summary>
		public float Append(ABSTweenComponent c) {
			HOTween.Remove(c);
			starts.Add(length);
			items.Add(c);
			length += c.span;
			return length;
		}

		internal override void Apply(float t) {
			for (int i = 0; i < items.Count; i++) {
				if (t >= starts[i] && !items[i].done) items[i].Goto(t - starts[i]);
			}
		}
	}

	class PropTween {

		internal string name;
		internal object to;
		internal bool relative;
		PropertyInfo prop;
		FieldInfo field;
		object from, end;

		internal void Start(object target) {
			var type = target.GetType();
			prop = type.GetProperty(name);
			field = prop == null ? type.GetField(name) : null;
			if (prop == null && field == null) throw new ArgumentException("HOTween: " + type.Name + " has no public " + name);
			from = prop != null ? prop.GetValue(target) : field.GetValue(target);
			end = to is IConvertible ? Convert.ChangeType(to, from.GetType()) : to;
			if (relative) end = Mix(from, end, 1, 1);
		}

		internal void Set(object target, float k) {
			var v = Mix(from, end, 1 - k, k);
			if (prop != null) prop.SetValue(target, v);
			else field.SetValue(target, v);
		}

		static object Mix(object a, object b, float ka, float kb) {
			if (a is float) return (float)a * ka + (float)b * kb;
			if (a is int) return (int)Math.Round((int)a * ka + (int)b * kb);
			if (a is Vector2) {
				Vector2 p = (Vector2)a, q = (Vector2)b;
				p.x = p.x * ka + q.x * kb;
				p.y = p.y * ka + q.y * kb;
				return p;
			}
			if (a is Vector3) {
				Vector3 p = (Vector3)a, q = (Vector3)b;
				p.x = p.x * ka + q.x * kb;
				p.y = p.y * ka + q.y * kb;
				p.z = p.z * ka + q.z * kb;
				return p;
			}
			if (a is Color) {
				Color p = (Color)a, q = (Color)b;
				p.r = p.r * ka + q.r * kb;
				p.g = p.g * ka + q.g * kb;
				p.b = p.b * ka + q.b * kb;
				p.a = p.a * ka + q.a * kb;
				return p;
			}
			if (a is Quaternion) {
				Quaternion p = (Quaternion)a, q = (Quaternion)b;
				if (p.x * q.x + p.y * q.y + p.z * q.z + p.w * q.w < 0) kb = -kb;
				p.x = p.x * ka + q.x * kb;
				p.y = p.y * ka + q.y * kb;
				p.z = p.z * ka + q.z * kb;
				p.w = p.w * ka + q.w * kb;
				float n = (float)Math.Sqrt(p.x * p.x + p.y * p.y + p.z * p.z + p.w * p.w);
				if (n > 0) {
					p.x /= n;
					p.y /= n;
					p.z /= n;
					p.w /= n;
				}
				return p;
			}
			// Only float, int, Vector2, Vector3, Color and Quaternion values tween here and other
			// types throw, whereas HOTween also supports types such as Rect and string.
			throw new ArgumentException("HOTween: cannot tween a " + a.GetType().Name);
		}
	}
}
