/*
 * Random helpers drawing from one shared System.Random.
 */
using System;

namespace com.draritec.lib {

	public static class Maths {

		static Random random = new Random();

		public static float RandomFloat(float min, float max) {
			return min + (float)random.NextDouble() * (max - min);
		}

		public static int RandomInt(int min, int max) {
			// max is inclusive, so RandomInt(1, 6) yields 1 to 6, because Next excludes its upper
			// bound.
			return random.Next(min, max + 1);
		}

		public static bool RandomChance(float chance) {
			return random.NextDouble() < chance;
		}
	}

}
