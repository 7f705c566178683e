// Stand-in helper shared by the SignaturePad and ZXing.Mobile stand-ins: writes a black-and-white picture as an 8-bit greyscale PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ThirdParty
{
	internal static class Png
	{
		// black[x, y] true paints the pixel black; the rest is white.
		internal static byte[] Write(bool[,] black)
		{
			int width = black.GetLength(0), height = black.GetLength(1);
			var raw = new byte[(width + 1) * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					raw[y * (width + 1) + 1 + x] = black[x, y] ? (byte)0 : (byte)0xFF;
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			Chunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width, (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 0, 0, 0, 0 });
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (var b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			U32(s, (uint)data.Length);
			s.Write(body);
			U32(s, ~crc);
		}

		static void U32(Stream s, uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
	}
}
