// Stand-in for UnityEngine's Color, Color32 and Gradient.
using System;
using System.Globalization;

namespace UnityEngine {

	public struct Color : IEquatable<Color> {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) {}

		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public static Color blue => new Color(0, 0, 1, 1);
		public static Color clear => new Color(0, 0, 0, 0);

		public static Color Lerp(Color x, Color y, float t) {
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		public static bool operator ==(Color x, Color y) {
			float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
		}

		public static bool operator !=(Color x, Color y) => !(x == y);

		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public struct Color32 {
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte B(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255);

		public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public struct GradientColorKey {
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey {
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient {
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) {
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		/// <summary>
		/// Keys are always blended linearly here; Unity's Gradient also has a fixed mode that steps
		/// from key to key, and this stub has no mode setting.
		/// </summary>
		public Color Evaluate(float time) {
			Color c = Sample(Array.ConvertAll(colorKeys, k => (k.time, k.color)), time);
			c.a = Sample(Array.ConvertAll(alphaKeys, k => (k.time, new Color(k.alpha, 0, 0))), time).r;
			return c;
		}

		static Color Sample((float time, Color value)[] keys, float t) {
			if (keys.Length == 0) return Color.white;
			Array.Sort(keys, (p, q) => p.time.CompareTo(q.time));
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time) return Color.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / Math.Max(keys[i].time - keys[i - 1].time, 1e-6f));
			return keys[keys.Length - 1].value;
		}
	}
}
