/*
 * Adds extension methods on GameObject that forward every call to the GameObjects helper class, so
 * a hierarchy can be searched, listed, relayered, emptied or named from the object itself. The
 * class holds no state, and the shorter overloads fill in default arguments before delegating. The
 * Find methods pass the GameObject itself, while the Children, AllChildren, DestroyAllChildren and
 * Path methods pass its transform.
 */
using System.Collections.Generic;
using UnityEngine;

// Extension methods on a GameObject. So now instead of GameObjects.FindNested(gameObject, "MyName") I can just
// call: gameObject.FindChild("MyName")
namespace com.draritec.lib {
	public static class ExtendGameObject
	{
		/// <summary>
		/// With no flags, silent is passed as false, and FindNested is called with three arguments
		/// instead of the four used by the overloads below.
		/// </summary>
		public static GameObject FindChild(this GameObject startFrom, string named) {
			return GameObjects.FindNested(startFrom, named, false);
		}

		/// <summary>
		/// Pattern matching is off here; use the four-argument overload to turn it on.
		/// </summary>
		public static GameObject FindChild(this GameObject startFrom, string named, bool silent) {
			return GameObjects.FindNested(startFrom, named, silent, false);
		}

		public static GameObject FindChild(this GameObject startFrom, string named, bool silent, bool patternMatch) {
			return GameObjects.FindNested(startFrom, named, silent, patternMatch);
		}

		public static GameObject FindInImmediateChildren(this GameObject startFrom, string named) {
			return GameObjects.FindInImmediateChildren(startFrom, named, false);
		}

		public static GameObject FindInImmediateChildren(this GameObject startFrom, string named, bool silent) {
			return GameObjects.FindInImmediateChildren(startFrom, named, silent);
		}

		public static GameObject FindInParents(this GameObject startFrom, string named) {
			return GameObjects.FindInParents(startFrom, named, false);
		}
		public static GameObject FindInParents(this GameObject startFrom, string named, bool silent) {
			return GameObjects.FindInParents(startFrom, named, silent);
		}

		/// <summary>
		/// The no-argument overload hands string.Empty to FindChildren in the slot where the other
		/// overload passes nameStartsWith.
		/// </summary>
		public static List<GameObject> Children(this GameObject gameobject) {
			return GameObjects.FindChildren(gameobject.transform, string.Empty);
		}

		public static List<GameObject> Children(this GameObject gameobject, string nameStartsWith) {
			return GameObjects.FindChildren(gameobject.transform, nameStartsWith);
		}

		/// <summary>
		/// Goes to FindAllChildren, a separate helper from the FindChildren used by Children.
		/// </summary>
		public static List<GameObject> AllChildren(this GameObject gameobject) {
			return GameObjects.FindAllChildren(gameobject.transform);
		}

		public static void SetLayer(this GameObject go, string layerName) {
			// LayerMask.NameToLayer returns -1 for a layer name that does not exist, and that -1
			// is passed on to SetLayer unchanged.
			GameObjects.SetLayer(go, LayerMask.NameToLayer(layerName));
		}

		public static void SetLayer(this GameObject go, int layerNumber) {
			GameObjects.SetLayer(go, layerNumber);
		}

		/// <summary>
		/// As with Children, string.Empty fills the nameStartsWith slot.
		/// </summary>
		public static void DestroyAllChildren(this GameObject gameobject) {
			GameObjects.DestroyAllChildren(gameobject.transform, string.Empty);
		}

		public static void DestroyAllChildren(this GameObject gameobject, string nameStartsWith) {
			GameObjects.DestroyAllChildren(gameobject.transform, nameStartsWith);
		}

		public static string Path(this GameObject gameObject) {
			return GameObjects.FullPath(gameObject.transform);
		}
	}
} // com.draritec.lib
