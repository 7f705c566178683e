/*
 * Shows the items loaded at the warehouse, collects the receiver's name and signature, and then
 * either moves on to delivery windows or records the departure. ViewDidLoad builds the Done button
 * and the three event handlers once. ViewWillAppear shows a signature, either one just captured or
 * one stored as a proof-of-pickup (POP) image, refreshes the item list and attaches the handlers.
 * ViewWillDisappear detaches them again. When Done is tapped, it checks that no item is
 * unactioned, rejects dockets whose items are all missing, saves the signature as a base64 PNG,
 * and then navigates. ReleaseMemory frees the signature image and the pad whenever the view
 * disappears or is disposed.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using CoreGraphics;
using Foundation;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using UIKit;
using MessageBar;
using Mivoza.Runtime.iOS;
using Mivoza.Runtime.Logging;
using System.Runtime.InteropServices;

namespace ZalraVan.Views
{
    [Register ("DepartWarehouseViewController")]
    public class DepartWarehouseViewController : BaseViewController
    {
        /// <summary>
        /// A single signature pad is reused for every push, and is cleared each time this screen
        /// disappears or releases memory.
        /// </summary>
        private SignatureViewController signatureViewController;
        private ItemTableDataSource itemTableDataSource;
        /// <summary>
        /// Done only proceeds while this is true. It is set by the signature Done handler and by
        /// SetSignatureFromPOP, and reset on every disappearance and after a successful Done.
        /// </summary>
        private bool signatureRequested;
        private UIImageView sigView;
        private NSTimer DepartTimer;
        /// <summary>
        /// The handlers are kept in fields so that the same delegate instances can be unsubscribed
        /// later.
        /// </summary>
        private EventHandler signatureViewControllerDoneClicked;
        private EventHandler SignatureBTNTouchUpInside;
        private UIBarButtonItem done;
        private EventHandler doneClicked;

        /// <summary>
        /// RemoveDocketsToReject shrinks this list. It also supplies the items shown and the
        /// home-delivery check.
        /// </summary>
        public List<LocationWithDockets> Locations{ get; set; }
        public LocationWithDockets Warehouse { get; set; }
        public UIImage Signature { get; set; }
        public string ReceiverName{ get; set; }

        public DepartWarehouseViewController (LocationWithDockets warehouse, List<LocationWithDockets> locations)
            : base("DepartWarehouseViewController", null)
        {
            Locations = locations;
            Warehouse = warehouse;
            signatureViewController = new SignatureViewController ();
            sigView = new UIImageView();
            Title = warehouse.Location.Name;
        }

        /// <summary>
        /// Locations and Warehouse stay null here and must be assigned before the view loads,
        /// because ViewDidLoad enumerates Locations and ViewWillAppear indexes Warehouse.Dockets.
        /// </summary>
        public DepartWarehouseViewController () : base ("DepartWarehouseViewController", null)
        {
            signatureViewController = new SignatureViewController();
            sigView = new UIImageView();
        }

        public override void DidReceiveMemoryWarning ()
        {
            base.DidReceiveMemoryWarning ();
            // Memory is freed only when the view is not on screen.
            if (IsViewLoaded && View.Window != null)
                return;
            ReleaseMemory ();
            if (SignatureBTN != null) {
                SignatureBTN.Hidden = false;
            }
        }

        public override void ViewWillAppear (bool animated)
        {
            base.ViewWillAppear(animated);
            // The restore flag is consumed here, so only the first appearance after a restore
            // takes this branch.
            if (AppDelegate.RestoringApplicationState) {
                AppDelegate.RestoringApplicationState = false;
                // Warehouse is assumed to hold at least one docket, and only the first docket's
                // first POP is used.
                if(Warehouse.Dockets [0].Pops != null && Warehouse.Dockets [0].Pops.Count > 0)
                {
                    SetSignatureFromPOP();
                }
            } else if (signatureRequested && Signature != null) {
                sigView.Image = Signature;
                // The image is 300 by 300 points, placed 75 points above the top of the signature
                // button, which is then hidden behind it.
                sigView.Frame = new CGRect (10, SignatureBTN.Frame.Top - 75, 300, 300);
                SignatureBTN.Hidden = true;
                if (sigView.Superview == null) {
                    ScrollView.Add (sigView);
                }
            } else if(Warehouse.Dockets [0].Pops != null && Warehouse.Dockets [0].Pops.Count > 0) {
                SetSignatureFromPOP();
            }
            else {
                if (sigView != null && sigView.Superview != null) {
                    sigView.RemoveFromSuperview ();
                }
                SignatureBTN.Hidden = false;
            }
            SetItems ();
            // This is paired with the unsubscribe in ViewWillDisappear, so each appearance adds
            // exactly one handler.
            SignatureBTN.TouchUpInside += SignatureBTNTouchUpInside;
            done.Clicked += doneClicked;
            // Removing before adding keeps a single subscription, because the handler also
            // unsubscribes itself after a successful capture.
            signatureViewController.Done.Clicked -= signatureViewControllerDoneClicked;
            signatureViewController.Done.Clicked += signatureViewControllerDoneClicked;
        }

        private void SetSignatureFromPOP()
        {
            try{
                // The stored POP image is base64 text, decoded to bytes and then to a UIImage. If
                // this fails, the error is logged, the button stays visible and the flag is left
                // unchanged.
                Signature = UIImage.LoadFromData (NSData.FromArray (Convert.FromBase64String (DocketManager.GetPOPImage (Warehouse.Dockets [0].Pops [0]).Image)));
                sigView.Image = Signature;
                sigView.Frame = new CGRect (10, SignatureBTN.Frame.Top - 75, 300, 300);
                SignatureBTN.Hidden = true;
                if (sigView.Superview == null) {
                    ScrollView.Add (sigView);
                }
                signatureViewController.Name = Warehouse.Dockets [0].Pops [0].ReceiverName;
                // Marking the signature as taken lets Done proceed without signing again.
                signatureRequested = true;
            }
            catch(Exception e){
                Log.LogErrorStr ("DepartWarehouseController::Error converting base64 Image to UIImage", e);
            }
        }

        public override void ViewWillDisappear (bool animated)
        {
            base.ViewWillDisappear (animated);
            if (signatureViewController != null) {
                signatureViewController.Clear ();
            }
            // This also runs when the signature pad is pushed, so the flag set in the button
            // handler does not survive. Only the signature Done handler or a stored POP carries it
            // back into ViewWillAppear.
            signatureRequested = false;
            if (sigView != null && sigView.Superview != null) {
                if (sigView.Image != null) {
                    sigView.Image.Dispose ();
                }
                sigView.RemoveFromSuperview ();
            }

            if (SignatureBTN != null) {
                SignatureBTN.Hidden = false;
                SignatureBTN.TouchUpInside -= SignatureBTNTouchUpInside;
            }

            if (done != null) {
                done.Clicked -= doneClicked;
            }
        }

        public override void ViewDidDisappear (bool animated)
        {
            base.ViewDidDisappear (animated);
            // Clearing after the transition leaves the pad empty when it is shown next.
            ReleaseMemory ();
        }

        protected override void Dispose (bool disposing)
        {
            ReleaseMemory ();
            base.Dispose (disposing);
        }

        /// <summary>
        /// Disposes the displayed image, clears the pad, and logs any exception as a warning so
        /// teardown carries on.
        /// </summary>
        private void ReleaseMemory ()
        {
            try {
                if (sigView != null) {
                    if (sigView.Image != null) {
                        sigView.Image.Dispose ();
                    }
                    sigView.Image = null;
                }
                if (signatureViewController != null) {
                    signatureViewController.Clear ();
                }
            } catch (Exception e) {
                Log.LogWarn ("Error releasing memory", e);
            }
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
            ItemsTable.RowHeight = 70;

            if (signatureViewController != null) {
                signatureViewController.Clear ();
            }
                
            // On iOS 7 and later, the content is laid out below the navigation bar instead of
            // under it.
            if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
                EdgesForExtendedLayout = UIRectEdge.None;
            }

            signatureViewControllerDoneClicked = (sender, e) => {
                Log.LogInfo("DoneClicked in DepartWarehouseViewController");
                // The name is checked before the signature. Either failure shows an alert and
                // returns, leaving the pad on screen.
                if(string.IsNullOrWhiteSpace(signatureViewController.Name))
                {
                    var av = new UIAlertView() { Title = "A Name is Required", Message = "Please enter your name."};
                    av.AddButton("Ok");
                    av.CancelButtonIndex = 0;
                    av.Show ();
                    return;
                }

                if(signatureViewController.Signature == null)
                {
                    var av = new UIAlertView() { Title = "A Signature is Required", Message = "Please capture a signature"};
                    av.AddButton("Ok");
                    av.CancelButtonIndex = 0;
                    av.Show ();
                    return;
                }

                // The pad's values are copied before popping, so ViewWillAppear can display
                // Signature when the flag is set.
                Signature = signatureViewController.Signature;
                ReceiverName = signatureViewController.Name;
                signatureRequested = true;
                AppDelegate.RunSheetNavigationController.PopViewController(true);
                signatureViewController.Done.Clicked -= signatureViewControllerDoneClicked;
            };

            // The flag set here is reset by ViewWillDisappear as soon as the pad is pushed.
            SignatureBTNTouchUpInside = (sender, e) => {
                signatureRequested = true;
                AppDelegate.RunSheetNavigationController.PushViewController(signatureViewController, true);
            };

            // A home delivery is any location that is neither a store nor a warehouse. The result
            // is computed once at load and decides both the button title and the branch taken in
            // Done.
            bool hasHomeDeliveries = Locations.Exists (lwd => {
                return !lwd.Location.IsStore && !lwd.Location.IsWarehouse;
            });

            done = new UIBarButtonItem ();
            done.Title = hasHomeDeliveries ? "Next" : "Depart";
            done.Style = UIBarButtonItemStyle.Done;

            doneClicked = (sender, e) => {
                // Both conditions must hold. When CanComplete fails, its message bar and the alert
                // below are both shown.
                if(CanComplete () && signatureRequested)
                {                    
                    signatureRequested = false;
                    // Rejection runs before the signature is uploaded and before navigation, so
                    // later screens see only the dockets that remain.
                    RemoveDocketsToReject ();

                    if(Signature != null){
                        // The signature is scaled to 300 by 300 before PNG encoding, which bounds
                        // the size of the base64 string.
                        Signature = Signature.Scale(new CGSize(300,300));
                        using(NSData imageData = Signature.AsPNG())
                        {

                            try {
                                // Convert the image into a string.
                                var dataBuffer = new byte[imageData.Length];
                                // The native PNG bytes are copied into a managed array so that
                                // they can be base64-encoded.
                                Marshal.Copy(imageData.Bytes, dataBuffer, 0, Convert.ToInt32(imageData.Length));
                                var encodedImage = Convert.ToBase64String(dataBuffer, 0, dataBuffer.Length);
                                // The signature is stored as a SIGNATURE POP against the
                                // warehouse, using the name currently on the pad.
                                RunSheetManager.UpdateRunSheetPOPImage(Warehouse, encodedImage, signatureViewController.Name, DocketManager.POD_TYPE.SIGNATURE); 
                            }
                            catch(Exception ex){
                                Log.LogErrorStr ("Failed to update Signature POP", ex);

                                var av = new UIAlertView() { Title = "Signature Proof of Pickup Error", Message = "A problem has occurred adding the signature to the list of proof of actions for this location.\nError Details: \n" + ex.Message};
                                av.AddButton("Ok");
                                av.CancelButtonIndex = 0;
                                av.Show ();
                            }
                        }
                    }

                    // With home deliveries, the updated Locations and Warehouse are passed on to
                    // the delivery window list.
                    if (hasHomeDeliveries) {
                        var deliveryWindowListViewController = new DeliveryWindowListViewController ();
                        deliveryWindowListViewController.RunSheetLocations = Locations;
                        deliveryWindowListViewController.Warehouse = Warehouse;
                        AppDelegate.RunSheetNavigationController.PushViewController (deliveryWindowListViewController, true);
                    } else {
                        // Without home deliveries, the warehouse is departed, the run sheet is
                        // marked DEPARTED_WAREHOUSE, and the workflow advances, in that order,
                        // before returning to the root screen.
                        RunStatusManager.DepartLocation(Warehouse);
                        RunSheetManager.UpdateRunSheetStatus(AppDelegate.runSheetViewController.RunSheet, RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE);
                        AppDelegate.WorkFlow.MoveNext(ZalraVan.Core.MT.Command.DepartWarehouse);
                        AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
                    }
                }              
                else
                {
                    string msg = hasHomeDeliveries ? "You cannot continue without signing for all the items loaded." : "You cannot depart the warehouse without signing for all the items loaded.";
                    var av = new UIAlertView() { Title = "A Signature is Required", Message = msg};
                    av.AddButton("Ok");
                    av.CancelButtonIndex = 0;
                    av.Show ();
                }
            };

            NavigationItem.RightBarButtonItem = done;
            NavigationItem.HidesBackButton = true;
        }

        //This method is used to remove any dockets whose items are all missing before departing the cage.
        private void RemoveDocketsToReject()
        {
            // Removals are collected here and applied after the loop, because removing from
            // Locations while a foreach runs over it would throw InvalidOperationException.
            List<LocationWithDockets> locationsToRemove = new List<LocationWithDockets> ();
            foreach (LocationWithDockets location in Locations) {

                // TrueForAll returns true for an empty list, so a docket with no items is also
                // rejected. For example, items with statuses MISSING and MISSING are rejected,
                // while MISSING and LOADED are kept.
                var docketsWithMissingItems = location.DeliveryDockets.FindAll (d => {
                    return d.Items.TrueForAll(i=>{
                        return i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.MISSING);
                    });
                });

                foreach (Docket docket in docketsWithMissingItems) {
                    Log.LogInfo ("Found docket to reject before departing the warehouse - " + docket.DocketNumber);
                    DocketManager.RejectDocket (docket, null);
                    // Each rejected docket is removed both from its location and from the
                    // warehouse's list.
                    location.Remove (docket);
                    Warehouse.Remove (docket);
                }


                // A location is dropped only when its full Dockets list is empty after the
                // removals.
                if (location.Dockets.Count == 0) {
                    locationsToRemove.Add (location);
                }
            }

            foreach (LocationWithDockets location in locationsToRemove) {
                Locations.Remove (location);
            }
        }


        /// <summary>
        /// The timer is invalidated and disposed only once its fire date is earlier than the local
        /// time now. Otherwise it is left as it is.
        /// </summary>
        public void CancelDepartTimer(){
            if (DepartTimer != null) {
                if (DepartTimer.FireDate != null && DepartTimer.FireDate.NSDateToDateTime () < System.DateTime.Now) {
                    DepartTimer.Invalidate ();
                    DepartTimer.Dispose ();
                    DepartTimer = null;
                }
            }
        }

        /// <summary>
        /// Stops at the first UNACTIONED item. For example, with items Loaded, Unactioned and
        /// Unactioned, one message names the second item and the method returns false. It relies on
        /// SetItems having created the data source.
        /// </summary>
        private bool CanComplete()
        {
            bool canComplete = true;
            foreach (Item item in itemTableDataSource.Items) {
                if (item.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.UNACTIONED)) {
                    canComplete = false;
                    Log.LogWarn ("Cannot complete departure as Item " + item.Description + " is in an UNACTIONED state");
                    MessageBarManager.SharedInstance.ShowMessage ("Cannot Depart", "Item " + item.Description + " is in an UNACTIONED state", MessageType.Error);
                    break;
                }
            }

            return canComplete;
        }

        private void SetItems()
        {
            // Without the table outlet, no data source is built.
            if (ItemsTable == null) {
                return;
            }

            // The list is rebuilt from every location's DeliveryItems on each appearance, so items
            // from rejected dockets or removed locations drop out.
            List<Item> items = new List<Item> ();
            foreach (LocationWithDockets location in Locations) {
                items.AddRange (location.DeliveryItems);
            }
            // The first call creates a read-only source; later calls replace its items and reload
            // the table.
            if (itemTableDataSource == null) {                
                itemTableDataSource = new ItemTableDataSource (items, ItemTableDataSource.TABLE_TYPE.READ_ONLY);
                ItemsTable.Source = itemTableDataSource;
            } else {
                itemTableDataSource.Items = items;
                ItemsTable.ReloadData ();
            }
        }

        [Outlet]
        private UITableView ItemsTable { get; set; }

        [Outlet]
        private UIScrollView ScrollView { get; set; }

        [Outlet]
        private UIButton SignatureBTN { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets it to null, so a repeated call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets ()
        {
            if (ItemsTable != null) {
                ItemsTable.Dispose ();
                ItemsTable = null;
            }

            if (ScrollView != null) {
                ScrollView.Dispose ();
                ScrollView = null;
            }

            if (SignatureBTN != null) {
                SignatureBTN.Dispose ();
                SignatureBTN = null;
            }
        }
    }
}
