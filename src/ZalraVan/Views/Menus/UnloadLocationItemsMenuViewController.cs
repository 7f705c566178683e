/*
 * Drives the slide-out menu of the unload items screen with three rows: Find Item, Details and
 * Close. The view controller passes its UnloadLocationItemsViewController and location to the
 * table source. The source fills the rows and, after closing the menu on a tap, pushes either an
 * item search or the location details onto the run sheet navigation stack.
 */
using Foundation;
using UIKit;
using ZalraVan.Core.MT;

namespace ZalraVan.Views.Menus
{
	public class UnloadLocationItemsMenuViewController : BaseMenuViewController
	{
		LocationWithDockets location;
		UnloadLocationItemsViewController controller;

		public UnloadLocationItemsMenuViewController (UITableViewStyle tableViewStyle, UnloadLocationItemsViewController controller, LocationWithDockets location) : base (tableViewStyle)
		{
			this.controller = controller;
			this.location = location;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new UnloadLocationItemsMenuViewControllerTableViewSource (controller, location);

			base.ViewDidLoad ();
		}
	}

	public class UnloadLocationItemsMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		UnloadLocationItemsViewController controller;
		LocationWithDockets location;

		/// <summary>
		/// The 3 matches the rows 0 to 2 that GetCell fills.
		/// </summary>
		public UnloadLocationItemsMenuViewControllerTableViewSource (UnloadLocationItemsViewController controller, LocationWithDockets location) : base(3)
		{
			this.controller = controller;
			this.location = location;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			switch (indexPath.Row) {
			case 0:
				cell.ImageView.Image = UIImage.FromBundle ("search.png");
				cell.TextLabel.Text = "Find Item";
				break;

			case 1:
				cell.ImageView.Image = UIImage.FromBundle ("Button-Info-icon.png");
				cell.TextLabel.Text = "Details";
				break;

			case 2:
				cell.ImageView.Image = UIImage.FromBundle ("Close-icon.png");
				cell.TextLabel.Text = "Close";
				break;
			}

			return cell;
		}

		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			// Close, row 2, has no case, so the menu toggle is its whole effect.
			if (controller.SlideMenuController () != null) {
				controller.SlideMenuController ().ToggleMenuAnimated ();
				switch (indexPath.Row) {
				case 0:
					// At a warehouse the search covers what GetItemsToUnloadAtWarehouse(true)
					// returns; at any other location it covers the location's delivery items.
					var items = location.Location.IsWarehouse ? location.GetItemsToUnloadAtWarehouse (true) : location.DeliveryItems;
					// On a home run the items get the DOCKET_HOME table type, and on any other run
					// DOCKET.
					var tableType = AppDelegate.runSheetViewController.RunSheet.IsHomeRun ? ItemTableDataSource.TABLE_TYPE.DOCKET_HOME : ItemTableDataSource.TABLE_TYPE.DOCKET;
					AppDelegate.RunSheetNavigationController.PushViewController (new SearchViewController (items, tableType), true);
					break;

				case 1:
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController (location, null), true);
					break;
				}
			}
			tableView.DeselectRow (indexPath, true);
		}
	}
}
