/*
 * Feeds a single-section table of pickup items for a PickupItemsViewController, with a footer
 * counting the rows. Tapping a row opens an action sheet whose choices depend on whether the item
 * is scheduled. Scheduled items can be confirmed as loaded, recorded manually or marked unable to
 * load. Unscheduled items can be edited or removed through the controller. The controller also
 * supplies the current location, which decides between confirming a load in place and pushing a
 * manual record screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using Mivoza.Runtime.Logging;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Views;

namespace ZalraVan
{
	public class PickupItemTableDataSource : UITableViewSource
	{
		public List<PickupItem> Items { get; set; }
		public string DisplayName { get; set; }
				
		/// <summary>
		/// Supplies Location, ShowPickupItemEditor, RemovePickupItem and alertIsVisible to the row
		/// actions, so it must be set for any tap to work.
		/// </summary>
		PickupItemsViewController controller;
		TableCellFactory<PickupItemCellView> factory = new TableCellFactory<PickupItemCellView>("PickupItemCellID", "PickupItemCellView");

		public PickupItemTableDataSource(List<PickupItem> items, string displayName, PickupItemsViewController controller)
		{
			this.Items = items;
			this.DisplayName = displayName;
			this.controller = controller;
		}
			
		public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
		{
			PickupItemCellView cell = factory.GetCell(tableView);
			if (cell != null) {
				cell.BindDataToCell(Items[indexPath.Row]);
			}
			return cell;
		}

		public override nint RowsInSection(UITableView tableview, nint section)
		{
			return Items.Count;
		}

		public override nint NumberOfSections(UITableView tableView)
		{
			return 1;
		}

		public override string TitleForHeader(UITableView tableView, nint section)
		{
			return DisplayName;
		}

		public override string TitleForFooter(UITableView tableView, nint section)
		{
			// Counts every row whatever its status, for example 4 items gives "Cartons Loaded 4".
			return "Cartons Loaded " + Items.Count;
		}

		public override bool CanEditRow(UITableView tableView, NSIndexPath indexPath)
		{
			return false;
		}

		public override bool CanMoveRow(UITableView tableView, NSIndexPath indexPath)
		{
			return true;
		}

		/// <summary>
		/// Leaves Items untouched, so a move does not change the list order.
		/// </summary>
		public override void MoveRow(UITableView tableView, NSIndexPath sourceIndexPath, NSIndexPath destinationIndexPath)
		{
		}

		public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
		{
			PickupItem pickupItem = Items[indexPath.Row];
			if (pickupItem.isScheduled) {
				// The label uses the same IsHome check as case 1, so the button text always
				// matches what choosing it does.
				string LOAD_BUTTON_NAME = Extensions.IsHome(controller.Location.Location) ? "Confirm Loaded" : "Manual Record";
				UIActionSheet a = new UIActionSheet("Actions");			
				a.Add("Item Details");
				a.Add(LOAD_BUTTON_NAME);
				a.Add("Unable to Load");
				a.Add("Cancel");
				// Indices follow the Add order: Item Details 0, load 1, Unable to Load 2, Cancel
				// 3.
				a.CancelButtonIndex = 3;
				a.DestructiveButtonIndex = 2;
				a.Clicked += delegate(object sender, UIButtonEventArgs e) {
					// Deselecting before the switch clears the highlight for every choice, Cancel
					// included.
					tableView.DeselectRow(indexPath, true);
					switch(e.ButtonIndex){
						case 3: //Do not need to do anything for the Cancel
						break;
						case 0: //Item details
							var vc = ViewsFactory.GetItemDetailsController(pickupItem.Item);
							AppDelegate.RunSheetNavigationController.PushViewController(vc, true);
						break;
						case 1: //Load
							if (Extensions.IsHome(controller.Location.Location)) {
								// "Cancel" is the cancel button at index 0 and "OK" follows at
								// index 1, which is why only ButtonIndex 1 confirms.
								UIAlertView alert = new UIAlertView (
									"Confirm Load",
									string.Format("Please confirm you have loaded this item\r\n{0}.", pickupItem.Item.Description),
									null,
									"Cancel",
									new string[]{ "OK" });
								alert.Clicked += (object sender2, UIButtonEventArgs e2) => {
									if (e2.ButtonIndex == 1) {
										// The status is saved before the row reloads, so the cell
										// redraws with the loaded status at the index path
										// captured at tap time.
										pickupItem.Item.Status = ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.LOADED);
										ItemManager.Save (pickupItem.Item);
										tableView.ReloadRows(new NSIndexPath[]{ indexPath },UITableViewRowAnimation.Fade);
									}
								};
								alert.Show();
							} else {
								AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetManualRecordLoadItemController(pickupItem.Item), true);
							}
							break;
						case 2: //Unable to load
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToLoadItemController(pickupItem.Item), true);
						break;
						default:
							Log.LogWarn ("Error in handling switch from action sheet");
							break;
					}
				};
				a.ShowInView(tableView);
			} else {
				UIActionSheet a = new UIActionSheet("Actions");			
				a.Add("Item Details");
				a.Add("Edit");
				a.Add("Remove");
				a.Add("Cancel");
				a.CancelButtonIndex = 3;
				a.DestructiveButtonIndex = 2;
				a.Clicked += delegate(object sender, UIButtonEventArgs e) {
					tableView.DeselectRow(indexPath, true);
					switch(e.ButtonIndex){
						case 3: //Do not need to do anything for the Cancel
						break;
						case 0: //Item details
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetItemDetailsController(pickupItem.Item), true);
						break;
						case 1: //Edit
							controller.ShowPickupItemEditor(pickupItem);
						break;
						case 2: //Remove
							// Buttons are added Remove then Cancel, so index 0 is Remove and any
							// other index leaves the item in place.
							UIAlertView alert = new UIAlertView () {
								Title = "Remove Item",
								Message = "Do you really want to remove " + pickupItem.Item.Description + " from the list to be picked up"
							};
							alert.AddButton ("Remove");
							alert.AddButton ("Cancel");

							alert.Clicked += delegate(object sender2, UIButtonEventArgs e2) {
								if (e2.ButtonIndex == 0) {
									controller.RemovePickupItem (pickupItem);
								}
							};
							alert.Show ();
							// Records on the controller that the remove confirmation is on screen.
							controller.alertIsVisible = true;
						break;
						default:
							Log.LogWarn ("Error in handling switch from action sheet");
						break;
					}
				};
				a.ShowInView(tableView);
			}			
		}

		/// <summary>
		/// Goes straight to item details for both scheduled and unscheduled items, with no action
		/// sheet.
		/// </summary>
		public override void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath)
		{
			PickupItem pickupItem = Items[indexPath.Row];
			var vc = ViewsFactory.GetItemDetailsController(pickupItem.Item);
			AppDelegate.RunSheetNavigationController.PushViewController(vc, true);
		}
	}
}
