// Stand-in for Xamarin.iOS ExternalAccessory: the session type the app keeps for a printer (no accessory is ever attached).
using Foundation;

namespace ExternalAccessory
{
	public class EASession : NSObject { }
}
