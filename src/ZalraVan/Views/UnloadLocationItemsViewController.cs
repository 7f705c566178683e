/*
 * Drives the unload screen for one location: it builds the list of items to unload, updates each
 * item's status from barcode scans, and finishes the run once every listed item is in a finished
 * status. Warehouse scans move an item to a finished status and remove it from the list. Store and
 * customer scans change the status in place and reload the table. SetItems, the table source's
 * TableReloaded event and the Done button all call AllUnloaded, and when it is true
 * completeUnloading closes the run sheet. It then offers to log off or continue with the next run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZalraVan.Core.MT;
using UIKit;
using Foundation;
using ZalraVan.BusinessLayer.Managers;
using au.com.pelreza.mobile.runsheetmanagement;
using MessageBar;
using ZalraVan.Actions;
using ZalraVan.Core.MT.Scanner;
using ZalraVan.Notifications;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name so the nib can bind it.
    /// </summary>
    [Register("UnloadLocationItemsViewController")]
    public class UnloadLocationItemsViewController : BaseScanViewController
    {
        private LocationWithDockets locationWithDockets;
        public LocationWithDockets LocationWithDockets
        {
            get { return locationWithDockets; }
            // Replacing the location rebuilds the unload list from scratch; value must be non-null
            // because its Location is read at once.
            set
            {               
                locationWithDockets = value;
                itemsToUnload.Clear();
                if (locationWithDockets.Location.IsWarehouse)
                {
                    // The warehouse case replaces the list object rather than filling it, so the
                    // table source keeps the old list until SetItems assigns Items again.
                    itemsToUnload = locationWithDockets.GetItemsToUnloadAtWarehouse(false); 
                }
                else if (locationWithDockets.Location.IsStore)
                {
                    // Stores and all other location types unload the same items: every delivery
                    // item of the location.
                    itemsToUnload.AddRange(locationWithDockets.DeliveryItems);
                }
                else
                {
                    itemsToUnload.AddRange(locationWithDockets.DeliveryItems);
                }
            }
        }

        /// <summary>
        /// Created once by SetItems and reused afterwards; later updates only swap its Items list.
        /// </summary>
        private ItemTableDataSource itemTableDataSource;
        /// <summary>
        /// Working set for the screen; matching a scan searches only this list, and an empty list
        /// counts as fully unloaded.
        /// </summary>
        private List<au.com.pelreza.mobile.runsheetmanagement.Item> itemsToUnload;
        private UIBarButtonItem done;
        /// <summary>
        /// Kept in a field so the same delegate instance can be attached in ViewWillAppear and
        /// detached in ViewWillDisappear.
        /// </summary>
        private EventHandler doneClicked;
        
        public UnloadLocationItemsViewController(LocationWithDockets locationWithDockets) : base("UnloadLocationItemsViewController", null)
        {
            // Builds the list the same way as the property setter, without going through it.
            this.locationWithDockets = locationWithDockets;
            itemsToUnload = new List<au.com.pelreza.mobile.runsheetmanagement.Item>();            
            if (locationWithDockets.Location.IsWarehouse)
            {
                itemsToUnload = locationWithDockets.GetItemsToUnloadAtWarehouse(false);
            }
            else if (locationWithDockets.Location.IsStore)
            {
                itemsToUnload.AddRange(locationWithDockets.DeliveryItems);
            }
            else
            {
                itemsToUnload.AddRange(locationWithDockets.DeliveryItems);
            }

            Title = "Unload Items for " + LocationWithDockets.Location.Name;
        }

        /// <summary>
        /// Leaves locationWithDockets null, so LocationWithDockets must be assigned before the view
        /// appears, because ViewWillAppear reads its Location.
        /// </summary>
        public UnloadLocationItemsViewController() : base("UnloadLocationItemsViewController", null)
        {
            this.itemsToUnload = new List<au.com.pelreza.mobile.runsheetmanagement.Item>();
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Sets both this controller's title and the slide menu controller's title to the same
            // text.
            Title = this.SlideMenuController().Title = "Unload Items for " + LocationWithDockets.Location.Name;

            if (locationWithDockets.Location.IsWarehouse)
            {
                // Warehouse items are fetched again on every appearance, so statuses saved while
                // another screen was shown are reflected; store lists are not refetched.
                itemsToUnload = locationWithDockets.GetItemsToUnloadAtWarehouse(false);
            }
            
            // May finish the run immediately if the list is already empty or every item is already
            // in a finished status.
            SetItems();
            // done exists here because ViewDidLoad runs before the first ViewWillAppear; the
            // matching removal in ViewWillDisappear stops handlers from stacking on repeated
            // appearances.
            done.Clicked += doneClicked;
            NotificationManager.DropZonesReceivedHandler += DropZonesReceivedHandler;
        }

        /// <summary>
        /// Copies only the Zone from the stored copy of each item, so statuses already changed on
        /// this screen are not overwritten.
        /// </summary>
        private void DropZonesReceivedHandler(object sender, EventArgs e)
        {
            // Maintain status, but update any required data
            foreach (var item in itemsToUnload)
            {
                var tempItem = ItemManager.GetItemById(item.ItemId);
                item.Zone = tempItem.Zone;
            }

            // The table is refreshed on the main thread because UIKit must be updated there.
            InvokeOnMainThread(() => {
                SetItems();
            });
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            if (done != null)
            {
                // Guarded because done is only created once the view has loaded.
                done.Clicked -= doneClicked;
            }
            NotificationManager.DropZonesReceivedHandler -= DropZonesReceivedHandler;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // On iOS 7 and later, stops content from extending under the navigation bar.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }
            done = new UIBarButtonItem();
            done.Title = "Done";
            done.Style = UIBarButtonItemStyle.Done;

            doneClicked = (sender, e) =>
            {
                try
                {
                    // Pressing Done does nothing until every item is in a finished status;
                    // exceptions from completion are logged rather than propagated.
                    if (AllUnloaded())
                    {
                        completeUnloading();
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("UnloadLocationItemsViewController::DoneClicked", ex);
                }
            };            
            
            NavigationItem.RightBarButtonItem = done;
            // Hides the back button, so this screen is normally left through completeUnloading.
            NavigationItem.HidesBackButton = true;

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Also detaches here in case the controller is disposed without a ViewWillDisappear.
            NotificationManager.DropZonesReceivedHandler -= DropZonesReceivedHandler;
        }

        protected override async Task ProcessBarcodeScanned(string barcode)
        {
            // Drops a leading "00" before trimming, so "00ABC " becomes "ABC".
            if (barcode.StartsWith("00"))
            {
                barcode = barcode.Remove(0, 2);
            }
            barcode = barcode.Trim();

            if(barcode.StartsWith(ZalravanBarcode.BARCODE_PREFIX))
            {
                // For barcodes with the app prefix, skips the prefix and the fixed parameter field
                // and keeps the rest as the barcode.
                barcode = barcode.SafeSubstring(ZalravanBarcode.BARCODE_PREFIX.Length + ZalravanBarcode.BARCODE_PARAM_LENGTH);
            }

            var Serial = barcode.SafeSubstring(ZalravanBarcode.SERIAL_START, ZalravanBarcode.SERIAL_LENGTH);

            // A scan with no serial part is ignored without any message or sound.
            if (!string.IsNullOrEmpty(Serial))
            {
                // Matches either the whole processed barcode or just its serial part, ignoring
                // case.
                var item = itemsToUnload.Find(i => i.Barcode.ToUpper() == barcode.ToUpper()|| i.Barcode.ToUpper() == Serial.ToUpper());

                // Checks for test scans
                if (item == null)
                {
                    // The configured test barcode stands in for the first item still in the list,
                    // if there is one.
                    if (TestBarcodeValue == barcode)
                    {
                        if (itemsToUnload.Count>0)
                        {
                            item = itemsToUnload[0];
                        }                        
                    }
                }

                if (item != null)
                {
                    // The location type decides the status rules: the warehouse rules remove items
                    // from the list, while the store and customer rules keep them.
                    if (LocationWithDockets.Location.IsWarehouse)
                    {
                        await ProcessWarehouseItems(item, barcode);
                    }
                    else
                    {
                        await ProcessItemsStoresOrCustomers(item, barcode);
                    }                        
                }
                else
                {
                    MessageBarManager.SharedInstance.HideAll();
                    // An unmatched scan clears any visible message, plays the error tone on the
                    // scanner and shows an error bar.
                    PlayLineaSound(LineaDevice, 100, ErrorTone);
                    MessageBarManager.SharedInstance.ShowMessage("ERROR! Incorrect Item", "The scanned item is not required to fulfil this docket number", MessageType.Error);                        
                }
            }
        }

        private async Task ProcessWarehouseItems(au.com.pelreza.mobile.runsheetmanagement.Item item, string barcode)
        {
            // Items marked UnableToUnload or Transferred become UnloadedWarehouse and have their
            // UnableToReturn value cleared.
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnableToUnload) ||
                    item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Transferred))
            {
                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnloadedWarehouse);
                item.UnableToReturn = null;

                ItemManager.Save(item);
                // Removing the item shrinks the list, and SetItems then checks whether the rest
                // are finished; removing the last item leaves an empty list, which counts as
                // finished.
                itemsToUnload.Remove(item);

                MessageBarManager.SharedInstance.HideAll();
                MessageBarManager.SharedInstance.ShowMessage("Last Item scanned", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds(0.5));

                SetItems();
                return;
            }

            // Loaded items scanned at the warehouse are marked Delivered and removed.
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Loaded))
            {
                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered);
                ItemManager.Save(item);
                itemsToUnload.Remove(item);

                MessageBarManager.SharedInstance.HideAll();
                MessageBarManager.SharedInstance.ShowMessage("Last Item scanned", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds(0.5));

                SetItems();
                return;
            }
            else
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NOT_LOADED))
            {
                // Result 0 is the "Unload" button and 1 is "Cancel", in the order of the button
                // array.
                var result = await Utils.ShowAlert("Item Status Error", "The scanned item appears not to have been scanned on to this load. Press Unload to continue or cancel to allow you to Manually unload this item.", new string[] { "Unload", "Cancel" });
                switch (result)
                {
                    //"Unload"
                    case 0:
                        item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnloadedWarehouse);
                        ItemManager.Save(item);
                        itemsToUnload.Remove(item);
                        SetItems();
                        break;

                    //Cancel    
                    case 1:
                        // Cancel only redraws the table; the item keeps its status and stays in
                        // the list.
                        ItemsTable.ReloadData();
                        break;
                }

            }
            else
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered) ||
                    item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnloadedWarehouse))
            {
                await Utils.ShowAlert("This Item Already Scanned", item.Description + " has already been scanned for this load. Details are \n" +
                    "Description " + item.Description + "\n" +
                    "Barcode " + item.Barcode + "\n" +
                    "Status" + item.Status + "\n" +
                    "Quantity" + item.Quantity + "\n", new string[] { "Ok" });
            }
        }

        /// <summary>
        /// Items are never removed from the list here, so completion depends on every listed item
        /// reaching a finished status.
        /// </summary>
        private async Task ProcessItemsStoresOrCustomers(au.com.pelreza.mobile.runsheetmanagement.Item item, string barcode)
        {
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Loaded))
            {
                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered);
                ItemManager.Save(item);
                // Only reloads the table; completion is then checked by the TableReloaded handler,
                // if the source raises that event.
                ItemsTable.ReloadData();
            }
            else 
            if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NOT_LOADED))
            {
                var result = await Utils.ShowAlert("Item Status Error", "The scanned item appears not to have been scanned on to this load. Press Unload to continue or cancel to allow you to Manually unload this item.", new string[] { "Unload", "Cancel" });
                switch (result)
                {
                    //"Unload"
                    case 0:
                        item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered);
                        ItemManager.Save(item);
                        MessageBarManager.SharedInstance.HideAll();
                        MessageBarManager.SharedInstance.ShowMessage("Last Item scanned", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds(0.5));
                        ItemsTable.ReloadData();
                        break;
                    //Cancel    
                    case 1:
                        ItemsTable.ReloadData();
                        break;
                }

            }
            else 
            if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered))
            {
                // A second scan of a delivered item offers to move it to the unable-to-unload flow
                // on a separate screen.
                var result = await Utils.ShowAlert(
                    "Item Already Delivered", 
                    "Details are: \n" +
                       "Description " + item.Description + "\n" +
                       "Barcode " + item.Barcode + "\n\n\n" +
                       "Would you like to change it's status to \"Unable to Unload\"?", new string[] {"Change to Unable to Unload", "Cancel"});

                if (result == 0)
                {
                    // Change to unable to deliver
                    var newUnloadViewController = ViewsFactory.GetUnableToUnloadItemsViewController(item); 
                    // The status is not changed here; the pushed controller handles it.
                    AppDelegate.RunSheetNavigationController.PushViewController(newUnloadViewController, true);
                }
                    
            }
            else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnableToUnload))
            {
                var result = await Utils.ShowAlert(
                    "Item set as unable to unload",
                    "Details are: \n" +
                        "Description " + item.Description + "\n" +
                        "Barcode " + item.Barcode + "\n\n\n" +
                        "Would you like to change it's status to \"Unloaded\"?", new string[] { "Change to Unload", "Cancel" });

                // Clears the recorded reason and returns the item to Delivered; the table is not
                // reloaded in this branch.
                if (result == 0)
                {
                    item.UnableReasonGuid = null;
                    item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered);
                    ItemManager.Save(item);
                }
            }
        }

        /// <summary>
        /// The finished statuses are Delivered, UnloadedWarehouse, UnableToDeliver and Transferred;
        /// a null status or UnableToUnload counts as unfinished, and an empty list returns true.
        /// </summary>
        private bool AllUnloaded()
        {
            return itemsToUnload.TrueForAll(i => i.Status !=null && (i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Delivered) ||
                                        i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnloadedWarehouse) ||
                                        i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UnableToDeliver) ||
                                        i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.Transferred)));
        }

        private void SetItems()
        {
            // Does nothing before the outlets are connected, such as when a drop-zone event
            // arrives before the view loads.
            if (ItemsTable == null) { return; }
            ItemsTable.RowHeight = 70;
            // Completion is checked before the data source is created or updated, so
            // completeUnloading can start while the table still shows the old rows.
            if (AllUnloaded())
            {
                completeUnloading();
            }

            if (itemTableDataSource == null)
            {
                // Home runs use the home docket table layout, and all other runs use the plain
                // docket layout.
                var tableType = AppDelegate.runSheetViewController.RunSheet.IsHomeRun ? ItemTableDataSource.TABLE_TYPE.DOCKET_HOME : ItemTableDataSource.TABLE_TYPE.DOCKET;
                itemTableDataSource = new ItemTableDataSource(itemsToUnload, tableType);                
                ItemsTable.Source = itemTableDataSource;
                // Rechecks completion whenever the source raises TableReloaded, which covers paths
                // that only reload the table.
                itemTableDataSource.TableReloaded += delegate(object sender, EventArgs e)
                {
                    if (AllUnloaded())
                    {
                        completeUnloading();
                    }
                };
            }
            else
            {
                // Reassigns the list because the warehouse path can replace itemsToUnload with a
                // new list object.
                itemTableDataSource.Items = itemsToUnload;
                ItemsTable.ReloadData();
            }            
        }

        private void completeUnloading()
        {
            // Runs the warehouse finish step for any location type, then completes the current run
            // sheet and advances the workflow.
            RunStatusManager.FinishUnloadingAtWarehouse(locationWithDockets);  
            // change status of run sheet to completed
            RunSheetManager.CompleteRunSheet(RunSheetManager.GetCurrent());
            AppDelegate.WorkFlow.MoveNext(Command.UNLOADING_FINISHED);
            // Show alert to provide option to change runsheets or logoff                                            
            var nextRunSheet = RunSheetManager.GetNext();
            var confirmAlert = new UIAlertView()
            {
                Title = "Unloading Completed",
                Message = "All items have been unloaded. Press Log Off to confirm the Run has been completed and then to exit or press Continue to wait for or start the next Run."
            };
            confirmAlert.AddButton("Log Off");
            if (nextRunSheet != null)
            {
                confirmAlert.AddButton("Continue");
            }
            
            confirmAlert.Clicked += (object sender, UIButtonEventArgs e) =>
            {
                // Log off / Exit
                if (e.ButtonIndex == 0)
                {
                    var confirmAction = new LogOffAction();
                    confirmAction.action(false);
                    return;
                }
                // Continue to next run
                else
                {
                    // Clears the saved application state before the next run sheet is installed on
                    // the run sheet screen.
                    ApplicationStateManager.ClearCurrentState(false, false);
                    AppDelegate.runSheetViewController.RunSheet = nextRunSheet;

                    // Reset to a state where a runsheet is loaded
                    if (nextRunSheet != null)
                    {
                        // With a next run, the workflow returns to LoggedIn and the new run
                        // sheet's Guid is saved; without one it returns to AtHome.
                        AppDelegate.WorkFlow.ResetToState(ApplicationStateManager.APPLICATION_STATUS.LoggedIn);
                        ApplicationStateManager.SetRunSheetGuid(nextRunSheet.Guid);
                    }
                    // No runsheet to load
                    else
                    {
                        AppDelegate.WorkFlow.ResetToState(ApplicationStateManager.APPLICATION_STATUS.AtHome);
                    }

                    // Go back to run sheet list viewcontroller
                    AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
                }
            };
            confirmAlert.Show();
        }

        /// <summary>
        /// The outlets are bound from the nib named in the base constructor call.
        /// </summary>
        [Outlet]
        UILabel InstructionsLBL { get; set; }

        [Outlet]
        UITableView ItemsTable { get; set; }

        [Outlet]
        UIScrollView ScrollView { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null, so later null checks such as the one in
        /// SetItems see it as gone.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (InstructionsLBL != null)
            {
                InstructionsLBL.Dispose();
                InstructionsLBL = null;
            }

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
