/*
 * Provides the slide-out menus for the run sheet, delivery window, arrive-location and
 * depart-location screens. Each menu view controller attaches a matching BaseMenuTableViewSource
 * subclass, and that source sets each row's label and icon and handles the tap for it. Row taps
 * branch on AppDelegate.WorkFlow.CurrentState, on whether a run sheet is loaded and on location or
 * item statuses, then either show a UIAlertView or push a screen onto
 * AppDelegate.RunSheetNavigationController. Several branches also change run sheet status and
 * advance the workflow before navigating. Every RowSelected checks that the owning controller has
 * a SlideMenuController before acting on the tap.
 */
using System;
using MonoTouch.Dialog;
using ZalraVan.BusinessLayer.Managers;
using System.Collections.Generic;
using ZalraVan.Core.MT;
using Xamarin;
using au.com.pelreza.mobile.runsheetmanagement;
using System.Linq;
using Foundation;
using UIKit;
using ZalraVan.Actions;

//From the Table View Tutorials https://developer.xamarin.com/recipes/ios/standard_controls/table_view/basic_inset/

namespace ZalraVan.Views.Menus
{
	/// <summary>
	/// SUBCLASS OF THE UITableViewSource. The model for providing the UITableView new rows and sections.
	/// </summary>
	public class RunSheetMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		//Declare a constant for the number of sections to be displayed.
		const int NUMBER_OF_SECTIONS = 1;
		//Declare a constant for the number of rows in a section based on the enum declared
		const int NUMBER_OF_ROWS = 6;

		/// <summary>
		/// Read at draw and tap time for RunSheet, Locations and WarehouseLocationsWithDockets, so
		/// the menu reflects the run sheet controller's current state rather than a copy taken at
		/// construction.
		/// </summary>
		RunSheetViewController controller;

