/*
 * Edits one PickupItem. Its barcode, description, docket and destinations are loaded into text
 * fields. The user can choose a final destination and a deliver-to location from modal pickers, or
 * fill everything at once by scanning a barcode. On Done the fields are written back, the delivery
 * location is resolved against the run sheet, and PickupItemAdded or PickupItemUpdated is raised.
 * The handler's return value decides whether the navigation controller pops. Handlers are built in
 * ViewDidLoad, attached in ViewWillAppear and detached in ViewWillDisappear, so ViewDidLoad must
 * run before the view appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using UIKit;

using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.Scanner;
using MessageBar;
using System.Threading.Tasks;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Mono.Views.Components.ModalPicker;
using CoreGraphics;

namespace ZalraVan.Views
{
	[Register ("PickupItemsEditorViewController")]
	public partial class PickupItemsEditorViewController : BaseScanViewController
	{
		/// <summary>
		/// Picker model over every warehouse and store location; its SelectedLocation is what Done
		/// turns into FinalDestination.
		/// </summary>
		private MyLocationData finalDestinationLocationsData;
		/// <summary>
		/// Picker model over the warehouse locations plus the store locations not yet actioned on
		/// the run sheet.
		/// </summary>
		private MyLocationData deliverToLocationsData;

		/// <summary>
		/// Full list used to turn a stored final-destination site code back into a display name.
		/// </summary>
		private List<Location> allStorelocations;
		/// <summary>
		/// Locations on the current run; finding a site code here decides whether an item can go
		/// directly to that site instead of the warehouse.
		/// </summary>
		private List<Location> unactionedLocations;

		/// <summary>
		/// Kept in fields so the same delegate instances can be removed in ViewWillDisappear; a new
		/// lambda there would not unsubscribe anything.
		/// </summary>
		private EventHandler FinalDestinationBTNTouchUpInside;
		private EventHandler DeliverToBTNTouchUpInside;

		private UIBarButtonItem done;
		private EventHandler doneClicked;

		private NSObject _keyboardObserverWillShow;
		private NSObject _keyboardObserverWillHide;

		/// <summary>
		/// Returning true lets the editor pop itself off the navigation stack after Done.
		/// </summary>
		public delegate bool PickupItemEventHandler(PickupItem pui);

		// Event triggered when a single pickup item was added
		public event PickupItemEventHandler PickupItemAdded;

		// Event triggered when a single pickup item was updated
		public event PickupItemEventHandler PickupItemUpdated;

		public PickupItem PickUpItem { get; set;}

		/// <summary>
		/// Decides which event Done raises.
		/// </summary>
		private bool AddNew = true;

		public PickupItemsEditorViewController (PickupItem pui) : base ("PickupItemsEditorViewController", null)
		{
			this.PickUpItem = pui;

			// An item with no Item, or with ItemId 0, is treated as new and raises
			// PickupItemAdded; ItemId 42, for example, raises PickupItemUpdated.
			if (pui.Item == null || pui.Item.ItemId == 0) {
				AddNew = true;
			} else {
				AddNew = false;
			}

			// Warehouse locations come first, then stores; this order is also the picker's row
			// order.
			allStorelocations = new List<Location> ();
			allStorelocations.AddRange(LocationManager.GetAllWarehouseLocationsForRunSheet ());
			allStorelocations.AddRange(LocationManager.GetAllStoreLocationsAsLocations());

			// The constructor preselects index 0, which is the first warehouse location when there
			// is one.
			finalDestinationLocationsData = new MyLocationData (allStorelocations);

			unactionedLocations = new List<Location> ();
			unactionedLocations.AddRange (LocationManager.GetAllWarehouseLocationsForRunSheet ());
			unactionedLocations.AddRange (LocationManager.GetAllUnActionedStoreLocationsForRunSheet ());
			
			deliverToLocationsData = new MyLocationData (unactionedLocations);

			Title = "Pickup Item";
		}

		#region Lifecycle

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			// Refreshes the fields from the item each time the view appears.
			UpdateViewFromPickupItem ();

			FinalDestinationBTN.TouchUpInside += FinalDestinationBTNTouchUpInside;
			DeliverToBTN.TouchUpInside += DeliverToBTNTouchUpInside;
			done.Clicked += doneClicked;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
			RegisterForKeyboardNotifications ();
			UnregisterKeyboardNotifications();
			// Removes the same delegate instances that ViewWillAppear added, so repeated
			// appearances do not stack handlers.
			if (FinalDestinationBTN != null) FinalDestinationBTN.TouchUpInside -= FinalDestinationBTNTouchUpInside;
			if (DeliverToBTN != null) DeliverToBTN.TouchUpInside -= DeliverToBTNTouchUpInside;
			if (done != null) done.Clicked -= doneClicked;
		}

		#endregion

		/// <summary>
		/// Reads PickUpItem.Item, so the item must have a non-null Item. The final destination is
		/// stored as a site code and shown as a name when one matches. For example, a code missing
		/// from allStorelocations is shown as the raw code, and the picker selection becomes null.
		/// </summary>
		private void UpdateViewFromPickupItem() {
            BarCodeTF.Text = PickUpItem.Item.Barcode;
            DescriptionTF.Text = PickUpItem.Item.Description;
            DocketNoTF.Text = PickUpItem.DocketNumber;

            if(!string.IsNullOrWhiteSpace(PickUpItem.FinalDestination)) {
                Location l = allStorelocations.Find(l2 => l2.SiteCode == PickUpItem.FinalDestination);
                FinalDestinationTF.Text = l != null ? l.Name : PickUpItem.FinalDestination;
                finalDestinationLocationsData.SelectedLocation = l;
            }

            if(PickUpItem.DeliveryLocation != null) {
                ToDestinationTF.Text = PickUpItem.DeliveryLocation.Name;
                deliverToLocationsData.SelectedLocation = PickUpItem.DeliveryLocation;
            }
        }

		/// <summary>
		/// Copies the fields into the item before validating, so edits stay on the item even when
		/// this returns false. False is returned only for a missing docket number; the caller then
		/// neither raises an event nor pops.
		/// </summary>
		private bool UpdatePickupItemFromView() {

			PickUpItem.Item.Barcode = BarCodeTF.Text;
			PickUpItem.Item.Description = DescriptionTF.Text;
			PickUpItem.DocketNumber = DocketNoTF.Text;

			// Only an empty or null docket is rejected; a docket of spaces passes.
			if(DocketNoTF.Text == null || DocketNoTF.Text.Length == 0) {
				var alert = new UIAlertView {               
					Title = "Docket Number is Required",
					Message = "A valid docket number must be entered to continue."
				};

				alert.AddButton("Ok");
				alert.Show();
				return false;
			}

            // The picker selection, not the text field, decides FinalDestination; a raw code shown
            // with no matching location ends up as null.
            if (finalDestinationLocationsData.SelectedLocation != null)
            {
				PickUpItem.FinalDestination = finalDestinationLocationsData.SelectedLocation.SiteCode;
			} else {
				PickUpItem.FinalDestination = null;
			}
			
			// Matching is by site code against run-sheet locations only.
			Location l = PickUpItem.FinalDestination != null ? unactionedLocations.Find (l2 => l2.SiteCode == PickUpItem.FinalDestination) : null;

			if (l != null) {
				// This location is on the run sheet, set the delivery location to the same site
				PickUpItem.DeliveryLocation = LocationManager.Clone (l);

				// If the destination is the warehouse, set Deliver to warehouse to true
				if (l.SiteCode == LocationManager.GetWarehouseLocation ().SiteCode) {
					PickUpItem.DeliverToWarehouse = true;
				} else {
					PickUpItem.DeliverToWarehouse = false;
				}
			} else {
				// The delivery location is not on the run sheet, then we must now deliver to the warehouse
				PickUpItem.DeliverToWarehouse = true;
				PickUpItem.DeliveryLocation = LocationManager.Clone (LocationManager.GetWarehouseLocation ());

				var alert = new UIAlertView {               
					Title = "Delivery set to the Warehouse",
					Message = "The item has a delivery location that isn't on your run. Please deliver to the warehouse."
				};
				alert.AddButton("Ok");
				alert.Show();
			}

			return true;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// On iOS 7 and later this keeps content from extending under the navigation bar.
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				EdgesForExtendedLayout = UIRectEdge.None;
			}

			this.FinalDestinationBTNTouchUpInside = new EventHandler (FinalDestinationPickerButtonTapped);
			this.DeliverToBTNTouchUpInside = new EventHandler (DeliverToPickerButtonTapped);

			// Handle Done button touch up inside
			BarCodeTF.ReturnKeyType = UIReturnKeyType.Next;
			BarCodeTF.ShouldReturn = delegate {
				BarCodeTF.ResignFirstResponder ();
				DescriptionTF.BecomeFirstResponder ();
				return true;
			};

			DescriptionTF.ReturnKeyType = UIReturnKeyType.Next;
			DescriptionTF.ShouldReturn = delegate {
				DescriptionTF.ResignFirstResponder ();
				DocketNoTF.BecomeFirstResponder();
				return true;
			};

			DocketNoTF.ReturnKeyType = UIReturnKeyType.Done;
			DocketNoTF.ShouldReturn = delegate {
				DocketNoTF.ResignFirstResponder ();
				return true;
			};

			ToDestinationTF.ReturnKeyType = UIReturnKeyType.Done;
			ToDestinationTF.ShouldReturn = delegate {
				ToDestinationTF.ResignFirstResponder ();
				return true;
			};
			// Both destination fields are read-only; their text changes only through the pickers
			// or a scan.
			ToDestinationTF.Enabled = false;

			FinalDestinationTF.ReturnKeyType = UIReturnKeyType.Done;
			FinalDestinationTF.ShouldReturn = delegate {
				FinalDestinationTF.ResignFirstResponder ();
				return true;
			};
			FinalDestinationTF.Enabled = false;

			done = new UIBarButtonItem ();
			done.Title = "Done";
			doneClicked = (sender, ea) => {
				// Handle Save Clicked
				if(UpdatePickupItemFromView()) {
					Mivoza.Runtime.Logging.Log.LogInfo(String.Format("PickupItemsEditorViewController::Done - Docket#: {0}, FinalDestination: {1}, Deliver To: {2}, Deliver to warehouse: {3}",
						PickUpItem.DocketNumber,
						PickUpItem.FinalDestination,
						PickUpItem.DeliveryLocation.Name,
						PickUpItem.DeliverToWarehouse));

					// With no subscriber the editor pops by default.
					bool okToPop = true;

					if (AddNew) {
						if(PickupItemAdded != null) {
							okToPop = PickupItemAdded (PickUpItem);
						}
					} else {
						if (PickupItemUpdated != null) {
							okToPop = PickupItemUpdated (PickUpItem);
						}
					}
					if (okToPop) {
						AppDelegate.RunSheetNavigationController.PopViewController (true);
					}
				}
			};
			this.NavigationItem.RightBarButtonItem = done;
		}

		/// <summary>
		/// The raw scan is shown first, then parsed; if parsing rejects it early, the field keeps
		/// the raw text. The returned task is a 1 ms delay because the work here is synchronous.
		/// </summary>
		protected override Task ProcessBarcodeScanned (string barcode)
		{
			BarCodeTF.Text = barcode;
			ParseBarCode (barcode);
			return Task.Delay(1);
		}

		/// <summary>
		/// Normalises the scan before decoding: a leading "00" is stripped and the text trimmed.
		/// When the barcode carries ZalravanBarcode's prefix, the prefix plus BARCODE_PARAM_LENGTH
		/// characters are dropped. If the serial segment is then empty, the scan is ignored
		/// silently with no error tone.
		/// </summary>
		private void ParseBarCode(string barcode) {

			if (barcode.StartsWith ("00")) {
				barcode = barcode.Remove (0, 2);
			}
			barcode = barcode.Trim ();
			if (barcode.StartsWith (ZalravanBarcode.BARCODE_PREFIX)) {
				barcode = barcode.SafeSubstring (ZalravanBarcode.BARCODE_PREFIX.Length + ZalravanBarcode.BARCODE_PARAM_LENGTH);
			}
			if (String.IsNullOrEmpty (barcode.SafeSubstring (ZalravanBarcode.SERIAL_START, ZalravanBarcode.SERIAL_LENGTH))) {
				return;
			}
			barcode = barcode.Trim ();
			var newbarcode = new ZalravanBarcode (barcode);

			if (newbarcode.IsValid) {
				// A scanned item always gets quantity 1.
				PickUpItem.Item.Barcode = newbarcode.Serial;
				PickUpItem.Item.Description = newbarcode.Product;
				PickUpItem.Item.Quantity = 1;
				PickUpItem.DocketNumber = newbarcode.Docket;
				// A warehouse delivery type sends both the final destination and the delivery
				// location to the warehouse.
				if(newbarcode.DeliveryType == ZalravanBarcode.DESTINATION_WAREHOUSE) {
					var site = LocationManager.GetWarehouseLocation();
					PickUpItem.FinalDestination = site.SiteCode;
					PickUpItem.DeliveryLocation = site;
					PickUpItem.DeliverToWarehouse = true;
				} else {
					PickUpItem.FinalDestination = newbarcode.Destination;

					// With no destination in the barcode, FinalDestination is left empty and
					// delivery falls back to the warehouse.
					if(String.IsNullOrEmpty(newbarcode.Destination) == true) {
						PickUpItem.DeliveryLocation = LocationManager.GetWarehouseLocation ();
						PickUpItem.DeliverToWarehouse = true;
					} else {
						// These values are provisional: Done recomputes DeliveryLocation and
						// DeliverToWarehouse from the final-destination picker, which
						// UpdateViewFromPickupItem sets from the scanned code.
						Location l = unactionedLocations.Find (l2 => l2.SiteCode == newbarcode.Destination); 

						if (l != null) {
							PickUpItem.DeliveryLocation = LocationManager.Clone (l);
							PickUpItem.DeliverToWarehouse = false;
						} else {
							PickUpItem.DeliveryLocation = LocationManager.GetWarehouseLocation ();
							PickUpItem.DeliverToWarehouse = true;
						}

					}
				}

				Mivoza.Runtime.Logging.Log.LogInfo(String.Format("PickupItemsEditorViewController::Scanned barcode {0}, Docket#: {1}, FinalDestination: {2}, Deliver To: {3}, Deliver to warehouse: {4}", barcode, 
					PickUpItem.DocketNumber,
					PickUpItem.FinalDestination,
					PickUpItem.DeliveryLocation.Name,
					PickUpItem.DeliverToWarehouse));

				UpdateViewFromPickupItem ();

			} else {
				// Earlier messages are cleared first so only this error remains on screen.
				MessageBarManager.SharedInstance.HideAll ();

				PlayLineaSound (LineaDevice, 100, ErrorTone);


				MessageBarManager.SharedInstance.ShowMessage ("ERROR! Invalid Barcode", "The scanned barcode is invalid");
			}
		}



		#region Keyboard support

		protected virtual void RegisterForKeyboardNotifications ()
		{
			this._keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver (UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			this._keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver (UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}

		protected virtual void UnregisterKeyboardNotifications ()
		{
			if (_keyboardObserverWillShow != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillShow);
			if (_keyboardObserverWillHide != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillHide);
		}

		/// <summary>
		/// The active view is the current first responder, normally the text field being edited.
		/// </summary>
		protected virtual UIView KeyboardGetActiveView ()
		{
			return View.FindFirstResponder();
		}

		/// <summary>
		/// Sets the bottom inset of the enclosing scroll view to the keyboard height, then scrolls
		/// if the focused view is not inside the area above the keyboard. Example: with a 600 pt
		/// view and a 260 pt keyboard, the available height is 340. A field at y 400 with height 30
		/// and offset 0 scrolls to 400 + 30 + 0 − 340 = 90. Views outside any scroll view are left
		/// alone.
		/// </summary>
		protected virtual void KeyboardWillShowNotification (NSNotification notification)
		{
			
			UIView activeView = this.KeyboardGetActiveView ();
			if (activeView == null)
				return;

			UIScrollView scrollView = activeView.FindSuperviewOfType (this.View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;

			// Get the keyboard size
			CGRect keyboardBounds = UIKeyboard.BoundsFromNotification (notification);

			// Set the bottom content inset of the scroll view to the keyboard height
			UIEdgeInsets contentInsets = new UIEdgeInsets (0, 0, keyboardBounds.Size.Height, 0);
			scrollView.ContentInset = contentInsets;
			scrollView.ScrollIndicatorInsets = contentInsets;

			// Calculate available area of the scroll view
			CGRect availableArea = new CGRect (View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardBounds.Size.Height));

			// Get cursor position and check if the cursor is visible
			CGRect cursorRect = activeView.Superview.ConvertRectToView (activeView.Frame, View);
			if (!availableArea.Contains (cursorRect)) {
				// Adjust the scroll view offset if the cursor is not visible
				CGPoint contentOffset = new CGPoint (0, cursorRect.Location.Y + cursorRect.Height + scrollView.ContentOffset.Y - availableArea.Height);
				scrollView.SetContentOffset (contentOffset, true);
			}
		}

		/// <summary>
		/// Clears the inset over the keyboard's own animation duration so both move together.
		/// </summary>
		protected virtual void KeyboardWillHideNotification (NSNotification notification)
		{
			UIView activeView = this.KeyboardGetActiveView ();
			if (activeView == null)
				return;

			UIScrollView scrollView = activeView.FindSuperviewOfType (this.View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;

			// Get the animation duration
			double duration = UIKeyboard.AnimationDurationFromNotification (notification);

			// Zero the inset of the scroll view
			UIEdgeInsets contentInsets = new UIEdgeInsets (0, 0, 0, 0);

			// Perform animated
			UIView.Animate (duration, () => {
				scrollView.ContentInset = contentInsets;
				scrollView.ScrollIndicatorInsets= contentInsets;
			});
		}

		#endregion


		#region Location pickers
		/// <summary>
		/// Preselects a row before presenting. Row 0 is used when there is one location or the
		/// field is blank; otherwise the row whose Name equals the field text is used, and no match
		/// leaves the picker's default row. Programmatic selection does not call the model's
		/// Selected, so SelectedLocation changes only when the user picks a row.
		/// </summary>
		private async void FinalDestinationPickerButtonTapped (object sender, EventArgs e)
		{

			ModalPickerViewController modalPicker = new ModalPickerViewController (ModalPickerType.Custom, "Final Destination:", this) {
				HeaderBackgroundColor = UIColor.DarkGray, 
				HeaderTextColor = UIColor.White,
				TransitioningDelegate = new ModalPickerTransitionDelegate (),
				ModalPresentationStyle = UIModalPresentationStyle.Custom
			};

			modalPicker.PickerView.Model = finalDestinationLocationsData;

			if (finalDestinationLocationsData.Locations != null && finalDestinationLocationsData.Locations.Count > 0) {

				if(finalDestinationLocationsData.Locations.Count == 1 || String.IsNullOrWhiteSpace(FinalDestinationTF.Text)) {
					modalPicker.PickerView.Select (0,0,false);
				} else {
					int index = finalDestinationLocationsData.Locations.FindIndex(l => l.Name == FinalDestinationTF.Text);
					if(index >= 0) {
						modalPicker.PickerView.Select(index, 0, false);
					}
				}


			}


			// Handle the event as delegate
			modalPicker.OnModalPickerDismissed += delegate (object s, EventArgs ea) {  
				Location l = finalDestinationLocationsData.SelectedLocation;
				if (l != null) {
					FinalDestinationTF.Text = l.Name;
				}	
			};

			await PresentViewControllerAsync (modalPicker, true);
		}

		/// <summary>
		/// Mirrors the final-destination picker, using the run-sheet locations and ToDestinationTF.
		/// </summary>
		private async void DeliverToPickerButtonTapped (object sender, EventArgs e)
		{

			ModalPickerViewController modalPicker = new ModalPickerViewController (ModalPickerType.Custom, "Deliver to:", this) {
				HeaderBackgroundColor = UIColor.DarkGray, 
				HeaderTextColor = UIColor.White,
				TransitioningDelegate = new ModalPickerTransitionDelegate (),
				ModalPresentationStyle = UIModalPresentationStyle.Custom
			};

			modalPicker.PickerView.Model = deliverToLocationsData;

			if (deliverToLocationsData.Locations != null && deliverToLocationsData.Locations.Count > 0) {
				if(deliverToLocationsData.Locations.Count == 1 || String.IsNullOrWhiteSpace(ToDestinationTF.Text)) {
					modalPicker.PickerView.Select (0,0,false);
				} else {
					int index = deliverToLocationsData.Locations.FindIndex(l => l.Name == ToDestinationTF.Text);
					if(index >= 0) {
						modalPicker.PickerView.Select(index, 0, false);
					}
				}
			}


			// Handle the event as delegate
			modalPicker.OnModalPickerDismissed += delegate (object s, EventArgs ea) {  
				// This updates only the displayed text. Done derives DeliveryLocation from the
				// final destination, not from this selection.
				Location l = deliverToLocationsData.SelectedLocation;
				if (l != null) {
					ToDestinationTF.Text = l.Name;
				}	
			};

			await PresentViewControllerAsync (modalPicker, true);
		}
		#endregion
	}
}
