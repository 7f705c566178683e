// Stand-in for Xamarin.iOS CoreBluetooth: the peripheral type the scanner binding names in its signatures.
using Foundation;

namespace CoreBluetooth
{
	public class CBPeripheral : NSObject
	{
		public string Name { get; set; }
	}
}
