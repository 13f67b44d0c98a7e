// Stand-in for UnityEngine's Quaternion and Matrix4x4.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine {

	public struct Quaternion : IEquatable<Quaternion> {
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public Vector3 eulerAngles {
			get {
				float m12 = 2 * (y * z - w * x), sx = Mathf.Clamp(-m12, -1, 1);
				Vector3 e = new Vector3(MathF.Asin(sx), 0, 0);
				if (MathF.Abs(sx) < 0.99999f) {
					e.y = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
					e.z = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				} else e.y = MathF.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
				e *= Mathf.Rad2Deg;
				return new Vector3(Mathf.Repeat(e.x, 360), Mathf.Repeat(e.y, 360), Mathf.Repeat(e.z, 360));
			}
			set { this = Euler(value); }
		}

		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			axis = axis.normalized;
			float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		/// <summary>
		/// A zero forward gives identity without any message here; Unity also returns identity but
		/// logs that the viewing vector is zero.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			Vector3 f = forward.normalized;
			if (f == Vector3.zero) return identity;
			Vector3 r = Vector3.Cross(up, f).normalized;
			if (r == Vector3.zero) r = Vector3.Cross(MathF.Abs(f.y) < 0.9f ? Vector3.up : Vector3.forward, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			float t = r.x + u.y + f.z, s;
			if (t > 0) {
				s = MathF.Sqrt(t + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			if (r.x > u.y && r.x > f.z) {
				s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z) {
				s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
			return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
		}

		public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
			Vector3 axis = Vector3.Cross(from, to);
			float angle = Vector3.Angle(from, to);
			if (axis.sqrMagnitude > 1e-12f) return AngleAxis(angle, axis);
			if (angle < 90) return identity;
			axis = Vector3.Cross(from, Vector3.right);
			return AngleAxis(180, axis.sqrMagnitude > 1e-12f ? axis : Vector3.Cross(from, Vector3.up));
		}

		public static Quaternion Inverse(Quaternion q) {
			float n = Dot(q, q);
			return n < Mathf.Epsilon ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			Quaternion q = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
			float m = MathF.Sqrt(Dot(q, q));
			return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float d = Dot(a, b);
			if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
			if (d > 0.9995f) return Lerp(a, b, t);
			float th = MathF.Acos(d), s = MathF.Sin(th), wa = MathF.Sin((1 - t) * th) / s, wb = MathF.Sin(t * th) / s;
			return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
		}

		public static Quaternion operator *(Quaternion l, Quaternion r) => new Quaternion(
			l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
			l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
			l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
			l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z), t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

		public bool Equals(Quaternion o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
	}

	[InlineArray(16)]
	struct Floats16 {
		float f;
	}

	public struct Matrix4x4 {
		Floats16 m;

		public float this[int row, int col] {
			get { return m[row + col * 4]; }
			set { m[row + col * 4] = value; }
		}

		public static Matrix4x4 identity { get { Matrix4x4 r = new Matrix4x4(); for (int i = 0; i < 4; i++) r[i, i] = 1; return r; } }

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			Matrix4x4 r = identity;
			Vector3[] axes = { q * Vector3.right * s.x, q * Vector3.up * s.y, q * Vector3.forward * s.z, pos };
			for (int c = 0; c < 4; c++) { r[0, c] = axes[c].x; r[1, c] = axes[c].y; r[2, c] = axes[c].z; }
			return r;
		}

		public Matrix4x4 inverse {
			get {
				Matrix4x4 a = this, b = identity;
				for (int c = 0; c < 4; c++) {
					int p = c;
					for (int r = c + 1; r < 4; r++) if (MathF.Abs(a[r, c]) > MathF.Abs(a[p, c])) p = r;
					if (MathF.Abs(a[p, c]) < 1e-12f) return new Matrix4x4();
					for (int k = 0; k < 4; k++) {
						(a[c, k], a[p, k]) = (a[p, k], a[c, k]);
						(b[c, k], b[p, k]) = (b[p, k], b[c, k]);
					}
					float d = a[c, c];
					for (int k = 0; k < 4; k++) { a[c, k] /= d; b[c, k] /= d; }
					for (int r = 0; r < 4; r++) {
						float f = r == c ? 0 : a[r, c];
						for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; b[r, k] -= f * b[c, k]; }
					}
				}
				return b;
			}
		}

		float Row(int r, Vector3 v, float w) => this[r, 0] * v.x + this[r, 1] * v.y + this[r, 2] * v.z + this[r, 3] * w;

		public Vector3 MultiplyPoint(Vector3 v) => MultiplyPoint3x4(v) / Row(3, v, 1);
		public Vector3 MultiplyPoint3x4(Vector3 v) => new Vector3(Row(0, v, 1), Row(1, v, 1), Row(2, v, 1));
		public Vector3 MultiplyVector(Vector3 v) => new Vector3(Row(0, v, 0), Row(1, v, 0), Row(2, v, 0));

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					for (int k = 0; k < 4; k++) m[r, c] += a[r, k] * b[k, c];
			return m;
		}
	}
}
