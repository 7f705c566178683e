/*
 * Three-row slide menu for a location's details screen: Details, Cannot Complete and Close. The
 * controller passes the location and the run-sheet locations on to its table source. Choosing a
 * row closes the menu. Details opens the location's dockets together with the run sheet's removal
 * handler. Cannot Complete opens the unable-to-unload screen when the location has delivery
 * dockets, and the unable-to-load screen otherwise; both get the unable-to-complete status.
 */
using System.Collections.Generic;
using Foundation;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;

namespace ZalraVan.Views.Menus
{
	public class LocationDetailsMenuViewController : BaseMenuViewController
	{
		LocationWithDockets location;
		List<LocationWithDockets> runSheetLocations;
		LocationDetailsViewController controller;

		public LocationDetailsMenuViewController (UITableViewStyle tableViewStyle, LocationDetailsViewController controller, LocationWithDockets location, List<LocationWithDockets> runSheetLocations) : base (tableViewStyle)
		{
			this.controller = controller;
			this.location = location;
			this.runSheetLocations = runSheetLocations;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new LocationDetailsMenuViewControllerTableViewSource (controller, location, runSheetLocations);

			base.ViewDidLoad ();
		}
	}

	public class LocationDetailsMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		LocationDetailsViewController controller;
		LocationWithDockets location;
		List<LocationWithDockets> runSheetLocations;

		public LocationDetailsMenuViewControllerTableViewSource (LocationDetailsViewController controller, LocationWithDockets location, List<LocationWithDockets> runSheetLocations) : base(3)
		{
			this.controller = controller;
			this.location = location;
			this.runSheetLocations = runSheetLocations;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			switch (indexPath.Row) {
			case 0:
				cell.ImageView.Image = UIImage.FromBundle ("Button-Info-icon.png");
				cell.TextLabel.Text = "Details";
				break;

			case 1:
				cell.ImageView.Image = UIImage.FromBundle ("Attention-icon.png");
				cell.TextLabel.Text = "Cannot Complete";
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
			// Without an enclosing slide menu container, a tap only deselects the row.
			if (controller.SlideMenuController () != null) {
				controller.SlideMenuController ().ToggleMenuAnimated ();
				// Row 2 (Close) has no case, so the toggle above is all it does.
				switch (indexPath.Row) {
				case 0:
					// Passing HandleDocketsRemoved lets the run sheet view respond when dockets
					// are removed from this location.
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController (location, AppDelegate.runSheetViewController.HandleDocketsRemoved), true);
					break;

				case 1:
					// Zero delivery dockets picks the unable-to-load screen, which is built
					// directly here rather than through ViewsFactory.
					if (location.DeliveryDockets.Count > 0) {
						AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnableToUnloadLocationViewController (location, LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE, runSheetLocations), true);
					} else {
						AppDelegate.RunSheetNavigationController.PushViewController (new UnableToLoadLocationViewController (location, LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE, runSheetLocations), true);
					}
					break;
				}
			}
			tableView.DeselectRow (indexPath, true);
		}
	}
}
