/*
 * Announces an impending scene change through Events, then loads the named scene.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class Transition {

		public static void To(string sceneName) {
			Events.Send("transition_pre_scene_change");
			Application.LoadLevel(sceneName);
		}
	}

}
