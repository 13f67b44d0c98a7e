/*
 * Named sound registry and player. Register loads a clip from Resources/sounds and gives it its
 * own AudioSource on one persistent holder object. Groups name sets of sounds or other groups, and
 * playing a group picks one member at random. Output is volume × level × a global factor from the
 * mute flags and music volume; an update listener advances fades and reapplies it each frame.
 * Music tracks cross-fade, and the mute flags persist in PlayerPrefs.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.draritec.lib {

	public static class Sounds {

		public enum GroupSelfCutMode { alwaysPlay, ignoreIfPlaying, cutIfPlaying }

		public class SoundInfo : AudioSourceExtras.Clip {
			public string name;
			public string file;
			public bool music;
			public bool loop;
			public bool continuous;
		}

		class Group {
			public List<string> members = new List<string>();
			public GroupSelfCutMode mode;
		}

		public static float musicCrossFadeIn = 0f;
		public static float musicCrossFadeOut = 0f;
		public static float musicVolume = 1f;

		const string AUDIO_MUTE_KEY = "sounds_audio_mute";
		const string MUSIC_MUTE_KEY = "sounds_music_mute";

		static GameObject holder;
		static Dictionary<string,SoundInfo> sounds = new Dictionary<string,SoundInfo>();
		static Dictionary<string,Group> groups = new Dictionary<string,Group>();
		static List<SoundInfo> pausedSounds = new List<SoundInfo>();
		static System.Random random = new System.Random();
		static bool paused = false;
		static bool initialised = false;

		public static bool audioMute {
			get { return PlayerPrefs.GetInt(AUDIO_MUTE_KEY, 0) == 1; }
			set { SetMute(AUDIO_MUTE_KEY, value); }
		}

		public static bool musicMute {
			get { return PlayerPrefs.GetInt(MUSIC_MUTE_KEY, 0) == 1; }
			set { SetMute(MUSIC_MUTE_KEY, value); }
		}

		static void Init() {
			if (!initialised) {
				initialised = true;
				Events.Listen("events_update", SoundsOnUpdate, false);
			}
			// When the holder is missing, a new one is made and every registered sound gets a
			// fresh source on it.
			if (holder != null) return;

			holder = new GameObject("Sounds");
			Object.DontDestroyOnLoad(holder);
			foreach (var info in sounds.Values) AddSource(info);
			// Any old paused sources belonged to the lost holder, so the pause state starts clean.
			pausedSounds.Clear();
			paused = false;
		}

		static void AddSource(SoundInfo info) {
			info.audioSource = holder.AddComponent<AudioSource>();
			info.audioSource.clip = info.clip;
			info.audioSource.loop = info.loop;
		}

		public static void Register(string file, float volume = 1f, bool music = false, bool loop = false, bool continuous = false) {
			Init();

			var info = new SoundInfo();
			// Sounds are keyed by base file name, so files in different folders with the same base
			// name replace each other.
			info.name = Path.GetFileNameWithoutExtension(file);
			info.file = file;
			info.volume = volume;
			info.music = music;
			info.loop = loop;
			info.continuous = continuous;
			// Passing null to ChangeExtension strips the extension, so "sfx/hit.wav" loads
			// "sounds/sfx/hit".
			info.clip = Resources.Load<AudioClip>("sounds/" + Path.ChangeExtension(file, null));
			AddSource(info);

			SoundInfo old;
			// A replaced sound is stopped and its source destroyed; the new one takes the key.
			if (sounds.TryGetValue(info.name, out old)) {
				DevPanel.Log("Sounds: Replacing " + info.name + " (" + old.file + ") with " + file);
				old.Stop();
				Object.Destroy(old.audioSource);
			}
			sounds[info.name] = info;
			Apply(info);
		}

		public static void RegisterMusic(string file, float volume = 1f, bool loop = true) {
			Register(file, volume, true, loop);
		}

		public static void AutoRegisterGroup(string name, GroupSelfCutMode mode = GroupSelfCutMode.alwaysPlay) {
			var group = new Group();
			group.mode = mode;
			foreach (var key in sounds.Keys) {
				if (!key.StartsWith(name)) continue;
				// A sound joins when its name is the group name plus an optional underscore and
				// digits only. For "hit", "hit_1" and "hit2" join, while "hit" itself and "hitBig"
				// do not. Only sounds already registered are considered.
				string rest = key.Substring(name.Length).TrimStart('_');
				if (rest.Length > 0 && rest.Trim("0123456789".ToCharArray()).Length == 0) group.members.Add(key);
			}
			AddGroup(name, group);
		}

		public static void RegisterGroupFromGroups(string name, List<string> groupNames, GroupSelfCutMode mode = GroupSelfCutMode.alwaysPlay) {
			var group = new Group();
			group.mode = mode;
			foreach (var member in groupNames) {
				// Members must already exist; unknown names are logged and skipped.
				if (groups.ContainsKey(member) || sounds.ContainsKey(member)) group.members.Add(member);
				else DevPanel.Log("Sounds: Group " + name + ": unknown sound or group " + member);
			}
			AddGroup(name, group);
		}

		static void AddGroup(string name, Group group) {
			// An empty group is not stored, and any existing group of that name stays.
			if (group.members.Count == 0) {
				DevPanel.Log("Sounds: Group " + name + " has no sounds");
				return;
			}
			groups[name] = group;
		}

		public static SoundInfo Play(string name, float volume = 1f) {
			Init();

			Group group;
			if (groups.TryGetValue(name, out group)) {
				// Self-cut modes look at every sound reachable through the group. ignoreIfPlaying
				// returns the first playing one instead of starting another, and cutIfPlaying
				// stops them all first.
				if (group.mode != GroupSelfCutMode.alwaysPlay) {
					var playing = Find(name).FindAll(s => s.isPlaying);
					if (playing.Count > 0 && group.mode == GroupSelfCutMode.ignoreIfPlaying) return playing[0];
					foreach (var info in playing) info.Stop();
				}
				// The chosen member may itself be a group, which recurses; members are picked
				// uniformly.
				return Play(group.members[random.Next(group.members.Count)], volume);
			}

			SoundInfo sound;
			if (!sounds.TryGetValue(name, out sound)) {
				DevPanel.Log("Sounds: Unknown sound " + name);
				return null;
			}

			// A continuous sound that is already playing is not restarted; only its level jumps to
			// the new volume.
			if (sound.continuous && sound.isPlaying) {
				sound.Fade(volume, 0f, false);
			} else if (sound.music) {
				foreach (var other in sounds.Values) {
					if (other != sound && other.music && other.isPlaying) other.Fade(0f, musicCrossFadeOut, true);
				}
				sound.Play();
				sound.level = 0f;
				sound.Fade(volume, musicCrossFadeIn, false);
			} else {
				// Effects restart from the beginning and use volume as their level directly.
				sound.Play();
				sound.level = volume;
			}
			// Applying now gives the right volume on the first frame, without waiting for the
			// update.
			Apply(sound);
			return sound;
		}

		public static void Stop(string name) {
			foreach (var info in Find(name)) info.Stop();
		}

		public static void Volume(string name, float volume) {
			foreach (var info in Find(name)) {
				info.level = volume;
				Apply(info);
			}
		}

		public static void Fade(string name, float volume, float time) {
			foreach (var info in Find(name)) info.Fade(volume, time, false);
		}

		public static void FadeOut(string name, float time) {
			foreach (var info in Find(name)) {
				if (info.isPlaying) info.Fade(0f, time, true);
			}
		}

		public static bool IsPlaying(string name) {
			return Find(name).Exists(s => s.isPlaying);
		}

		public static void PauseAll() {
			if (paused) return;
			paused = true;
			// Only sounds playing now are remembered, so ResumeAll never starts ones that were
			// stopped.
			pausedSounds = Find(null).FindAll(s => s.isPlaying);
			foreach (var info in pausedSounds) info.audioSource.Pause();
		}

		public static void ResumeAll() {
			if (!paused) return;
			paused = false;
			foreach (var info in pausedSounds) {
				// A sound replaced while paused has a destroyed source, hence the check.
				if (info.audioSource != null) info.audioSource.UnPause();
			}
			pausedSounds.Clear();
		}

		public static void PitchShift(SoundInfo info, string fromNote, string toNote) {
			if (info == null || info.audioSource == null) return;
			// The ratio is 2^(semitones/12), so C4 to G4 is 7 semitones and a pitch of about
			// 1.498. Play resets the pitch to 1.
			info.audioSource.pitch = Mathf.Pow(2f, (Semitones(toNote) - Semitones(fromNote)) / 12f);
		}

		static int Semitones(string note) {
			// Positions in the spaced string give offsets from C: C 0, D 2, E 4, F 5, G 7, A 9, B
			// 11.
			int semitone = "C D EF G A B".IndexOf(char.ToUpper(note[0]));
			int i = 1;
			if (i < note.Length && note[i] == '#') { semitone++; i++; }
			else if (i < note.Length && note[i] == 'b') { semitone--; i++; }
			int octave;
			// The unspaced lookup rejects letters outside A–G that the spaced string would accept;
			// a bad octave also logs and returns 0.
			if ("CDEFGAB".IndexOf(char.ToUpper(note[0])) < 0 || !int.TryParse(note.Substring(i), out octave)) {
				DevPanel.Log("Sounds: Bad note " + note);
				return 0;
			}
			// For example, "A#4" gives 4 × 12 + 10 = 58.
			return octave * 12 + semitone;
		}

		public static void ReportErrors() {
			foreach (var info in sounds.Values) {
				if (info.clip == null) DevPanel.Log("Sounds: Missing clip for " + info.name + " (sounds/" + info.file + ")");
			}
		}

		static List<SoundInfo> Find(string name) {
			var found = new List<SoundInfo>();
			// A null name means every registered sound.
			if (name == null) found.AddRange(sounds.Values);
			else Collect(name, found);
			return found;
		}

		static void Collect(string name, List<SoundInfo> found) {
			Group group;
			SoundInfo info;
			if (groups.TryGetValue(name, out group)) {
				foreach (var member in group.members) Collect(member, found);
			} else if (sounds.TryGetValue(name, out info) && !found.Contains(info)) {
				found.Add(info);
			}
		}

		static void SetMute(string key, bool mute) {
			// An unchanged value returns without saving or sending the event.
			if ((PlayerPrefs.GetInt(key, 0) == 1) == mute) return;
			PlayerPrefs.SetInt(key, mute ? 1 : 0);
			PlayerPrefs.Save();
			foreach (var info in sounds.Values) Apply(info);
			Events.Send("mute_changed");
		}

		static void Apply(SoundInfo info) {
			// Music uses musicVolume unless muted, and effects use full volume or none.
			info.ApplyVolume(info.music ? (musicMute ? 0f : musicVolume) : (audioMute ? 0f : 1f));
		}

		static void SoundsOnUpdate() {
			// While paused, fades freeze because UpdateFade is not called.
			if (paused || holder == null) return;
			float sfx = audioMute ? 0f : 1f;
			float music = musicMute ? 0f : musicVolume;
			foreach (var info in sounds.Values) {
				info.UpdateFade(Time.deltaTime);
				info.ApplyVolume(info.music ? music : sfx);
			}
		}

	}

}
