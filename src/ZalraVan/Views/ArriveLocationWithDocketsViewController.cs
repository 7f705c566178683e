/*
 * A UIKit screen for arriving at a run-sheet stop. Each time it appears it fills the address
 * label, binds the stop's dockets to a read-only table through SetDockets, advances the app
 * workflow, and sets the right bar button to Unload or Load depending on whether the stop has
 * delivery dockets. Load pushes a pickup-items screen and subscribes to its Done button. The Done
 * handler then creates dockets for new pickup items and moves on to the depart screen only once
 * every pickup docket is completed. Notes from the first docket that has any are shown above the
 * table, which is moved up when there are none or the stop is a store.
 */
using Foundation;
using ZalraVan.Core.MT;
using System;
using System.Collections.Generic;
using UIKit;
using System.Text;
using au.com.pelreza.mobile.runsheetmanagement;
using CoreGraphics;

namespace ZalraVan.Views
{
    [Register("ArriveLocationWithDocketsViewController")]
    public class ArriveLocationWithDocketsViewController : BaseViewController
    {
		/// <summary>
		/// Created on the first SetDockets call and reused afterwards, so later appearances refresh
		/// its data rather than replacing the source.
		/// </summary>
		DocketTableDataSource docketTableDataSource;
        /// <summary>
        /// Kept so the Done handler can reach the pickup screen that the Load button last pushed.
        /// </summary>
        PickupItemsViewController pickupItemsViewController;
        public LocationWithDockets LocationWithDockets { get; set; }
        public List<LocationWithDockets> RunSheetLocations { get; set; }

        public ArriveLocationWithDocketsViewController(LocationWithDockets locationWithDockets, List<LocationWithDockets> runSheetLocations) : base("ArriveLocationWithDocketsViewController", null)
        {
            LocationWithDockets = locationWithDockets;
            RunSheetLocations = runSheetLocations;
            // Set here so the title exists before the view appears; ViewWillAppear recomputes it.
            Title = "Arrived @" + LocationWithDockets.Location.Name;
        }
        /// <summary>
        /// This constructor leaves LocationWithDockets null, and ViewWillAppear dereferences it, so
        /// the property must be assigned before the view is shown.
        /// </summary>
        public ArriveLocationWithDocketsViewController() : base("ArriveLocationWithDocketsViewController", null) { }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            Title = "Arrived @" + LocationWithDockets.Location.Name;

