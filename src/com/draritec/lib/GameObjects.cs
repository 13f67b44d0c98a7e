/*
 * Hierarchy search and cleanup helpers. Lookups return null when nothing matches and log through
 * the dev panel unless silent. FindNested searches breadth-first below a start object for the
 * first path segment, or for a regex, then resolves the rest as a relative path.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace com.draritec.lib {

	public static class GameObjects {

		public static GameObject FindAnywhere(string named) {
			GameObject found = GameObject.Find(named);
			if (found == null) DevPanel.Log("GameObjects.FindAnywhere: Not found: " + named);
			return found;
		}

		public static GameObject FindNested(GameObject startFrom, string named, bool silent, bool patternMatch = false) {
			if (startFrom == null || string.IsNullOrEmpty(named)) {
				if (!silent) DevPanel.Log("GameObjects.FindNested: Nothing to search for " + named);
				return null;
			}

			// With patternMatch the whole name is a regex and slashes are not split.
			int slash = patternMatch ? -1 : named.IndexOf('/');
			string first = slash < 0 ? named : named.Substring(0, slash);
			Transform found = null;

			Queue<Transform> queue = new Queue<Transform>();
			queue.Enqueue(startFrom.transform);
			while (found == null && queue.Count > 0) {
				Transform parent = queue.Dequeue();
				// All children of one level are checked before any grandchild, and a match ends
				// the search without queuing the rest.
				for (int i = 0; i < parent.childCount; i++) {
					Transform child = parent.GetChild(i);
					if (patternMatch ? Regex.IsMatch(child.name, first) : child.name == first) {
						found = child;
						break;
					}
					queue.Enqueue(child);
				}
			}

			// For "Panel/Ok", the shallowest Panel is found first and "Ok" is then resolved under
			// it; other Panels are not tried.
			if (found != null && slash >= 0) found = found.Find(named.Substring(slash + 1));
			// As a fallback, the whole path is tried directly under startFrom.
			if (found == null && !patternMatch) found = startFrom.transform.Find(named);

			if (found == null) {
				if (!silent) DevPanel.Log("GameObjects.FindNested: " + named + " not found in " + FullPath(startFrom.transform));
				return null;
			}
			return found.gameObject;
		}

		public static GameObject FindInImmediateChildren(GameObject startFrom, string named, bool silent) {
			if (startFrom != null) {
				// An empty prefix matches every name, so this walks all direct children.
				foreach (GameObject child in FindChildren(startFrom.transform, string.Empty)) {
					if (child.name == named) return child;
				}
			}
			if (!silent) DevPanel.Log("GameObjects.FindInImmediateChildren: Not found: " + named);
			return null;
		}

		public static GameObject FindInParents(GameObject startFrom, string named, bool silent) {
			// The search starts at the parent, so startFrom itself never matches.
			for (Transform t = startFrom == null ? null : startFrom.transform.parent; t != null; t = t.parent) {
				if (t.name == named) return t.gameObject;
			}
			if (!silent) DevPanel.Log("GameObjects.FindInParents: Not found: " + named);
			return null;
		}

		public static List<GameObject> FindChildren(Transform parent, string nameStartsWith) {
			List<GameObject> children = new List<GameObject>();
			for (int i = 0; i < parent.childCount; i++) {
				Transform child = parent.GetChild(i);
				if (child.name.StartsWith(nameStartsWith)) children.Add(child.gameObject);
			}
			return children;
		}

		public static List<GameObject> FindAllChildren(Transform parent) {
			List<GameObject> all = new List<GameObject>();
			for (int i = 0; i < parent.childCount; i++) {
				Transform child = parent.GetChild(i);
				all.Add(child.gameObject);
				// Pre-order: each child is followed by all of its descendants.
				all.AddRange(FindAllChildren(child));
			}
			return all;
		}

		public static void SetLayer(GameObject go, int layer) {
			go.layer = layer;
			for (int i = 0; i < go.transform.childCount; i++) {
				SetLayer(go.transform.GetChild(i).gameObject, layer);
			}
		}

		public static void DestroyAllChildren(Transform parent, string nameStartsWith) {
			foreach (GameObject child in FindChildren(parent, nameStartsWith)) {
				// Destroy takes effect at the end of the frame; unparenting first removes the
				// child from the parent's count at once.
				child.transform.SetParent(null);
				Object.Destroy(child);
			}
		}

		public static string FullPath(Transform t) {
			string path = t.name;
			// Builds the path root first, such as Canvas/Menu/Play.
			for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
			return path;
		}
	}

}
