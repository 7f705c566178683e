/*
 * Drives the warehouse loading screen, where a driver scans every item due for pickup, one
 * location at a time, before departing. The view keeps its own copy of the run's locations in
 * reverse order, and LocationIndex points at the location being loaded. SetLocationToLoad and
 * SetItems move that index past finished locations, refresh the item table and send each finished
 * location's dockets. ProcessBarcodeScanned marks matching items as picked up. Unknown barcodes
 * may add a new pickup item or move another location forward, and that reorder is also written to
 * the persisted application state. When nothing is left, CompleteLoading asks for confirmation,
 * marks the run sheet departed and pushes the depart screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using MessageBar;

using CoreGraphics;
using UIKit;
using Foundation;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;

using System.Resources;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.Scanner;
using Mivoza.Runtime.Logging;
using ZalraVan.BusinessLayer;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Settings.IOS;

namespace ZalraVan.Views
{
	[Register("LoadLocationsItemsViewController")]
	public class LoadLocationsItemsViewController : BaseScanViewController
	{	
		private List<LocationWithDockets> locationWithDockets;
		/// <summary>
		/// Takes a list in run order and stores a reversed copy, then recomputes LocationIndex.
		/// Assigning this property its own getter value therefore flips the order back to the
		/// original.
		/// </summary>
		public List<LocationWithDockets> LocationWithDockets
		{
			get { return locationWithDockets;}
			set
			{
				if (value != null)
				{
					locationWithDockets = new List<LocationWithDockets>(value.AsEnumerable().Reverse());
					Log.LogInfo("Reversing location list in LoadLocationsItemsViewController");
					SetLocationIndex();
				}
				else
				{
					locationWithDockets = null;
				}
			}
		}
		
		private ItemTableDataSource itemTableDataSource;

		// Items in the current location
		private List<Item> locationItemsRemaining;
		/// <summary>
		/// Keyed by barcode and built together with locationItemsRemaining; for duplicate barcodes
		/// the first item wins. Scanned items are removed from the list but stay in the map, so a
		/// repeat scan finds the item with picked-up status and shows the "already scanned" alert.
		/// </summary>
		private Dictionary<string, Item> locationItemsMap;

		private RunSheet runSheet;
		private LocationWithDockets loadingLocation;

		/// <summary>
		/// The location being loaded from; it appears in the completion title and is passed with
		/// new pickup items and to the depart controller.
		/// </summary>
		public LocationWithDockets LoadingLocation
		{
			get	{ return loadingLocation; }
			set	{ loadingLocation = value; }
		}

		/// <summary>
		/// Position in the reversed locationWithDockets of the location now being loaded; values
		/// equal to Count are handled by CurrentLocation and CanComplete.
		/// </summary>
		private int LocationIndex;
		/// <summary>
		/// True only while the awaited Location Complete prompt in SetItems is open.
		/// </summary>
		private bool alertViewVisible;

		public RunSheet RunSheet
		{
			get	{ return runSheet; }
			set	{ runSheet = value; }
		}

		[Outlet]
		private UITableView ItemsTable { get; set; }

		[Outlet]
		private UIScrollView ScrollView { get; set; }

		/// <summary>
		/// Expects locationWithDockets in run order and non-null; it is reversed the same way the
		/// property setter does.
		/// </summary>
		public LoadLocationsItemsViewController(RunSheet runSheet, List<LocationWithDockets> locationWithDockets, LocationWithDockets loadingLocation) : base ("LoadLocationsItemsViewController", null)
		{
			this.loadingLocation = loadingLocation;
			this.runSheet = runSheet;
			this.locationWithDockets = new List<LocationWithDockets>(locationWithDockets.AsEnumerable().Reverse());
			SetLocationIndex();
			Log.LogInfo("Reversing location list in LoadLocationsItemsViewController constructor");

		}
		
		/// <summary>
		/// Leaves the location list, run sheet and loading location unset, so they must be assigned
		/// through the properties before the view appears.
		/// </summary>
		public LoadLocationsItemsViewController() : base ("LoadLocationsItemsViewController", null)
		{

		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
			// Runs before RestoreRun, so RestoringApplicationState is still set here and SetItems
			// will not open the completion alert during a restore.
			SetItems(true, true);

			RestoreRun();
		}

		/// <summary>
		/// Acts only while the app is restoring saved state. Both pickup-location statuses stay on
		/// this screen and clear the restore flag. The delivery status jumps straight to the depart
		/// screen and leaves the flag set. Any other status clears the flag.
		/// </summary>
		private void RestoreRun()
		{
			if (!AppDelegate.RestoringApplicationState)
				return;

			var state = ApplicationStateManager.GetApplicationStatus(ApplicationStateManager.Current);

			switch(state)
			{
				case ApplicationStateManager.APPLICATION_STATUS.ScannedMetrosAtPickupLocation:
				case ApplicationStateManager.APPLICATION_STATUS.BackgroundSyncAtPickupLocation:
					break;
				case ApplicationStateManager.APPLICATION_STATUS.ScannedBarcodesAtDelivery:
					// The list is reversed back to run order before it is handed to the depart
					// controller, matching what CompleteLoading passes.
					AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDepartWarehouseController(this.loadingLocation, new List<LocationWithDockets>(this.LocationWithDockets.AsEnumerable().Reverse())), false);
					return;
				default:
					AppDelegate.RestoringApplicationState = false;
					return;
			}

			AppDelegate.RestoringApplicationState = false;
		}

		private void setFont(UILabel label)
		{
			label.Font = UIFont.FromName("Helvetica", 14);
		}


		/// <summary>
		/// Skips locations that have nothing left to pick up, stopping at the last one. For
		/// example, if locations 0 and 1 are fully picked and 2 is not, the index ends at 2. Needs
		/// a non-null list.
		/// </summary>
		private void SetLocationIndex()
		{			
			LocationIndex = 0;
			while (CanComplete && LocationIndex < locationWithDockets.Count - 1)
			{
				LocationIndex++;
			}			
		}

		/// <summary>
		/// Walks forward from LocationIndex until a location with remaining items is found, loading
		/// its items into the list and map. It returns false when every location up to the last is
		/// finished. If resetItems is false and items are still remaining, the loop is skipped and
		/// the current location is kept.
		/// </summary>
		private bool SetLocationToLoad(bool resetItems)
		{
			if (resetItems)
				locationItemsRemaining = new List<Item>();

			while ((locationItemsRemaining == null || locationItemsRemaining.Count == 0) && LocationIndex < locationWithDockets.Count)
			{
				SetLocationItems(locationWithDockets[LocationIndex]);
				// An empty location advances the index. At the last location the loop breaks,
				// leaving the index on that location and the list empty.
				if (locationItemsRemaining.Count == 0)
				{
					if (LocationIndex < locationWithDockets.Count - 1)
						LocationIndex++;
					else
						break;
				}
			}		

			return (locationItemsRemaining != null && locationItemsRemaining.Count > 0);
		}
				
		/// <summary>
		/// True when the current location has no item whose status is null or to-be-picked-up; an
		/// index past the end also counts as complete.
		/// </summary>
		public bool CanComplete
		{
			get
			{
				if (LocationIndex < locationWithDockets.Count)
				{
					foreach (Docket docket in locationWithDockets[LocationIndex].DeliveryDockets)
					{
						if (docket.Items.Any((Item i) => i.Status == null  || i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ItemToBePickedUp) ))
							return false;
					}
				}
				return true;
			}
		}	

		/// <summary>
		/// True once any item at the current location has the picked-up status. CanChangeLocation
		/// uses it so that a location already being loaded is never swapped out.
		/// </summary>
		public bool CurrentLocationStartedLoading
		{
			get
			{
				if (LocationIndex >= 0 && LocationIndex < locationWithDockets.Count)
				{
					foreach (Docket docket in locationWithDockets[LocationIndex].DeliveryDockets)
					{
						if (docket.Items.Any((Item i) => i.Status != null && i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ItemPickedUp)))
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Null when LocationIndex has run past the list; CanAddNewItem and AddNewItem read it
		/// without a check.
		/// </summary>
		public LocationWithDockets CurrentLocation
		{
			get
			{
				if (LocationIndex < locationWithDockets.Count)
					return locationWithDockets[LocationIndex];
				else
					return null;
			}
		}

		/// <summary>
		/// Sets both titles, then asks for confirmation. Only the Continue button (index 0) acts;
		/// Back just closes the alert, and loading stays where it was.
		/// </summary>
		public void CompleteLoading()
		{
			var title = "Finished Loading Items @" + loadingLocation.Location.Name;
			var slideMenuController = this.SlideMenuController();
			Title = title;
			slideMenuController.Title = title;

			ZalraVanUIAlertView alertView = new ZalraVanUIAlertView()
			{
				Title = "Loading Completed", 
				Message = "Select Continue to confirm that you have completed loading and are about to leave for your first delivery. " +
                "Select back to return to loading the Run Sheet"
			};  

			alertView.AddButton("Continue");
			alertView.AddButton("Back");
			alertView.Show();

			alertView.Clicked += (object sender, UIButtonEventArgs e) => 
			{
				if (e.ButtonIndex == 0)
				{
					// The reset happens before dockets are sent and the workflow advances.
					LocationIndex = 0;
					
					// The last entry of the reversed list is the first location in run order.
					PickupItemManager.SendNewDocketsToServer(
						this.locationWithDockets[this.locationWithDockets.Count - 1]);

					// Update the status of run sheet to Left Warehouse 				
					this.RunSheet.Status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.Departed);
					// Advances the app workflow only after the run sheet status is set to
					// departed.
					AppDelegate.WorkFlow.MoveNext(Command.DepartWarehouse);
									
					var revLocationWithDockets = new List<LocationWithDockets>(locationWithDockets.AsEnumerable().Reverse());
					AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDepartWarehouseController(this.loadingLocation, revLocationWithDockets), true);
				}
			};

		}

		/// <summary>
		/// Refreshes the screen for the current location and reacts when a location has just
		/// finished. resetItems forces a fresh search from LocationIndex. showLocationComplete
		/// controls whether finishing a store shows the completion prompt; finishing a warehouse
		/// always shows it. This method is async void, so callers do not wait for the prompt.
		/// </summary>
		private async void SetItems(bool resetItems, bool showLocationComplete)
		{
			if (ItemsTable == null)
				return;                       
            
			ItemsTable.RowHeight = 70;

			// Compared afterwards to tell whether SetLocationToLoad moved to a new location, which
			// means the previous one just finished.
			var previousIndex = LocationIndex;

			// If no locations, allow back navigation, otherwise drivers get locked in...
			if (locationWithDockets.Count == 0)
			{
				ZalraVanUIAlertView alertView = new ZalraVanUIAlertView()
				{
					Title = "No Locations to Load", 
					Message = "There are no locations to load."
				};  

				alertView.AddButton("Ok");
				alertView.Clicked += (object sender, UIButtonEventArgs e) => 
				{
					AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
				};
				alertView.Show();
				return;
			}   
            
			// When all locations are done, the last finished location's dockets are sent before
			// the completion dialog opens. This is skipped during a restore.
			if (SetLocationToLoad(resetItems) == false && AppDelegate.RestoringApplicationState == false)
			{
				if (previousIndex >= 0 && LocationIndex != previousIndex)
					PickupItemManager.SendNewDocketsToServer(locationWithDockets[previousIndex]);
				CompleteLoading();
			}
			else
			{
				if (previousIndex >= 0 && LocationIndex != previousIndex)
				{
					// Send the items to the Core		
					LocationWithDockets thelocation = locationWithDockets[previousIndex];
					// For example, if a store finishes while showLocationComplete is false (as
					// after a location switch), its dockets are sent at once with no prompt.
					if ((showLocationComplete && thelocation.Location.IsStore) ||
					    thelocation.Location.IsWarehouse) 
					{
						alertViewVisible = true;
						
						int index = await Utils.ShowAlert("Location Complete",
						                                  "Completed scanning for " + locationWithDockets[previousIndex].Location.Name + ".",
						                                  "Ok", "Go Back");
						if (index == 0)
						{
							PickupItemManager.SendNewDocketsToServer(thelocation);
						}
						else
						{
							// "Go Back" steps the index back to the finished location and shows an
							// empty list. The new Next button calls SetItems again without a
							// reset, and that call moves forward and sends the dockets.
							LocationIndex--;
							locationItemsRemaining = new List<Item>();

							// Set up navigatino to move forward
							var slideMenuController = this.SlideMenuController();
							slideMenuController.NavigationItem.RightBarButtonItem = new UIBarButtonItem() { Title = "Next", Style = UIBarButtonItemStyle.Done };
							slideMenuController.NavigationItem.RightBarButtonItem.Clicked += (object sender, EventArgs e) => 
							{
								// Has to be called here for this dialog's lifecycle to end. A hack for the AlertView.
								SetItems(false, false);
								var slideMenuc = this.SlideMenuController();
								slideMenuc.NavigationItem.RightBarButtonItem = null;
							};
						}
						alertViewVisible = false;
					}
					else    
					{
						PickupItemManager.SendNewDocketsToServer(thelocation);
					}
				}

				// Runs after any prompt, so after "Go Back" the title names the location the
				// driver stepped back to.
				var title = "Loading " + locationWithDockets[LocationIndex].Location.Name;
                                               
				var slideMenuController1 = this.SlideMenuController();
				// Home deliveries with a suburb get a two-line title with the suburb on the second
				// line.
				if (locationWithDockets[LocationIndex].Location.IsHome() && !string.IsNullOrWhiteSpace(locationWithDockets[LocationIndex].Location.Suburb))
				{
					Utils.SetNavigationMultilineTitle(slideMenuController1.NavigationItem, title + "\n" + locationWithDockets[LocationIndex].Location.Suburb, 2);
				}
				else
				{					
					Title = slideMenuController1.Title = title;
				}
				Log.LogInfo("Loading Items for " + locationWithDockets[LocationIndex].Location.Name);
			}

			// The data source is created once and reused; later calls swap its items and total and
			// reload the table.
			if (itemTableDataSource == null)
			{
				itemTableDataSource = new ItemTableDataSource(locationItemsRemaining, ItemTableDataSource.TABLE_TYPE.LOAD, 
				                                              locationWithDockets[LocationIndex].NumberOfItemsToLoadAtWarehouse);
				this.ItemsTable.Source = itemTableDataSource;   
			}
			else
			{
				itemTableDataSource.Items = locationItemsRemaining;	
				if (LocationIndex < locationWithDockets.Count)
					itemTableDataSource.TotalNoOfItems = locationWithDockets[LocationIndex].NumberOfItemsToLoadAtWarehouse;
				else
					itemTableDataSource.TotalNoOfItems = 0;
               
				ItemsTable.ReloadData();
			}
		}
		
		/// <summary>
		/// Collects the location's items whose status is null or to-be-picked-up across all its
		/// delivery dockets, then rebuilds the barcode map from them. The parameter hides the field
		/// of the same name.
		/// </summary>
		private void SetLocationItems(LocationWithDockets locationWithDockets)
		{
			locationItemsRemaining = new List<Item>();            
						
			foreach (Docket docket in locationWithDockets.DeliveryDockets)
			{	
				var itemsremaining = docket.Items.Where((Item i) => i.Status == null || i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ItemToBePickedUp)).ToList();
				locationItemsRemaining.AddRange(itemsremaining);
			}          
			
			locationItemsMap = new Dictionary<string, Item>(locationItemsRemaining.Count);
			foreach(Item i in locationItemsRemaining)
			{
				if (!locationItemsMap.ContainsKey(i.Barcode))
					locationItemsMap.Add(i.Barcode, i);
			}
		}                              

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();  

			// On iOS 7 and later this keeps the content from extending under the navigation bar.
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			NavigationItem.SetHidesBackButton(true, false);
		}
        
		/// <summary>
		/// Handles one scan. While a ZalraVanUIAlertView is open, every scan is refused with an
		/// error tone so the alert must be dismissed first. Otherwise the barcode is normalised, a
		/// Serial part is cut out, and both are matched against the current location's remaining
		/// items.
		/// </summary>
		protected async override Task ProcessBarcodeScanned(string barcode)
		{						
			if (ZalraVanUIAlertView.IsAlertViewShowing == true) {
				MessageBarManager.SharedInstance.HideAll();
				PlayLineaSound(LineaDevice, 100, ErrorTone);
				MessageBarManager.SharedInstance.ShowMessage(@"Confirm Alert", @"You must acknowledge the message below", MessageType.Error);
			} else {
				// A leading "00" is dropped before trimming; then a ZalravanBarcode prefix and its
				// parameter block are cut off together.
				if (barcode.StartsWith("00"))
					barcode = barcode.Remove(0,2);
				
				barcode = barcode.Trim();
				if (barcode.StartsWith(ZalravanBarcode.BARCODE_PREFIX)) {
					barcode = barcode.SafeSubstring(ZalravanBarcode.BARCODE_PREFIX.Length + ZalravanBarcode.BARCODE_PARAM_LENGTH);
				}
				
				string Serial = barcode.SafeSubstring(ZalravanBarcode.SERIAL_START, ZalravanBarcode.SERIAL_LENGTH);
				
				// A barcode too short to yield a serial is ignored with no feedback.
				if (string.IsNullOrEmpty(Serial))
					return;
				
				Item item = null;
				// Lookup order is exact barcode, exact serial, then a case-insensitive scan of all
				// keys for either one.
				if (locationItemsMap.ContainsKey (barcode)) {
					item = locationItemsMap [barcode];
				} else if (locationItemsMap.ContainsKey (Serial)) {
					item = locationItemsMap [Serial];
				} else {
					var key = locationItemsMap.Keys.FirstOrDefault((string k) => k.ToUpper() == barcode.ToUpper() || k.ToUpper() == Serial.ToUpper());
					if(key != null)
						item = locationItemsMap[key];
				}

				// When the test barcode value is entered, use the top item in the list of remaining items
				if(item == null && TestBarcodeValue == barcode && locationItemsRemaining.Count > 0)
				{
					item = locationItemsRemaining[0];
				}

				if (item != null) {
					// A null status counts as not yet picked up, the same rule used by CanComplete
					// and SetLocationItems.
					if (item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.ItemToBePickedUp) || item.Status == null) {				
						item.Status = ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.ItemPickedUp);
						ItemManager.Save (item);
						 
						MessageBarManager.SharedInstance.HideAll();
						MessageBarManager.SharedInstance.ShowMessage (@"Last Item scanned", item.Description + @" " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds (1));						
						
						locationItemsRemaining.Remove (item);
						
						// Removing the last remaining item calls SetItems, which advances to the
						// next location or completes loading.
						if (locationItemsRemaining.Count > 0)
							ItemsTable.ReloadData ();
						else
							SetItems(false, true);

						return;
					} else if (item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.ItemPickedUp)) {
						PlayLineaSound (LineaDevice, 100, ErrorTone);	

						await Utils.ShowAlert ("This Item Already Scanned", item.Description + " has already been scanned for this load. Details are "
						                       + "\nDescription " + item.Description + "\nBarcode " + item.Barcode + "\nStatus" + item.Status + "\nQuantity" + item.Quantity + "\n",
						                       "Ok");						
						return;
					}
					// Items with any other status are ignored silently.
					return;
				}
				
				//Check if the item scanned is already actioned at this location
				if (LocationIndex >= 0 && LocationIndex < locationWithDockets.Count && 
						locationWithDockets[LocationIndex].Items.Exists((Item i) => i.Barcode.ToUpper() == barcode.ToUpper() || i.Barcode.ToUpper() == Serial.ToUpper())
				) {
					MessageBarManager.SharedInstance.HideAll();
					PlayLineaSound (LineaDevice, 100, ErrorTone);
					MessageBarManager.SharedInstance.ShowMessage (@"ERROR! Incorrect Item", "The scanned item is already actioned at this location", MessageType.Error);
				}
				else
				{					
					// Barcodes that match no item are tried, in order, as a new pickup for this
					// location, then as a request to load another location next; only if both fail
					// is an error shown.
					if (CanAddNewItem(barcode))
					{
						var addItemAtWarehouseController = new AddItemAtWarehouseViewController(CurrentLocation, new ZalravanBarcode(barcode));
						addItemAtWarehouseController.PickupItemAdded += AddNewItem;
						Utils.DelayPushViewController(addItemAtWarehouseController, AppDelegate.RunSheetNavigationController);
					}
					else if (CanChangeLocation(barcode, Serial))
					{
						Log.LogInfo($"Driver changed the order of the run. Now scanning for {this.locationWithDockets[LocationIndex]}");
					}
					else
					{
						MessageBarManager.SharedInstance.HideAll();
						PlayLineaSound (LineaDevice, 100, ErrorTone);	
						// An empty map means this location had nothing left to scan, so a
						// different message is shown.
						if (locationItemsMap.Count > 0)
						{							
							MessageBarManager.SharedInstance.ShowMessage(@"ERROR! Incorrect Item", "The scanned item is not required to fulfil this location", MessageType.Error);
						}
						else
						{
							MessageBarManager.SharedInstance.ShowMessage(@"Location Completed", "Scanning has been completed for this location", MessageType.Error);	
						}
					}
				}
			}			
		}

		/// <summary>
		/// True only when the barcode parses as a valid ZalravanBarcode addressed to the current
		/// location's site code.
		/// </summary>
		private bool CanAddNewItem(string barcode)
		{
			barcode = barcode.Trim();
			var b = new ZalravanBarcode(barcode);

			return b.IsValid && b.Destination == CurrentLocation.Location.SiteCode;
		}	

		/// <summary>
		/// Only works when scan-to-order is turned on for the kind of location at the head of the
		/// reversed list and the current location has not started loading. It returns true as soon
		/// as a later location holds the barcode, even while the optional confirmation prompt is
		/// still open or is later cancelled.
		/// </summary>
		private bool CanChangeLocation(string barcode, string Serial)
		{
	        if ((locationWithDockets[0].Location.IsHome() && Settings.IOS.Settings.EnableScanToOrderForHomes) ||
	            (locationWithDockets[0].Location.IsStore && Settings.IOS.Settings.EnableScanToOrderForStores))
	        {
	            // only check if current location has not been scanned
                if (!CurrentLocationStartedLoading)
				{
	                var locationIndex = FindLocationWithBarcode(barcode, Serial);
	                // FindLocationWithBarcode returns -1 for the current or earlier locations, so
	                // only a location further along can be chosen. The driver's own preference can
	                // also turn this off.
	                if (locationIndex > 0 && !Settings.IOS.Settings.DriverPreferences.DriverDisabledScanToOrder)
	                {
	                    var newLocation = locationWithDockets[locationIndex];

                        if (Settings.IOS.Settings.ShowScanToOrderLocationChangedPrompt)
                        {
                            ZalraVanUIAlertView alertView = new ZalraVanUIAlertView
                            {
                                Title = "Change Location Order",
                                Message = "You have scanned a barcode for " + newLocation.Location.Name + ".\r\n\r\nDo you wish to make this as the next location to load?"
                            };

                            alertView.AddButton("OK");
                            alertView.AddButton("Cancel");
                            // Cancel is button 1; only OK (button 0) performs the switch.
                            alertView.CancelButtonIndex = 1;
                            alertView.Clicked += (sender, e) =>
                                {
                                    if (e.ButtonIndex == 0)
                                        switchLocation(locationIndex, barcode);
                                };
                            alertView.Show();
                        }
                        else
                        {
                            switchLocation(locationIndex, barcode);
                        }

	                    return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Moves the chosen location into the current slot and pushes the rest back by one. For
		/// example, with [A,B,C,D], LocationIndex 1 and D chosen at index 3, RemoveAt gives [A,B,C]
		/// and Insert gives [A,D,B,C].
		/// </summary>
		private void switchLocation(int locationIndex, string barcodeScanned)
		{
			var newLocation = locationWithDockets[locationIndex];
			var currentLocation = locationWithDockets[LocationIndex];

			// Update view locations
			locationWithDockets.RemoveAt(locationIndex);
			locationWithDockets.Insert(LocationIndex, newLocation);

            // The persisted order is updated as well, so a restore sees the new sequence.
            updateApplicationStateOrder(newLocation.Location.SiteCode, currentLocation.Location.SiteCode);

			// Resets and reloads items for the location now at LocationIndex.
			SetItems(true, false);
			// After a 100 ms wait, the same barcode is processed again on the main thread. Because
			// it now matches the new location's map, it is marked picked up, and a five-second
			// notice names the new location.
			Task.Factory.StartNew(() =>
			{
				System.Threading.Thread.Sleep(100);
				InvokeOnMainThread(() =>
							{
								ProcessBarcodeScanned(barcodeScanned);
								MessageBar.MessageBarManager.SharedInstance.ShowMessage("Changed Order", "Changed to " + newLocation.Location.Name, MessageBar.MessageType.Info, TimeSpan.FromSeconds(5));
							}
				);
			});
		}

		/// <summary>
		/// Takes the entry for siteCode out of the persisted LocationOrder and puts it straight
		/// after moveAfterSiteCode, then renumbers every LocIndex from 0 and saves. If
		/// moveAfterSiteCode is not found, FindIndex gives -1, so the entry is inserted at the
		/// front.
		/// </summary>
		private void updateApplicationStateOrder(string siteCode, string moveAfterSiteCode)
		{
			// Find current location order, and remove it
			var applicationState = ApplicationStateManager.Current;
			// LocationIndex here is the name of the persisted entry type, not the int field of the
			// same name.
			var sourceLocationQuery = applicationState.LocationOrder.Find((LocationIndex l) => {return l.SiteCode == siteCode; });
			applicationState.LocationOrder.Remove(sourceLocationQuery);

			// Then find index of destination in location order for new locationIndex
			var destinationLocationIndex = applicationState.LocationOrder.FindIndex((LocationIndex l) => l.SiteCode == moveAfterSiteCode);

			// Insert after Item
			if (destinationLocationIndex == applicationState.LocationOrder.Count - 1)
				applicationState.LocationOrder.Add(sourceLocationQuery);
			else
				applicationState.LocationOrder.Insert(destinationLocationIndex + 1, sourceLocationQuery);

			// Finally, update locationIndex to reflect array
			for (int i = 0; i < applicationState.LocationOrder.Count; i++)
			{
				applicationState.LocationOrder[i].LocIndex = i;
			}

			ApplicationStateManager.UpdateLocationOrder(applicationState);
		}

		/// <summary>
		/// Returns the index of a later location that still needs an item matching the barcode or
		/// serial, ignoring case, or -1.
		/// </summary>
		private int FindLocationWithBarcode(string barcode, string Serial)
		{
		    // Checks only items with a null or to-be-picked-up status, across every location's
		    // delivery dockets; the first match in list order wins.
		    var index = locationWithDockets.FindIndex((LocationWithDockets lwd) =>
		    {
		        return lwd.DeliveryDockets.Exists((Docket d) =>
		        {
		            return d.Items.Exists((Item i) =>
		                                  ((i.Barcode.ToUpper() == barcode.ToUpper() ||
		                                    i.Barcode.ToUpper() == Serial.ToUpper()) &&
		                                   (i.Status == null ||
		                                    i.Status == ItemStateManagement.GetItemStatus(
		                                        ItemStateManagement.ITEM_STATUS.ItemToBePickedUp))));
		        });
		    });
            
            // run back through all locations and see if one matches
            if (index < 0 && locationWithDockets[0].Location.IsStore && Settings.IOS.Settings.EnableScanToOrderForStores)
            {
                // For stores with scan-to-order on, a valid barcode whose destination matches a
                // location's site code also counts, even when no item matches.
                var parsedBarcode = new ZalravanBarcode(barcode);
                if (parsedBarcode.IsValid)
                {
                    index = locationWithDockets.FindIndex((LocationWithDockets lwd) => lwd.Location.SiteCode == parsedBarcode.Destination);
                }
            }

		    // Locations at or before the current one are rejected, so the order of locations
		    // already reached is never changed.
		    if (index >= 0 && index <= LocationIndex) index = -1;
            return index;
		}

		/// <summary>
		/// Subscribed to PickupItemAdded when the add-item screen is pushed; it creates a docket
		/// linking the new item to the loading location and the current location.
		/// </summary>
		public void AddNewItem(PickupItem item)
		{			
			PickupItemManager.CreateDocketForNewPickupItem (item, LoadingLocation,CurrentLocation);
		}

		/// <summary>
		/// Disposes each outlet that is set and nulls it; after this, SetItems returns early
		/// because ItemsTable is null.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (ItemsTable != null)
			{
				ItemsTable.Dispose();
				ItemsTable = null;
			}

			if (ScrollView != null)
			{
				ScrollView.Dispose();
				ScrollView = null;
			}
		}
	}
}
