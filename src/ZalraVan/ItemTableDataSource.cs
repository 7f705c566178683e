/*
 * Backs a one-section UIKit table of run-sheet items whose header text and tap actions depend on
 * the TABLE_TYPE chosen at construction. Tapping a row raises ItemSelected and then shows an
 * action sheet. The chosen button title decides what happens next: push a details, manual-record
 * or unable-to-load/unload screen, warn through an alert, or, for "Unload", update and save the
 * item status on the spot. That direct unload also removes the item from Items, reloads the table
 * and raises TableReloaded, so the header's remaining count drops while the total stays fixed.
 * processWarehouseUnload replaces the plain status change while the workflow is checking items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;

namespace ZalraVan{
    public class ItemTableDataSource : UITableViewSource
	{
        /// <summary>
        /// Selects the header wording and the action sheet buttons. Only READ_ONLY, LOAD and UNLOAD
        /// get their own sheets; every other value shares the sheet that offers "Unload".
        /// </summary>
        public enum TABLE_TYPE {LOAD,UNLOAD,UNLOAD_NO_SCANNING,READ_ONLY,DELIVER,HOME_LOAD_TRUCK,DOCKET,DOCKET_HOME,SHOW_LOAD,SHOW_LOAD_AND_UNLOAD};
        /// <summary>
        /// Denominator of the header's "x of y" text. Unlike items, it is not reduced when rows are
        /// removed, so with a total of 10 and 4 items left the header reads "(4 of 10)".
        /// </summary>
        private int totalNoOfItems;
		private List<Item> items;
		private ItemTableDataSource.TABLE_TYPE type;
		private string title;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		/// <summary>
		/// Supplies the ItemCellView instances that GetCell binds to items.
		/// </summary>
		TableCellFactory<ItemCellView> factory = new TableCellFactory<ItemCellView>("ItemCellID","ItemCellView");
		public int TotalNoOfItems {
			get {
				return this.totalNoOfItems;
			}
			set {
				totalNoOfItems = value;
			}
		}
		public List<Item> Items {
			get {
				return this.items;
			}
			set {
				items = value;
			}
		}


		/// <summary>
		/// Takes the total explicitly, so the header can count against a larger number than the
		/// list holds, for example 3 items listed out of 12.
		/// </summary>
		public ItemTableDataSource (List<Item> items,ItemTableDataSource.TABLE_TYPE type,int total)
		{
			this.items = items;
			this.totalNoOfItems = total;
			this.type = type;
		}

		/// <summary>
		/// Uses the list's own size as the total, or 0 for a null list; RowsInSection and
		/// TitleForHeader still read items.Count, so they need a non-null list.
		/// </summary>
		public ItemTableDataSource (List<Item> items,ItemTableDataSource.TABLE_TYPE type)
		{
			this.items = items;
			this.totalNoOfItems = items != null ? items.Count : 0;
			this.type = type;
		}

		/// <summary>
		/// Same as the two-argument form but with a fixed header title that overrides the
		/// type-based wording.
		/// </summary>
		public ItemTableDataSource (List<Item> items,ItemTableDataSource.TABLE_TYPE type,string title)
		{
			this.items = items;
			this.totalNoOfItems = items != null ? items.Count : 0;
			this.type = type;
			this.title = title;
		}


		/// <summary>
		/// Because of the row bounds check, a cell whose row falls outside Items is returned
		/// without data bound to it.
		/// </summary>
		public override UITableViewCell GetCell (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			var cell = factory.GetCell(tableView);
			if (cell!=null && indexPath.Row >= 0 && indexPath.Row < this.Items.Count)
			{
				cell.BindDataToCell(Items[indexPath.Row]);
			}
			return cell;
		}

		public override nint RowsInSection (UITableView tableview, nint section)
		{
			return items.Count;
		}

		public override nint NumberOfSections (UITableView tableView)
		{
			return 1;	
		}

		/// <summary>
		/// A non-empty title from the constructor or SetTitle wins. Otherwise READ_ONLY shows "N
		/// Items", LOAD shows the count left to load, and every other type shows the count left to
		/// unload, e.g. "Items Left to Unload : (4 of 10)".
		/// </summary>
		public override string TitleForHeader(UITableView tableView, nint section)
		{
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            switch (type)
            {
                case TABLE_TYPE.READ_ONLY:
                    return items.Count + " Items";
                case TABLE_TYPE.LOAD:
                    return "Items Left to Load : (" + items.Count +" of " + TotalNoOfItems + ")";
                default:
                    return "Items Left to Unload : (" + items.Count +" of " + TotalNoOfItems + ")";
            }
		}

		/// <summary>
		/// Takes effect the next time the table asks for its header, such as after ReloadData.
		/// </summary>
		public void SetTitle(string title)
		{
			this.title = title;
		}

		/// <summary>
		/// Rows never show delete or insert controls.
		/// </summary>
		public override bool CanEditRow (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			return false;
		}

		public override bool CanMoveRow (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			return true;
		}

		public override void MoveRow (UITableView tableView, Foundation.NSIndexPath sourceIndexPath, Foundation.NSIndexPath destinationIndexPath)
		{
				      
		}

		/// <summary>
		/// Returns null instead of throwing when the row is outside the list.
		/// </summary>
		public Item GetItem(Foundation.NSIndexPath indexPath){
			try{
				return items[indexPath.Row];
			}catch(Exception){
				return null;
			}
		}

        /// <summary>
        /// The tapped item is read first, so an out-of-range row throws before any event or sheet.
        /// ItemSelected fires only for a non-null item, and it fires before the sheet appears.
        /// </summary>
        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            Item item = items[indexPath.Row];
            if (item != null)
            {
                if (ItemSelected != null)
                {
                    ItemSelected(this, new ItemSelectedEventArgs() { IndexPath = indexPath, Item = item });
                }
            }

            UIActionSheet actions = null;

            // Button indexes follow the order of the Add calls, so CancelButtonIndex and
            // DestructiveButtonIndex must stay in step with that order whenever buttons are added
            // or reordered.
            if (type == TABLE_TYPE.READ_ONLY)
            {
                actions = new UIActionSheet("Actions");
                actions.Add("Item Details");
                actions.Add("Cancel");
                actions.CancelButtonIndex = 1;
            }
            else if (type == TABLE_TYPE.LOAD)
            {
                actions = new UIActionSheet("Actions");
                actions.Add("Item Details");
                actions.Add("Unable to Load");
                actions.Add("Manual Record");
                actions.Add("Cancel");
                actions.CancelButtonIndex = 3;
                actions.DestructiveButtonIndex = 1;
            }
            else if (type == TABLE_TYPE.UNLOAD)
            {
                actions = new UIActionSheet("Actions");
                actions.Add("Item Details");
                actions.Add("Unable to Unload");
                actions.Add("Manual Record");
                actions.Add("Cancel");
                actions.CancelButtonIndex = 3;
                actions.DestructiveButtonIndex = 1;
            }
            else
            {
                actions = new UIActionSheet("Actions");
                actions.Add("Unload");
                actions.Add("Item Details");
                actions.Add("Unable to Unload");
                actions.Add("Cancel");
                actions.CancelButtonIndex = 3;
                actions.DestructiveButtonIndex = 2;
            }

			// The handler matches on button titles rather than indexes, because the same title
			// sits at different positions across the sheets. It uses the item, indexPath and type
			// captured from this tap.
			actions.Clicked += delegate(object sender, UIButtonEventArgs e) {
				tableView.DeselectRow (indexPath, true);
                var buttonTitle = actions.ButtonTitle(e.ButtonIndex);
                if (buttonTitle == "Item Details")
                {
                    AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetItemDetailsController(item),true);
                }
                else if ((buttonTitle == "Manual Record") && (type == TABLE_TYPE.LOAD) )
                {
                    // A loaded item only gets a notice. An item marked unable to load needs
                    // confirmation with button 0 ("Ok") before the manual load screen opens. Any
                    // other status goes straight to that screen.
                    if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Manual Record", Message = "This item has already been loaded." };
                        alert.AddButton("Ok");
                        alert.Show();
                    }
                    else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_LOAD))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Manual Record", Message = "This item was set as unable to load. Are you sure you wish to record it as loaded?" };
                        alert.AddButton("Ok");
                        alert.AddButton("Cancel");
                        alert.Clicked += delegate (object sender2, UIButtonEventArgs e2)
                        {
                            if (e2.ButtonIndex == 0)
                            {
                                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetManualRecordLoadItemController(item), true);
                            }
                        };
                        alert.Show();
                    }
                    else
                    {
                        AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetManualRecordLoadItemController(item), true);
                    }
                }
                else if ((buttonTitle == "Manual Record") && (type == TABLE_TYPE.UNLOAD) || buttonTitle == "Unload")
                {
                    // Reached by "Manual Record" on an UNLOAD table or by "Unload" on any table,
                    // since && binds tighter than ||. Statuses are checked in this order: already
                    // unloaded or delivered, never loaded, then unable to unload, which asks for
                    // confirmation only outside CHECKING_ITEMS.
                    if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOAD) || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Manual Record", Message = "This item has already been unloaded." };
                        alert.AddButton("Ok");
                        alert.Show();
                    }
                    else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_LOAD) || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NOT_LOADED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Manual Record", Message = "This item cannot be unloaded as it was not loaded." };
                        alert.AddButton("Ok");
                        alert.Show();
                    }
                    else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_UNLOAD) && AppDelegate.WorkFlow.CurrentState!= ApplicationStateManager.APPLICATION_STATUS.CHECKING_ITEMS)
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Manual Record", Message = "This item was set as unable to unload. Are you sure you wish to record it as unloaded?" };
                        alert.AddButton("Ok");
                        alert.AddButton("Cancel");
                        alert.Clicked += delegate (object sender2, UIButtonEventArgs e2)
                        {
                            if (e2.ButtonIndex == 0)
                            {
                                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetManualRecordUnloadItemController(item), true);
                            }
                        };
                        alert.Show();
                    }
                    else
                    {
                        // Only "Unload" changes the item here; "Manual Record" opens the manual
                        // unload screen instead. In CHECKING_ITEMS the warehouse rules apply, so
                        // an item marked unable to unload becomes delivered. Otherwise the item's
                        // unable reason is cleared and its status is set to UNLOAD and saved.
                        if (buttonTitle == "Unload")
                        {
                            if (AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.CHECKING_ITEMS)
                            {
                                processWarehouseUnload(item);
                            }
                            else
                            {
                                item.UnableReasonGuid = null;
                                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOAD);
                                ItemManager.Save(item);
                            }
                            // Remove the item from the list of items
                            var index = Items.IndexOf(item);
                            // The item is dropped from Items after either branch. It is located
                            // with IndexOf rather than with the row captured in indexPath.
                            Items.RemoveAt(index);
                            tableView.ReloadData();
                            // Lets listeners refresh after the list shrinks. The header now shows
                            // one fewer remaining, e.g. "4 of 10" becomes "3 of 10".
                            if (TableReloaded != null)
                            {
                                TableReloaded(this, EventArgs.Empty);
                            }
                        }
                        else
                        {
                            AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetManualRecordUnloadItemController(item), true);
                        }
                    }
                }
                else if (buttonTitle == "Unable to Load")
                {
                    // Only a loaded item needs confirmation before it is recorded as unable to
                    // load.
                    if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Unable to Load", Message = "This item was set as loaded. Are you sure you wish to record it as unable to load?" };
                        alert.AddButton("Ok");
                        alert.AddButton("Cancel");
                        alert.Clicked += delegate (object sender2, UIButtonEventArgs e2)
                        {
                            if (e2.ButtonIndex == 0)
                            {
                                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToLoadItemController(item), true);
                            }
                        };
                        alert.Show();
                    }
                    else
                    {
                        AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToLoadItemController(item), true);
                    }
                }
                else if (buttonTitle == "Unable to Unload")
                {
                    // Items that were never loaded are refused. Unloaded or delivered items need
                    // confirmation with button 0 before the unable-to-unload screen opens. Any
                    // other status goes straight to that screen.
                    if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_LOAD) || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NOT_LOADED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Unable to Unload", Message = "This cannot be done as it was not loaded." };
                        alert.AddButton("Ok");
                        alert.Show();
                    }
                    else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOAD) ||
                            item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED))
                    {
                        UIAlertView alert = new UIAlertView() { Title = "Unable to Unload", Message = "This item was set as unloaded. Are you sure you wish to record it as unable to unload?" };
                        alert.AddButton("Ok");
                        alert.AddButton("Cancel");
                        alert.Clicked += delegate (object sender2, UIButtonEventArgs e2)
                        {
                            if (e2.ButtonIndex == 0)
                            {
                                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToUnloadItemsViewController(item), true);
                            }
                        };
                        alert.Show();
                    }
                    else
                    {
                        AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToUnloadItemsViewController(item), true);
                    }
                }
			};

			// The method returns before any button is chosen, so all follow-up work happens in the
			// Clicked handler attached above.
			actions.ShowInView(tableView);
		}

        /// <summary>
        /// Status rules for unloading while checking items. UNABLE_TO_UNLOAD or IN_CARTAGE becomes
        /// DELIVERED with UnableToReturn cleared, and LOADED becomes UNLOAD. Any other status is
        /// left as it is and not saved.
        /// </summary>
        private void processWarehouseUnload(Item item)
        {
            if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_UNLOAD) ||
            item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.IN_CARTAGE))
            {
                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED);
                item.UnableToReturn = null;
                ItemManager.Save(item);
            }
            else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED))
            {
                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOAD);
                ItemManager.Save(item);
            }
        }

		/// <summary>
		/// Bypasses the action sheet and opens item details directly; no ItemSelected event is
		/// raised.
		/// </summary>
		public override void AccessoryButtonTapped (UITableView tableView, NSIndexPath indexPath)
		{
			var item = items[indexPath.Row];
			AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetItemDetailsController(item), true);
		}

        /// <summary>
        /// Carries the tapped item and its index path to ItemSelected subscribers.
        /// </summary>
        public class ItemSelectedEventArgs : EventArgs
        {
            public Item Item { get; set; }
            public Foundation.NSIndexPath IndexPath { get; set; }
        }

        /// <summary>
        /// Raised only after an item is removed by the "Unload" action.
        /// </summary>
        public event EventHandler TableReloaded;
    }
}
