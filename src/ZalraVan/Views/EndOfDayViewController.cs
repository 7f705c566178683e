/*
 * Builds the end-of-day screen for the current run sheet. Each time it appears, it lists the items
 * still not delivered in a read-only table. If that list is empty, it offers to log off straight
 * away. Choosing Continue on the segmented control shows a log-off alert; its handler flushes
 * depart updates, ends the day, advances the workflow, and completes the run only when no items
 * remain. Choosing Cancel pops back to the root of the run sheet stack. The segment handler is
 * created in ViewDidLoad, attached in ViewWillAppear and removed in ViewWillDisappear. Two
 * comparers order items by a fixed set of status pairs.
 */
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Actions;
using ZalraVan.Core.MT;
using au.com.pelreza.mobile.runsheetmanagement;
using Mivoza.Runtime.Logging;


namespace ZalraVan.Views
{
	[Register("EndOfDayViewController")]
	public class EndOfDayViewController : BaseViewController
	{
		#region outlets

        /// <summary>
        /// The values follow the segment order in the control, with segment 0 for Continue and 1
        /// for Cancel. The handler casts SelectedSegment straight to this enum, so reordering the
        /// segments changes which action runs.
        /// </summary>
        private enum SEGMENT_INDEX
        {
            CONTINUE = 0,
            CANCEL
        }

		[Outlet]
		UIView contentView { get; set; }

		[Outlet]
		UISegmentedControl ContinueCancelBTNS { get; set; }

		[Outlet]
		UITableView ItemsTable { get; set; }

		[Outlet]
		UIScrollView scrollView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (contentView != null) {
				contentView.Dispose ();
				contentView = null;
			}

			if (ContinueCancelBTNS != null) {
				ContinueCancelBTNS.Dispose ();
				ContinueCancelBTNS = null;
			}

			if (ItemsTable != null) {
				ItemsTable.Dispose ();
				ItemsTable = null;
			}

			if (scrollView != null) {
				scrollView.Dispose ();
				scrollView = null;
			}
		}

		#endregion

		#region ivars

		/// <summary>
		/// Holds the rows shown in the table and the count that decides whether finishing the day
		/// also completes the run. It is replaced by a fresh query on every ViewWillAppear, so the
		/// empty list made in the constructor only covers the time before the first appearance.
		/// </summary>
		List<Item> itemsToUnload;

		#endregion

		#region ivars

		/// <summary>
		/// Created on the first SetItems call and then kept; later calls only swap its Items and
		/// reload the table.
		/// </summary>
		ItemTableDataSource itemTableDataSource;

		#endregion

		public EndOfDayViewController ()
			: base( "EndOfDayViewController", null)
		{
			this.itemsToUnload = new List<Item> ();
		}

        #region events

		/// <summary>
		/// Built once in ViewDidLoad. The same delegate instance is used for += and -=, which is
		/// what lets ViewWillDisappear actually detach it.
		/// </summary>
		EventHandler ContinueCancelBTNSValueChanged;

		#endregion

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

            //IOS7 BHV: don't select under nav bar
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
                EdgesForExtendedLayout = UIRectEdge.None;
			// The Continue handler captures this run sheet object, so completing the run later
			// acts on the sheet read at load time, not on one fetched when the user taps.
			var runSheet = RunSheetManager.GetCurrent ();
			this.Title = "End of Day for " + runSheet.RunNumber;

			// Without the back button, the screen can only be left through the segmented control
			// or the alerts.
			this.NavigationItem.HidesBackButton = true;

			this.ContinueCancelBTNSValueChanged = (object sender, EventArgs e) => {
				// If no segment is selected, SelectedSegment is -1, which matches neither case, so
				// nothing happens.
				var index = (long)(sender as UISegmentedControl).SelectedSegment;
				switch ((SEGMENT_INDEX)index)
				{
					case SEGMENT_INDEX.CONTINUE:
						{
							UIAlertView alert = new UIAlertView()
							{
								Title = "Log Off",
								Message = "You have confirmed it is the end of the day. Do you now wish to log off?"
							};
							alert.AddButton("Log off");
							alert.AddButton("Remain Logged On");
                            // The end-of-day steps run for either button. Only the code after the
                            // try block depends on the choice: index 0 ("Log off") logs off, and
                            // any other index returns to the root of the run sheet stack.
                            alert.Clicked += (object sender2, UIButtonEventArgs e2) =>
							{
								try
								{
                                    // Before doing anything else check the updates queue and clear any un-submitted statuses
                                    RunStatusManager.InvokeDepartUpdatesNow();

									// This runs after the depart updates are flushed. If any step
									// in the block throws, the remaining steps are skipped and the
									// error is logged, but the log-off or navigation choice below
									// still runs.
									RunSheetManager.EndOfDay ();
									AppDelegate.WorkFlow.MoveNext (Command.END_OF_DAY);

									//IF the all the items have been delivered or pickup, then it is complete
									if (this.itemsToUnload.Count == 0) {
										RunSheetManager.CompleteRunSheet (runSheet);
										AppDelegate.WorkFlow.MoveNext (Command.RUN_COMPLETE);
									}
								}
                                catch (Exception ex)
								{
									Log.LogErrorStr ("Cannot move to END_OF_DAY", ex);
								}

                                if (e2.ButtonIndex == 0)
                                {
									new LogOffAction().action(false);
								}
								else
								{
                                    AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
								}
							};
							alert.Show();
						}
						break;
					case SEGMENT_INDEX.CANCEL:
						{
							AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
						}
						break;
				}
			};

