// Stand-in for UnityEngine's ParticleSystem (keeps its play state over game time, emits nothing).
namespace UnityEngine {

	public class ParticleSystem : Component {
		float started;
		bool playing;

		public float duration = 5;
		public bool loop;
		public bool playOnAwake = true;

		/// <summary>
		/// Always plays at construction, so clearing playOnAwake afterwards does not stop it.
		/// </summary>
		public ParticleSystem() {
			if (playOnAwake) Play();
		}

		public bool isPlaying => playing && (loop || Time.time - started < duration);

		public float time {
			get { return !playing ? 0 : loop ? (Time.time - started) % duration : Mathf.Min(Time.time - started, duration); }
			set { started = Time.time - value; }
		}

		public void Play() {
			if (!isPlaying) started = Time.time;
			playing = true;
		}

		public void Stop() { playing = false; }
	}
}
