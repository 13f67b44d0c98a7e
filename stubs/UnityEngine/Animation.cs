// Stand-in for UnityEngine's legacy Animation and Mecanim Animator: states keep their time over game time; nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object {
		public float length { get; set; }
		public float frameRate = 60f;
		public WrapMode wrapMode;
		public bool legacy = true;
		public AnimationClip() {}
	}

	public class AnimationState {
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		internal void Advance(float dt, WrapMode fallback) {
			time += dt * speed;
			var mode = wrapMode != WrapMode.Default ? wrapMode : fallback;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return;
			if (speed >= 0f ? time >= length : time <= 0f) {
				enabled = false;
				time = 0f;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable {
		List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public bool playAutomatically = true, animatePhysics;
		public WrapMode wrapMode;

		AnimationState Find(string name) { return states.Find(s => s.name == name); }

		/// <summary>
		/// An unknown name adds a new state here; Unity's indexer returns null instead.
		/// </summary>
		public AnimationState this[string name] {
			get {
				var s = Find(name);
				if (s == null) states.Add(s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null });
				return s;
			}
		}

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { var s = Find(name); return s != null && s.enabled; }
		public int GetClipCount() { return states.Count; }
		public AnimationClip GetClip(string name) { var s = Find(name); return s != null ? s.clip : null; }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName) {
			RemoveClip(newName);
			states.Add(new AnimationState { name = newName, clip = clip });
		}

		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

		public bool Play(PlayMode mode = PlayMode.StopSameLayer) { return clip != null && Play(clip.name, mode); }

		/// <summary>
		/// Ignores play mode and layers, stopping every other state, and returns true even with no
		/// clip, where Unity returns false.
		/// </summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer) {
			var state = this[animation];
			foreach (var s in states) if (s != state && s.enabled) { s.enabled = false; s.time = 0f; }
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		/// <summary>
		/// Plays at once without fading; Blend only enables the state, ignoring weight and fade
		/// length.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { this[animation].enabled = true; }

		public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }
		public void Stop(string name) { var s = Find(name); if (s != null) { s.enabled = false; s.time = 0f; } }
		public void Rewind() { foreach (var s in states) s.time = 0f; }
		public void Rewind(string name) { var s = Find(name); if (s != null) s.time = 0f; }
		public void Sample() {}

		void Update() {
			foreach (var s in states.ToArray()) if (s.enabled) s.Advance(Time.deltaTime, wrapMode);
		}
	}

	public struct AnimatorStateInfo {
		internal string name;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public int shortNameHash { get { return Animator.StringToHash(name); } }
		public bool IsName(string name) { return name == this.name || name == "Base Layer." + this.name; }
	}

	public class Animator : Behaviour {
		string state = "";
		float stateTime;
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, int> ints = new Dictionary<string, int>();
		public float speed = 1f;
		public bool applyRootMotion;

		public static int StringToHash(string name) {
			int h = 0;
			foreach (char c in name ?? "") h = h * 31 + c;
			return h;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) {
			state = stateName;
			stateTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1) { Play(stateName, layer); }
		/// <summary>
		/// Ignores the layer index and reports a fixed length of 1.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state, normalizedTime = stateTime, length = 1f }; }

		/// <summary>
		/// Triggers stay set until ResetTrigger; Unity clears one when a transition consumes it.
		/// </summary>
		public void SetTrigger(string name) { bools[name] = true; }
		public void ResetTrigger(string name) { bools[name] = false; }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { float v; floats.TryGetValue(name, out v); return v; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { int v; ints.TryGetValue(name, out v); return v; }

		void Update() { stateTime += Time.deltaTime * speed; }
	}
}