            if (LocationWithDockets.Location.IsWarehouse)
            {
                // Warehouses show only their site code, never a street address.
                AddressLBL.Text = LocationWithDockets.Location.SiteCode;
            }
            else
            {

                // Non-blank parts are joined with newlines, so only Address1 and Postcode gives
                // two lines; a blank Address1 with a set Address2 leaves a leading newline.
                var addressString = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Address1))
                {
                    addressString.Append(LocationWithDockets.Location.Address1);
                }
                if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Address2))
                {
                    addressString.Append("\n" + LocationWithDockets.Location.Address2);
                }
                if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Suburb))
                {
                    addressString.Append("\n" + LocationWithDockets.Location.Suburb);
                }
                if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Postcode))
                {
                    addressString.Append("\n" + LocationWithDockets.Location.Postcode);
                }
                AddressLBL.Text = addressString.ToString();
                // Falls back to the site code when every address part is blank.
                if (string.IsNullOrWhiteSpace(AddressLBL.Text))
                {
                    AddressLBL.Text = LocationWithDockets.Location.SiteCode;
                }
            }

            SetDockets();
            // The LOCATION command is sent on every appearance except when the workflow is already
            // in DELIVERY_COMPLETE.
            if (AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.DELIVERY_COMPLETE)
            {
                AppDelegate.WorkFlow.MoveNext(Command.LOCATION);
            }

            // Any delivery docket makes this an unload stop; with none, the button offers loading
            // instead.
            if (LocationWithDockets.DeliveryDockets.Count > 0)
            {
                // Configure Unload Button 
                var unloadButton = new UIBarButtonItem("Unload", UIBarButtonItemStyle.Done, (s, e) =>
                    {
                        AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetArriveLocationController(LocationWithDockets, RunSheetLocations),true);
					});

                NavigationItem.RightBarButtonItem = unloadButton;

            }
            else
            {
                // Configure Load Button 
                var loadButton = new UIBarButtonItem("Load", UIBarButtonItemStyle.Done, (s, e) =>
                    {
                        var slideMenuController = ViewsFactory.GetPickupItemsViewController(LocationWithDockets);
                        // The factory returns a slide-menu container, and its content controller
                        // is cast directly, so a different content type would throw
                        // InvalidCastException.
                        pickupItemsViewController = (PickupItemsViewController)slideMenuController.GetContentViewController();

                        // The pickup screen receives a new list of new PickupItem objects built
                        // from the stop's items rather than the stop's own list.
                        var itemList = new List<PickupItem>();
                        foreach (var item in LocationWithDockets.PickupItems)
                        {
                            itemList.Add(new PickupItem(item));
						}

                        pickupItemsViewController.PickupItems = itemList;
                        pickupItemsViewController.Location = LocationWithDockets;
                        pickupItemsViewController.RunSheetLocations = RunSheetLocations;

                        // Subscribes on every Load tap, but the handler unsubscribes only on the
                        // completed path, so repeated taps can stack handlers.
                        pickupItemsViewController.Done.Clicked += pickupItemsViewController_Done_Clicked;
                        AppDelegate.RunSheetNavigationController.PushViewController(slideMenuController, true);
                    });

                NavigationItem.RightBarButtonItem = loadButton;
            }


            // Stores never show notes; the early return skips the notes lookup and moves the table
            // up to where the notes view starts.
            if (LocationWithDockets.Location.IsStore)
            {
                NotesView.Hidden = true;
                DocketsTable.Frame = new CGRect(0, NotesView.Frame.Y, DocketsTable.Frame.Width, DocketsTable.Frame.Height);
                return;
            }

            // Delivery dockets take precedence over pickup dockets, and only the first docket with
            // non-blank notes is shown.
            Docket notesDocket = null;
            if (LocationWithDockets.DeliveryDockets.Exists(d => !string.IsNullOrWhiteSpace(d.NotesString()))) // any have notes?
            {
                notesDocket = LocationWithDockets.DeliveryDockets.Find(d => !string.IsNullOrWhiteSpace(d.NotesString()));
            }
            else if (LocationWithDockets.PickupDockets.Exists(d => !string.IsNullOrWhiteSpace(d.NotesString()))) // any have notes?
            {
                notesDocket = LocationWithDockets.PickupDockets.Find(d => !string.IsNullOrWhiteSpace(d.NotesString()));
            }

            if (notesDocket != null) // any have notes?
            {
                NotesView.Hidden = false;
                NotesTV.Selectable = true;
                // Makes phone numbers in the notes tappable, which relies on the text view being
                // selectable.
                NotesTV.DataDetectorTypes = UIDataDetectorType.PhoneNumber;
                NotesTV.Text = notesDocket.NotesString();
                // Places the table directly below the visible notes view.
                DocketsTable.Frame = new CGRect(0, NotesView.Frame.Y + NotesView.Frame.Height, DocketsTable.Frame.Width, DocketsTable.Frame.Height);
            }
            else
            {
                NotesView.Hidden = true;
                DocketsTable.Frame = new CGRect(0, NotesView.Frame.Y, DocketsTable.Frame.Width, DocketsTable.Frame.Height);
            }
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        void pickupItemsViewController_Done_Clicked(object sender2, EventArgs e2)
        {
            // Turns pickup items added on that screen into dockets before completion is checked.
            pickupItemsViewController.CreateDocketsForNewPickupItems();
            // If any pickup docket is still incomplete, an alert is shown and the user stays on
            // the pickup screen.
            if (LocationWithDockets.PickupDocketsCompleted)
            {
                AppDelegate.WorkFlow.MoveNext(Command.HAVE_UNLOADED);
                // Pops the pickup screen without animation, then pushes the depart screen, so the
                // depart screen takes its place in the stack.
                AppDelegate.RunSheetNavigationController.PopViewController(false);
                pickupItemsViewController.Done.Clicked -= pickupItemsViewController_Done_Clicked;
                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDepartLocationController(LocationWithDockets, RunSheetLocations, false), true);
            }
            else
            {
                UIAlertView alert = new UIAlertView()
                {
                    Title = "Incomplete Scheduled Collections",
                    Message = "You must complete all scheduled collections."
                };
                alert.AddButton("Ok");
                alert.Show();
            }
        }

        public void SetDockets()
        {
            // The outlet is null before the view loads or after the outlets are released, and in
            // that case nothing is bound.
            if (DocketsTable == null)
            {
                return;
            }
            // Fixed row height of 90 points for every docket row.
            DocketsTable.RowHeight = 90;

            if (docketTableDataSource == null)
            {
                docketTableDataSource = new DocketTableDataSource(LocationWithDockets.Dockets, "Dockets for " + LocationWithDockets.Location.Name, DocketTableDataSource.TABLE_TYPE.READ_ONLY);
                DocketsTable.Source = docketTableDataSource;
            }
            else
            {
                // Re-assigning the source and reloading picks up the current dockets and location
                // name if the stop has changed.
                DocketsTable.Source = docketTableDataSource;
                docketTableDataSource.Dockets = LocationWithDockets.Dockets;
                docketTableDataSource.TableDisplayName = "Dockets for " + LocationWithDockets.Location.Name;
                DocketsTable.ReloadData();
            }
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // On iOS 7 and later, content is kept from extending under the bars, so the frames set
            // in ViewWillAppear start below the navigation bar.
            if(UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }
        }

        [Outlet]
        UILabel AddressLBL { get; set; }

        [Outlet]
        UITableView DocketsTable { get; set; }

        [Outlet]
        UITextView NotesTV { get; set; }

        [Outlet]
        UIView NotesView { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; afterwards SetDockets returns early because
        /// DocketsTable is null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AddressLBL != null)
            {
                AddressLBL.Dispose();
                AddressLBL = null;
            }
            if (DocketsTable != null)
            {
                DocketsTable.Dispose();
                DocketsTable = null;
            }
            if (NotesTV != null)
            {
                NotesTV.Dispose();
                NotesTV = null;
            }
            if (NotesView != null)
            {
                NotesView.Dispose();
                NotesView = null;
            }
        }
    }
}
