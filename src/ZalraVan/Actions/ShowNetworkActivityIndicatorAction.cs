/*
 * Shows or hides the system network activity indicator to match the given flag.
 */
using UIKit;

namespace ZalraVan.Actions
{
	public class ShowNetworkActivityIndicatorAction
	{
		public static void action(bool show)
		{
			UIApplication.SharedApplication.NetworkActivityIndicatorVisible = show;
		}
	}
}
