/*
 * Reports platform capabilities; its one check is true only on Android.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class Devices {

		public static bool SupportsEveryplay() {
			return Application.platform == RuntimePlatform.Android;
		}
	}

}
