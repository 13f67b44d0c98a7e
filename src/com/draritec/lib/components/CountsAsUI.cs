/*
 * Marker component carrying only a public activated flag, false by default.
 */
using UnityEngine;

namespace com.draritec.lib.components {

	public class CountsAsUI : MonoBehaviour {
		public bool activated = false;
	}

}
