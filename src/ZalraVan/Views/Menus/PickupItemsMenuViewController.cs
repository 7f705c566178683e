/*
 * Drives the slide-out menu of the pickup items screen. The view controller hands its
 * PickupItemsViewController and location to a table source, which draws four fixed rows and acts
 * on taps. A tap first closes the menu. Add Item then opens the item editor on the owning
 * controller. Cannot Complete either warns or pushes the unable-to-complete screen, and Details
 * pushes the location details; both screens go onto the app's run sheet navigation stack.
 */
using Foundation;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;

namespace ZalraVan.Views.Menus
{
	public class PickupItemsMenuViewController : BaseMenuViewController
	{
		LocationWithDockets location;
		PickupItemsViewController controller;

		public PickupItemsMenuViewController (UITableViewStyle tableViewStyle, PickupItemsViewController controller, LocationWithDockets location) : base (tableViewStyle)
		{
			this.controller = controller;
			this.location = location;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new PickupItemsMenuViewControllerTableViewSource (controller, location);

			base.ViewDidLoad ();
		}
	}

	public class PickupItemsMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		PickupItemsViewController controller;
		LocationWithDockets location;

		/// <summary>
		/// The 4 given to the base matches the rows 0 to 3 that GetCell fills.
		/// </summary>
		public PickupItemsMenuViewControllerTableViewSource (PickupItemsViewController controller, LocationWithDockets location) : base(4)
		{
			this.controller = controller;
			this.location = location;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			// The base supplies the cell and each case only sets its icon and title, so a row
			// outside 0 to 3 keeps whatever the base put there.
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			switch (indexPath.Row) {
			case 0:
				cell.ImageView.Image = UIImage.FromBundle ("plus-icon.png");
				cell.TextLabel.Text = "Add Item";
				break;

			case 1:
				cell.ImageView.Image = UIImage.FromBundle ("Attention-icon.png");
				cell.TextLabel.Text = "Cannot Complete";
				break;

			case 2:
				cell.ImageView.Image = UIImage.FromBundle ("Button-Info-icon.png");
				cell.TextLabel.Text = "Details";
				break;

			case 3:
				cell.ImageView.Image = UIImage.FromBundle ("Close-icon.png");
				cell.TextLabel.Text = "Close";
				break;
			}

			return cell;
		}

		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			// Without a slide menu controller nothing happens but the deselect below. Close, row
			// 3, has no case of its own, so closing the menu here is all it does.
			if (controller.SlideMenuController () != null) {
				controller.SlideMenuController ().ToggleMenuAnimated ();
				switch (indexPath.Row) {
				case 0:
					// A fresh, empty PickupItem is handed to the editor.
					controller.ShowPickupItemEditor (new PickupItem ());
					break;

				case 1:
					// Once anything has been delivered or picked up here, the location cannot be
					// marked unable to complete. The message checks delivery first, so with both
					// flags true it says delivered.
					if (location.HasDeliveredSomething || location.HasPickedUpSomething) {
						var cannotCompleteAlert = new UIAlertView () {
							Title = "Cannot Complete",
							Message = "You cannot perform this action since you have " + (location.HasDeliveredSomething ? "delivered" : "picked up") + " items."
						};
						cannotCompleteAlert.AddButton ("Ok");
						cannotCompleteAlert.Show ();
					} else {
						// The new screen gets the location, the UNABLE_TO_COMPLETE status and the
						// run sheet's locations from the owning controller.
						AppDelegate.RunSheetNavigationController.PushViewController (new UnableToLoadLocationViewController (location, LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE, controller.RunSheetLocations), true);
					}
					break;

				case 2:
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController (location, null), true);
					break;
				}
			}
			// Runs even when no slide menu is found, so the tapped row does not stay highlighted.
			tableView.DeselectRow (indexPath, true);
		}
	}
}
