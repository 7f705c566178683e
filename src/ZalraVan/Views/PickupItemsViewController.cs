/*
 * Runs the pickup screen for one run-sheet stop: it wraps the stop's pickup items in a table, and
 * routes scanner input and editor results into that list. A scan first tries to match a scheduled
 * item on the stop and move its status to loaded. Otherwise it is parsed as a new unscheduled
 * pickup with a computed delivery destination. Editor results come back through the
 * PickupItemAdded and PickupItemUpdated events. While the duplicate-item alert is open,
 * alertIsVisible blocks further scans. CreateDocketsForNewPickupItems passes the collected list to
 * the manager and refreshes the run sheet when dockets were made.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading.Tasks;
using MonoTouch.Dialog;
using Foundation;
using UIKit;
using MessageBar;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.Scanner;
using ZalraVan.BusinessLayer.Managers;
using Extensions = au.com.pelreza.mobile.runsheetmanagement.Extensions;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views {
	[Register("PickupItemsViewController")]
	public class PickupItemsViewController : BaseScanViewController {

	    private UIBarButtonItem done;
		private PickupItemTableDataSource pickupItemTableDataSource;
        private PickupItemsEditorViewController pickupItemsEditorViewController;
        /// <summary>
        /// Holds PickupItem wrappers built from Location.PickupItems, plus any unscheduled items
        /// added by scanning or the editor. It is the list the table shows.
        /// </summary>
        private List<PickupItem> pickupItems = null;
        private LocationWithDockets location = null;
        private UIBarButtonItem addBtn;
		private EventHandler addBtnClicked;
        /// <summary>
        /// Set true when the duplicate-item alert is shown and reset when it is dismissed.
        /// ProcessBarcodeScanned rejects every scan while it is true.
        /// </summary>
        public bool alertIsVisible=false;
	    public PickupItemsViewController (LocationWithDockets location) : base ("PickupItemsViewController", null) {
            Location = location;
            // Builds the list into a new List, so adding or removing entries here leaves
            // location.PickupItems unchanged.
            PickupItems=new List<PickupItem>();
            foreach(var item in location.PickupItems){
                PickupItems.Add(new PickupItem(item));
            }
            Done = new UIBarButtonItem();
            Done.Title = "Done";
            Done.Style = UIBarButtonItemStyle.Done;

	    }

        
	    public UIBarButtonItem Done {
	        get { return done; }
	        set { done = value; }
	    }

	    public List<PickupItem> PickupItems {
	        get { return pickupItems; }
	        set { pickupItems = value; }
	    }

	    public LocationWithDockets Location {
	        get { return location; }
	        // Setting a location discards the current list, including any unscheduled items, and
	        // rebuilds it from value.PickupItems. The value must be non-null.
	        set {
	            location = value;
                pickupItems=new List<PickupItem>();
                foreach(var item in location.PickupItems){
                    pickupItems.Add(new PickupItem (item));
                }
	        }
	    }

        public List<LocationWithDockets> RunSheetLocations { get; set; }

        [Outlet]
        UILabel AddressLBL { get; set; }

        [Outlet]
        UITableView PickedUpItemsTable { get; set; }
     
        #region Process barcode method

        public void CreateDocketsForNewPickupItems() {
            // The manager returns how many dockets it created. The run sheet is refreshed on a
            // background task only when that count is above zero.
            var count = PickupItemManager.CreateDocketsForNewPickupItems(pickupItems, Location);
            if (count > 0) {
                Task.Factory.StartNew(() => { AppDelegate.runSheetViewController.RefreshData(); });
            }
        }

	    

        public override void DidReceiveMemoryWarning ()
        {
            // Releases the view if it doesn't have a superview.
            base.DidReceiveMemoryWarning ();
	    }

	    public override void ViewDidLoad() {
	        base.ViewDidLoad();


            // On iOS 7 and later, keeps the content below the navigation bar instead of extending
            // under it.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7,0))
            {
                this.EdgesForExtendedLayout = UIRectEdge.None;
            }
		 
            this.PickedUpItemsTable.RowHeight =  90;
            this.addBtn = new UIBarButtonItem (UIBarButtonSystemItem.Add);
			// The handler is kept in a field so that ViewWillDisappear can unsubscribe the same
			// delegate instance that ViewWillAppear subscribed.
			this.addBtnClicked = (object sender, EventArgs e) =>
				{
                    this.ShowPickupItemEditor (new PickupItem());
				};

            NavigationItem.RightBarButtonItem = done;
            this.NavigationItem.HidesBackButton = true;
	    }

        public void ShowPickupItemEditor(PickupItem newPui){
            // Detaches and disposes any earlier editor first, so only one editor's events reach
            // this controller at a time.
            DisposeEditor();
            this.pickupItemsEditorViewController = new PickupItemsEditorViewController (newPui);
            this.pickupItemsEditorViewController.PickupItemAdded += AddPickupItem;
            this.pickupItemsEditorViewController.PickupItemUpdated += UpdatePickupItem; 
            AppDelegate.RunSheetNavigationController.PushViewController(pickupItemsEditorViewController, true);
        }

        private void DisposeEditor()
        {
            if(pickupItemsEditorViewController != null){
                pickupItemsEditorViewController.PickupItemAdded -= AddPickupItem;
                pickupItemsEditorViewController.PickupItemUpdated -= UpdatePickupItem;
                pickupItemsEditorViewController.Dispose();
                pickupItemsEditorViewController = null;
            }
        }

	    public enum SEGMENT_INDEX {
	        ADD,
            EDIT,
	        REMOVE
	    }


		/// <summary>
		/// Returns the tail of Me from Start. For example ("ABCDEF", 2) gives "CDEF" and ("ABC", 5)
		/// gives "". A negative Start is treated as 0, and a null or empty input gives "".
		/// </summary>
		public string SafeSubstring(string Me, int Start)
		{
			// does not modify original string; returns new string
			if (string.IsNullOrEmpty (Me) || Start >= Me.Length)
			{
				return string.Empty;
			}
			if (Start < 0)
			{
				Start = 0;
			}

			return Me.Substring (Start); 
		}

		protected override async Task ProcessBarcodeScanned(string barcode) {
			
			// Any scan made while the duplicate alert is open is dropped, with an error tone and a
			// prompt to confirm the alert.
			if(alertIsVisible){
				MessageBar.MessageBarManager.SharedInstance.HideAll();
				PlayLineaSound(base.LineaDevice, 100, base.ErrorTone);
				MessageBar.MessageBarManager.SharedInstance.ShowMessage("Confirm Message", "You must confirm the message below", MessageType.Error);
				return;
			}
			// Strips a leading "00", so "00123" becomes "123" before trimming and prefix handling.
			if (barcode.StartsWith ("00")) {
				barcode = barcode.Remove (0, 2);
			}
			barcode = barcode.Trim ();
			// Removes the prefix together with its fixed-length parameter block, leaving the body
			// that the serial is cut from.
			if (barcode.StartsWith(ZalravanBarcode.BARCODE_PREFIX)) {
				barcode = barcode.SafeSubstring(ZalravanBarcode.BARCODE_PREFIX.Length + ZalravanBarcode.BARCODE_PARAM_LENGTH);
			}
			var serial = barcode.SafeSubstring (ZalravanBarcode.SERIAL_START, ZalravanBarcode.SERIAL_LENGTH);
			// A barcode too short to yield a serial is ignored without any message.
			if (string.IsNullOrEmpty (serial)) {
				return;
			}

			foreach (var item in Location.PickupItems)
			{
				// Compares case-insensitively against both the whole barcode and the serial. A
				// non-empty TestBarcodeValue equal to the barcode matches every item.
				if (item.Barcode.ToUpper () == barcode.ToUpper () || item.Barcode.ToUpper () == serial.ToUpper () || (!string.IsNullOrEmpty(TestBarcodeValue) && TestBarcodeValue == barcode)) {
					// A null or pending status is treated as not yet loaded. The item is marked
					// loaded and saved, and a half-second toast is shown. The first such match
					// ends the scan.
					if (item.Status == null || item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.PENDING)) {
						item.Status = ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.LOADED);
						ItemManager.Save (item);
						MessageBarManager.SharedInstance.HideAll ();
						MessageBarManager.SharedInstance.ShowMessage ("Last Item scanned", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds (0.5));
						SetItems ();
						return;
					} else if (!string.IsNullOrEmpty(TestBarcodeValue) && TestBarcodeValue == barcode) {
						continue;
					} else if (item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.LOADED)) {
						await Utils.ShowAlert ("This Item Already Scanned", item.Description + " has already been scanned for this load. Details are \nDescription " + item.Description + "\nBarcode " + item.Barcode + "\nStatus" + item.Status + "\nQuantity" + item.Quantity + "\n", "Ok");
						return;
					} else if (item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.UNABLE)) {
						// ShowAlert returns the tapped button index, and 1 is "Ok". Moving to
						// loaded clears the unable reason and the PIN.
						var ok = await Utils.ShowAlert ("Change Item Status", item.Description + " is set to unable to load. Do you wish to change it to loaded?", 0, "Cancel", "Ok");
						if (ok == 1) {
							item.Status = ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.LOADED);
							item.UnableReasonGuid = null;
							item.ReasonPIN = null;
							ItemManager.Save (item);
							SetItems ();
						}
						return;
					} else {
						continue;
					}

				}
			}

			// Reached only when no scheduled item consumed the scan. Home stops reject unscheduled
			// pickups.
			if (Location.Location.IsHome()) {
				// Not currently supported
				await Utils.ShowAlert ("Unexpected Item", "Unscheduled pickups are not supported for home deliveries", "Ok");
				return;
			}

			await ProcessUnscheduledScan(barcode);
		}

		private async Task ProcessUnscheduledScan(string barcode) {
			barcode = barcode.Trim ();
			var parsedBarcode = new ZalravanBarcode (barcode);
			if (parsedBarcode.IsValid) {
				// Rejects a parsed barcode already in PickupItems, matching either the full
				// barcode or its serial, case-insensitively.
				if (PickupItems.Exists (pi => pi.Item.Barcode.ToUpper () == barcode.ToUpper () || pi.Item.Barcode.ToUpper () == parsedBarcode.Serial.ToUpper ())) {
					await Utils.ShowAlert ("This Item Already Scanned", parsedBarcode.Serial + " has already been scanned for this load.", "Ok");
				} else {
					// A new item is added to the list and shown, but it is not saved here. Dockets
					// for it are created later through CreateDocketsForNewPickupItems.
					var pickupItem = CreateNewPickupItem (parsedBarcode);
					this.AddPickupItem (pickupItem);
					this.SetItems ();
					Log.LogInfo (string.Format ("PickupItemsViewController::New item scanned - Barcode: {0}, Docket#: {1}, FinalDestination: {2}, Deliver To: {3}, Deliver to warehouse: {4}", barcode, pickupItem.DocketNumber, pickupItem.FinalDestination, pickupItem.DeliveryLocation.Name, pickupItem.DeliverToWarehouse));
				}
			} else {
				MessageBar.MessageBarManager.SharedInstance.HideAll ();
				PlayLineaSound (base.LineaDevice, 100, base.ErrorTone);
				MessageBarManager.SharedInstance.ShowMessage ("ERROR! Invalid Barcode", "The scanned barcode is invalid", MessageType.Error);
			}
		}

		#endregion



		private PickupItem CreateNewPickupItem(ZalravanBarcode barcode) {
			// New unscheduled items always have quantity 1 and store the serial as their barcode,
			// which is what later duplicate checks compare against.
			var item = new Item { Barcode = barcode.Serial, Description = barcode.Product, Quantity = 1 };
			var pickupItem = new PickupItem (item);
			pickupItem.DocketNumber = barcode.Docket;
			// Chooses the destination in this order: a warehouse delivery type goes to the
			// warehouse; an empty destination goes to the warehouse; a destination matching an
			// unactioned store on the run sheet uses that store; any other destination falls back
			// to the warehouse.
			if (barcode.DeliveryType == ZalravanBarcode.DESTINATION_WAREHOUSE) {
				var wh = LocationManager.GetWarehouseLocation ();
				pickupItem.FinalDestination = wh.SiteCode;
				pickupItem.DeliveryLocation = wh;
				pickupItem.DeliverToWarehouse = true;
			} else {
				pickupItem.FinalDestination = barcode.Destination;
				if (string.IsNullOrEmpty (barcode.Destination)) {
					pickupItem.DeliveryLocation = LocationManager.GetWarehouseLocation ();
					pickupItem.DeliverToWarehouse = true;
				} else {
					var loc = LocationManager.GetAllUnActionedStoreLocationsForRunSheet ().Find (l => l.SiteCode == barcode.Destination);
					if (loc != null) {
						pickupItem.DeliveryLocation = LocationManager.Clone(loc);
						pickupItem.DeliverToWarehouse = false;
						// A matched store whose site code equals the warehouse's is still flagged
						// as a warehouse delivery.
						if(loc.SiteCode == LocationManager.GetWarehouseLocation().SiteCode){
							pickupItem.DeliverToWarehouse = true;
						}else{
							pickupItem.DeliverToWarehouse = false;
						}
					} else {
						//it's a home deliver so default to warehouse
						pickupItem.DeliveryLocation = LocationManager.GetWarehouseLocation ();
						pickupItem.DeliverToWarehouse = true;
					}
				}
			}
			return pickupItem;
		}

        public override void ViewWillAppear(bool animated) {
	        base.ViewWillAppear (animated);
	        Title = "Pickups for " + this.Location.Location.Name;
            this.SlideMenuController ().Title = this.Title;
		    // Warehouses show only their name. Other stops show name, two address lines and suburb
		    // with postcode, separated by "\r".
		    if (this.Location.Location.IsWarehouse)
		    {
		        this.AddressLBL.Text = this.Location.Location.Name;
		    }
		    else
		    {
		        this.AddressLBL.Text = this.Location.Location.Name + "\r" + this.Location.Location.Address1 + "\r" + this.Location.Location.Address2 + "\r" + this.Location.Location.Suburb + "," + this.Location.Location.Postcode;
		    }


		    SetItems();
		    // Subscribed on every appearance and unsubscribed in ViewWillDisappear, so repeated
		    // appearances do not stack handlers.
		    this.addBtn.Clicked += addBtnClicked;
	    }

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear (animated);
			if (addBtn != null) {
				addBtn.Clicked -= addBtnClicked;
			}
		}

        void setFont(UILabel label) {
            label.Font=UIFont.FromName("Helvetica", 14);
        }

        private void SetItems()
        {
			// Returns when the table outlet is not loaded, such as before ViewDidLoad or after the
			// outlets are released.
			if ( this.PickedUpItemsTable == null) {
				return;
			}
            // The first call creates the data source. Later calls swap in the current list and
            // title, then reload the table.
            if(pickupItemTableDataSource==null){
                pickupItemTableDataSource=new PickupItemTableDataSource(this.PickupItems, "Pickup Items for " + this.Location.Location.Name, this);
                this.PickedUpItemsTable.Source=pickupItemTableDataSource;
            }else{
                pickupItemTableDataSource.Items=this.PickupItems;
                pickupItemTableDataSource.DisplayName="Pickup Items for " + this.Location.Location.Name;
                this.PickedUpItemsTable.ReloadData();    
            }
        }
        public bool AddPickupItem(PickupItem pickUpItem)
        {
            // Duplicates are detected by case-insensitive barcode. The alert leaves the editor
            // open and returns false to it.
            if(PickupItems.Exists(pi => pi.Item.Barcode.ToUpper() == pickUpItem.Item.Barcode.ToUpper())){
                var a = new UIAlertView () {
                    Title = "This Item Already Added",
                    Message = pickUpItem.Item.Barcode + " has already been added.",
                };
                a.AddButton ("Ok");
                a.CancelButtonIndex = 0;
                a.Clicked+= delegate{alertIsVisible=false;};
                a.Show();
                alertIsVisible =  true;
                return false;
            }

			Log.LogInfo("Adding a pickup item " + pickUpItem.Item.Status);
            PickupItems.Add(pickUpItem);
            // Closes the editor on success. The table itself is refreshed by SetItems, called by
            // the scanner path and by ViewWillAppear when the editor is popped.
            DisposeEditor();
            return true;
        }

        public bool UpdatePickupItem(PickupItem pickUpItem)
        {
			Log.LogInfo("Updating a pickup item " + pickUpItem.Item.Status);
            // Saves only the underlying Item; the list's contents are not changed.
            ItemManager.Save(pickUpItem.Item);
            DisposeEditor();
            return true;
        }


        public void RemovePickupItem(PickupItem pickUpItem)
        {
            // Removes the entry from the list and refreshes the table.
            PickupItems.Remove(pickUpItem);
            SetItems();
        }

        void ReleaseDesignerOutlets ()
        {
            // Nulls each outlet after disposing it, so SetItems stops touching the released table.
            if (AddressLBL != null) {
                AddressLBL.Dispose ();
                AddressLBL = null;
            }

            if (PickedUpItemsTable != null) {
                PickedUpItemsTable.Dispose ();
                PickedUpItemsTable = null;
            }
        }
    }
}
