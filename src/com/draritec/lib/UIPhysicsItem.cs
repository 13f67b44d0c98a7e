/*
 * A plain pair of GameObject references with no behaviour of its own.
 */
using UnityEngine;

namespace com.draritec.lib {

	public class UIPhysicsItem {
		public GameObject uiItem;
		public GameObject physicsItem;
	}

}