            // The content height is the content view's height plus 100 points, so the scroll view
            // can move 100 points past the laid-out content.
            scrollView.ContentSize = new CoreGraphics.CGSize(contentView.Bounds.Size.Width, contentView.Bounds.Height + 100);

		}

		#region item cell

		void SetItems (bool fromWillAppear)
		{
			if (this.ItemsTable == null) return;
			// Each item row is 70 points tall.
			this.ItemsTable.RowHeight = 70;

            // The first call creates the data source over the current list; later calls keep it
            // and only replace Items.
            if (this.itemTableDataSource == null)
            {
                this.itemTableDataSource = new ItemTableDataSource(itemsToUnload, ItemTableDataSource.TABLE_TYPE.READ_ONLY);
                this.ItemsTable.Source = this.itemTableDataSource;
            }
            else
            { //do not reset Source - or it will not apply the Sorters
                this.itemTableDataSource.Items = itemsToUnload;
                this.ItemsTable.ReloadData();
            }
		}

		#endregion

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (this.ContinueCancelBTNS != null) {
				// ViewWillAppear adds the handler on every appearance. Without this removal, a
				// second appearance would attach it twice and one tap would show two alerts.
				this.ContinueCancelBTNS.ValueChanged -= ContinueCancelBTNSValueChanged;
			}
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
            // The list is refreshed before anything else, so the emptiness check below, the table
            // and the Continue handler all see the same set of items.
            this.itemsToUnload = ItemManager.NotDeliveredItems();

			var runSheet = RunSheetManager.GetCurrent ();
			this.Title = "End of Day for " + runSheet.RunNumber;

            // With nothing left to unload, the screen offers to log off at once. Unlike the
            // Continue path, "Log off" here always completes the run sheet, while "Remain Logged
            // On" skips every end-of-day step and only pops to the root.
            if (this.itemsToUnload.Count == 0)
            {
                UIAlertView alert = new UIAlertView()
                {
                    Title = "Log Off",
                    Message = "There are no items to return to the warehouse and the Run is complete. Do you now wish to log off?"
                };
                alert.AddButton("Log off");
                alert.AddButton("Remain Logged On");
                alert.Clicked += (object sender2, UIButtonEventArgs e2) =>
                {
                    if (e2.ButtonIndex == 0)
                    {
                        try
                        {
                            // Before doing anything else check the updates queue and clear any un-submitted statuses
                            RunStatusManager.InvokeDepartUpdatesNow();

                            RunSheetManager.EndOfDay();
                            AppDelegate.WorkFlow.MoveNext(Command.END_OF_DAY);

                            //IF the all the items have been delivered or pickup, then it is complete
                            RunSheetManager.CompleteRunSheet(runSheet);
                            AppDelegate.WorkFlow.MoveNext(Command.RUN_COMPLETE);
                        }
                        catch (Exception ex)
                        {
                            Log.LogErrorStr("Cannot move to END_OF_DAY", ex);
                        }
                        new LogOffAction().action(false);
                    }
                    else
                    {
                        AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
                    }
                };
                alert.Show();
            }

            // The table is still filled while the alert is showing, because Show does not wait for
            // a button press.
            SetItems(true);

			// This is paired with the removal in ViewWillDisappear, so the handler is attached
			// once per visible period.
			this.ContinueCancelBTNS.ValueChanged += ContinueCancelBTNSValueChanged;
		}

    }

	/// <summary>
	/// Orders items by status: ARRIVE_COMPLETE sorts after PICKUP_COMPLETE and after UNDELIVERED.
	/// Equal statuses and every other pair compare as 0. For example, Compare(arrived, undelivered)
	/// gives 1 and Compare(undelivered, arrived) gives -1.
	/// </summary>
	public class PickupItemSorter : System.Collections.Generic.IComparer<au.com.pelreza.mobile.runsheetmanagement.Item>
	{
        public int Compare(au.com.pelreza.mobile.runsheetmanagement.Item x, au.com.pelreza.mobile.runsheetmanagement.Item y)
        {
            // Equal statuses return early, so the rules below only ever see two different
            // statuses.
            if (x.Status == y.Status)
            {
                return 0;
            }
            //Arrived ( Complete ) > Picked Up ( Exception )
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKUP_COMPLETE))
            {
                return 1;
            }
            //Arrived ( Complete ) > Undeliverable ( Exception )
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNDELIVERED))
            {
                return 1;
            }
            //Picked Up ( Exception ) < Arrived ( Complete )
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKUP_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE))
            {
                return -1;
            }
            //Undeliverable ( Exception ) < Arrived ( Complete )
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNDELIVERED) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE))
            {
                return -1;
            }
            return 0;
        }
	}

	/// <summary>
	/// Orders items by status: DELIVER_COMPLETE sorts after ARRIVE_COMPLETE, UNDELIVERED,
	/// PICKUP_COMPLETE and CONVERT_DELIVERY. Any pair that does not involve DELIVER_COMPLETE
	/// compares as 0.
	/// </summary>
	public class DeliveryItemSorter : System.Collections.Generic.IComparer<au.com.pelreza.mobile.runsheetmanagement.Item>
	{
        public int Compare(au.com.pelreza.mobile.runsheetmanagement.Item x, au.com.pelreza.mobile.runsheetmanagement.Item y)
        {
            if (x.Status == y.Status)
            {
                return 0;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE))
            {
                return 1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNDELIVERED))
            {
                return 1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKUP_COMPLETE))
            {
                return 1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.CONVERT_DELIVERY))
            {
                return 1;
            }
            // These rules mirror the four above with -1, so swapping x and y flips the sign for
            // every listed pair.
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKUP_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE))
            {
                return -1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ARRIVE_COMPLETE) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE))
            {
                return -1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNDELIVERED) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE))
            {
                return -1;
            }
            if (x.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.CONVERT_DELIVERY) && y.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVER_COMPLETE))
            {
                return -1;
            }
            return 0;
        }
	}
}
