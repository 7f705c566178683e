/*
 * Starts the logon flow. When its view loads, it builds a navigation controller around a new
 * LoginDialogController, publishes it as AppDelegate.LoginNavigationController and makes it the
 * window's root view controller. Other screens, such as the login dialog's About page, push onto
 * that shared navigation controller, so it must be set before they run. Rotation is limited to
 * portrait.
 */
using UIKit;
using Foundation;
using ZalraVan.Views;

namespace ZalraVan
{
	[Register ("LoginViewController")]
	public partial class LoginViewController : BaseViewController
	{
		public LoginViewController () : base ("LoginViewController", null)
		{
		}
		
		public override void DidReceiveMemoryWarning ()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
		}

		#region View lifecycle
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			AppDelegate.LoginNavigationController = new ZalraVanNavigationController(new LoginDialogController());
			AppDelegate.window.RootViewController = AppDelegate.LoginNavigationController;
		}
		
		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
		}
		
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
			// Return true for supported orientations
			return (toInterfaceOrientation == UIInterfaceOrientation.Portrait);
		}

		public override UIKit.UIInterfaceOrientationMask GetSupportedInterfaceOrientations ()
		{
			return UIInterfaceOrientationMask.Portrait;
		}
		#endregion
	}
}
