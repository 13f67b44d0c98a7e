/*
 * One frame's snapshot of a finger, linked to the previous frame's snapshot of the same finger.
 */
using UnityEngine;

namespace com.draritec.lib {

	public class TouchClone {

		public int fingerID;
		public Vector2 position;
		public Vector2 deltaPosition;
		public Vector2 startPosition;
		public TouchPhase phase;

		internal bool dragging;
		internal bool multitouch;

		public TouchClone(int fingerID, Vector2 position, TouchPhase phase, TouchClone previous) {
			this.fingerID = fingerID;
			this.position = position;
			this.phase = phase;
			startPosition = position;

			// A new touch has zero delta and starts where it is. A continuing one inherits its
			// start position and its drag and multitouch flags, so a gesture keeps its
			// classification once set.
			if (previous == null) return;
			deltaPosition = position - previous.position;
			startPosition = previous.startPosition;
			dragging = previous.dragging;
			multitouch = previous.multitouch;
		}

		/// <summary>
		/// A canceled touch counts as ended.
		/// </summary>
		public bool ended { get { return phase == TouchPhase.Ended || phase == TouchPhase.Canceled; } }
	}

}
