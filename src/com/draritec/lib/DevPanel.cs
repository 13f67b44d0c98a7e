/*
 * Minimal developer hooks. Log forwards to the Unity console, the width fraction is clamped to
 * 0–1, and the cheat commands log and broadcast an event.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class DevPanel {

		public static bool showOnHoldingSettingsButton = true;
		public static float widthFraction = 0.5f;

		public static void Log(string message) {
			Debug.Log(message);
		}

		public static void SetWidthFraction(float fraction) {
			widthFraction = Mathf.Clamp01(fraction);
		}

		public static void GodMode() {
			Log("DevPanel: God mode");
			Events.Send("devpanel_god_mode");
		}

		public static void UnlockAll() {
			Log("DevPanel: Unlock all");
			Events.Send("devpanel_unlock_all");
		}
	}

}
