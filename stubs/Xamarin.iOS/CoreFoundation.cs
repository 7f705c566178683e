// Stand-in for Xamarin.iOS CoreFoundation: the app only imports the namespace.
namespace CoreFoundation
{
	internal static class Namespace { }
}
