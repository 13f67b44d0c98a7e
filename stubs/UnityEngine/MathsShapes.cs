// Stand-in for UnityEngine's Rect, Ray, Plane and Bounds.
using System;
using System.Globalization;

namespace UnityEngine {

	public struct Rect : IEquatable<Rect> {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 position => new Vector2(x, y);
		public Vector2 size => new Vector2(width, height);
		public Vector2 center => new Vector2(x + width / 2, y + height / 2);
		public float xMin => Math.Min(x, x + width);
		public float yMin => Math.Min(y, y + height);
		public float xMax => Math.Max(x, x + width);
		public float yMax => Math.Max(y, y + height);

		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

		public static bool operator ==(Rect a, Rect b) => a.Equals(b);
		public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

		public bool Equals(Rect o) => x == o.x && y == o.y && width == o.width && height == o.height;
		public override bool Equals(object o) => o is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(x, y, width, height);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}

	public struct Ray {
		Vector3 o, d;

		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }

		public Vector3 origin { get { return o; } set { o = value; } }
		public Vector3 direction { get { return d; } set { d = value.normalized; } }
		public Vector3 GetPoint(float distance) => o + d * distance;
		public override string ToString() => "Origin: " + o + ", Dir: " + d;
	}

	public struct Plane {
		Vector3 n;
		float d;

		public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; d = -Vector3.Dot(n, inPoint); }

		public Vector3 normal => n;
		public float distance => d;

		public bool Raycast(Ray ray, out float enter) {
			float vdot = Vector3.Dot(ray.direction, n), ndot = -Vector3.Dot(ray.origin, n) - d;
			enter = 0;
			if (Mathf.Approximately(vdot, 0)) return false;
			enter = ndot / vdot;
			return enter > 0;
		}
	}

	public struct Bounds {
		Vector3 c, e;

		public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }

		public Vector3 center { get { return c; } set { c = value; } }
		public Vector3 extents { get { return e; } set { e = value; } }
		public Vector3 size { get { return e * 2; } set { e = value * 0.5f; } }
		public Vector3 min => c - e;
		public Vector3 max => c + e;

		public void SetMinMax(Vector3 min, Vector3 max) { e = (max - min) * 0.5f; c = min + e; }
		public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
		public override string ToString() => "Center: " + c + ", Extents: " + e;
	}
}
