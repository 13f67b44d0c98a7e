// Stand-in for UnityEngine's audio: clips have a length, sources keep their play state over game time; nothing is heard.
namespace UnityEngine {

	public class AudioClip : Object {
		public float length { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		internal AudioClip() {}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
		public static bool pause;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time, panStereo, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
		public bool loop, mute, playOnAwake = true, ignoreListenerPause, ignoreListenerVolume, bypassEffects;
		public int priority = 128;
		bool playing, paused;
		float delay, oneShot;

		float clipLength { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying { get { return playing && !paused && (delay > 0f || loop || time < clipLength) || oneShot > 0f; } }

		public void Play() {
			if (clip == null) return;
			if (Engine.heard != null) Engine.heard(clip.name);
			if (playing && !paused) time = 0f;
			playing = true;
			paused = false;
			delay = 0f;
		}

		public void PlayDelayed(float delay) {
			Play();
			this.delay = delay;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			// volumeScale is ignored here, while Unity scales the one-shot's volume by it; the
			// stub only keeps isPlaying true until the longest pending one-shot clip's length has
			// passed.
			if (clip != null) oneShot = Mathf.Max(oneShot, clip.length);
		}

		public void Stop() {
			playing = paused = false;
			time = delay = oneShot = 0f;
		}

		public void Pause() { paused = playing; }
		public void UnPause() { paused = false; }

		void OnEnable() {
			if (playOnAwake && clip != null && !playing) Play();
		}

		void Update() {
			if (AudioListener.pause && !ignoreListenerPause) return;
			float dt = Time.deltaTime;
			oneShot -= dt;
			if (!playing || paused) return;
			if (delay > 0f) {
				delay -= dt;
				return;
			}
			time += dt * Mathf.Abs(pitch);
			if (time < clipLength) return;
			if (!loop) {
				playing = false;
				time = 0f;
			} else time = clipLength > 0f ? time % clipLength : 0f;
		}
	}
}
