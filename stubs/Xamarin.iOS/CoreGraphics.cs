// Stand-in for Xamarin.iOS CoreGraphics: plain geometry structs, colours, images and a drawing context whose calls do nothing.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
		public override string ToString() => "{" + X + ", " + Y + "}";
	}

	public struct CGSize
	{
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public static readonly CGSize Empty = new CGSize();
		public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize(float width, float height) { Width = width; Height = height; }
		public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
		public override string ToString() => "{" + Width + ", " + Height + "}";
	}

	public struct CGRect
	{
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public static readonly CGRect Empty = new CGRect();

		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect(float x, float y, float width, float height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

		public CGPoint Location { get => new CGPoint(X, Y); set { X = value.X; Y = value.Y; } }
		public CGSize Size { get => new CGSize(Width, Height); set { Width = value.Width; Height = value.Height; } }
		public nfloat Top => Y;
		public nfloat Bottom => Y + Height;
		public nfloat Right => X + Width;
		/// <summary>
		/// Edges are compared as given, whereas CGRectContainsRect first standardizes rects with
		/// negative width or height.
		/// </summary>
		public bool Contains(CGRect r) => r.X >= X && r.Y >= Y && r.Right <= Right && r.Bottom <= Bottom;

		public static implicit operator CGRect(RectangleF r) => new CGRect(r.X, r.Y, r.Width, r.Height);
		public override string ToString() => "{" + Location + ", " + Size + "}";
	}

	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;
		public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
		}
		public static CGAffineTransform MakeIdentity() => new CGAffineTransform(1, 0, 0, 1, 0, 0);
		public static CGAffineTransform MakeScale(nfloat sx, nfloat sy) => new CGAffineTransform(sx, 0, 0, sy, 0, 0);
	}

	public class CGColor { }

	public class CGImage : IDisposable
	{
		internal readonly UIKit.UIImage Image;
		internal CGImage(UIKit.UIImage image) { Image = image; }
		/// <summary>
		/// Releases nothing here; the real CGImage frees its native image.
		/// </summary>
		public void Dispose() { }
	}

	// Drawing goes nowhere: each call is accepted and does nothing.
	public class CGContext : IDisposable
	{
		public void Dispose() { }
	}
}
