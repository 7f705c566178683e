/*
 * A navigation controller that only passes its root view controller to UINavigationController.
 */
using UIKit;

namespace ZalraVan
{
	public class ZalraVanNavigationController : UINavigationController
	{
		public ZalraVanNavigationController (UIViewController rootViewController) : base (rootViewController)
		{
		}
	}
}
