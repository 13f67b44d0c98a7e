/*
 * Buzz only writes the requested duration to the Unity log.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class Native {

		public static void Buzz(int milliseconds) {
			Debug.Log("Native.Buzz: " + milliseconds + " ms");
		}
	}

}
