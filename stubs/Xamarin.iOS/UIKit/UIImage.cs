// Stand-in for Xamarin.iOS UIKit images: UIImage holds the bytes (or nothing, for a drawn image) and a size; UIGraphics contexts draw nothing
// and give a blank image; AsPNG returns the PNG bytes, or a blank PNG of the image's size.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIImage : NSObject
	{
		readonly byte[] bytes;

		internal UIImage(byte[] bytes, CGSize size) { this.bytes = bytes; Size = size; }
		UIImage(byte[] bytes) : this(bytes, ImageSize(bytes)) { }

		public UIImage(string filename) : this(File.ReadAllBytes(filename)) { }

		public CGSize Size { get; }
		public CGImage CGImage => new CGImage(this);

		public static UIImage FromBundle(string name)
		{
			var dir = NSBundle.MainBundle.BundlePath;
			var path = new[] { name, name + ".png", name + "@2x.png", name + ".jpg" }.Select(n => Path.Combine(dir, n)).FirstOrDefault(File.Exists);
			return path == null ? null : new UIImage(File.ReadAllBytes(path));
		}

		public static UIImage FromFile(string filename)
		{
			var path = Path.IsPathRooted(filename) ? filename : Path.Combine(NSBundle.MainBundle.BundlePath, filename);
			return File.Exists(path) ? new UIImage(File.ReadAllBytes(path)) : null;
		}

		public static UIImage LoadFromData(NSData data) => data == null || data.Data.Length == 0 ? null : new UIImage(data.ToArray());

		public UIImage Scale(CGSize newSize) => new UIImage(bytes, newSize);
		public UIImage ImageWithRenderingMode(UIImageRenderingMode renderingMode) => new UIImage(bytes, Size);

		static bool IsPng(byte[] b) => b != null && b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G';
		static bool IsJpeg(byte[] b) => b != null && b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8;

		public NSData AsPNG() => new NSData(IsPng(bytes) ? (byte[])bytes.Clone() : BlankPng((int)(double)Size.Width, (int)(double)Size.Height));

		// A photo's own JPEG bytes; anything else comes back as PNG.
		public NSData AsJPEG() => IsJpeg(bytes) ? new NSData((byte[])bytes.Clone()) : AsPNG();
		public NSData AsJPEG(nfloat compressionQuality) => AsJPEG();

		static CGSize ImageSize(byte[] b)
		{
			if (IsPng(b))
				return new CGSize(BigEndian(b, 16, 4), BigEndian(b, 20, 4));
			if (IsJpeg(b))
				for (int i = 2; i + 9 < b.Length && b[i] == 0xFF;)
				{
					int marker = b[i + 1], len = BigEndian(b, i + 2, 2);
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return new CGSize(BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2));
					i += 2 + len;
				}
			return new CGSize(1, 1);
		}

		static int BigEndian(byte[] b, int at, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = (v << 8) | b[at + i];
			return v;
		}

		// A white PNG of the given size (8-bit greyscale).
		internal static byte[] BlankPng(int width, int height)
		{
			width = Math.Max(1, width);
			height = Math.Max(1, height);
			var raw = new byte[(width + 1) * height];
			for (int y = 0; y < height; y++)
				Array.Fill(raw, (byte)0xFF, y * (width + 1) + 1, width);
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
			var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (var x in body)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			crc ^= 0xFFFFFFFF;
			void U32(uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
			U32((uint)data.Length);
			s.Write(body);
			U32(crc);
		}
	}

	public static class UIGraphics
	{
		[ThreadStatic] static System.Collections.Generic.Stack<(CGContext Context, CGSize Size)> contexts;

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
