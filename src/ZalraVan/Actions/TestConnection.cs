/*
 * Checks whether the server can be reached and reports the result in an alert, naming the network
 * type and device IP on success.
 */
using UIKit;
using ZalraVan.Settings.IOS;
using Mivoza.Runtime.Network;

namespace ZalraVan.Actions
{
	/// <summary>
	/// Test connection action, requires the supplied sender to be a UIBarButtonItem
	/// </summary>
	public class TestConnectionAction
	{
		UIBarButtonItem sender;

		public TestConnectionAction (UIBarButtonItem sender)
		{
			this.sender = sender;
		}

		public void action()
		{
			// Availability and network type are both read before the alert is built; the alert is
			// disposed when the using block ends, after Show has been called.
			var success = NetworkUtility.Instance.IsServerAvailable ();

			var networkType = NetworkUtility.Instance.GetNetworkType ();

			using (var myAlert = new UIAlertView ()) {
				myAlert.Title = "Connection Test";

				if (success)
					myAlert.Message =  "Server is Available using " + networkType + "\nDevice IP is " + Settings.IOS.Settings.DeviceIP;
				else
					myAlert.Message =  "Server is NOT Available";

				myAlert.AddButton ("OK");
				myAlert.Show ();
			}
		}
	}
}
