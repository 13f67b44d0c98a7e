/*
 * Keeps the player's own levels, storing their ids as one '|'-separated string in PlayerPrefs.
 * Init registers each stored id and loads its title and version, and Create registers a new level.
 * Refresh rebuilds all from every level flagged UserGenerated and writes the id list back; Create
 * itself writes no list.
 */
using System.Collections.Generic;
using com.draritec.lib;
using UnityEngine;

public static class UserLevels {
	
	public static List<Level> all = new List<Level>();
	
	public static void Init() {
		var levelList = PlayerPrefs.GetString("UserLevelIDs", string.Empty);
		var levelIDs = levelList.Split(new char[]{'|'});
		foreach (var levelID in levelIDs) {
			// Skips empty entries, which come from an empty stored string or from doubled
			// separators.
			if (string.IsNullOrEmpty(levelID)) continue;
			var level = Levels.Register(levelID).SetMeta("Course","UserGenerated");
			level.SetMeta("UserGenerated",true);
			level.GetPersistent("Par",100);
			level.title = level.GetPersistent("UserTitle","My Level");
			var version = level.GetPersistent("Version", 0);
			// Only the stored version number is raised to the current one.
			if (version != Levels.version) {
				DevPanel.Log("Upgrading " + level.id + " from " + version + " to " + Levels.version);
				level.SetPersistent("Version", Levels.version);
			}
		}
		
		Refresh();
	}
	
	public static Level Create(string id, string title) {
		var level = Levels.Register(id).SetMeta("Course","UserGenerated");
		level.title = title;
		level.SetMeta("UserGenerated",true);
		level.SetPersistent("UserTitle", title);
		level.SetPersistent("Par", 0);
		level.SetPersistent("Version", Levels.version);
		return level;
	}
	
	public static void Refresh() {
		var idList = string.Empty;
		var divider = string.Empty;
		all.Clear();
		foreach (var level in Levels.all) {
			if (!level.GetMeta<bool>("UserGenerated")) continue;
			// The divider is empty for the first id, so levels a and b are stored as "a|b".
			idList = idList + divider + level.id;
			divider = "|";
			all.Add(level);
		}
		PlayerPrefs.SetString("UserLevelIDs", idList);
		PlayerPrefs.Save();
	}
}