		/// <summary>
		/// The row count passed to the base must stay in step with the cases 0 to 5 in GetCell and
		/// RowSelected; a row with no case gets the base cell with no label or icon set here.
		/// </summary>
		public RunSheetMenuViewControllerTableViewSource (RunSheetViewController controller) : base(NUMBER_OF_ROWS)
		{
			this.controller = controller;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			//Get a reusable cell object from the Table Cell managed queue
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			// Row 0 is the only row whose label changes. It is recomputed whenever the table
			// reloads, which RowSelected triggers after every handled tap.
			switch (indexPath.Row) {
			case 0:
				if (controller.RunSheet != null) {
					// This state test matches the one in RowSelected row 0, so the "Reject Run"
					// label always leads to the reject action; change both together.
					if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.OFFERED ||
						AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN ||
						AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.ARRIVED) {
						cell.TextLabel.Text = "Reject Run";
						cell.ImageView.Image = UIImage.FromBundle ("Attention-icon.png");
					} else {
						cell.TextLabel.Text = "Next Location";
						cell.ImageView.Image = UIImage.FromBundle ("right-arrow.png");
					}
				} else {
					cell.TextLabel.Text = "Download Run";
					cell.ImageView.Image = UIImage.FromBundle ("Download.png");
				}
				break;

			case 1:
				cell.TextLabel.Text = "Delivery Windows";
				cell.ImageView.Image = UIImage.FromBundle ("Delivery.png");
				break;

			case 2:
				cell.ImageView.Image = UIImage.FromBundle ("Warehouse.png");
				cell.TextLabel.Text = "Return to Warehouse";
				break;

			case 3:
				cell.ImageView.Image = UIImage.FromBundle ("plus-icon.png");
				cell.TextLabel.Text = "Add Location to Run";
				break;

			case 4:
				cell.ImageView.Image = UIImage.FromBundle ("Numerical Sorting.png");
				cell.TextLabel.Text = "Order Run";
				break;

			case 5:
				cell.ImageView.Image = UIImage.FromBundle ("Exit.png");
				cell.TextLabel.Text = "Log Off";
				break;
			}
			return cell;
		}

		/// <summary>
		/// Filters controller.Locations down to those loaded from the first warehouse location, and
		/// returns true if any delivery docket item there has the OFFLOADED status value. An empty
		/// filter result gives false. WarehouseLocationsWithDockets must hold at least one entry or
		/// the [0] index throws.
		/// </summary>
		bool HasStartedLoading ()
		{
			return RunSheetManager.FilterLocationsToLoadFromWarehouse (controller.WarehouseLocationsWithDockets [0].Location, controller.Locations).Any (l =>
				l.DeliveryDockets.Any (docket => 
				docket.Items.Any (i =>
					i.Status != null &&
				i.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.OFFLOADED))));
		}

		/// <summary>
		/// When the controller has no slide menu the tap is only deselected. Otherwise the row's
		/// action runs, then the table reloads so row 0's label can change, and the row is
		/// deselected.
		/// </summary>
		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			if (controller.SlideMenuController () != null) {
				switch (indexPath.Row) {
				case 0:
					// Without a run sheet, row 0 offers a download. With one, it rejects the run
					// in the pre-departure and arrived states and moves to the next location in
					// any other state.
					if (controller.RunSheet != null) {
						if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.OFFERED ||
							AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN ||
							AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.ARRIVED) {
							// A run cannot be rejected once any item to load from the warehouse
							// has been marked offloaded.
							if (HasStartedLoading ()) {
								var cannotRejectAlert = new UIAlertView () {
									Title = "Reject Run",
									Message = "Cannot reject the run as you have started loading."
								};		
								cannotRejectAlert.AddButton ("Ok");
								cannotRejectAlert.CancelButtonIndex = 0;
								cannotRejectAlert.Show ();
							} else {
								AppDelegate.RunSheetNavigationController.PushViewController (new RejectRunViewController (controller.RunSheet, null), true);
							}
						} else {
							controller.MoveToNextLocation ();
						}
					} else {
						// The Clicked handler runs after the menu has already been toggled closed
						// below. "Yes" is added first, so it is button index 0.
						var downloadRun = new UIAlertView () {
							Title = "Download Run",
							Message = "Today's Run has not been downloaded to the device. Would you like to request a dispatch of today's run ?"
						};		
						downloadRun.AddButton ("Yes");
						downloadRun.AddButton ("No Thanks");
						downloadRun.Clicked += delegate(object sender, UIButtonEventArgs e) {
							if (e.ButtonIndex == 0) {
								controller.DownloadRun ();
							}
						};		
						downloadRun.Show ();
					}
					// This toggle follows every branch of row 0, including those that only show an
					// alert.
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				case 1:
					// Switches the tab bar to the delivery window navigation stack instead of
					// pushing onto the run sheet stack.
					controller.SlideMenuController ().ToggleMenuAnimated ();
					AppDelegate.tabBarController.SelectedViewController = AppDelegate.DeliveryWindowNavigationController;
					break;

				case 2:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					if (controller.RunSheet != null) {
						// DEPARTED state: the return is allowed only if
						// RunStatusManager.ReturnToLastLocation accepts the first warehouse
						// location. Otherwise an alert says the chance has expired.
						if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.DEPARTED) {
							if (RunStatusManager.ReturnToLastLocation (controller.WarehouseLocationsWithDockets [0])) {
								RunSheet runSheet = AppDelegate.runSheetViewController.RunSheet;
								// The run sheet is set to LOADING and the workflow moves on before
								// the load screen is pushed, so that screen opens in the
								// returned-to-warehouse state.
								RunSheetManager.UpdateRunSheetStatus (runSheet, RunSheetStateManagement.RUN_SHEET_STATUS.LOADING);

								AppDelegate.WorkFlow.MoveNext (Command.RETURNED_TO_WAREHOUSE);
								List<LocationWithDockets> locationsToLoad = RunSheetManager.FilterLocationsToLoadFromWarehouse (controller.WarehouseLocationsWithDockets [0].Location, controller.Locations);
								// Home runs load per docket and pass HandleDocketsRemoved back to
								// the run sheet controller. Other runs load per location item.
								if (runSheet.IsHomeRun) {
									AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLoadDocketsController (runSheet, locationsToLoad, controller.WarehouseLocationsWithDockets [0], controller.HandleDocketsRemoved), true);
								} else {
									AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLoadLocationsItemsController (runSheet, locationsToLoad, controller.WarehouseLocationsWithDockets [0]), true);
								}
							} else {
								var alert = new UIAlertView () {
									Title = "Cannot Return to Warehouse",
									Message = "Your chance to return to the warehouse has expired."
								};		
								alert.AddButton ("Ok");
								alert.CancelButtonIndex = 0;
								alert.Show ();
							}
						} else if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.ARRIVED ||
						           AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.OFFLOADING) {
							var alert = new UIAlertView () {
								Title = "Return to Warehouse",
								Message = "You are already at the warehouse. Would you like to continue loading?"
							};	
							alert.AddButton ("Cancel");
							alert.AddButton ("Ok");
							alert.CancelButtonIndex = 0;
							alert.Clicked += delegate(object sender, UIButtonEventArgs e) {
								if (e.ButtonIndex == 1) {
									RunSheet runSheet = controller.RunSheet;
									List<LocationWithDockets> locationsToLoad = RunSheetManager.FilterLocationsToLoadFromWarehouse (controller.WarehouseLocationsWithDockets [0].Location, controller.Locations);
									if (runSheet.IsHomeRun) {
										AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLoadDocketsController (runSheet, locationsToLoad, controller.WarehouseLocationsWithDockets [0], controller.HandleDocketsRemoved), true);
									} else {
										AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLoadLocationsItemsController (runSheet, locationsToLoad, controller.WarehouseLocationsWithDockets [0]), true);
									}
								}
							};		
							alert.Show ();
						} else if (controller.Locations.TrueForAll (l => l.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.DELIVERED) || l.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.LOADING) || l.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.PICKINGUP))) {
							var confirmReturnToWarehouse = new UIAlertView () {
								Title = "Return to Warehouse",
								Message = "Are you sure you have returned to the warehouse?"
							};		
							confirmReturnToWarehouse.AddButton ("Yes");
							confirmReturnToWarehouse.AddButton ("No");
							confirmReturnToWarehouse.Clicked += delegate(object sender, UIButtonEventArgs e) {
								if (e.ButtonIndex == 0) {
									// The order matters: pending depart updates are sent, the
									// warehouse is marked arrived, the run sheet becomes
									// OFFLOADING and the workflow advances. Only then does the
									// stack pop to root without animation, so the unload screen
									// sits directly above the root.
									RunStatusManager.InvokeDepartUpdatesNow ();
									LocationWithDockets warehouseLocationWithDockets = RunSheetManager.GetWarehouseLocationWithDocketsForUnloading ();
									RunStatusManager.ArriveLocation (warehouseLocationWithDockets);

									RunSheetManager.UpdateRunSheetStatus (AppDelegate.runSheetViewController.RunSheet, RunSheetStateManagement.RUN_SHEET_STATUS.OFFLOADING);
									AppDelegate.WorkFlow.MoveNext (Command.RETURNED_TO_WAREHOUSE);
									AppDelegate.RunSheetNavigationController.PopToRootViewController (false);
									AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnloadLocationItemsViewController (warehouseLocationWithDockets), true);
								}
							};		
							confirmReturnToWarehouse.Show ();
						} else {
							// Reached when a run sheet exists, the state is not DEPARTED, ARRIVED
							// or OFFLOADING, and some location is still in another status.
							var cannotReturnAlert = new UIAlertView () {
								Title = "Cannot Return to Warehouse",
								Message = "The Run has been started and you should complete all locations before returning to the warehouse"
							};		
							cannotReturnAlert.AddButton ("Ok");
							cannotReturnAlert.CancelButtonIndex = 0;
							cannotReturnAlert.Show ();
						}
					} else {
						// Without a run sheet there is nothing to unload, so only an alert is
						// shown.
						var nothingToReturnAlert = new UIAlertView () {
							Title = "Nothing to Return",
							Message = "You have no items to unload at the warehouse. Either log off or wait for the next run to be dispatched."
						};		
						nothingToReturnAlert.AddButton ("Ok");
						nothingToReturnAlert.CancelButtonIndex = 0;
						nothingToReturnAlert.Show ();
					}
					break;

				case 3:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					// The checks run in order: no run sheet, then not yet started (DOWNLOADED or
					// LOGGEDIN), then at the warehouse (ARRIVED or OFFLOADING). Only a run in any
					// other state opens the new location screen, which receives the run sheet
					// controller.
					if (controller.RunSheet == null) {
						var cannotAddLocationAlert = new UIAlertView () {
							Title = "Add Location to Run",
							Message = "You cannot add a new location to the Run until the Run has been downloaded."
						};		
						cannotAddLocationAlert.AddButton ("Ok");
						cannotAddLocationAlert.CancelButtonIndex = 0;
						cannotAddLocationAlert.Show ();
					} else if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.DOWNLOADED || AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.LOGGEDIN) {
						var cannotAddLocationAlert = new UIAlertView () {
							Title = "Add Location to Run",
							Message = "You cannot add a new location to the Run until the Run has been started."
						};		
						cannotAddLocationAlert.AddButton ("Ok");
						cannotAddLocationAlert.CancelButtonIndex = 0;
						cannotAddLocationAlert.Show ();
					} else if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.ARRIVED || AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.OFFLOADING) {
						var cannotAddLocationAlert = new UIAlertView () {
							Title = "Add Location to Run",
							Message = "You cannot add a new location to the Run while at the warehouse."
						};		
						cannotAddLocationAlert.AddButton ("Ok");
						cannotAddLocationAlert.CancelButtonIndex = 0;
						cannotAddLocationAlert.Show ();
					} else {
						AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetNewLocationViewController (controller), true);
					}
					break;

				case 4:
					// Row 4 toggles drag reordering of the run sheet table. With no run sheet, the
					// tap only closes the menu.
					controller.SlideMenuController ().ToggleMenuAnimated ();

					if (controller.RunSheet != null) {
						if (!controller.TableViewEditingEnabled) {
							// Reordering is refused once the run sheet status is EN_ROUTE,
							// DEPARTED or OFFLOADING. Any other status shows the instructions
							// first.
							if (controller.RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.EN_ROUTE) ||
								controller.RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED) ||
								controller.RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.OFFLOADING)) {
								var orderingAfterDeparture = new UIAlertView () {
									Title = "Order Run",
									Message = "You cannot change the run order after departing the warehouse."
								};
								orderingAfterDeparture.AddButton ("OK");
								orderingAfterDeparture.Show ();
							} else {
								var startOrderingLocations = new UIAlertView () {
									Title = "Starting Run Ordering",
									Message = "To order locations tap and hold on the icon on the right of the location and move it." +
										"\r\n\r\nTap on Done when you're finished."
								};
								startOrderingLocations.AddButton ("OK");
								// The only button is "OK", so dismissing the instructions always
								// turns editing on.
								startOrderingLocations.Clicked += delegate {
									controller.TableViewEditingEnabled = true;
								};
								startOrderingLocations.Show ();
							}
						} else {
							// A tap while editing is on ends it without any prompt.
							controller.TableViewEditingEnabled = false;
						}
					}
					break;

				case 5:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					// With no run sheet, log off needs only a confirmation. "Confirm and Log off"
					// is index 0.
					if (controller.RunSheet == null) {
						var confirmLogOff = new UIAlertView () {
							Title = "Log Off",
							Message = "A Run hasn't been downoaded to this device. If you logoff then you may not be dispatched a Run until you log back in. Do you still wish to log off?"
						};		
						confirmLogOff.AddButton ("Confirm and Log off");
						confirmLogOff.AddButton ("Remain Logged On");
						confirmLogOff.Clicked += delegate(object sender, UIButtonEventArgs e) {
							if (e.ButtonIndex == 0) {
								var logOffAction = new LogOffAction ();
								logOffAction.action (false);
							}
						};		
						confirmLogOff.Show ();
					} else {
						// Locations still NEW or PENDING count as incomplete. Any such location
						// blocks both log off and end of day.
						var incompleteLocations = controller.Locations.Where (l => l.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.NEW) || l.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.PENDING)).ToList ();
						if (incompleteLocations == null || incompleteLocations.Count == 0) {
							// While still logged in, the driver must choose between returning to
							// the warehouse and confirming end of day before logging off.
							if (AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.NOTLOGGEDIN) {
								var confirmEndOfDay = new UIAlertView () {
									Title = "Log Off",
									Message = "Before logging off please either select return to warehouse or confirm end of day."
								};
								confirmEndOfDay.AddButton ("Return to Warehouse");
								confirmEndOfDay.AddButton ("Confirm End of Day");
								// Index 0 repeats the return-to-warehouse sequence from row 2. It
								// also calls RunSheetManager.RequestDropZoneForItems before the
								// workflow advances.
								confirmEndOfDay.Clicked += delegate(object sender, UIButtonEventArgs e) {
									if (e.ButtonIndex == 0) {
										RunStatusManager.InvokeDepartUpdatesNow ();
										LocationWithDockets warehouseLocationWithDockets = RunSheetManager.GetWarehouseLocationWithDocketsForUnloading ();
										RunStatusManager.ArriveLocation (warehouseLocationWithDockets);
										RunSheetManager.UpdateRunSheetStatus (AppDelegate.runSheetViewController.RunSheet, RunSheetStateManagement.RUN_SHEET_STATUS.OFFLOADING);
										RunSheetManager.RequestDropZoneForItems ();
										AppDelegate.WorkFlow.MoveNext (Command.RETURNED_TO_WAREHOUSE);
										AppDelegate.RunSheetNavigationController.PopToRootViewController (false);
										AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnloadLocationItemsViewController (warehouseLocationWithDockets), true);
									} else {
										// Popping to root first places the end-of-day screen
										// directly above the root.
										AppDelegate.RunSheetNavigationController.PopToRootViewController (false);
										AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetEndOfDayViewController (), true);
									}
								};		
								confirmEndOfDay.Show ();
							} else {
								var logoffAlert = new UIAlertView () {
									Title = "Log Off",
									Message = "Do you now wish to log off?"
								};		
								logoffAlert.AddButton ("Log off");
								logoffAlert.AddButton ("Remain Logged On");
								logoffAlert.Clicked += delegate(object sender, UIButtonEventArgs e) {
									// "Log off" is index 0. The other button pops the run sheet
									// stack back to its root.
									if (e.ButtonIndex == 0) {
										var logOffAction = new LogOffAction ();
										logOffAction.action (false);
									} else {
										AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
									}
								};		
								logoffAlert.Show ();
							}
						} else {
							var endOfDayError = new UIAlertView () {
								Title = "End of Day Error",
								Message = "You are unable to move to the End of Day as not all locations have been completed successfully. Please complete run before logging off"
							};		
							endOfDayError.AddButton ("Ok");
							endOfDayError.CancelButtonIndex = 0;
							endOfDayError.Show ();
						}
					}
					break;
				}
				// Reloading re-runs GetCell, so row 0 picks up any run sheet or workflow change
				// made by the tap.
				tableView.ReloadData ();
				tableView.DeselectRow (indexPath, true);
			} else {
				tableView.DeselectRow (indexPath, true);
			}
		}
	}

	/// <summary>
	/// SUBCLASS OF THE UIViewContoller for the Main Menu
	/// </summary>
	public class RunSheetMenuViewController : BaseMenuViewController
	{
		/// <summary>
		/// Set from the constructor argument and refreshed from the run sheet controller in
		/// ViewWillAppear. The table source reads controller.RunSheet directly, not this property.
		/// </summary>
		public RunSheet RunSheet { get; set; }

		RunSheetViewController controller;

		RunSheetMenuViewControllerTableViewSource dataSource;

		//Constructor
		public RunSheetMenuViewController (UITableViewStyle tableViewStyle, RunSheet runSheet, RunSheetViewController controller) : base (tableViewStyle)
		{
			this.RunSheet = runSheet;
			this.controller = controller;
			// A single source instance is created here and reattached in both ViewDidLoad and
			// ViewWillAppear.
			dataSource = new RunSheetMenuViewControllerTableViewSource (controller);
		}

		/// <summary>
		/// The source is attached before base.ViewDidLoad runs, so the base setup already sees this
		/// menu's rows.
		/// </summary>
		public override void ViewDidLoad ()
		{
			//Create a new datasource instance for the tableview.
			TableView.Source = dataSource;

			base.ViewDidLoad ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			// Pulls the run sheet controller's current run sheet, which may have been downloaded
			// since construction.
			RunSheet = controller.RunSheet;
			TableView.Source = dataSource;
		}
	}

	/// <summary>
	/// A menu with a single row, whose table source is created each time the view loads.
	/// </summary>
	public class DeliveryWindowMenuViewController : BaseMenuViewController
	{
		RunSheet runSheet;
		DeliveryWindowViewController controller;

		public DeliveryWindowMenuViewController (UITableViewStyle tableViewStyle, RunSheet runSheet, DeliveryWindowViewController controller) : base (tableViewStyle)
		{
			this.runSheet = runSheet;
			this.controller = controller;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new DeliveryWindowMenuViewControllerTableViewSource (controller, runSheet);

			base.ViewDidLoad ();
		}
	}

	/// <summary>
	/// Has one row, "Close"; the run sheet is kept alongside the controller.
	/// </summary>
	public class DeliveryWindowMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		//Declare a constant for the number of sections to be displayed.
		const int NUMBER_OF_SECTIONS = 1;
		//Declare a constant for the number of rows in a section based on the enum declared
		const int NUMBER_OF_ROWS = 1;

		DeliveryWindowViewController controller;
		RunSheet runSheet;

		public DeliveryWindowMenuViewControllerTableViewSource (DeliveryWindowViewController controller, RunSheet runSheet) : base(NUMBER_OF_ROWS)
		{
			this.controller = controller;
			this.runSheet = runSheet;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			//Get a reusable cell object from the Table Cell managed queue
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			int row = indexPath.Row;
			// Only row 0 is configured; the base supplies the cell.
			if (row == 0) {
				cell.ImageView.Image = UIImage.FromBundle ("Close-icon.png");
				cell.TextLabel.Text = "Close";
			}

			return cell;
		}

		/// <summary>
		/// The only action is closing the slide menu. The row is deselected whether or not a slide
		/// menu exists.
		/// </summary>
		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			if (controller.SlideMenuController () != null) {
				int row = indexPath.Row;
				if (row == 0) {
					controller.SlideMenuController ().ToggleMenuAnimated ();
				}
				tableView.DeselectRow (indexPath, true);
			} else {
				tableView.DeselectRow (indexPath, true);
			}
		}
	}

	/// <summary>
	/// The menu shown at an arrived location. It hands its location and controller to a new table
	/// source when the view loads.
	/// </summary>
	public class ArriveLocationMenuViewController : BaseMenuViewController
	{
		LocationWithDockets location;
		ArriveLocationController controller;

		public ArriveLocationMenuViewController (UITableViewStyle tableViewStyle, LocationWithDockets location, ArriveLocationController controller) : base (tableViewStyle)
		{
			this.location = location;
			this.controller = controller;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new ArriveLocationMenuViewControllerTableViewSource (controller, location);

			base.ViewDidLoad ();
		}
	}

	/// <summary>
	/// Offers four rows: cannot complete, details, find item and close. Each tap acts on the
	/// location given at construction.
	/// </summary>
	public class ArriveLocationMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		//Declare a constant for the number of sections to be displayed.
		const int NUMBER_OF_SECTIONS = 1;
		//Declare a constant for the number of rows in a section based on the enum declared
		const int NUMBER_OF_ROWS = 4;

		ArriveLocationController controller;
		LocationWithDockets location;

		public ArriveLocationMenuViewControllerTableViewSource (ArriveLocationController controller, LocationWithDockets location) : base(NUMBER_OF_ROWS)
		{
			this.controller = controller;
			this.location = location;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			//Get a reusable cell object from the Table Cell managed queue
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			switch (indexPath.Row) {
			case 0:
				cell.ImageView.Image = UIImage.FromBundle ("Attention-icon.png");
				cell.TextLabel.Text = "Cannot Complete";
				break;

			case 1:
				cell.ImageView.Image = UIImage.FromBundle ("Button-Info-icon.png");
				cell.TextLabel.Text = "Details";
				break;

			case 2:
				cell.ImageView.Image = UIImage.FromBundle ("search.png");
				cell.TextLabel.Text = "Find Item";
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
			if (controller.SlideMenuController () != null) {
				int row = indexPath.Row;
				switch (row) {
				case 0:
					// Having delivered is checked before having picked up, so a location with both
					// shows the delivered message. Only a location with neither can be marked
					// unable to complete, with the TASK_ARRIVED status and the controller's run
					// sheet locations.
					if (location.HasDeliveredSomething) {
						var cannotCompleteAlert = new UIAlertView () {
							Title = "Cannot Complete",
							Message = "You cannot perform this action since you have delivered items."
						};		
						cannotCompleteAlert.AddButton ("Ok");
						cannotCompleteAlert.Show ();
					} else if (location.HasPickedUpSomething) {
						var cannotCompleteAlert = new UIAlertView () {
							Title = "Cannot Complete",
							Message = "You cannot perform this action since you have picked up items."
						};		
						cannotCompleteAlert.AddButton ("Ok");
						cannotCompleteAlert.Show ();
					} else {
						AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetUnableToUnloadLocationViewController (location, LocationStateManagement.LOCATION_STATUS.TASK_ARRIVED, controller.RunSheetLocations), true);
					}
					// The menu closes after each outcome of row 0, including the two alerts.
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				case 1:
					// The details screen gets null as its second argument.
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController (location, null), true);
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				case 2:
					// The search table type comes from the global run sheet controller: home runs
					// use HOME_LOAD_TRUCK, others DELIVER. The search covers only this location's
					// delivery items.
					ItemTableDataSource.TABLE_TYPE tableType = AppDelegate.runSheetViewController.RunSheet.IsHomeRun ? ItemTableDataSource.TABLE_TYPE.HOME_LOAD_TRUCK : ItemTableDataSource.TABLE_TYPE.DELIVER;
					AppDelegate.RunSheetNavigationController.PushViewController (new SearchViewController (location.DeliveryItems, tableType), true);
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				case 3:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				// Any row beyond the four defined only closes the menu.
				default:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;
				}
			} else {
				tableView.DeselectRow (indexPath, true);
			}
		}
	}

	public class DepartLocationMenuViewController : BaseMenuViewController
	{
		DepartLocationController controller;

		public DepartLocationMenuViewController (UITableViewStyle tableViewStyle, DepartLocationController controller) : base (tableViewStyle)
		{
			this.controller = controller;
		}

		public override void ViewDidLoad ()
		{
			TableView.Source = new DepartLocationMenuViewControllerTableViewSource (controller);

			base.ViewDidLoad ();
		}
	}

	/// <summary>
	/// Has two rows: pickup items and close. Row 0 opens the pickup screen and handles its Done
	/// button here.
	/// </summary>
	public class DepartLocationMenuViewControllerTableViewSource : BaseMenuTableViewSource
	{
		//Declare a constant for the number of sections to be displayed.
		const int NUMBER_OF_SECTIONS = 1;
		//Declare a constant for the number of rows in a section based on the enum declared
		const int NUMBER_OF_ROWS = 2;

		DepartLocationController controller;
		/// <summary>
		/// Holds the pickup screen opened by the latest row 0 tap, so the Done handler can reach
		/// it. Each new tap replaces it.
		/// </summary>
		PickupItemsViewController pickupItemsViewController;

		public DepartLocationMenuViewControllerTableViewSource (DepartLocationController controller) : base(NUMBER_OF_ROWS)
		{
			this.controller = controller;
		}

		//Return a new UITableCell to be used in the TableView
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			//Get a reusable cell object from the Table Cell managed queue
			UITableViewCell cell = base.GetCell (tableView, indexPath);

			switch (indexPath.Row) {
			case 0:
				cell.ImageView.Image = UIImage.FromBundle ("load-items.png");
				cell.TextLabel.Text = "Pickup Items";
				break;

			case 1:
				cell.ImageView.Image = UIImage.FromBundle ("Close-icon.png");
				cell.TextLabel.Text = "Close";
				break;
			}

			return cell;
		}

		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			if (controller.SlideMenuController () != null) {
				int row = indexPath.Row;
				switch (row) {
				case 0:
				{
					controller.SlideMenuController ().ToggleMenuAnimated ();
					// The factory returns a slide menu panel. Its content controller is cast to
					// PickupItemsViewController, which throws if it holds another type.
					SlideMenuController pickupItemsViewControllerPanel = ViewsFactory.GetPickupItemsViewController (controller.Location);

					pickupItemsViewController = (PickupItemsViewController)pickupItemsViewControllerPanel.GetContentViewController ();

					// Each scheduled pickup item of the location is wrapped in a new PickupItem
					// before being handed to the screen.
					List<PickupItem> pickupItems = new List<PickupItem> ();
					foreach (au.com.pelreza.mobile.runsheetmanagement.Item item in controller.Location.PickupItems) {
						pickupItems.Add (new PickupItem (item));
					}

					pickupItemsViewController.PickupItems = pickupItems;
					pickupItemsViewController.Location = controller.Location;
					pickupItemsViewController.RunSheetLocations = controller.RunSheetLocations;

					// The handler stays subscribed until Done succeeds, so each failed Done can be
					// retried with a later tap.
					pickupItemsViewController.Done.Clicked += pickupItemsViewController_Done_Clicked;
					AppDelegate.RunSheetNavigationController.PushViewController (pickupItemsViewControllerPanel, true);
					break;
				}
				case 1:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;

				default:
					controller.SlideMenuController ().ToggleMenuAnimated ();
					break;
				}
			} else {
				tableView.DeselectRow (indexPath, true);
			}
		}
		
		/// <summary>
		/// Creates dockets for the newly added pickup items, then checks whether the location's
		/// pickup dockets are complete. Only then does it pop the pickup screen and unsubscribe;
		/// otherwise it shows an alert and the screen stays open.
		/// </summary>
		void pickupItemsViewController_Done_Clicked (object sender, EventArgs e)
		{
			pickupItemsViewController.CreateDocketsForNewPickupItems ();
			if (controller.Location.PickupDocketsCompleted) {
				AppDelegate.RunSheetNavigationController.PopViewController (true);
				pickupItemsViewController.Done.Clicked -= pickupItemsViewController_Done_Clicked;
			} else {
				var completeScheduledCollections = new UIAlertView () {
					Title = "Incomplete Scheduled Collections",
					Message = "You must complete all scheduled collections."
				};		
				completeScheduledCollections.AddButton ("Ok");
				completeScheduledCollections.Show ();
			}
		}
	}
}
