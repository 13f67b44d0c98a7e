// Stand-in for UnityEngine's Texture, Texture2D and RenderTexture (pixels on the CPU, real PNG encode/decode).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object {
		internal Texture() { width = 1; height = 1; }

		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		Color[] px;

		public TextureFormat format { get; private set; }

		internal Texture2D() : this(1, 1) {}
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

		/// <summary>
		/// mipChain is ignored, and pixels keep full float precision whatever the format; Unity
		/// stores them in the given format, so an RGBA32 texture rounds each channel to 8 bits.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.format = format;
			Resize(width, height);
		}

		void Resize(int width, int height) {
			this.width = width;
			this.height = height;
			px = new Color[width * height];
			Array.Fill(px, Color.white);
		}

		/// <summary>
		/// Out-of-range coordinates are clamped to the edge here; Unity follows the texture's wrap
		/// mode, which defaults to repeat.
		/// </summary>
		public Color GetPixel(int x, int y) => px[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = c; }
		public Color[] GetPixels() => (Color[])px.Clone();
		/// <summary>
		/// The array replaces the pixels without any length check; Unity rejects an array shorter
		/// than width times height.
		/// </summary>
		public void SetPixels(Color[] colors) { px = (Color[])colors.Clone(); }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) {
			RenderTexture rt = RenderTexture.active;
			// With no active render texture, nothing is read here; Unity then reads from the
			// screen.
			if (rt == null) return;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, rt.Pixel(sx + i, sy + j));
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) {}

		public byte[] EncodeToPNG() => Png.Encode(width, height, Array.ConvertAll(px, c => (Color32)c), format != TextureFormat.RGB24);

		/// <summary>
		/// Only 8-bit, non-interlaced PNGs in grey, grey-alpha, RGB or RGBA decode here; Unity's
		/// LoadImage also accepts JPG data.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false) {
			int w, h;
			Color32[] p = Png.Decode(data, out w, out h);
			if (p == null) return false;
			Resize(w, h);
			px = Array.ConvertAll(p, c => (Color)c);
			return true;
		}
	}

	public class RenderTexture : Texture {
		Color[] px;

		public static RenderTexture active;

		public int depth;
		public int antiAliasing = 1;

		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		Color[] Buffer() {
			if (px == null || px.Length != width * height) px = new Color[width * height];
			return px;
		}

		internal void Fill(Color c) { Array.Fill(Buffer(), c); }
		internal Color Pixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? Buffer()[y * width + x] : Color.clear;
	}

	static class Png {
		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		static uint Crc(byte[] data, int start, int count) {
			if (crcTable == null) {
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					crcTable[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static void BigEndian(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

		static void Chunk(Stream s, string type, byte[] data) {
			byte[] all = new byte[data.Length + 4];
			for (int i = 0; i < 4; i++) all[i] = (byte)type[i];
			data.CopyTo(all, 4);
			BigEndian(s, (uint)data.Length);
			s.Write(all, 0, all.Length);
			BigEndian(s, Crc(all, 0, all.Length));
		}

		public static byte[] Encode(int w, int h, Color32[] px, bool alpha) {
			int ch = alpha ? 4 : 3, i = 0;
			byte[] raw = new byte[(w * ch + 1) * h];
			for (int y = h - 1; y >= 0; y--) {
				raw[i++] = 0;
				for (int x = 0; x < w; x++) {
					Color32 c = px[y * w + x];
					raw[i++] = c.r; raw[i++] = c.g; raw[i++] = c.b;
					if (alpha) raw[i++] = c.a;
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			var hdr = new MemoryStream();
			BigEndian(hdr, (uint)w);
			BigEndian(hdr, (uint)h);
			hdr.Write(new byte[] { 8, (byte)(alpha ? 6 : 2), 0, 0, 0 }, 0, 5);
			var png = new MemoryStream();
			png.Write(signature, 0, 8);
			Chunk(png, "IHDR", hdr.ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public static Color32[] Decode(byte[] d, out int w, out int h) {
			w = h = 0;
			if (d == null || d.Length < 8) return null;
			for (int k = 0; k < 8; k++) if (d[k] != signature[k]) return null;
			int ch = 0, pos = 8;
			var idat = new MemoryStream();
			while (pos + 8 <= d.Length) {
				int len = BigEndian(d, pos);
				string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
				int at = pos + 8;
				if (type == "IHDR") {
					w = BigEndian(d, at);
					h = BigEndian(d, at + 4);
					int colourType = d[at + 9];
					ch = colourType == 0 ? 1 : colourType == 2 ? 3 : colourType == 4 ? 2 : colourType == 6 ? 4 : 0;
					if (d[at + 8] != 8 || d[at + 12] != 0 || ch == 0) return null;
				} else if (type == "IDAT") idat.Write(d, at, len);
				else if (type == "IEND") break;
				pos = at + len + 4;
			}
			if (ch == 0) return null;
			var raw = new MemoryStream();
			idat.Position = 0;
			using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
			byte[] r = raw.ToArray();
			int stride = w * ch;
			if (r.Length < (stride + 1) * h) return null;
			byte[] cur = new byte[stride], prev = new byte[stride];
			Color32[] px = new Color32[w * h];
			for (int y = 0; y < h; y++) {
				int f = r[y * (stride + 1)];
				for (int i = 0; i < stride; i++) {
					int x = r[y * (stride + 1) + 1 + i], a = i >= ch ? cur[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
					if (f == 1) x += a;
					else if (f == 2) x += b;
					else if (f == 3) x += (a + b) / 2;
					else if (f == 4) {
						int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
						x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
					}
					cur[i] = (byte)x;
				}
				for (int x = 0; x < w; x++) {
					int o = x * ch;
					px[(h - 1 - y) * w + x] = ch < 3
						? new Color32(cur[o], cur[o], cur[o], ch == 2 ? cur[o + 1] : (byte)255)
						: new Color32(cur[o], cur[o + 1], cur[o + 2], ch == 4 ? cur[o + 3] : (byte)255);
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return px;
		}
	}
}
