/*
 * Holds fixed build identifiers and tests whether a Resources path loads to a non-null asset.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class Build {

		public const string bundleID = "com.aardman.puzzleputt";
		public const string version = "1.0.0";
		public const string majorMinorRevision = "1.0.0";
		public const string datetime = "2016-01-01 00:00";
		public const string developerID = "draritec";

		public static bool ResourceExists(string path) {
			// The test loads the asset itself to check it.
			return Resources.Load(path) != null;
		}
	}

}
