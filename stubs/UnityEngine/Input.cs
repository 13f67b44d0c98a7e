// Stand-in for UnityEngine's Input, Touch, KeyCode, Time and Screen: state the host sets through Engine, game time in frames of 1/60 s.

namespace UnityEngine {

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Backspace = 8, Escape = 27, C = 99, Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304 }

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input {

		public static Vector3 mousePosition { get { return Engine.mouse; } }
		public static Vector3 acceleration { get { return Engine.acceleration; } }
		public static Touch[] touches { get { return (Touch[])Engine.touches.Clone(); } }
		public static int touchCount { get { return Engine.touches.Length; } }

		/// <summary>
		/// Only button 0 can read as held here, whereas Unity also reports the right and middle
		/// buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && Engine.mouseDown; }

		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && Engine.mouseFrame == Engine.frame; }

		public static bool GetKey(KeyCode key) { return Engine.keys.Contains(key); }

		public static bool GetKeyDown(KeyCode key) {
			int at;
			return GetKey(key) && Engine.keyFrames.TryGetValue(key, out at) && at == Engine.frame;
		}
	}

	/// <summary>
	/// Every frame counts as exactly 1/60 s here, whereas Unity measures the real length of each
	/// frame.
	/// </summary>
	public static class Time {
		public static float deltaTime { get { return 1f / 60; } }
		public static float fixedDeltaTime { get { return 1f / 60; } }
		public static float time { get { return Engine.frame / 60f; } }
		public static float realtimeSinceStartup { get { return time; } }
	}

	public static class Screen {
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 160; } }
	}

}
