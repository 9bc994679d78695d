// Stands in for Unity's images (Texture, Texture2D, Sprite): a pixel buffer that a screen grab fills and EncodeToPNG writes out as a PNG file image.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		// RGBA, 4 bytes a pixel, bottom row first as in Unity.
		private readonly byte[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[Math.Max(0, width) * Math.Max(0, height) * 4];
		}

		// The stand-in has no frame buffer: the screen it reads is black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width;
			int h = (int)source.height;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int px = destX + x;
					int py = destY + y;
					if (px < 0 || py < 0 || px >= width || py >= height)
					{
						continue;
					}
					int i = (py * width + px) * 4;
					pixels[i] = 0;
					pixels[i + 1] = 0;
					pixels[i + 2] = 0;
					pixels[i + 3] = 255;
				}
			}
		}

		/// <summary>
		/// Unity uploads the pixels to the GPU here; this does nothing, as the pixels only live in
		/// the byte buffer.
		/// </summary>
		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				raw.Write(pixels, y * width * 4, width * 4);
			}
			var idat = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			PutInt(ihdr, 0, width);
			PutInt(ihdr, 4, height);
			ihdr[8] = 8;	// bit depth
			ihdr[9] = 6;	// RGBA
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", idat.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			PutInt(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			PutInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		private static uint Crc(byte[] b, int off, int len, uint crc)
		{
			for (int i = off; i < off + len; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			return crc;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// Unity keeps rect and pivot as the sprite's rect and pivot; here both are dropped and
			// only the texture is kept.
			var sprite = new Sprite();
			sprite.texture = texture;
			return sprite;
		}
	}
}
