// Stand-in for UnityEngine's Resources and TextAsset: files in Resources/ beside the assemblies; a prefab is a plain-text list of its layer and components (a component line may set Vector3 fields: BoxCollider size 1,0.25,1, or put it on a child: anim/AnimationHelper).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {

	public class TextAsset : Object {

		public TextAsset() : this("") {}

		public TextAsset(string text) { this.text = text; }

		public string text { get; private set; }
	}

	public static class Resources {

		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) {
			Object o;
			if (cache.TryGetValue(path, out o)) return o;
			string f = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string text = File.Exists(f + ".json") ? f + ".json" : File.Exists(f + ".txt") ? f + ".txt" : null;
			if (text != null) o = new TextAsset(File.ReadAllText(text));
			else o = cache[path] = Engine.Prefab(File.Exists(f + ".prefab") ? File.ReadAllLines(f + ".prefab") : new string[0]);
			o.name = Path.GetFileName(path);
			return o;
		}

		public static T Load<T>(string path) where T : Object {
			Object o;
			string key = typeof(T).Name + ":" + path;
			if (!cache.TryGetValue(key, out o)) o = Load(path) as T ?? (cache[key] = Engine.Blank(typeof(T), Path.GetFileName(path)));
			return (T)o;
		}

		public static void UnloadAsset(Object assetToUnload) {}

		public static void UnloadUnusedAssets() {}
	}

}
