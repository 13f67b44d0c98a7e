/*
 * Registry of levels in registration order, where idx is the position in all. Register loads saved
 * state for new ids. SaveToPlayerPrefs unlocks levels ahead of each completed one, then writes
 * every level, flushes and broadcasts a progress event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.draritec.lib {

	public static class Levels {

		public static List<Level> all = new List<Level>();
		public static string savePrefix = "levels_";
		public static int version = 0;
		public static int defaultUnlockAhead = -1;

		public static void Init(int version) {
			Levels.version = version;
			all = new List<Level>();
		}

		public static Level Register(string id) {
			Level level = Find(id);
			// A duplicate id returns the existing level unchanged.
			if (level != null) {
				DevPanel.Log("Levels.Register: Already registered: " + id);
				return level;
			}

			level = new Level();
			level.id = id;
			level.idx = all.Count;
			level.unlockAhead = defaultUnlockAhead;
			all.Add(level);
			level.LoadFromPlayerPrefs();
			return level;
		}

		public static Level Find(string id) {
			foreach (Level level in all) {
				if (level.id == id) return level;
			}
			return null;
		}

		public static Level Next(Level level) {
			if (level == null || level.idx + 1 >= all.Count) return null;
			return all[level.idx + 1];
		}

		public static Level Prev(Level level) {
			if (level == null || level.idx <= 0) return null;
			return all[level.idx - 1];
		}

		public static void SaveToPlayerPrefs() {
			foreach (Level level in all) {
				if (level.completed) UnlockAhead(level);
			}
			foreach (Level level in all) level.SaveToPlayerPrefs(false);
			PlayerPrefs.Save();
			Events.Send("levels_progress_changed");
		}

		static void UnlockAhead(Level level) {
			// A negative unlockAhead unlocks every later level. Otherwise it unlocks that many
			// following levels, capped at the last: with idx 2, unlockAhead 1 and ten levels, only
			// index 3 is unlocked.
			int last = level.unlockAhead < 0 ? all.Count - 1 : Mathf.Min(all.Count - 1, level.idx + level.unlockAhead);
			for (int i = level.idx + 1; i <= last; i++) {
				if (all[i].locked) all[i].locked = false;
			}
		}
	}

}
