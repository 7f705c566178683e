/*
 * Three-row slide menu for the load-items screen: Find Item, Details and Close. Choosing a row
 * closes the menu. If the screen has a current location, it then pushes a search over that
 * location's delivery items or the location's details. Close only closes the menu. Without an
 * enclosing slide menu container, a tap only deselects the row.
 */
using Foundation;
using UIKit;

namespace ZalraVan.Views.Menus
{
	public class LoadLocationItemsMenuViewController : BaseMenuViewController
	{
		LoadLocationsItemsViewController controller;

		public LoadLocationItemsMenuViewController (UITableViewStyle tableViewStyle, LoadLocationsItemsViewController controller) : base (tableViewStyle)
		{
			this.controller = controller;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new LoadLocationItemsMenuViewControllerTableViewSource (controller);

			base.ViewDidLoad ();
		}
	}

	public class LoadLocationItemsMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		LoadLocationsItemsViewController controller;

		/// <summary>
		/// Three rows, one for each case in GetCell.
		/// </summary>
		public LoadLocationItemsMenuViewControllerTableViewSource (LoadLocationsItemsViewController controller) : base(3)
		{
			this.controller = controller;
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
			if (controller.SlideMenuController () != null) {
				// This menu is the one being shown, so the toggle removes it before anything is
				// pushed.
				controller.SlideMenuController ().ToggleMenuAnimated ();
				// Read after the menu closes; a null location leaves rows 0 and 1 doing nothing.
				var location = controller.CurrentLocation;
				if (location != null) {
					switch (indexPath.Row) {
					case 0:
						// The search is opened in load mode over the location's delivery items.
						AppDelegate.RunSheetNavigationController.PushViewController (new SearchViewController (location.DeliveryItems, ItemTableDataSource.TABLE_TYPE.LOAD), true);
						break;

					case 1:
						// Null is passed where the details screen takes a removal callback.
						AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController (location, null), true);
						break;
					}
				}
			}
			tableView.DeselectRow (indexPath, true);
		}
	}
}
