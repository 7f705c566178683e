// Stand-in for Xamarin.iOS MobileCoreServices: uniform type identifiers.
using Foundation;

namespace MobileCoreServices
{
	public static class UTType
	{
		public static readonly NSString Text = new NSString("public.text");
	}
}
