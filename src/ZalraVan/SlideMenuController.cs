using UIKit;

namespace ZalraVan
{
	/// <summary>
	/// Container showing a content controller with a menu controller that slides in over it.
	/// The content is a child from the start; the menu is a child only while it is shown.
	/// The navigation bar shows the content's title and bar buttons.
	/// </summary>
	public class SlideMenuController : UIViewController
	{
		readonly UIViewController menuViewController;
		readonly UIViewController contentViewController;

		public SlideMenuController (UIViewController menuViewController, UIViewController contentViewController)
		{
			this.menuViewController = menuViewController;
			this.contentViewController = contentViewController;
			MenuEnabled = true;
			AddChildViewController (contentViewController);
		}

		public bool MenuEnabled { get; set; }

		public override string Title {
			get { return contentViewController.Title; }
			set { contentViewController.Title = value; }
		}

		public override UINavigationItem NavigationItem {
			get { return contentViewController.NavigationItem; }
		}

		public UIViewController GetContentViewController ()
		{
			return contentViewController;
		}

		public UIViewController GetMenuViewController ()
		{
			return menuViewController;
		}

		public void ToggleMenuAnimated ()
		{
			// The menu counts as shown exactly while it is a child of this controller, so the
			// parent link is the open/closed state.
			if (menuViewController.ParentViewController == this) {
				// Appearance callbacks are raised by hand around the view change, will-disappear
				// before removal and did-disappear after, to keep the usual order.
				menuViewController.ViewWillDisappear (true);
				menuViewController.View.RemoveFromSuperview ();
				menuViewController.RemoveFromParentViewController ();
				menuViewController.ViewDidDisappear (true);
			} else if (MenuEnabled) {
				// MenuEnabled only blocks opening; a menu already shown is still closed above even
				// when disabled.
				AddChildViewController (menuViewController);
				View.AddSubview (menuViewController.View);
				menuViewController.ViewWillAppear (true);
				menuViewController.ViewDidAppear (true);
			}
		}
	}
}
