/*
 * Clip pairs a clip with an AudioSource and keeps two multipliers: a fixed volume, and a level
 * that Fade moves toward a target. The owner must call UpdateFade every frame and ApplyVolume to
 * write volume × level × factor to the source.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class AudioSourceExtras {

		public class Clip {
			public AudioClip clip;
			public AudioSource audioSource;
			public float volume = 1f;
			public float level = 1f;

			float fadeTarget;
			float fadeSpeed;
			bool fading = false;
			bool stopAfterFade = false;

			public bool isPlaying { get { return audioSource != null && audioSource.isPlaying; } }

			public void Play() {
				// Play cancels any running fade, so a pending stop-after-fade cannot cut off the
				// new playback.
				fading = false;
				audioSource.clip = clip;
				audioSource.pitch = 1f;
				audioSource.Play();
			}

			public void Stop() {
				fading = false;
				if (audioSource != null) audioSource.Stop();
			}

			public void Fade(float target, float time, bool stop) {
				if (time <= 0f) {
					level = target;
					fading = false;
					if (stop) Stop();
					return;
				}
				fadeTarget = target;
				// The speed makes the whole change take time seconds; fading from level 1 to 0
				// over 2 s moves 0.5 per second.
				fadeSpeed = Mathf.Abs(target - level) / time;
				stopAfterFade = stop;
				fading = true;
			}

			public void UpdateFade(float deltaTime) {
				if (!fading) return;
				level = Mathf.MoveTowards(level, fadeTarget, fadeSpeed * deltaTime);
				// MoveTowards lands exactly on the target, so an exact comparison is enough to end
				// the fade.
				if (level != fadeTarget) return;
				fading = false;
				if (stopAfterFade) Stop();
			}

			public void ApplyVolume(float factor) {
				if (audioSource != null) audioSource.volume = volume * level * factor;
			}
		}

	}

}
