/*
 * Returns text for a key from a JSON strings table read from Resources on first lookup, or else
 * the given default, then replaces each registered {name} placeholder with its value. Replacements
 * apply at lookup time, so setting one affects only later lookups.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace com.draritec.lib {

	public static class Translator {

		static JSONClass strings;
		static Dictionary<string,string> autoReplacements = new Dictionary<string,string>();

		public static string Str(string key) {
			return Str(key, key);
		}

		public static string Str(string key, string defaultText) {
			if (strings == null) Load();

			string text = key != null && strings.HasKey(key) ? strings[key].Value : defaultText;
			if (text == null) return null;

			foreach (KeyValuePair<string,string> replacement in autoReplacements) {
				text = text.Replace("{" + replacement.Key + "}", replacement.Value);
			}
			return text;
		}

		public static void SetAutoReplacement(string name, string value) {
			autoReplacements[name] = value;
		}

		static void Load() {
			TextAsset table = Resources.Load("strings") as TextAsset;
			if (table == null) {
				DevPanel.Log("Translator: No strings table in Resources");
				// Keeping an empty table means a missing file is logged once, not on every lookup.
				strings = new JSONClass();
				return;
			}
			strings = JSON.Parse(table.text).AsObject;
		}
	}

}
