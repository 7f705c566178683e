// Stand-in for Xamarin.Controls SignaturePad (SignaturePadView): no pen ever touches it by itself; a test's Sign draws a stroke,
// and GetImage returns the strokes as a black-on-white PNG of the view's size.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using UIKit;

namespace Xamarin.Controls
{
	public class SignaturePadView : UIView
	{
		readonly List<CGPoint[]> strokes = new List<CGPoint[]>();

		public SignaturePadView(CGRect frame) : base(frame) { }

		public bool IsBlank => strokes.Count == 0;

		public void Clear() => strokes.Clear();

		// Stand-in only: the user's pen stroke through `points` (view coordinates).
		public void Sign(params CGPoint[] points)
		{
			strokes.Add(points);
		}

		public UIImage GetImage()
		{
			int w = Math.Max(1, (int)Frame.Width), h = Math.Max(1, (int)Frame.Height);
			var black = new bool[w, h];
			foreach (var stroke in strokes)
				for (int i = 0; i < stroke.Length; i++)
				{
					var a = stroke[i];
					var b = stroke[Math.Min(i + 1, stroke.Length - 1)];
					int n = (int)Math.Max(1, Math.Max(Math.Abs((double)(b.X - a.X)), Math.Abs((double)(b.Y - a.Y))));
					for (int k = 0; k <= n; k++)
					{
						int x = (int)((double)a.X + (double)(b.X - a.X) * k / n), y = (int)((double)a.Y + (double)(b.Y - a.Y) * k / n);
						if (x >= 0 && x < w && y >= 0 && y < h) black[x, y] = true;
					}
				}
			return UIImage.LoadFromData(NSData.FromArray(Png.Write(black)));
		}
	}
}
