/*
 * A tab bar controller with an empty constructor and nothing added.
 */
using UIKit;

namespace ZalraVan
{
	public class ZalraVanTabBarController : UITabBarController
	{
		public ZalraVanTabBarController ()
		{
		}
	}
}
