/*
 * Lists every run-sheet location that is neither a store nor the warehouse, with its delivery
 * window, and opens the window editor for a tapped row. Depart writes the windows onto each
 * location's dockets. It then marks the warehouse departed, sets the run sheet's status, advances
 * the workflow and returns to the navigation root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;

namespace ZalraVan.Views
{
	/// <summary>
	/// Before leaving the warehouse: the delivery window of each home delivery, each opening its editor;
	/// Depart saves the windows on the dockets and departs the warehouse.
	/// </summary>
	public class DeliveryWindowListViewController : UITableViewController
	{
		/// <summary>
		/// Must be set before the view appears, because HomeLocations reads it on every use.
		/// </summary>
		public List<LocationWithDockets> RunSheetLocations { get; set; }

		public LocationWithDockets Warehouse { get; set; }

		public DeliveryWindowListViewController () : base (UITableViewStyle.Plain)
		{
			Title = "Delivery Windows";
		}

		List<LocationWithDockets> HomeLocations {
			// Filtered again on each read, so the table and Depart each get their own list.
			get { return RunSheetLocations.Where (l => !l.Location.IsStore && !l.Location.IsWarehouse).ToList (); }
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			var depart = new UIBarButtonItem ("Depart", UIBarButtonItemStyle.Done, (sender, e) => {
				// Only locations with a start time are saved; the end time is passed as it is and
				// may be null.
				foreach (var location in HomeLocations.Where (l => l.WindowStart.HasValue))
					DocketManager.UpdateDocketsDeliveryTimes (location.Dockets, location.WindowStart, location.WindowEnd);

				RunStatusManager.DepartLocation (Warehouse);
				RunSheetManager.UpdateRunSheetStatus (AppDelegate.runSheetViewController.RunSheet, RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE);
				AppDelegate.WorkFlow.MoveNext (Command.DepartWarehouse);
				AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
			});
			NavigationItem.RightBarButtonItem = depart;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			// A new source each time the view appears picks up windows changed in the editor.
			TableView.Source = new DeliveryWindowListTableSource (HomeLocations);
			TableView.ReloadData ();
		}

		class DeliveryWindowListTableSource : UITableViewSource
		{
			const string CELL_IDENTIFIER = "DeliveryWindowCell";
			readonly List<LocationWithDockets> locations;

			public DeliveryWindowListTableSource (List<LocationWithDockets> locations)
			{
				this.locations = locations;
			}

			public override nint RowsInSection (UITableView tableview, nint section)
			{
				return locations.Count;
			}

			public override string TitleForHeader (UITableView tableView, nint section)
			{
				return "Delivery Windows";
			}

			public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
			{
				// Reuses a queued cell or creates a Subtitle cell, which provides the detail label
				// set below.
				var cell = tableView.DequeueReusableCell (CELL_IDENTIFIER) ?? new UITableViewCell (UITableViewCellStyle.Subtitle, CELL_IDENTIFIER);
				var location = locations [indexPath.Row];
				cell.TextLabel.Text = location.Location.Name;
				// Shows a range only when both ends are set, for example 9:30 AM - 11:00 AM; a
				// start time alone still reads as No delivery window.
				cell.DetailTextLabel.Text = location.WindowStart.HasValue && location.WindowEnd.HasValue
					? location.WindowStart.Value.ToString ("h:mm tt") + " - " + location.WindowEnd.Value.ToString ("h:mm tt")
					: "No delivery window";
				cell.Accessory = UITableViewCellAccessory.DisclosureIndicator;
				return cell;
			}

			public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
			{
				tableView.DeselectRow (indexPath, true);
				AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetDeliveryWindowEditorController (locations [indexPath.Row]), true);
			}
		}
	}
}
