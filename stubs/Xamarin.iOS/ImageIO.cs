// Stand-in for Xamarin.iOS ImageIO: an image source over a file whose properties are an empty dictionary.
using Foundation;

namespace ImageIO
{
	public class CGImageOptions { }

	public class CGImageSource : NSObject
	{
		public static CGImageSource FromUrl(NSUrl url, CGImageOptions options) => new CGImageSource();
		public NSDictionary CopyProperties(NSDictionary dict, int imageIndex) => new NSDictionary();
	}
}
