/*
 * Runs the screen shown before a driver leaves a run-sheet location. It lists the location's
 * pickup items and can prompt once to collect them. It gets a receiver name and signature from a
 * separate signature screen. On Depart it marks pickup dockets delivered, attaches the signature,
 * records the departure and chooses the next screen. ViewDidLoad builds the handlers and the
 * Depart button once, while ViewWillAppear attaches the button handlers and ViewWillDisappear
 * detaches them again. The signatureRequested flag, set by the signature screen's Done handler, is
 * what lets CanComplete allow departure when pickup items exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
    public partial class DepartLocationController : BaseViewController
    {
        /// <summary>
        /// Reused across visits; its Done handler is attached once in ViewDidLoad and detached only
        /// after a successful depart.
        /// </summary>
        private SignatureViewController signatureViewController;
        /// <summary>
        /// Created on the first SetItems call and then reused, so later appearances only swap the
        /// item list and reload.
        /// </summary>
        private ItemTableDataSource itemTableDataSource;
        /// <summary>
        /// Set only when the signature screen's Done passes validation, and reset every time this
        /// screen disappears (including when the signature screen is pushed), so it holds between
        /// that Done and the next disappearance.
        /// </summary>
        private bool signatureRequested;
        /// <summary>
        /// Created only by the parameterised constructor; ReleaseMemory and ViewWillDisappear
        /// null-check it before use.
        /// </summary>
        private UIImageView sigView;
        /// <summary>
        /// Content controller inside pickupItemsSlideMenuViewController; its Done button is
        /// observed, while the slide menu wrapper is what gets pushed.
        /// </summary>
        private PickupItemsViewController pickupItemsViewController;
        private SlideMenuController pickupItemsSlideMenuViewController;
        /// <summary>
        /// Handlers are kept in fields so the same delegate instances can later be removed with -=.
        /// </summary>
        private EventHandler SignatureBTNTouchUpInside;
        private EventHandler signatureViewControllerDoneClicked;
        private UIBarButtonItem depart;
        private EventHandler departClicked;
        /// <summary>
        /// Starts true so the first appearance runs the pickup prompt; CheckForPickups sets it
        /// false once it has run.
        /// </summary>
        private bool checkPickups = true;
        
        /// <summary>
        /// Lets callers re-enable the pickup prompt for the next appearance.
        /// </summary>
        public bool CheckPickups
        {
            get { return checkPickups; }
            set { checkPickups = value; }
        }
        
        public LocationWithDockets Location { get; set; }

        private UIImage Signature { get; set; }

        private string ReceiverName { get; set; }

        public List<LocationWithDockets> RunSheetLocations { get; set; }

        /// <summary>
        /// Reads location.Location.Name for the title, so location must not be null.
        /// </summary>
        public DepartLocationController(LocationWithDockets location, List<LocationWithDockets> runSheetLocations, bool checkPickups)
            : base("DepartLocationController", null)
        {
            Location = location;
            RunSheetLocations = runSheetLocations;
            this.checkPickups = checkPickups;

            signatureViewController = new SignatureViewController();
            sigView = new UIImageView();
     
            Title = location.Location.Name;
        }

        /// <summary>
        /// Leaves Location and RunSheetLocations unset; they must be assigned before the view
        /// appears, because ViewWillAppear reads Location.
        /// </summary>
        public DepartLocationController()
            : base("DepartLocationController", null)
        {
            signatureViewController = new SignatureViewController();
        }
        
        /// <summary>
        /// Frees the signature image and controller data only when the view is unloaded or detached
        /// from any window.
        /// </summary>
        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            if (!IsViewLoaded || View.Window == null)
                ReleaseMemory();
        }
        
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            // The same name goes to both this controller and the enclosing slide menu controller.
            Title = this.SlideMenuController().Title = Location.Location.Name;

            // After a validated signature, shows a 300x300 scaled copy 75 points above the
            // button's top edge in place of the button; with no pickup items no signature is
            // needed, so the button is hidden.
            if (signatureRequested && signatureViewController.Signature != null)
            {
                sigView.Image = signatureViewController.Signature.Scale(new CoreGraphics.CGSize(300, 300));
                sigView.Frame = new CoreGraphics.CGRect(10, (SignatureBTN.Frame.Top-75), 300, 300);
                SignatureBTN.Hidden = true;
                ScrollView.Add(sigView);
            }
            else if (Location.PickupItems.Count == 0)
            {
                SignatureBTN.Hidden = true;
            }
            
            // The pickup prompt runs before the table refresh, so returning from the pickup screen
            // reloads the table from Location.PickupItems; depart exists here because ViewDidLoad
            // runs before the first appearance.
            CheckForPickups();
            SetItems();

            // Added on every appearance and removed in ViewWillDisappear, so each handler is
            // subscribed once while visible.
            SignatureBTN.TouchUpInside += SignatureBTNTouchUpInside;
            depart.Clicked += departClicked;
        }
        
        /// <summary>
        /// Also runs when the signature or pickup screens are pushed over this one, so the shown
        /// signature, flag and button state reset then too.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);

            if (signatureViewController != null)
            {
                signatureViewController.Clear();
            }

            signatureRequested = false;
            if (sigView != null && sigView.Superview != null)
            {
                if (sigView.Image != null)
                {
                    sigView.Image.Dispose();
                }
                sigView.RemoveFromSuperview();
            }

            if (SignatureBTN != null)
            {
                SignatureBTN.Hidden = false;
                SignatureBTN.TouchUpInside -= SignatureBTNTouchUpInside;
            }

            if (depart != null)
            {
                depart.Clicked -= departClicked;
            }
        }

        /// <summary>
        /// Releases signature data after every disappearance, not only under memory pressure.
        /// </summary>
        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
            ReleaseMemory();
        }

        /// <summary>
        /// Disposes the native signature image and clears the signature controller; shared by
        /// ViewDidDisappear and DidReceiveMemoryWarning.
        /// </summary>
        private void ReleaseMemory()
        {
            if (sigView != null)
            {
                if(sigView.Image != null)
                {
                    sigView.Image.Dispose();
                }
                sigView.Image = null;
            }
            if(signatureViewController != null)
            {
                signatureViewController.Clear();
            }
        }
        
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Fixed 70-point rows for the pickup item table.
            ItemsTable.RowHeight = 70;

            // On iOS 7 or later, keeps content from extending under the navigation and tab bars.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }

            // If pushing the signature screen throws, the error is logged and the stack is popped
            // to that controller, which brings it to the top when it is already in the navigation
            // stack.
            SignatureBTNTouchUpInside = delegate
            {
                try
                {
                    AppDelegate.RunSheetNavigationController.PushViewController(signatureViewController, true);
                }
                catch (Exception e)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Cannot push signature view controller - popping to existing view controller", e);
                    AppDelegate.RunSheetNavigationController.PopToViewController(signatureViewController, true);
                }
            };
            
            // Checks the name first, then the signature, and shows an alert for the first one
            // missing. On success it copies both into this controller and pops back;
            // ViewWillAppear then draws the image.
            signatureViewControllerDoneClicked = delegate
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(signatureViewController.Name))
                    {
                        var alert = new UIAlertView
                        {
                            Title = "A Name is Required",
                            Message = "Please enter the receiver's name."
                        };
                        alert.AddButton("Ok");
                        alert.CancelButtonIndex = 0;
                        alert.Show();
                    }
                    else if (signatureViewController.Signature == null)
                    {
                        var alert = new UIAlertView
                        {
                            Title = "A Signature is Required",
                            Message = "Please capture a signature"
                        };
                        alert.AddButton("Ok");
                        alert.CancelButtonIndex = 0;
                        alert.Show();
                    }
                    else
                    {
                        Signature = signatureViewController.Signature;
                        ReceiverName = signatureViewController.Name;
                        signatureRequested = true;
                        SignatureBTN.Hidden = true;
                        AppDelegate.RunSheetNavigationController.PopViewController(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Failed to return from SignatureViewController", ex);
                }
            };

            // Subscribed once per view load; detached in departClicked after a successful depart.
            signatureViewController.Done.Clicked += signatureViewControllerDoneClicked;

            // The Depart button replaces the back button, so leaving this screen goes through
            // departClicked or a pushed screen.
            depart = new UIBarButtonItem();
            depart.Title = "Depart";
            depart.Style = UIBarButtonItemStyle.Done;

            // Gated by CanComplete. Pickup dockets with a null or ON_VAN status become DELIVERED
            // and are saved, while dockets in other statuses are left alone. A captured signature
            // is then attached as a pickup POP image before the departure is recorded.
            departClicked = delegate
            {
                if (CanComplete())
                {
                    if (Location.PickupDockets.Count > 0)
                    {
                        foreach (var pd in Location.PickupDockets)
                        {
                            if (pd.Status == null || pd.Status == DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.ON_VAN))
                            {
                                pd.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.DELIVERED);
                                DocketManager.SaveDocket(pd);
                            }
                        }
                        
                        try
                        {
                            if (Signature != null)
                            {
                                // The signature is sent as base64 of its PNG bytes together with
                                // the receiver name, against all of the location's pickup dockets.
                                using (var data = Signature.AsPNG())
                                {
                                    try
                                    {
                                        byte[] postData = new byte[data.Length];
                                        // Copies the native PNG buffer into a managed array;
                                        // Convert.ToInt32 throws past int range, and the catch
                                        // below logs that.
                                        System.Runtime.InteropServices.Marshal.Copy(data.Bytes, postData, 0, System.Convert.ToInt32(data.Length));
                                        string signatureString = Convert.ToBase64String(postData, 0, postData.Length);
                                        DocketManager.AddPOPImageToDockets(Location.PickupDockets, signatureString, ReceiverName, DocketManager.POD_TYPE.PICKUP);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.LogErrorStr("Failed to update Signature POP", ex);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.LogErrorStr("Failed to add POP", ex);
                        }
                    }

                    // Runs whether or not there were pickup dockets, then moves the app workflow
                    // on with the DEPART command.
                    RunStatusManager.DepartLocation(Location);
                    AppDelegate.WorkFlow.MoveNext(Command.DEPART);

                   // Remaining work is every run-sheet location still ENROUTE or PENDING. Its
                   // count goes on the tab badge; for example, two such locations show "2".
                   try
                   {
                        // Check for any locations still to process
                        List<LocationWithDockets> notCompletedLocations = RunSheetLocations.Where(l => l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ENROUTE) || l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.PENDING)).ToList<LocationWithDockets>();

                        if (notCompletedLocations != null)
                        {
                            AppDelegate.RunSheetNavigationController.TabBarItem.BadgeValue = notCompletedLocations.Count.ToString();
                        }

                        // With nothing left, the driver chooses between ending the day and
                        // returning toward the warehouse.
                        if (notCompletedLocations == null || notCompletedLocations.Count == 0)
                        {
                            var alert = new UIAlertView
                            {
                                Title = "Run Completed?",
                                Message = "There are no more locations to process for this Run. Either select confirm end of day or Continue to return to the warehouse next."
                            };

                            alert.AddButton("Confirm End of Day");
                            alert.AddButton("Continue");
                            alert.Clicked += delegate(object sender, UIButtonEventArgs e2)
                            {
                                // Index 0 is "Confirm End of Day", the first button added; the
                                // stack is reset to root without animation before the end-of-day
                                // screen is pushed.
                                if (e2.ButtonIndex == 0) // Confirm EOD
                                {
                                    AppDelegate.RunSheetNavigationController.PopToRootViewController(false);
                                    AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetEndOfDayViewController(), true);
                                }
                                else // Continue
                                {
                                    AppDelegate.RunSheetNavigationController.PopToRootViewController(true);

                                    // "Got It" is index 0 and turns the tip off permanently
                                    // through SettingsManager; "Ok" only closes it.
                                    if (!SettingsManager.DisableReturnToWarehouseTip)
                                    {
                                        var tip = new UIAlertView
                                        {
                                            Title = "Tip: Return to Warehouse",
                                            Message = "Use the menu to confirm you have returned to the warehouse and ready to start unloading.\r\n\r\nTap 'Got It' to not show this message again."
                                        };

                                        tip.AddButton("Got It");
                                        tip.AddButton("Ok");

                                        tip.Clicked += delegate(object sender2, UIButtonEventArgs e3)
                                        {
                                            if(e3.ButtonIndex == 0 )
                                            {
                                                SettingsManager.DisableReturnToWarehouseTip = true;
                                            }
                                        };

                                        tip.Show();
                                    }
                                }
                            };
                            alert.Show();
                        }
                        else if (notCompletedLocations[0].Location.IsHome() && notCompletedLocations[0].Location.Phone != null && Regex.IsMatch(notCompletedLocations[0].Location.Phone, ZalraVan.Settings.IOS.Settings.MobileNumberRegex))
                        {
                            // When the first remaining location, in run-sheet order, is a home
                            // with a phone matching the mobile regex, the stack is rebuilt as
                            // root, then location details, then the SMS screen, so going back from
                            // SMS lands on that location's details.
                            AppDelegate.RunSheetNavigationController.PopToRootViewController(false);
                            AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetLocationDetailsController(notCompletedLocations[0], RunSheetLocations), false);
                            NextCustomerSmsViewController nextCustomerSmsViewController = new NextCustomerSmsViewController(notCompletedLocations[0]);
                            AppDelegate.RunSheetNavigationController.PushViewController(nextCustomerSmsViewController, true);
                        }
                        else
                        {
                            AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
                        }

                        // Detaches the Done handlers from the reused child controllers so they
                        // stop calling back into this screen after departure.
                        if (pickupItemsViewController != null)
                        {
                            pickupItemsViewController.Done.Clicked -= pickupItemsViewController_Done_Clicked;
                        }

                        if (signatureViewController != null)
                        {
                            signatureViewController.Done.Clicked -= signatureViewControllerDoneClicked;
                        }
                   }
                   catch (Exception ex)
                   {
                       // Navigation errors are logged only, after the departure has already been
                       // recorded.
                       Log.LogErrorStr("Failed to Depart Location", ex);
                   }
                }
            };

            NavigationItem.RightBarButtonItem = depart;
            NavigationItem.HidesBackButton = true;
        }

        /// <summary>
        /// Creates dockets for newly added pickup items, then leaves only once all pickup dockets
        /// are complete; otherwise it alerts and keeps the pickup screen open with its handler
        /// attached.
        /// </summary>
        private void pickupItemsViewController_Done_Clicked(object sender, EventArgs e)
        {
            pickupItemsViewController.CreateDocketsForNewPickupItems();
            if (Location.PickupDocketsCompleted)
            {
                AppDelegate.RunSheetNavigationController.PopViewController(true);
                pickupItemsViewController.Done.Clicked -= pickupItemsViewController_Done_Clicked;
            }
            else
            {
                var alert = new UIAlertView
                {
                    Title = "Incomplete Scheduled Collections",
                    Message = "You must complete all scheduled collections."
                };
                alert.AddButton("Ok");
                alert.Show();
            }
        }

        /// <summary>
        /// True when there are no pickup items or a signature was validated; otherwise it shows an
        /// alert and returns false, so departClicked does nothing.
        /// </summary>
        private bool CanComplete()
        {
            if (Location.PickupItems.Count == 0)
            {
                return true;
            }
            
            if(signatureRequested)
            {
                return true;
            }

            var alert = new UIAlertView
            {
                Title = "Signature Required",
                Message = "A signature is required to confirm item collection before departing"
            };
            alert.AddButton("Ok");
            alert.CancelButtonIndex = 0;
            alert.Show();

            return false;
        }

        private void SetItems()
        {
            // The outlet is null until the view has loaded.
            if(ItemsTable == null)
            {
                return;
            }

            if(itemTableDataSource == null)
            {
                itemTableDataSource = new ItemTableDataSource(Location.PickupItems, ItemTableDataSource.TABLE_TYPE.READ_ONLY);
                ItemsTable.Source = itemTableDataSource;
            }
            else
            {
                itemTableDataSource.Items = Location.PickupItems;
                ItemsTable.ReloadData();
            }
        }

        /// <summary>
        /// Offers pickups once: scheduled items with a null or SEGREGATED status lead to a pickup
        /// prompt, and stores with none get an unscheduled-collection prompt.
        /// </summary>
        private void CheckForPickups()
        {
            if (!checkPickups)
            {
                return;
            }

            // Only if there is something to pick up
            if (Location.PickupItems.Exists(item => (item.Status == null || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.SEGREGATED))))
            {
                // The wording changes when something has already been delivered here.
                var detail = Location.HasDeliveredSomething ? "You have completed unloading, but there are scheduled collections for this location. Press OK to collect the items." : "There are scheduled collections for this location. Press OK to collect the items.";

                var alert = new UIAlertView
                {
                    Title = "Pickup Items",
                    Message = detail
                };
                alert.AddButton("OK");
                if(Location.PickupDocketsCompleted)  // only allow canceling - if we have picked up items already
                {
                    alert.AddButton("Cancel");
                } 

                // OK is always index 0. It opens the pickup screen with each location item wrapped
                // in a new PickupItem and listens for its Done button.
                alert.Clicked += delegate(object sender, UIButtonEventArgs e) {
                    if (e.ButtonIndex == 0) {
                        pickupItemsSlideMenuViewController = ViewsFactory.GetPickupItemsViewController(Location);

                        pickupItemsViewController = (PickupItemsViewController)pickupItemsSlideMenuViewController.GetContentViewController();
                        var pickupItems = new List<PickupItem>();

                        foreach (Item i in Location.PickupItems)
                        {
                            pickupItems.Add(new PickupItem(i));
                        }

                        pickupItemsViewController.PickupItems = pickupItems;
                        pickupItemsViewController.Location = Location;
                        pickupItemsViewController.RunSheetLocations = RunSheetLocations;
                        pickupItemsViewController.Done.Clicked += pickupItemsViewController_Done_Clicked;

                        AppDelegate.RunSheetNavigationController.PushViewController(pickupItemsSlideMenuViewController, true);
                    }
                };
                alert.Show();
            }
            else if (Location.Location.IsStore)
            {
                // Prompt for pickup
                var alert = new UIAlertView
                {
                    Title = "Location Complete",
                    Message = "You have completed unloading for this location and there are no scheduled collections. Do you have any unscheduled collections to make?"
                };
                // "Yes" is index 0 and opens the same pickup screen as the scheduled case; "No"
                // only closes the alert.
                alert.AddButton("Yes");
                alert.AddButton("No");
                alert.Clicked += delegate(object sender, UIButtonEventArgs e) {
                    if (e.ButtonIndex == 0) {
                        pickupItemsSlideMenuViewController = ViewsFactory.GetPickupItemsViewController(Location);

                        pickupItemsViewController = (PickupItemsViewController)pickupItemsSlideMenuViewController.GetContentViewController();
                        var pickupItems = new List<PickupItem>();

                        foreach (Item i in Location.PickupItems)
                        {
                            pickupItems.Add(new PickupItem(i));
                        }

                        pickupItemsViewController.PickupItems = pickupItems;
                        pickupItemsViewController.Location = Location;
                        pickupItemsViewController.RunSheetLocations = RunSheetLocations;
                        pickupItemsViewController.Done.Clicked += pickupItemsViewController_Done_Clicked;

                        AppDelegate.RunSheetNavigationController.PushViewController(pickupItemsSlideMenuViewController, true);
                    }
                };
                alert.Show();
            }

            // Cleared after any branch, including when no prompt was shown, so later appearances
            // skip the prompt unless CheckPickups is set true again.
            checkPickups = false;
        }
    }
}
