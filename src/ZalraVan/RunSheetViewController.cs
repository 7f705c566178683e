/*
 * Shows the current run sheet's stops as a reorderable table and drives the driver's next step:
 * loading at the warehouse, moving to the next stop, or restoring the right screen after a
 * relaunch. Any change to the run goes through UpdateLocations. It rebuilds the rows from
 * RunSheet.Dockets, OrderLocations sorts them by the LocationOrder kept in
 * ApplicationStateManager.Current, and SetLocations binds them to the table. Row i of the
 * locations list is meant to match entry i of that persisted order. Drag reordering, row removal
 * and added stores each update both sides. Docket fetch callbacks either reject late dockets or
 * add them to the run and rebuild the rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;

using au.com.pelreza.mobile.runsheetmanagement;

using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Dialogs;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Views;
using ZalraVan.Views.Menus;
using UICalendar.BusinessLayer.Managers;

namespace ZalraVan
{
	
	[Register("RunSheetViewController")]
	public partial class RunSheetViewController : BaseViewController
	{
		#region Fields

		/// <summary>
		/// Overlay shown while docket requests are in flight. SetDocketWithOverLay and
		/// SetDocketsWithOverLay both assign it, so a second request started before the first
		/// returns replaces the reference the first callback will hide.
		/// </summary>
		LoadingOverlay _loadPop;
		// Lock object
		object lockThis = new object();
		/// <summary>
		/// Backing field for RunSheet. The constructor sets it directly, so it skips the rebuild
		/// the property setter does. Null means no run is allocated, which blanks the action button
		/// and makes StartLoadingItems offer a download.
		/// </summary>
		private RunSheet runSheet;
		/// <summary>
		/// Rebuilt by UpdateLocations. Element [0] is used as the run's warehouse by
		/// StartLoadingItems and RestoreRun, so those paths need at least one warehouse pickup
		/// location.
		/// </summary>
		List<LocationWithDockets> warehouseLocationsWithDockets = new List<LocationWithDockets>();
		/// <summary>
		/// Store rows; in UpdateLocations a store is kept only while it has a live docket or no
		/// rejected ones.
		/// </summary>
		List<LocationWithDockets> storeLocationsWithDockets = new List<LocationWithDockets>();
		/// <summary>
		/// Customer rows (neither store nor warehouse). A non-empty list routes loading to the
		/// per-docket loading screen instead of per-location loading.
		/// </summary>
		List<LocationWithDockets> customerLocationsWithDockets = new List<LocationWithDockets>();
		/// <summary>
		/// The table's rows: stores then customers, with warehouses excluded, then sorted by
		/// OrderLocations. ClearLocations empties this list in place, so the same instance stays
		/// shared with the table data source unless the Locations setter swaps it.
		/// </summary>
		List<LocationWithDockets> locations = new List<LocationWithDockets>();
		/// <summary>
		/// Created on the first SetLocations call with a table; later calls only swap its locations
		/// and run sheet and reload.
		/// </summary>
		private LocationTableDataSource locationTableDataSource;
		/// <summary>
		/// Right bar button whose title also acts as state: SetActionButton writes "Load",
		/// "Next&gt;&gt;", "Done" or "", and the click handler branches on that text.
		/// </summary>
		UIBarButtonItem load;
		/// <summary>
		/// Added to the table in ViewDidLoad; its handler drags rows to reorder them.
		/// </summary>
		private UILongPressGestureRecognizer longpress;

		// for edit mode
		UIView snapshot;
		/// <summary>
		/// Row the dragged snapshot currently represents; it moves each time the finger crosses
		/// into another row and is cleared when the drop animation ends.
		/// </summary>
		NSIndexPath sourceIndexPath;

		#endregion

		#region Constructors
		
		/// <summary>
		/// The base call loads the "RunSheetViewController" nib. The button is built here so
		/// ViewDidLoad can place it, but its title is only set later by SetActionButton.
		/// </summary>
		public RunSheetViewController (RunSheet runSheet)
			: base ("RunSheetViewController", null)
		{
			this.runSheet = runSheet;
			Title = NSBundle.MainBundle.LocalizedString ("Run", "Run");
			TabBarItem.Image = UIImage.FromBundle ("lorry-side");

			//adding a barButtonItem to the viewcontroller, if the app has allocated a runsheet
			load = new UIBarButtonItem("Load", UIBarButtonItemStyle.Done, (s, e) => {

				// While the table is in edit mode the button reads "Done", and tapping it only
				// leaves edit mode, which also saves the new row order.
				if(TableViewEditingEnabled){
					TableViewEditingEnabled = false;
				} else {
					// "Load" and any unmatched title start loading, "" does nothing, and "Next>>"
					// goes to the next stop. For example, a stale "Done" after editing has ended
					// falls to the final else and starts loading.
					if(load.Title == "Load") 
						StartLoadingItems();
					else if(load.Title == "") {
						return;
					}else if(load.Title ==  "Next>>") {
						MoveToNextLocation();
					}
					else
						StartLoadingItems();
				}
			});
				
		}

		/// <summary>
		/// Builds the controller with no run, so the button stays blank until a run is assigned.
		/// </summary>
		public RunSheetViewController ()
			: this (null)
		{
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Assigning a run rebuilds the rows, the day's schedule and the button title.
		/// </summary>
		public RunSheet RunSheet {
			get {
				return runSheet;
			} 
			set {
				runSheet = value;
				// Wrapped in InvokeOnMainThread because UpdateLocations ends by touching the table
				// view.
				InvokeOnMainThread(() => {
					UpdateLocations ();
					// Must follow UpdateLocations so the schedule is built from the freshly
					// rebuilt and ordered rows.
					RunSheetManager.CreateSchedule (locations, DateTime.Today);
					SetActionButton();
				});
			}
		}

		public List<LocationWithDockets> WarehouseLocationsWithDockets {
			get {
				return warehouseLocationsWithDockets;
			}
			set {
				warehouseLocationsWithDockets = value;
			}
		}

		public List<LocationWithDockets> StoreLocationsWithDockets {
			get {
				return storeLocationsWithDockets;
			}
			set {
				storeLocationsWithDockets = value;
			}
		}

		public List<LocationWithDockets> CustomerLocationsWithDockets {
			get {
				return customerLocationsWithDockets;
			}
			set {
				customerLocationsWithDockets = value;
			}
		}

		/// <summary>
		/// Replacing the list breaks the sharing with the data source until SetLocations next hands
		/// the new instance over.
		/// </summary>
		public List<LocationWithDockets> Locations {
			get {
				return locations;
			}
			set {
				locations = value;
			}
		}

		#endregion

		#region  Methods

		/// <summary>
		/// All four lists are cleared in place. UpdateLocations then reassigns the three category
		/// lists but refills locations itself.
		/// </summary>
		private void ClearLocations()
		{
			locations.Clear ();
			customerLocationsWithDockets.Clear ();
			storeLocationsWithDockets.Clear ();
			warehouseLocationsWithDockets.Clear ();
		}


		/// <summary>
		/// With a run, this starts or resumes the warehouse stage off the UI thread and then pushes
		/// the loading screen. Without one, it offers to download today's run.
		/// </summary>
		private void StartLoadingItems()
		{

			if (RunSheet != null) 
			{

				// Created on the UI thread and captured by the continuation, which hides it before
				// pushing the next screen.
				LoadingOverlay overLay = null;
				List<LocationWithDockets> locationsToLoadItemsAtWarehouse = new List<LocationWithDockets> ();
				UIApplication.SharedApplication.InvokeOnMainThread (delegate 
					{
						overLay = new LoadingOverlay ( AppDelegate.RunSheetNavigationController.View.Bounds , "Processing Items...");
						AppDelegate.RunSheetNavigationController.View.Add (overLay);
					});
				
				// If the workflow is not already waiting to load at the warehouse, the run is
				// started here. The steps are: START_RUN in the workflow, the warehouse as the
				// current location, the run sheet marked started, and arrival recorded.
				// Re-entering while WAREHOUSE_WAITING_TO_LOAD skips straight to filtering.
				Task.Factory.StartNew (() => {
					//if you are coming from home start a new run else keep going
					if (AppDelegate.WorkFlow.CurrentState
						!= ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD) {
						AppDelegate.WorkFlow.MoveNext (Command.START_RUN);
						// The first warehouse location is treated as the run's starting depot
						// throughout this method.
						ApplicationStateManager.SetLocation (WarehouseLocationsWithDockets [0].Location);
						RunSheetManager.StartRunSheet (RunSheet);
						RunStatusManager.ArriveLocation (WarehouseLocationsWithDockets [0]);
					}
					// Keeps only the rows that have items to load at this warehouse. The result is
					// read by the continuation after the task ends.
					locationsToLoadItemsAtWarehouse = RunSheetManager.FilterLocationsToLoadFromWarehouse (WarehouseLocationsWithDockets [0].Location, locations);
				
				}).ContinueWith (t => 
					{
						// The continuation is not started on the UI thread, so it hops there
						// before touching views.
						InvokeOnMainThread(() => {
							overLay.Hide();

							UIViewController controller = null;

							//you have a customer dockets Pickup before Delivery
							if(customerLocationsWithDockets != null && customerLocationsWithDockets.Count>0){
								// Customer dockets present: load docket by docket.
								// HandleDocketsRemoved is passed so dockets dropped on that screen
								// also disappear from these rows.
								controller = ViewsFactory.GetLoadDocketsController(RunSheet, locationsToLoadItemsAtWarehouse, WarehouseLocationsWithDockets[0], HandleDocketsRemoved);
							}else{
								controller = ViewsFactory.GetLoadLocationsItemsController(RunSheet, locationsToLoadItemsAtWarehouse, WarehouseLocationsWithDockets[0]);
							}
							AppDelegate.RunSheetNavigationController.PushViewController(controller, true);
						});
					});
			} 
			else
			{
				// Button 0 is "Yes", the only choice that triggers DownloadRun; "No Thanks" just
				// closes the alert.
				var alert = new UIAlertView ();
				alert.Title = "RunSheet Not Available";
				alert.Message = "Today's Run has not been downloaded to the device. Would you like to request a dispatch " +
					"of today's run ?";
				alert.AddButton ("Yes");
				alert.AddButton ("No Thanks");
				alert.Clicked +=  (sender2, e2) => 
				{
					if(e2.ButtonIndex == 0)
					{
						DownloadRun();
					}
				};
				alert.Show ();
			}

		}

		/// <summary>
		/// Asks the server for a run. The success callback checks the saved run GUID on the UI
		/// thread. An empty GUID means nothing was allocated, an existing RunSheet is left
		/// untouched, and otherwise the run is loaded from local storage and announced. The failure
		/// callback does nothing.
		/// </summary>
		public void DownloadRun()
		{
			//check to see if a GUID has been saved as being allocated
			RunSheetManager.GetRunSheetFromServer(() => {
					InvokeOnMainThread(async () => {
						if(String.IsNullOrWhiteSpace(ApplicationStateManager.Current.RunSheetGuid)){
						await Utils.ShowAlert ("Could not Download a Run", "There is no run available for you. Try again later.", "Ok");
					}else{
						// A run is already showing, so a repeated download does not replace it or
						// replay the acknowledgement.
						if(RunSheet !=null){
							return;
						}
						// Goes through the property setter, so rows, schedule and button are
						// rebuilt here before the checks below.
						RunSheet = RunSheetManager.FindByGUID(ApplicationStateManager.Current.RunSheetGuid);
						//if there is a run sheet, previously downloaded set the run header
						if (RunSheet != null && !RunSheet.InEndState ()) {
							// The slide controller may be absent here, so the header and menu
							// refresh are skipped instead of assumed.
							var SlideController = this.SlideMenuController ();
							if (SlideController != null) {
								SlideController.Title = RunSheet.RunNumber;
								if (SlideController.GetMenuViewController () != null)
									((RunSheetMenuViewController)SlideController.GetMenuViewController ()).TableView.ReloadData ();
							}
							// Acknowledges the dispatch, moves the workflow to
							// RUN_SHEET_DOWNLOADED and chimes before the alert, so these happen
							// even if the alert is never dismissed.
							RunSheetManager.AcknowledgeRunSheetDispatch (RunSheet.RunSheetId);
							AppDelegate.WorkFlow.MoveNext (Command.RUN_SHEET_DOWNLOADED);
							AppDelegate.PlaySound ("chime");
							await Utils.ShowAlert ("Run Downloaded",
								"You are ready start working on run " + RunSheet.RunNumber + ".", "Acknowledge Run");
							// Runs only after the driver dismisses the alert (awaited), rebuilding
							// the rows again with the new workflow state.
							UpdateLocations ();
						} else {
							//the run sheet is no null but now the run sheet is no longer assigned to you
							await Utils.ShowAlert ("No Run Downloaded",
								"No run could be found that is assigned to you.", "OK");
							}
					
						}
					});
				}, () => {
				// Do nothing extra
			});
		}

		/// <summary>
		/// Picks the first NOT_DONE row and opens it only if every earlier row is finished.
		/// Example: statuses [COMPLETED, NOT_DONE, NOT_DONE] pick row 1; only row 0 is checked, so
		/// the move is allowed. If row 0 had any status other than NOT_DONE, COMPLETED, REJECTED or
		/// PARTIAL_REJECTED, the alert below is shown instead.
		/// </summary>
		public void MoveToNextLocation()
		{

			var next = FindNextLocationToProcess();
			// No NOT_DONE row is left, which also covers an empty table.
			if(next == null) {
				var alert = new UIAlertView() {
					Title = "All Locations Completed", 
					Message = "The next location cannot be selected as all locations have been processed."
				};
				alert.AddButton("Ok");
				alert.CancelButtonIndex = 0;
				alert.Show();
				return;
			}

			// IndexOf finds the same instance FindNextLocationToProcess returned, so this is its
			// row position.
			if(CompletedLocationsUpTo(locations.IndexOf(next))) {
				AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetLocationDetailsController(next, locations), true);   
			} else {
				var alert = new UIAlertView() {
					Title = "Next Location Error", 
					Message = "The next location cannot be selected until all previous locations have been processed."
				};
				alert.AddButton("Ok");
				alert.CancelButtonIndex = 0;
				alert.Show();
			}

		}
		/// <summary>
		/// Reloads the current run from local storage. Assigning RunSheet rebuilds the rows. If the
		/// run differs from the persisted GUID, the state is cleared, the workflow is reset to
		/// AWAITING_RUN, the new GUID is saved, and the rows are rebuilt against that reset state.
		/// Without a run, the workflow is reset to NO_RUN.
		/// </summary>
		public void RefreshData()
		{
			try {

				RunSheet todaysRun = RunSheetManager.GetCurrent();
				if (todaysRun != null) {
					RunSheet = todaysRun;
					if (todaysRun.Guid != ApplicationStateManager.Current.RunSheetGuid) {
						ApplicationStateManager.ClearCurrentState (false, false);
						AppDelegate.WorkFlow.ResetToState (ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN);
						//persist the run Sheet Guid for applying an application status
						ApplicationStateManager.SetRunSheetGuid (todaysRun.Guid);
						UpdateLocations ();
					}
				} else {
					RunSheet = null;
					ApplicationStateManager.ClearCurrentState (false, false);
					AppDelegate.WorkFlow.ResetToState (ApplicationStateManager.APPLICATION_STATUS.NO_RUN);
					UpdateLocations ();
				}

			} catch (Exception ex) {
				// Errors are logged and swallowed, so ViewWillAppear still rebinds whatever rows
				// exist.
				Log.LogErrorStr("RunSheetViewController::RefreshData", ex);
			}
		}
		
		//// didReceiveMemoryWarning: 
		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}
		
		//// viewWillAppear: 
		public override void ViewWillAppear (bool animated)
		{
			// Skipped while the table is being edited, because RefreshData would rebuild and
			// reorder the rows under the user's drag.
			base.ViewWillAppear (animated);
			if(!TableViewEditingEnabled){
				var controller = this.SlideMenuController();
				RefreshData ();
				if (RunSheet != null) {
					controller.Title = RunSheet.RunNumber;
				} else {
					controller.Title = NSBundle.MainBundle.LocalizedString("Run", "Run");
					// No run: rows and the calendar schedule are emptied so no stale stops remain
					// visible.
					ClearLocations ();
					ScheduleManager.ClearSchedule();
				}
				// Rebinds the table and badge even when the setter already did, since a matching
				// run triggers no rebuild when the GUID is unchanged.
				SetLocations ();
				SetActionButton();
				((RunSheetMenuViewController)controller.GetMenuViewController ()).TableView.ReloadData ();
			}
		}
		
		/// <summary>
		/// Title rules: no run gives ""; editing gives "Done"; a run in progress gives "Load" while
		/// waiting to load at the warehouse, else "Next&gt;&gt;"; awaiting unload at the warehouse
		/// or complete gives ""; anything else gives "Load".
		/// </summary>
		private void SetActionButton()
		{
			// The button can be absent if this runs before the constructor has assigned it, such
			// as from a base constructor.
			if (load != null) {
				if(RunSheet!=null) {
					if (TableViewEditingEnabled) {
						load.Title = "Done";
					} else if (RunSheet.InProgress ()) {
						if (ApplicationStateManager.GetApplicationStatus (ApplicationStateManager.Current) == ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD) {
							load.Title = "Load";
						} else {
							load.Title = "Next>>";
						}
					}
					else if(RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE))
					{
						//hide the load if you are not at te warehouse
						//disappears before completion page
						load.Title = "";
					}
					else if(RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETE))
					{
						//hide the load if you are not at te warehouse
						//disappears before completion page
						load.Title = "";
					}
					else
					{
						load.Title = "Load";
					}
				} 
				else {
					load.Title = "";
				}
			}
		}

		/// Removes the given dockets from their locations and from the run sheet, 
		/// removing any location rows that are left without dockets
		public void HandleDocketsRemoved( List<Docket> dockets)
		{
			// Batches the row removals below into one table update.
			if(LocationTableView != null)
				LocationTableView.BeginUpdates();

			foreach (Docket d in dockets) {
				// A docket shows on the row of its delivery stop, or on its pickup stop when it is
				// delivered back to a warehouse, because warehouse rows are not in locations.
				Location docketLocation = d.DeliveryLocation.IsWarehouse ? d.PickupLocation : d.DeliveryLocation;
				
				//find this site code in the run sheets locations MT array to see if I have to remove this docket from that location
				var rowIndex = locations.FindIndex(l => new LocationComparer ().Equals (l.Location, docketLocation));
				
				//if we found a matching location then remove the docket from that location UI elements
				if(rowIndex >= 0) {
					// Removes the docket from that row's live dockets only; rejected dockets are
					// kept separately.
					var foundLocationInList = locations[rowIndex];
					foundLocationInList.Remove(d);
					
					//if no more items in that location then  remove that row 
					if(foundLocationInList.Dockets.Count == 0) {
						// RemoveLocationRow validates the index against locations.Count and drops
						// the matching persisted order entry, so it must run before RemoveAt to
						// keep row i and order entry i aligned.
						RemoveLocationRow(rowIndex);
						locations.RemoveAt(rowIndex);
					}
				}
				
			}
			// Also drops the dockets from the run sheet itself, so a later UpdateLocations does
			// not bring the rows back.
			RunSheet.Dockets.RemoveAll(d => dockets.Contains(d));

			if(LocationTableView != null)
				LocationTableView.ReloadData();
			if(LocationTableView != null)
				LocationTableView.EndUpdates();
		}

		/// <summary>
		/// Acts only while the app is restoring its previous session. It restarts travel timers and
		/// then pushes, without animation, the screen that matches the persisted status. Every
		/// branch except the warehouse loading one clears the restoring flag.
		/// </summary>
		public void RestoreRun() {
			if (!AppDelegate.RestoringApplicationState)
				return;

			// Run has just been deleted
			if (runSheet == null) {
				// The run is gone, so there is nothing to restore and the flag is cleared.
				AppDelegate.RestoringApplicationState = false;
				return;
			}

			// Start any travel timers
			if (locations != null) {
				// Timers are restored for the warehouse plus every stop row, with the warehouse
				// first.
				List<LocationWithDockets> locationList = new List<LocationWithDockets> ();
				locationList.Add (warehouseLocationsWithDockets [0]);
				locationList.AddRange (locations);
				RunStatusManager.RestoreDepartTimers (locationList);
			}

			// Restore to correct view
			var appState = ApplicationStateManager.Current;
			var appStatus = ApplicationStateManager.GetApplicationStatus(appState);
			switch (appStatus) {

			// Waiting to load or mid-load at the warehouse: rebuilds the same loading screen
			// StartLoadingItems would push. This branch leaves RestoringApplicationState set.
			case ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD:
			case ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING:
				{
					// we need to filter the locations to load here
					List<LocationWithDockets> locationsToLoadItems = RunSheetManager.FilterLocationsToLoadFromWarehouse (WarehouseLocationsWithDockets [0].Location, locations);
				
					// if there are some customer dockets route to docket loading instead of direct locations first
					UIViewController viewController = null;
					if (customerLocationsWithDockets != null && customerLocationsWithDockets.Count > 0) {
						viewController = ViewsFactory.GetLoadDocketsController (RunSheet, locationsToLoadItems, WarehouseLocationsWithDockets [0], HandleDocketsRemoved);
					} else {
						viewController = ViewsFactory.GetLoadLocationsItemsController (RunSheet, locationsToLoadItems, WarehouseLocationsWithDockets [0]);
					}
					AppDelegate.RunSheetNavigationController.PushViewController (viewController, false);
					break;
				}


			case ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD:
			case ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD:
			case ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD:
			case ApplicationStateManager.APPLICATION_STATUS.ARRIVED_CUSTOMER_WAITING_TO_UNLOAD:
				{
					LocationWithDockets currentLocationWithDockets = null;
					// The persisted current site code picks the stop; if no row matches, no screen
					// is pushed and the run list stays visible.
					foreach (LocationWithDockets l in locations) {

						if (l.Location.SiteCode == appState.CurrentLocationSiteCode) {
							currentLocationWithDockets = l;
							break;
						}
					}

					if (currentLocationWithDockets != null) {

						switch (appStatus) {
						// At a store waiting to unload: reopen the arrival screen.
						case ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD:
							AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetArriveLocationWithDocketsController (currentLocationWithDockets, locations), false);
							break;

						// Departed but still waiting to load at the next stop: reopen the
						// departure screen, for stores and customers alike.
						case ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD:
						case ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD:
							AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetDepartLocationController (currentLocationWithDockets, locations, true), false);
							break;

						case ApplicationStateManager.APPLICATION_STATUS.ARRIVED_CUSTOMER_WAITING_TO_UNLOAD:
							// At a customer, the departure screen is reopened only for a partially
							// rejected stop; any other status leaves the run list showing.
							if (currentLocationWithDockets.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.PARTIAL_REJECTED)) {
								AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetDepartLocationController (currentLocationWithDockets, locations, true), false);
							}
							break;

						}
						
					}

					AppDelegate.RestoringApplicationState = false;
					break;
				}

			case ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE:

				{
					// Unloading back at the warehouse uses a warehouse row built by
					// RunSheetManager, not one from the lists here.
					LocationWithDockets warehouseLocationWithDockets = RunSheetManager.GetWarehouseLocationWithDocketsForUnloading ();
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnloadLocationItemsViewController (warehouseLocationWithDockets), false);
					AppDelegate.RestoringApplicationState = false;
					break;
				}


			case ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETE:
				AppDelegate.RestoringApplicationState = false;
				break;

			// Remaining statuses need no specific screen, so only the restoring flag is cleared.
			default:
				// All othe states are safe this code just restores the run, there is nothing specific to do
				AppDelegate.RestoringApplicationState = false; 
				break;
			}
		}
		
		
		
		/// Sets the _Locations_ property. The locations that are set here must correspond to the 
		/// table view rows.
		private void SetLocations ()
		{
			// Serialises concurrent binds of the data source and table.
			lock (lockThis) {
				
				// Before the view loads there is no table, so the rows are rebuilt but not shown.
				if (LocationTableView == null)
					return;

				LocationTableView.RowHeight = 90;

				if (locationTableDataSource == null) {
					locationTableDataSource = new LocationTableDataSource (locations, RunSheet, this);
					LocationTableView.Source = locationTableDataSource;
				} else {
					locationTableDataSource.locations = locations;
					locationTableDataSource.RunSheet = RunSheet;
					LocationTableView.ReloadData ();
				}
				
				// The badge shows the number of stops, or "!" when the run has none.
				AppDelegate.RunSheetNavigationController.TabBarItem.BadgeValue = locations.Count > 0 ? locations.Count.ToString () : "!";
				
				// Scroll to current location if there is one, but only ia a one has already been selected
				string currentSiteCode = ApplicationStateManager.Current.CurrentLocationSiteCode;
				// Scrolls to the current stop only once one has been chosen; an unknown site code
				// leaves the scroll position alone.
				if (!string.IsNullOrEmpty (currentSiteCode)) {
					int i = locations.FindIndex (l => l.Location.SiteCode == currentSiteCode);
					if (i >= 0) {
						LocationTableView.ScrollToRow (NSIndexPath.FromRowSection (i, 0), UITableViewScrollPosition.Top, true);
					}
				}
			}
		}


		/// <summary>
		/// Swaps two rows rather than inserting, in both the row list and the persisted order's
		/// site codes, while the LocIndex values stay put. Example: rows [A,B,C] moved 0→1 become
		/// [B,A,C], with order entries 0 and 1 now naming B and A. A drag crosses one row at a
		/// time, so these adjacent swaps add up to a move. This assumes the order has an entry at
		/// both indexes.
		/// </summary>
		public void MoveLocationRow (int CurrentIndex, int NewIndex , bool updateView)
		{
			LocationWithDockets movedLocation = locations[CurrentIndex];
			LocationWithDockets displacedLocation = locations[NewIndex];
			locations[CurrentIndex] = displacedLocation;
			locations[NewIndex] = movedLocation;

			ApplicationState state = ApplicationStateManager.Current;
			state.LocationOrder[CurrentIndex].SiteCode = displacedLocation.Location.SiteCode;
			state.LocationOrder[NewIndex].SiteCode = movedLocation.Location.SiteCode;
			ApplicationStateManager.Update (state);

			// The drag path passes updateView false because the table row is moved directly and a
			// reload would disturb the snapshot.
			Log.LogInfo("Moved Location  " + movedLocation.Location.Name + " from " + CurrentIndex + " to " + NewIndex);
			if(updateView)
				SetLocations();
		}

		/// <summary>
		/// Only updates the persisted order: entry rowIndex is removed. The row list and table are
		/// left to the caller, which must call this before removing the row so the bounds check
		/// still holds.
		/// </summary>
		public void RemoveLocationRow(int rowIndex)
		{
			// An index outside the current rows is logged and ignored.
			if (rowIndex < 0 || rowIndex >= locations.Count) {
				Log.LogWarn ("RunSheetViewController::RemoveLocationRow - Invalid rowIndex: " + rowIndex);
				return;
			}
			ApplicationState state = ApplicationStateManager.Current;
			// The order can be shorter than the rows, for example before OrderLocations has
			// rebuilt it; then nothing is removed and a warning is logged.
			if (rowIndex < state.LocationOrder.Count) {
				state.LocationOrder.RemoveAt (rowIndex);
				ApplicationStateManager.UpdateLocationOrder (state);
			} else
				Log.LogWarn (string.Format ("RunSheetViewController::RemoveLocationRow - RowIndex {0} >= AppState LocationOrder Count {1}", rowIndex, state.LocationOrder.Count));
		}

		/// <summary>
		/// Appends a store stop at the end of the run and gives it the next order slot. Example:
		/// with 3 order entries the new one gets LocIndex 3. The table is not rebound here.
		/// </summary>
		public void AddNewStoreLocation(LocationWithDockets newLocWithDocs){

			//add the new location to the MT arrays also
			Locations.Add(newLocWithDocs);
			StoreLocationsWithDockets.Add(newLocWithDocs);
			
			ApplicationState state = ApplicationStateManager.Current;

			LocationIndex index = new LocationIndex ();
			index.LocIndex = state.LocationOrder.Count;
			index.SiteCode = newLocWithDocs.Location.SiteCode;
			state.LocationOrder.Add (index);
			ApplicationStateManager.UpdateLocationOrder (state);

			Log.LogInfo ("Added new location " + newLocWithDocs.Location.Name + " to the run.");
		}
		
		#endregion
		


		#region Locations Table for editing View sort
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			// iOS 7 status bar overlapping top
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				// From iOS 7 content would otherwise extend under the bars; this keeps the table
				// below them.
				EdgesForExtendedLayout = UIRectEdge.None;
			}
			
			// Puts the action button in the nav bar and hides Back, so this list acts as the root
			// of the run tab.
			NavigationItem.RightBarButtonItem = load;
			NavigationItem.HidesBackButton = true;
			// The long-press drag reorders rows. The handler does not check edit mode itself.
			longpress = new UILongPressGestureRecognizer (HandleLongPress);
			LocationTableView.AddGestureRecognizer (longpress);
		}

		//Called when the action button is clicked to reload the screen
		//disables the menu so that you can't chew it up while in edit mode
		public bool TableViewEditingEnabled{
			// Acts only on an actual change. Entering edit mode disables the slide menu. Leaving
			// it restores the menu and saves the row order as it now stands.
			set{
				if (LocationTableView.Editing != value) {
					if (value) {
						LocationTableView.SetEditing (true, true);
						this.SlideMenuController ().MenuEnabled = false;
						SetActionButton ();
					} else {
						LocationTableView.SetEditing (false, false);
						this.SlideMenuController ().MenuEnabled = true;
						SetActionButton ();
						SaveCurrentLocationOrder ();
					}
				}
			}

			// Reads false before the nib has loaded, which ViewWillAppear relies on when deciding
			// whether to refresh.
			get{
				if(LocationTableView == null)
					return false;

				return LocationTableView.Editing;
			}
		}

		/////Sort of he LongPressGesture Recognister 
		private void HandleLongPress (UILongPressGestureRecognizer obj)
		{
			// Began snapshots the pressed cell and hides it, Changed drags the snapshot and swaps
			// rows as it crosses them, and any other state drops the snapshot back onto its final
			// row.
			var state = obj.State;
			CGPoint location = obj.LocationInView (LocationTableView);
			NSIndexPath indexPath = LocationTableView.IndexPathForRowAtPoint (location);
			
			switch (state) {
			case UIGestureRecognizerState.Began:
				// A press outside any row starts no drag; Changed and the end state then bail out
				// because snapshot stays null.
				if (indexPath != null) {
					sourceIndexPath = indexPath;
					UITableViewCell cell = LocationTableView.CellAt(indexPath);
					snapshot = customSnapshotFromView (cell);
					
					CGPoint centre = cell.Center;
					snapshot.Center = centre;
					snapshot.Alpha = 0.0f;
					LocationTableView.AddSubview (snapshot);
					// Fades the snapshot in at the finger's height, slightly enlarged, while
					// fading the real cell out; the cell is hidden once the fade finishes.
					UIView.Animate (0.25, () => {
						centre.Y = location.Y;
						snapshot.Center = centre;
						snapshot.Transform = CGAffineTransform.MakeScale (1.05f, 1.05f);
						snapshot.Alpha = 0.98f;
						cell.Alpha = 0.0f;
					}, () => {
						cell.Hidden = true;
					});
				}
				break;
				
			case UIGestureRecognizerState.Changed:
				if (snapshot == null)
					break;
				// Only Y follows the finger, so the snapshot slides vertically within the table.
				CGPoint newCenter = snapshot.Center;
				newCenter.Y = location.Y;
				snapshot.Center = newCenter;
				
				// Crossing into another row swaps the model and persisted order first, then moves
				// the table row to match, so the data stays in step with what is drawn.
				if (indexPath != null && indexPath.Row != sourceIndexPath.Row) {
					MoveLocationRow (sourceIndexPath.Row, indexPath.Row , false);
					LocationTableView.MoveRow (sourceIndexPath, indexPath);
					sourceIndexPath = indexPath;
				}

				break;

			default:
				// Ends with nothing to drop if no row was picked up.
				if (sourceIndexPath == null || snapshot == null)
					break;
				UITableViewCell cell2 = LocationTableView.CellAt(sourceIndexPath);
				cell2.Hidden = false;
				cell2.Alpha = 0.0f;
				// Animates the snapshot onto the dragged row's cell and fades the cell back in,
				// then discards the snapshot and clears the drag state.
				UIView.Animate (0.25, () => {
					snapshot.Center = cell2.Center;
					snapshot.Transform = CGAffineTransform.MakeIdentity();
					snapshot.Alpha = 0.0f;
					cell2.Alpha = 1.0f;
				}, () => {
					sourceIndexPath = null;
					snapshot.RemoveFromSuperview ();
					snapshot = null;
				});
				break;
			}
		}

		/// <summary>
		/// Renders the cell's layer into an image at the main screen's scale (scale 0) and wraps it
		/// in an image view with a soft shadow offset to the left, used as the floating drag image.
		/// </summary>
		private UIView customSnapshotFromView(UIView view) {

			// view being a cell
			// Make an image from the input view.
			UIGraphics.BeginImageContextWithOptions (view.Frame.Size, false, 0);
			view.Layer.RenderInContext (UIGraphics.GetCurrentContext ());
			UIImage img = UIGraphics.GetImageFromCurrentImageContext ();
			UIGraphics.EndImageContext ();
			
			// Create an image view.
			return new UIImageView (img) {
				Layer = {
					MasksToBounds = false,
					CornerRadius = 0.0f,
					ShadowOffset = new CGSize (-5.0f, 0.0f),
					ShadowRadius = 5.0f,
					ShadowOpacity = 0.4f
				}
			};
		}
		
		//Check all locations have been visited and loaded before being able to depart the warehouse.
		public bool CanDepart()
		{
			// True only if every row has its items loaded; an empty run also returns true.
			bool canDepart = true;
			foreach (LocationWithDockets loc in locations) {
				if (!loc.ItemsLoaded) {
					canDepart = false;
					break;
				}
			}
			return canDepart;
		}

		/// <summary>
		/// Shows an overlay, fetches one docket, then handles it on the UI thread. If the workflow
		/// is already past the warehouse stages, the docket is rejected and the driver told.
		/// Otherwise it is acknowledged, added to the run, and the rows are rebuilt.
		/// </summary>
		public void SetDocketWithOverLay(string docketGUID)
		{
			//fire off a loading hud view
			InvokeOnMainThread(() => {
				_loadPop = new LoadingOverlay(View.Bounds, "Requesting Docket from Server.....");
				View.Add(_loadPop);
			});

			DocketManager.GetDocketFromServer(docketGUID,
				() => { //On Success
					InvokeOnMainThread(async () => {
						Docket docket = DocketManager.FindByGUID(docketGUID);

						_loadPop.Hide();
						// The docket was fetched but is not found locally, so it is only logged.
						if(docket == null) {
							Log.LogWarn("Docket dispatch - could not find docket saved " + docketGUID);
							return;
						}
						// New dockets are accepted only in NO_RUN, AWAITING_RUN,
						// WAREHOUSE_WAITING_TO_LOAD or WAREHOUSE_LOADING; any other state means
						// the van has left the warehouse.
						if(
							AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.NO_RUN &&
							AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN &&
							AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD &&
							AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING){
							Log.LogInfo(String.Format("Rejecting new docket ({0}) since not at warehouse.",docket.DocketNumber));
							DocketManager.UpdateDocketStatus(docket, DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED), String.Empty);
							await Utils.ShowAlert ("Docket Removed", "The new docket "+ docket.DocketNumber + " cannot be accepted since you have departed the warehouse.", "Ok");

						} else {
							//add docket and persist the saved run
							DocketManager.AcknowledgeDocketDispatch(docket);
							// Added to the in-memory run; UpdateLocations then regroups it into
							// pickup and delivery rows.
							RunSheet.Dockets.Add(docket);
							
							//reload all the UI elements
							UpdateLocations();
						}
					});}, 
				
				() => { //on failure
					InvokeOnMainThread(()=> {
						// On failure only the overlay is closed and an alert shown; the message
						// says a retry follows, but none is started here.
						_loadPop.Hide();
						
						new UIAlertView("Failed to Retrieve Docket From Server",
							"An error has occurred retrieving the Docket from the server. Please wait a few moments while a retry is attempted.", (UIAlertViewDelegate)null,null, 
							"Ok").Show();
					});
				});
		}


		/// <summary>
		/// Batch form of SetDocketWithOverLay using the same accept or reject rule. GUIDs not found
		/// locally are skipped with a warning in both branches, and rejection is sent in one status
		/// update for all found dockets.
		/// </summary>
		public void SetDocketsWithOverLay(string[] docketGUIDs)
		{
			//fire off a loading hud view
			InvokeOnMainThread(() => {
				_loadPop = new LoadingOverlay(View.Bounds, "Requesting Dockets from Server.....");
				View.Add(_loadPop);
			});
			
			DocketManager.GetDocketsFromServer(docketGUIDs, new Action(() => { //On Success
				InvokeOnMainThread(async () => {

					_loadPop.Hide();

					if(
						AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.NO_RUN &&
						AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN &&
						AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD &&
						AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING){
						
						List<Docket> receivedDockets = new List<Docket>();
						
						foreach(string DocketGuid in docketGUIDs) {
							Docket docket = DocketManager.FindByGUID(DocketGuid);
							if(docket == null) {
								Log.LogWarn("Docket dispatch - could not find docket saved " + DocketGuid);
								continue;
							}
							receivedDockets.Add(docket);
							Log.LogInfo(String.Format("Rejecting new docket ({0}) since not at warehouse.",docket.DocketNumber));
						}
						// Marks every docket found as rejected in one call; an empty list is still
						// passed through.
						DocketManager.UpdateDocketsStatus(receivedDockets, DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED), String.Empty);
						await Utils.ShowAlert ("Dockets Removed", "The new dockets cannot be accepted since you have departed the warehouse.", "Ok");
					} else {
						//add docket and persist the saved run
						foreach(string DocketGuid in docketGUIDs)
						{
							Docket docket = DocketManager.FindByGUID(DocketGuid);
							if(docket !=null){
								DocketManager.AcknowledgeDocketDispatch(docket);
								// Each docket is acknowledged and added one by one, and the rows
								// are rebuilt once after the loop.
								RunSheet.Dockets.Add(docket);
								
								
								
							} else {
								Log.LogWarn("Docket dispatch - could not find docket saved " + DocketGuid);
								
							}
						}
						//reload all the UI elements
						UpdateLocations();
					}

					}); 
				
				}), () => { //on failure
					InvokeOnMainThread(()=> {
						_loadPop.Hide();
						
						new UIAlertView("Failed to Retrieve Dockets From Server",
							"An error has occurred retrieving the Dockets from the server. Please wait a few moments while a retry is attempted.", (UIAlertViewDelegate)null,null, 
							"Ok").Show();
					});
				});
		}
		
		public void UnAllocateDocketWithOverLay(string docketGUID)
		{
			// Runs on the UI thread because it awaits an alert. Its only button is "Unallocate
			// Docket", so the removal always follows once the driver taps it.
			InvokeOnMainThread(async () => {
				
				Docket docket = DocketManager.FindByGUID(docketGUID);
				await Utils.ShowAlert("Acknowledge Unallocate of Docket", "Please acknowledge the request to unallocate the  Docket " + docket.DocketNumber + " from the Run", "Unallocate Docket");
				
				// Matched by DocketUID, so any copy of the docket in the run is removed. The run
				// is saved before the local docket is deleted, and then the rows are rebuilt.
				RunSheet.Dockets.RemoveAll(d => d.DocketUID == docket.DocketUID);
				RunSheetManager.Update(RunSheet);
				DocketManager.DeleteDocket(docket);
				UpdateLocations();
				
			});
		}

		/// <summary>
		/// Rebuilds every row list from the run's dockets: group by location, split into warehouse,
		/// store and customer lists, concatenate stores then customers into locations, then apply
		/// the persisted order and bind. Failures are logged and leave the lists as far as they
		/// got.
		/// </summary>
		private void UpdateLocations()
		{
			try {
				// Clear existing dockets
				ClearLocations ();

				// Create a new lookup dictionary. We define our equality comparer here.
				var locationMap = new Dictionary<Location, LocationWithDockets> (new LocationComparer ());

				// Build the locations
				if (RunSheet != null) {
					// Each docket counts toward its pickup stop and, unless it is delivered to a
					// warehouse, its delivery stop. LocationComparer makes equal locations share
					// one entry.
					foreach (Docket d in RunSheet.Dockets) {


						// Warehouse location first
						LocationWithDockets pickupLoc;
						if (!locationMap.TryGetValue (d.PickupLocation, out pickupLoc)) {
							pickupLoc = new LocationWithDockets (d.PickupLocation, RunSheet);
							locationMap.Add (d.PickupLocation, pickupLoc);
						}


						// Check if the docket has been rejected
						if (d.Status == DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED)) {
							// Rejected dockets are kept on the row separately; they do not count
							// toward Dockets.
							pickupLoc.RejectedDockets.Add (d);
						} else {

							//if you have only rejected dockets in this location and no other normal dockets then
							//adjust this location and its site code in the location order
							if (pickupLoc.Dockets.Count == 0 && pickupLoc.RejectedDockets.Count > 0) {
								if (pickupLoc.Location.SiteCode != d.PickupLocation.SiteCode) {
									ReplaceLocationOrderSiteCode (pickupLoc.Location.SiteCode, d.PickupLocation.SiteCode);
								}
								pickupLoc.Location = d.PickupLocation;
							}
							pickupLoc.Add (d);

						}

						// Unless warehouse is drop off then add drop off location
						if (!d.DeliveryLocation.IsWarehouse ) {
							LocationWithDockets deliveryLoc;
							if (!locationMap.TryGetValue (d.DeliveryLocation, out deliveryLoc)) {
								deliveryLoc = new LocationWithDockets (d.DeliveryLocation, RunSheet);
								locationMap.Add (d.DeliveryLocation, deliveryLoc);
							}
							
							// Check if the docket has been rejected
							if (d.Status == DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED)) {
								deliveryLoc.RejectedDockets.Add (d);
							} else {

								// Same hand-over as for pickups: a row seen only through rejected
								// dockets adopts the live docket's location.
								if (deliveryLoc.Dockets.Count == 0 && deliveryLoc.RejectedDockets.Count > 0) {
									if (deliveryLoc.Location.SiteCode != d.DeliveryLocation.SiteCode) {
										ReplaceLocationOrderSiteCode (deliveryLoc.Location.SiteCode, d.DeliveryLocation.SiteCode);
									}
									deliveryLoc.Location = d.DeliveryLocation;
								}


								deliveryLoc.Add (d);
							}
						}

					}             

					// First split up the locations
					var values = new List<LocationWithDockets>();
					values.AddRange(locationMap.Values);

					// Every warehouse location is kept, whatever its dockets' status.
					warehouseLocationsWithDockets = values.Where (lwd => lwd.Location.IsWarehouse).ToList ();
					// A store is dropped only when all its dockets are rejected. Example: 2
					// rejected and 0 live is dropped; 2 rejected and 1 live is kept.
					storeLocationsWithDockets = values.Where (lwd => lwd.Location.IsStore && (lwd.RejectedDockets.Count == 0 || lwd.Dockets.Count > 0)).ToList ();
					// Customers are the non-store, non-warehouse locations, with the same rule for
					// all-rejected rows.
					customerLocationsWithDockets = values.Where (lwd => !lwd.Location.IsStore && (lwd.RejectedDockets.Count == 0 || lwd.Dockets.Count > 0) && !lwd.Location.IsWarehouse).ToList ();

					// Stores come before customers here; this is the order a fresh LocationOrder
					// is built from.
					locations.AddRange(storeLocationsWithDockets);
					locations.AddRange(customerLocationsWithDockets);
				}

				// Runs even without a run sheet. The empty list then either creates an empty order
				// or prunes the persisted one.
				OrderLocations ();

				Log.LogInfo("Setting " + locations.Count + " Locations");
				SetLocations ();

			} catch(Exception ex) {
				Log.LogErrorStr("Failed to set Locations", ex);
			}

		}

		/// <summary>
		/// Renames only the first order entry with the old site code and saves the state; it does
		/// nothing if none matches.
		/// </summary>
		private void ReplaceLocationOrderSiteCode (string originalSiteCode, string newSiteCode)
		{
			ApplicationState state = ApplicationStateManager.Current;
			LocationIndex index = state.LocationOrder.Find (l => l.SiteCode == originalSiteCode);
			if (index != null) {
				index.SiteCode = newSiteCode;
				ApplicationStateManager.UpdateLocationOrder (state);
			}

		}

		/// <summary>
		/// Rewrites the whole persisted order from the rows as currently shown, with LocIndex equal
		/// to the row position. Example: rows [C,A] give entries C:0 and A:1.
		/// </summary>
		private void SaveCurrentLocationOrder()
		{
			ApplicationState state = ApplicationStateManager.Current;
			state.LocationOrder.Clear ();
			for (int i = 0; i < locations.Count; i++) {
				LocationWithDockets loc = locations [i];
				LocationIndex index = new LocationIndex ();
				index.LocIndex = i;
				index.SiteCode = loc.Location.SiteCode;
				state.LocationOrder.Add (index);
			}
			ApplicationStateManager.UpdateLocationOrder (state);
		}

		/// <summary>
		/// Sorters the locations so that we show the correct locations - warehouse, store and customer.
		/// it does this by persisting the location indexes in the applications state and sorting using the index pointers
		/// </summary>
		private void OrderLocations ()
		{
			// Aligns the rows with the persisted order in LocationOrder, creating it, repairing
			// it, or just sorting by it.
			ApplicationState state = ApplicationStateManager.Current;
			List<LocationIndex> order = state.LocationOrder;
			
			// No order create one
			if (order == null || order.Count == 0) {
				if (order == null) {
					order = new List<LocationIndex> ();
					state.LocationOrder = order;
				}
				for (int i = 0; i < locations.Count; i++) {
					LocationWithDockets loc = locations [i];
					LocationIndex index = new LocationIndex ();
					index.LocIndex = i;
					index.SiteCode = loc.Location.SiteCode;
					order.Add (index);
				}
				ApplicationStateManager.UpdateLocationOrder (state);
				
			} else {
				
				// Check to see if there are new documents. This will be the case if new dockets come in mid run
				if (order.Count != Locations.Count) {
					Log.LogInfo ("Fixing location order");
					var newLocations = new List<LocationWithDockets> (Locations);
					
					// All locations in the order must be in the current list of locations
					for (int i = order.Count-1; i >= 0; i--) {
						LocationIndex li = order [i];
						LocationWithDockets lwd = Locations.Find (l => l.Location.SiteCode == li.SiteCode);
						if (lwd == null) {
							order.RemoveAt (i);
						} else
							newLocations.Remove (lwd);
					}

					// Any locations left in the lists were not in the old order, and must be appended
					if (newLocations.Count > 0) { 
						// New rows continue from the last entry's LocIndex, not the largest one.
						// Example: order [A:0,B:1,C:2] with rows A, C, D removes B and appends
						// D:3.
						int newCount = order.Count > 0 ? order [order.Count-1].LocIndex + 1 : 0;
						foreach (LocationWithDockets lwd in newLocations) {
							LocationIndex li = new LocationIndex ();
							li.LocIndex = newCount;
							li.SiteCode = lwd.Location.SiteCode;
							order.Add (li);
							newCount++;
						}
					}
					ApplicationStateManager.UpdateLocationOrder (state);
				}
				
				// Sort the current list of locations
				locations.Sort (new OrderLocationSorter (order));
			}
		}

		/// <summary>
		/// Returns the first row still NOT_DONE in table order, or null when every row has moved
		/// on.
		/// </summary>
		private LocationWithDockets FindNextLocationToProcess( )
		{
			//return the first location that has not been done yet
			for (int i = 0; i < locations.Count; i++) {
				if(locations[i].Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.NOT_DONE)) {
					return locations[i];
				}
				
			}
			return null;
		}

		/// <summary>
		/// True when every row before locationIndex is COMPLETED, REJECTED or PARTIAL_REJECTED.
		/// Index 0 checks nothing and returns true.
		/// </summary>
		private bool CompletedLocationsUpTo(int locationIndex)
		{
			//loop through all comletd and return if any have not been marked as completed
			bool completed = true;
			for (int i = 0; i < locationIndex; i++) {
				if (locations[i].Location.Status != LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.COMPLETED)) {
                    if (locations[i].Location.Status != LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.REJECTED)) {
                        if (locations[i].Location.Status != LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.PARTIAL_REJECTED)) {
							completed = false;
							break;
						}
					}
				}
			}

			return completed;
		}

		/// <summary>
		/// Compares two Location objects to determine order
		/// </summary>
		class OrderLocationSorter : IComparer<LocationWithDockets>
		{
			/// <summary>
			/// The live LocationOrder list from the application state, looked up on every
			/// comparison.
			/// </summary>
			List<LocationIndex> order;
			
			public OrderLocationSorter(List<LocationIndex> order)
			{
				this.order = order;
			}
			/// <summary>
			/// Orders rows by their order entry's LocIndex, matched by site code. A row with no
			/// entry sorts before rows that have one. Example: x unknown, y at LocIndex 2 returns
			/// -1, so x comes first. Two unknown rows compare equal.
			/// </summary>
			public int Compare(LocationWithDockets x, LocationWithDockets y)
			{
				LocationIndex xl = order.Find(o => o.SiteCode == x.Location.SiteCode);
				LocationIndex yl = order.Find(o => o.SiteCode == y.Location.SiteCode);
				
				if (xl == null && yl == null)
					return 0;
				else if (yl == null)
					return 1;
				else if (xl == null)
					return -1;

				if (xl.LocIndex > yl.LocIndex)
					return 1;
				else if (xl.LocIndex == yl.LocIndex)
					return 0;
				else
					return -1;
			}
		}
		#endregion
	}
}
