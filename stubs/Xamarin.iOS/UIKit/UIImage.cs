// Stand-in for Xamarin.iOS UIKit images: UIImage holds the bytes (or nothing, for a drawn image) and a size; UIGraphics contexts draw nothing
// and give a blank image; AsPNG returns the PNG bytes, or a blank PNG of the image's size.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CoreGraphics;
using Foundation;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ThirdParty")]

namespace UIKit
{
	public class UIImage : NSObject
	{
		readonly byte[] bytes;

		internal UIImage(byte[] bytes, CGSize size) { this.bytes = bytes; Size = size; }
		UIImage(byte[] bytes) : this(bytes, ImageSize(bytes)) { }

		public CGSize Size { get; }
		public CGImage CGImage => new CGImage(this);

		public static UIImage FromBundle(string name)
		{
			var dir = NSBundle.MainBundle.BundlePath;
			var path = new[] { name, name + ".png", name + "@2x.png", name + ".jpg" }.Select(n => Path.Combine(dir, n)).FirstOrDefault(File.Exists);
			return path == null ? null : new UIImage(File.ReadAllBytes(path));
		}

		/// <summary>
		/// Bytes that are neither PNG nor JPEG still give an image here, of size 1 by 1, whereas
		/// UIKit gives null for data it cannot decode.
		/// </summary>
		public static UIImage LoadFromData(NSData data) => data == null || data.Data.Length == 0 ? null : new UIImage(data.ToArray());

		/// <summary>
		/// Only Size changes and the bytes stay, so AsPNG of a scaled PNG returns the original
		/// picture, while UIKit redraws the image at the new size.
		/// </summary>
		public UIImage Scale(CGSize newSize) => new UIImage(bytes, newSize);
		public UIImage ImageWithRenderingMode(UIImageRenderingMode renderingMode) => new UIImage(bytes, Size);

		static bool IsPng(byte[] b) => b != null && b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G';
		static bool IsJpeg(byte[] b) => b != null && b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8;

		public NSData AsPNG() => new NSData(IsPng(bytes) ? (byte[])bytes.Clone()
			: Png.Write(new bool[Math.Max(1, (int)Size.Width), Math.Max(1, (int)Size.Height)]));

		static CGSize ImageSize(byte[] b)
		{
			if (IsPng(b))
				return new CGSize(BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)));
			if (IsJpeg(b))
				for (int i = 2; i + 9 < b.Length && b[i] == 0xFF;)
				{
					int marker = b[i + 1], len = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 2));
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return new CGSize(BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 7)), BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(i + 5)));
					i += 2 + len;
				}
			return new CGSize(1, 1);
		}
	}

	// Writes a black-and-white picture as an 8-bit greyscale PNG (also for the SignaturePad and ZXing.Mobile stand-ins).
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
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var chunk = new byte[12 + data.Length];
			BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			data.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			foreach (var b in chunk.AsSpan(4, 4 + data.Length))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), ~crc);
			s.Write(chunk);
		}
	}

	public static class UIGraphics
	{
		[ThreadStatic] static System.Collections.Generic.Stack<(CGContext Context, CGSize Size)> contexts;

		/// <summary>
		/// opaque and scale are ignored, so AsPNG gives Size in pixels, whereas UIKit's bitmap is
		/// Size times the scale.
		/// </summary>
		public static void BeginImageContextWithOptions(CGSize size, bool opaque, nfloat scale) =>
			(contexts ??= new System.Collections.Generic.Stack<(CGContext, CGSize)>()).Push((new CGContext(), size));

		public static CGContext GetCurrentContext() => contexts != null && contexts.Count > 0 ? contexts.Peek().Context : null;

		public static UIImage GetImageFromCurrentImageContext() => contexts != null && contexts.Count > 0 ? new UIImage(null, contexts.Peek().Size) : null;

		public static void EndImageContext()
		{
			if (contexts != null && contexts.Count > 0) contexts.Pop();
		}
	}
}
