/*
 * Merges touch and left-mouse input into TouchClone snapshots on each update and turns them into
 * press, release, drag, tap, double-tap and multitouch events. fingers indexes this frame's
 * touches by finger id, up to ten, and touches lists them in input order. Init must run once to
 * start processing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using com.draritec.lib.components;

namespace com.draritec.lib {

	public static class Touches {

		public const int MAX_FINGERS = 10;
		const float DOUBLE_TAP_SECONDS = 0.4f;
		const float DOUBLE_TAP_CENTIMETERS = 1f;

		public static float clickCancelDistanceCentimeters = 0.25f;
		public static List<TouchClone> fingers = new List<TouchClone>(new TouchClone[MAX_FINGERS]);
		public static List<TouchClone> touches = new List<TouchClone>();
		public static int touchCount { get { return touches.Count; } }

		static bool initialised = false;
		static bool mouseDown = false;
		static bool usingMouse = false;
		static bool multitouch = false;
		static float lastTapTime = float.MinValue;
		static Vector2 lastTapPosition;

		public static void Init() {
			if (initialised) return;
			initialised = true;
			Events.Listen("events_update", TouchesOnUpdate);
		}

		public static bool isOverUI {
			get {
				if (touches.Count == 0) return false;
				TouchClone touch = touches[0];

				EventSystem eventSystem = EventSystem.current;
				// The event system uses -1 as the mouse pointer id, while touches use their finger
				// id; only the first touch is tested.
				if (eventSystem != null && eventSystem.IsPointerOverGameObject(usingMouse ? -1 : touch.fingerID)) return true;

				foreach (CountsAsUI item in Object.FindObjectsOfType<CountsAsUI>()) {
					RectTransform rect = item.transform as RectTransform;
					if (item.activated && rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, touch.position, null)) return true;
				}
				return false;
			}
		}

		static void TouchesOnUpdate() {
			List<TouchClone> previous = fingers;
			List<TouchClone> now = new List<TouchClone>();
			List<TouchClone> pressed = new List<TouchClone>();

			if (Input.touchCount > 0) {
				usingMouse = false;
				mouseDown = false;
				foreach (Touch touch in Input.touches) Add(now, pressed, previous, touch.fingerId, touch.position, touch.phase);
			} else {
				// GetMouseButtonDown also catches a press and release within one frame, so a fast
				// click still gets a Began frame and then an Ended frame.
				bool down = Input.GetMouseButton(0) || (!mouseDown && Input.GetMouseButtonDown(0));
				// mouseDown keeps the mouse tracked for one frame after release, so Ended is sent.
				if (down || mouseDown) {
					usingMouse = true;
					Vector2 position = Input.mousePosition;
					// The phase is Began on the first down frame and Ended on the first up frame;
					// otherwise it is Moved or Stationary, depending on cursor movement. The mouse
					// always uses finger 0.
					TouchPhase phase = !mouseDown ? TouchPhase.Began : !down ? TouchPhase.Ended : previous[0] != null && previous[0].position != position ? TouchPhase.Moved : TouchPhase.Stationary;
					Add(now, pressed, previous, 0, position, phase);
				}
				mouseDown = down;
			}

			// Rebuilt every frame, so an ended touch appears for exactly one frame.
			fingers = new List<TouchClone>(new TouchClone[MAX_FINGERS]);
			foreach (TouchClone touch in now) fingers[touch.fingerID] = touch;
			touches = now;

			foreach (TouchClone touch in pressed) Events.Send("event_touch_press", touch.position);

			int active = 0;
			foreach (TouchClone touch in now) if (!touch.ended) active++;
			// Two or more live touches mark every current touch as multitouch for the rest of its
			// life, which bars them from dragging and tapping.
			if (active >= 2) {
				foreach (TouchClone touch in now) touch.multitouch = true;
				if (!multitouch) {
					multitouch = true;
					Events.Send("event_start_multitouch");
				}
			}

			foreach (TouchClone touch in now) {
				if (touch.ended || touch.dragging || touch.multitouch) continue;
				// A touch becomes a drag once it moves past clickCancelDistanceCentimeters from
				// its start, about 16 pixels at 160 dpi for 0.25 cm.
				if (ScreenSize.pixelsToCentimeters((touch.position - touch.startPosition).magnitude) <= clickCancelDistanceCentimeters) continue;
				touch.dragging = true;
				Events.Send("event_start_drag", touch.startPosition);
			}

			foreach (TouchClone touch in now) {
				if (!touch.ended) continue;
				Events.Send("event_touch_release", touch.position);

				if (touch.dragging) {
					Events.Send("event_end_drag", touch.position);
				} else if (!touch.multitouch && touch.phase == TouchPhase.Ended) {
					Tapped(touch.position);
				}
			}

			if (multitouch && active < 2) {
				multitouch = false;
				Events.Send("event_end_multitouch");
			}
		}

		static void Add(List<TouchClone> now, List<TouchClone> pressed, List<TouchClone> previous, int fingerID, Vector2 position, TouchPhase phase) {
			// Finger ids outside 0–9 are ignored.
			if (fingerID < 0 || fingerID >= MAX_FINGERS) return;

			TouchClone before = previous[fingerID];
			// An ended snapshot cannot continue, so the same id starting again counts as a new
			// press.
			if (before != null && before.ended) before = null;
			// An end with no live start is dropped.
			if (before == null && (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)) return;

			TouchClone touch = new TouchClone(fingerID, position, phase, before);
			if (before == null) pressed.Add(touch);
			now.Add(touch);
		}

		static void Tapped(Vector2 position) {
			float time = Time.realtimeSinceStartup;
			bool twice = time - lastTapTime <= DOUBLE_TAP_SECONDS && ScreenSize.pixelsToCentimeters((position - lastTapPosition).magnitude) <= DOUBLE_TAP_CENTIMETERS;

			// A double tap resets the timer, so a third quick tap counts as single: taps at 0.0 s
			// and 0.3 s within 1 cm make a double, and one at 0.5 s is a single tap.
			lastTapTime = twice ? float.MinValue : time;
			lastTapPosition = position;
			Events.Send(twice ? "event_double_tap" : "event_tap", position);
		}
	}

}
