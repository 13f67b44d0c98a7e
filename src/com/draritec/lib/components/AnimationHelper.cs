/*
 * Freezes and resumes the Animation states and Animators on its GameObject by saving each speed
 * and setting it to zero. It also passes events on to Events unless paused or removed. Live
 * helpers sit in a static list, so RemoveAllAnimations can mark each one as removed, which
 * silences SendEvent until OnEnable runs again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib.components {

	public class AnimationHelper : MonoBehaviour {

		static List<AnimationHelper> helpers = new List<AnimationHelper>();

		Dictionary<AnimationState,float> stateSpeeds = new Dictionary<AnimationState,float>();
		Dictionary<Animator,float> animatorSpeeds = new Dictionary<Animator,float>();
		bool paused = false;
		bool removed = false;

		void OnEnable() {
			removed = false;
			if (!helpers.Contains(this)) helpers.Add(this);
		}

		void OnDestroy() {
			helpers.Remove(this);
		}

		public void SendEvent(string type) {
			if (paused || removed) return;
			Events.Send(type, gameObject);
		}

		public void Pause() {
			// Without this guard a second Pause would save the zeroed speeds, and Unpause could
			// not restore them.
			if (paused) return;
			paused = true;

			foreach (var animation in GetComponents<Animation>()) {
				foreach (AnimationState state in animation) {
					stateSpeeds[state] = state.speed;
					state.speed = 0f;
				}
			}
			foreach (var animator in GetComponents<Animator>()) {
				animatorSpeeds[animator] = animator.speed;
				animator.speed = 0f;
			}
		}

		public void Unpause() {
			if (!paused) return;
			paused = false;

			foreach (var pair in stateSpeeds) {
				if (pair.Key != null) pair.Key.speed = pair.Value;
			}
			foreach (var pair in animatorSpeeds) {
				if (pair.Key != null) pair.Key.speed = pair.Value;
			}
			stateSpeeds.Clear();
			animatorSpeeds.Clear();
		}

		public static void RemoveAllAnimations() {
			foreach (var helper in helpers) {
				if (helper != null) helper.removed = true;
			}
			helpers.Clear();
		}

	}

}
