// Stand-in for ZXing.Net.Mobile's iOS BitmapRenderer: draws the encoded BitMatrix (from the real ZXing.Net) one pixel per module,
// black on white, as a PNG in a UIImage.
using Foundation;
using UIKit;
using ZXing.Common;

namespace ZXing.Mobile
{
	public class BitmapRenderer
	{
		public UIImage Render(BitMatrix matrix, BarcodeFormat format, string content)
		{
			var black = new bool[matrix.Width, matrix.Height];
			for (int y = 0; y < matrix.Height; y++)
				for (int x = 0; x < matrix.Width; x++)
					black[x, y] = matrix[x, y];
			return UIImage.LoadFromData(NSData.FromArray(Png.Write(black)));
		}
	}
}
