using UnityEngine;
using System;
using com.draritec;

namespace com.draritec.lib {
	/// <summary>
	/// Collection of array helpers
	/// </summary>
	public class Arrays {
		
		/// <summary>
		/// Concatenate 2 arrays
		/// </summary>
		public static T[] Concat<T>(T[] a, T[] b) {
			if (a == null) throw new ArgumentNullException("a");
			if (b == null) throw new ArgumentNullException("b");
			// Either input may be empty; lengths 3 and 2 give five slots, with b starting at index
			// 3.
			var array = new T[a.Length + b.Length];
			Array.Copy(a, 0, array, 0, a.Length);
			Array.Copy(b, 0, array, a.Length, b.Length);
			return array;
		}
		
		/// <summary>
		/// Shuffles an array
		/// </summary>
		public static void Shuffle<T>(T[] array) {
			int n = array.Length;
			// Arrays of length 0 or 1 skip the loop and stay as they are.
			while (n > 1) {
	            // Each pass swaps slot n with a randomly picked earlier slot, filling the array
	            // from the end.
	            int k = Maths.RandomInt(0, --n);
	            T temp = array[n];
				array[n] = array[k];
				array[k] = temp;
			}
		}
		
		/// <summary>
		/// Returns a random element from an array
		/// </summary>
		public static T RandomElement<T>(T[] array) {
			int index = Maths.RandomInt(0, array.Length - 1);
			return array[index];
		}
		
	}
}
