// Stand-in for Unity's art assets: textures, sprites and fonts keep their state and draw nothing (missing art is a
// blank placeholder).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

	/// <summary>Pixels kept in an array (blank, as nothing is drawn); encoded as PNG, and a PNG's size read back.</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }

		public bool Resize(int width, int height)
		{
			this.width = width; this.height = height;
			pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height"); colors.CopyTo(pixels, 0); }
		public void Apply() { }

		/// <summary>Reads the screen: nothing is drawn here, so the pixels read are blank; as Unity, an error outside drawing.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			if (!Engine.Drawing) Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame.");
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = Color.clear;
		}

		public byte[] EncodeToPNG() { return Png.Encode(width, height, pixels); }
		/// <summary>Lossless here: the bytes are a PNG, which LoadImage reads as Unity's reads both.</summary>
		public byte[] EncodeToJPG() { return EncodeToPNG(); }

		/// <summary>Takes the image's size (PNG); its pixels stay blank. False for data that is no PNG.</summary>
		public bool LoadImage(byte[] data)
		{
			if (!Png.ReadSize(data, out int w, out int h)) return false;
			Resize(w, h);
			return true;
		}
	}

	static class Png
	{
		static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
		{
			uint c = (uint)n;
			for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			return c;
		}).ToArray();

		static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		internal static bool ReadSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return w > 0 && h > 0;
		}

		// 8-bit RGBA, rows top first (Unity's pixel rows start at the bottom), filter 0, zlib-compressed.
		internal static byte[] Encode(int w, int h, Color[] pixels)
		{
			var raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color c = pixels[y * w + x];
					foreach (float f in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f));
				}
			}
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
			var png = new MemoryStream();
			png.Write(signature, 0, 8);
			Chunk(png, "IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte[] Be(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

		static void Chunk(Stream s, string type, byte[] body)
		{
			byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in typed) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			s.Write(Be(body.Length), 0, 4);
			s.Write(typed, 0, typed.Length);
			s.Write(Be((int)(crc ^ 0xFFFFFFFFu)), 0, 4);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
	}

	public class Font : Object
	{
	}
}
