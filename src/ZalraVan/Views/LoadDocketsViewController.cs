/*
 * Lists the distinct delivery dockets of all run-sheet locations that still have items to load,
 * and asks for each tapped docket whether it has been loaded. Loaded marks its pending items as
 * picked up. Unable to Load opens a reason screen whose callback marks them unable to load. In
 * both cases the docket leaves the list. Once the list is empty, a prompt sets the run sheet to
 * departed, advances the workflow and opens the depart-warehouse screen. The back button is
 * hidden, so the way out is through that prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
	/// <summary>
	/// Loading at the warehouse docket by docket (runs with customer dockets): each docket is loaded whole,
	/// set as unable to load, or unallocated / transferred; when none is left the van departs.
	/// </summary>
	public class LoadDocketsViewController : BaseViewController
	{
		readonly RunSheet runSheet;
		readonly List<LocationWithDockets> locations;
		readonly LocationWithDockets loadingLocation;
		readonly Action<List<Docket>> docketsRemovedAction;
		DocketLoadingTableDataSource docketTableDataSource;

		UITableView DocketsTable { get; set; }

		public LoadDocketsViewController (RunSheet runSheet, List<LocationWithDockets> locations, LocationWithDockets loadingLocation, Action<List<Docket>> docketsRemovedAction)
		{
			this.runSheet = runSheet;
			this.locations = locations;
			this.loadingLocation = loadingLocation;
			this.docketsRemovedAction = docketsRemovedAction;
			Title = "Load Dockets @" + loadingLocation.Location.Name;
		}

		/// <summary>
		/// An item still needs loading when it has no status or is still to be picked up. The
		/// docket filter, the alert's count and SetItems all use this test.
		/// </summary>
		static bool ToLoad (Item item)
		{
			return item.Status == null || item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.ItemToBePickedUp);
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			NavigationItem.SetHidesBackButton (true, false);

			DocketsTable = new UITableView (new CGRect (0, 0, View.Frame.Width, View.Frame.Height));
			DocketsTable.RowHeight = 70;
			View.Add (DocketsTable);

			// Distinct drops a docket listed under more than one location, using the docket's own
			// equality.
			var dockets = locations.SelectMany (l => l.DeliveryDockets).Distinct ().Where (d => d.Items.Any (ToLoad)).ToList ();
			docketTableDataSource = new DocketLoadingTableDataSource (dockets, "Dockets to Load", DocketLoadingTableDataSource.TABLE_TYPE.LOAD);
			docketTableDataSource.DocketSelectedToLoad = LoadDocket;
			// The optional caller action, which may be null, is forwarded to the data source's
			// BeforeDocketsRemoved hook.
			docketTableDataSource.BeforeDocketsRemoved = removed => {
				if (docketsRemovedAction != null)
					docketsRemovedAction (removed);
			};
			DocketsTable.Source = docketTableDataSource;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			DocketsTable.ReloadData ();
			// This covers returning from the unable-to-load screen: its callback has already
			// removed the docket, and an empty list opens the completion prompt.
			if (docketTableDataSource.Dockets.Count == 0)
				CompleteLoading ();
		}

		void LoadDocket (Docket docket)
		{
			var alert = new ZalraVanUIAlertView () {
				Title = "Load Docket " + docket.DocketNumber,
				Message = "Have all " + docket.Items.Count (ToLoad) + " items of this docket been loaded?"
			};
			alert.AddButton ("Loaded");
			alert.AddButton ("Unable to Load");
			alert.AddButton ("Cancel");
			// Cancel (index 2) only closes the alert and leaves the docket in the list.
			alert.CancelButtonIndex = 2;
			alert.Clicked += (sender, e) => {
				if (e.ButtonIndex == 0) {
					SetItems (docket, ItemStateManagement.ITEM_STATUS.ItemPickedUp);
					// The table reloads while dockets remain; after the last one the completion
					// prompt opens instead.
					if (docketTableDataSource.Dockets.Count > 0)
						DocketsTable.ReloadData ();
					else
						CompleteLoading ();
				} else if (e.ButtonIndex == 1) {
					// Items change only if the reason screen calls back; the table refreshes when
					// this view reappears.
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnableToLoadDocketViewController (docket, () => {
						SetItems (docket, ItemStateManagement.ITEM_STATUS.UNABLE_TO_LOAD);
					}), true);
				}
			};
			alert.Show ();
		}

		void SetItems (Docket docket, ItemStateManagement.ITEM_STATUS status)
		{
			// Only pending items change, and items with any other status keep it. Each item is
			// saved on its own.
			foreach (var item in docket.Items.Where (ToLoad)) {
				item.Status = ItemStateManagement.GetItemStatus (status);
				ItemManager.Save (item);
			}
			// Removes the docket from the list the table shows, which is also the list the empty
			// checks read.
			docketTableDataSource.Dockets.Remove (docket);
			Log.LogInfo ("LoadDocketsViewController:: Docket " + docket.DocketNumber + " items set to " + ItemStateManagement.GetItemStatus (status));
		}

		void CompleteLoading ()
		{
			var alertView = new ZalraVanUIAlertView () {
				Title = "Loading Completed",
				Message = "Select Continue to confirm that you have completed loading and are about to leave for your first delivery. " +
				"Select back to return to loading the Run Sheet"
			};
			alertView.AddButton ("Continue");
			alertView.AddButton ("Back");
			alertView.Clicked += (sender, e) => {
				// Back (index 1) does nothing, so loading stays open.
				if (e.ButtonIndex == 0) {
					runSheet.Status = RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.Departed);
					AppDelegate.WorkFlow.MoveNext (Command.DepartWarehouse);
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetDepartWarehouseController (loadingLocation, locations), true);
				}
			};
			alertView.Show ();
		}
	}
}
