/*
 * Converts between centimetres and screen pixels using the reported DPI, or 160 when the platform
 * reports none.
 */
using UnityEngine;

namespace com.draritec.lib {

	public static class ScreenSize {

		const float CM_PER_INCH = 2.54f;
		const float FALLBACK_DPI = 160f;

		static float dpi { get { return Screen.dpi > 0 ? Screen.dpi : FALLBACK_DPI; } }

		public static float centimetersToPixels(float centimeters) {
			// For example, 1 cm at 160 dpi is about 63 pixels.
			return centimeters * dpi / CM_PER_INCH;
		}

		public static float pixelsToCentimeters(float pixels) {
			return pixels * CM_PER_INCH / dpi;
		}
	}

}
