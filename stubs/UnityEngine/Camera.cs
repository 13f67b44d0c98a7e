// Stand-in for UnityEngine's Camera (headless: real projection on the Screen, Render clears to backgroundColor).
using System;

namespace UnityEngine {

	public class Camera : Behaviour {

		public float fieldOfView = 60;
		public bool orthographic;
		public float orthographicSize = 5;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;
		public Color backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0.0196078438f);
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		float fixedAspect;

		/// <summary>
		/// Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this falls
		/// back to the object named Main Camera. Engine.Find creates that object if it is missing,
		/// and this then tags it and adds a Camera if it has none.
		/// </summary>
		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
				GameObject go = GameObject.Find("Main Camera");
				if (go == null) return null;
				go.tag = "MainCamera";
				Camera cam = go.GetComponent<Camera>();
				return cam != null ? cam : go.AddComponent<Camera>();
			}
		}

		int targetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int targetHeight => targetTexture != null ? targetTexture.height : Screen.height;

		public Rect pixelRect => new Rect(rect.x * targetWidth, rect.y * targetHeight, rect.width * targetWidth, rect.height * targetHeight);

		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;

		public float aspect {
			get { return fixedAspect > 0 ? fixedAspect : pixelRect.width / pixelRect.height; }
			set { fixedAspect = value; }
		}

		Vector2 HalfSize(float z) {
			float h = orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 half = HalfSize(l.z);
			return new Vector3((l.x / half.x + 1) / 2, (l.y / half.y + 1) / 2, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v) {
			Vector2 half = HalfSize(v.z);
			Vector3 l = new Vector3((v.x * 2 - 1) * half.x, (v.y * 2 - 1) * half.y, v.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 ViewportToScreenPoint(Vector3 v) {
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 s) {
			Rect r = pixelRect;
			return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
		public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));

		public Ray ViewportPointToRay(Vector3 v) {
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(near, orthographic ? transform.forward : near - transform.position);
		}

		/// <summary>
		/// Unity renders the scene's objects; here Render only clears targetTexture to
		/// backgroundColor and draws nothing, and does nothing at all when there is no
		/// targetTexture.
		/// </summary>
		public void Render() {
			if (targetTexture != null) targetTexture.Fill(backgroundColor);
		}
	}
}
