/*
 * Lets the user add one item to a delivery location, either by confirming the details of a barcode
 * passed in at construction or by scanning or typing them. Scans arrive through
 * ProcessBarcodeScanned, which fills the barcode field and passes the text to ParseBarCode. A
 * valid barcode for this location's site is stored in mBarcode, and UpdateView copies it into the
 * three fields and locks them. Pressing Done runs CreatePickupItemFromView, which validates the
 * fields and builds a PickupItem; on success PickupItemAdded is raised and the controller pops
 * itself. Keyboard observers are added on appear and removed on disappear, so the enclosing scroll
 * view is inset and scrolled above the keyboard only while the screen is visible.
 */
using System;

using UIKit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT.Scanner;
using System.Linq;
using Mivoza.Runtime.Logging;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ZalraVan.Core.MT;
using System.Threading.Tasks;
using MessageBar;

using Plugin.Media;
using Plugin.Media.Abstractions;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	[Register("AddItemAtWarehouseViewController")]
	public class AddItemAtWarehouseViewController : BaseScanViewController
	{
		#region Database Parameters

		#region Delegate Methods

		/// <summary>
		/// Signature shared by both pickup events; the handler receives the item built from the
		/// form.
		/// </summary>
		public delegate void PickupItemEventHandler(PickupItem pui);

		#endregion

		#endregion

		#region Computed Properties

		[Outlet]
		UITextField BarCodeTF { get; set; }

		[Outlet]
		UITextField DescriptionTF { get; set; }

		[Outlet]
		UITextField DocketNoTF { get; set; }

		[Outlet]
		UILabel MessageLbl { get; set; }

		public event PickupItemEventHandler PickupItemAdded;
		public event PickupItemEventHandler PickupItemUpdated;

		UIBarButtonItem done;
		private EventHandler doneClicked;
		/// <summary>
		/// True while a barcode is held, whether from the constructor or from a valid scan; it
		/// disables the three text fields and stops later scans from writing into the barcode
		/// field.
		/// </summary>
		bool mReadOnly;
		private ZalravanBarcode mBarcode;
		/// <summary>
		/// Location the item is added to; a scanned barcode's Destination must equal its SiteCode,
		/// and its Items list is searched for duplicates.
		/// </summary>
		private LocationWithDockets mDeliveryLocation;

		#endregion

		#region Constructors

		/// <summary>
		/// barcode may be null, in which case the form starts empty and editable.
		/// </summary>
		public AddItemAtWarehouseViewController(LocationWithDockets deliveryLocation, ZalravanBarcode barcode) : base("AddItemAtWarehouseViewController", null)
		{
			this.mDeliveryLocation = deliveryLocation;
			this.mBarcode = barcode;
		}

		#endregion

		#region Override Methods

		public override void DidReceiveMemoryWarning()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning();
		}
		#region View lifecycle

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			RegisterForKeyboardNotifications();

			// Fields are refreshed from mBarcode on every appearance, so while no barcode is held
			// any typed text is cleared when the view reappears.
			this.UpdateView();

			// The handler is attached here and detached in ViewWillDisappear, so repeated
			// appearances never stack subscriptions on the button created in ViewDidLoad.
			done.Clicked += doneClicked;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			UnregisterKeyboardNotifications();

			if (done != null)
				done.Clicked -= doneClicked;
		}

		/// <summary>
		/// With a barcode, the serial, product and docket fill the fields and the fields are
		/// disabled; without one, the fields are blanked and enabled.
		/// </summary>
		void UpdateView()
		{
			if (mBarcode!= null)
			{
				BarCodeTF.Text = mBarcode.Serial;
				DescriptionTF.Text = mBarcode.Product;
				DocketNoTF.Text = mBarcode.Docket;
				mReadOnly = true;
			}else
			{
				BarCodeTF.Text = DescriptionTF.Text = DocketNoTF.Text = string.Empty;
				mReadOnly = false;
			}

			BarCodeTF.Enabled = DescriptionTF.Enabled = DocketNoTF.Enabled = !mReadOnly;
		}

		/// <summary>
		/// Validates in the order docket number, barcode, then duplicates, and shows an alert and
		/// returns null at the first failure. The duplicate test upper-cases both sides, so a typed
		/// 'ab12' matches an existing 'AB12'.
		/// </summary>
		PickupItem CreatePickupItemFromView()
		{
			if (string.IsNullOrWhiteSpace(DocketNoTF.Text))
			{
				var message = new UIAlertView {Title = "Docket Number is Required", Message = "A valid docket number must be entered to continue."};
				message.AddButton("Ok");
				message.Show();
				// Get out of this process as there is data missing
				return null;
			}

			if (string.IsNullOrWhiteSpace(BarCodeTF.Text))
			{
				var message = new UIAlertView {Title = "Barcode is Required", Message = "A valid barcode must be entered to continue."};
				message.AddButton("Ok");
				message.Show();
				// Get out of this process as there is data missing
				return null;
			}

			if (mDeliveryLocation.Items.Exists(i => i.Barcode.ToUpper() == BarCodeTF.Text.ToUpper()))
			{
				var message = new UIAlertView {Title = "Duplicate Item", Message = "The scanned item is already actioned at this location"};
				message.AddButton("Ok");
				message.Show();
				return null;
			}

			// New items start with the PENDING status and take their delivery location from
			// LocationManager.Clone of this location.
			var item = new PickupItem
			{
				Item = {
					Barcode = BarCodeTF.Text,
					Description = DescriptionTF.Text,
					Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PENDING)
				},
				DocketNumber = DocketNoTF.Text,
				DeliveryLocation = LocationManager.Clone(this.mDeliveryLocation.Location)
			};

			// The final destination is the site code of that cloned location.
			item.FinalDestination = item.DeliveryLocation.SiteCode;
			item.DeliverToWarehouse = false;

			return item;
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// On iOS 7 and later the view is kept from extending under the navigation bar.
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			Title = "Add Item";

			// The prompt asks for a scan when no barcode was given, and for confirmation when one
			// was.
			if (mBarcode == null)
			{
				MessageLbl.Text = "Scan or enter the information below to add an item to be delivered to\r\n" + mDeliveryLocation.Location.Name;
			}else
			{
				MessageLbl.Text = "Please confirm the information below is correct to add this item to be delivered to\r\n" + mDeliveryLocation.Location.Name;
			}

			// The Return key moves focus from barcode to description to docket, and on the docket
			// field it only dismisses the keyboard.
			BarCodeTF.ReturnKeyType = UIReturnKeyType.Next;
			BarCodeTF.ShouldReturn = (a) =>
			{
				BarCodeTF.ResignFirstResponder();
				DescriptionTF.BecomeFirstResponder();
				return true;
			};

			DescriptionTF.ReturnKeyType = UIReturnKeyType.Next;
			DescriptionTF.ShouldReturn = (a) =>
			{
				DescriptionTF.ResignFirstResponder();
				DocketNoTF.BecomeFirstResponder();
				return true;
			};

			DocketNoTF.ReturnKeyType = UIReturnKeyType.Done;
			DocketNoTF.ShouldReturn = (a) =>
			{
				DocketNoTF.ResignFirstResponder();
				return true;
			};

			done = new UIBarButtonItem {Title = "Done"};

			// Only a non-null item is passed on. When validation fails, CreatePickupItemFromView
			// has already shown its alert, and the controller stays on screen for correction.
			// Listeners are notified before the pop.
			doneClicked = (sender, e) =>
			{
				var pui = CreatePickupItemFromView();

				if (pui != null)
				{
					if (PickupItemAdded != null)
						PickupItemAdded(pui);

					AppDelegate.RunSheetNavigationController.PopViewController(true);
				}
			};

			this.NavigationItem.RightBarButtonItem = done;

		}

		#endregion

		/// <summary>
		/// In read-only mode the field keeps the accepted barcode, but the scan is still parsed, so
		/// a valid scan for this site replaces mBarcode. Task.Delay(1) hands the caller a task that
		/// completes after about a millisecond.
		/// </summary>
		protected override Task ProcessBarcodeScanned(string barcode)
		{
			if (!mReadOnly)
				this.BarCodeTF.Text = barcode;
			ParseBarCode(barcode);

			return Task.Delay(1);
		}

		/// <summary>
		/// Normalises raw scanner text before building a ZalravanBarcode. A leading "00" is removed
		/// and the text trimmed; if it then begins with BARCODE_PREFIX, the prefix plus
		/// BARCODE_PARAM_LENGTH further characters are skipped. If SafeSubstring yields nothing at
		/// SERIAL_START for SERIAL_LENGTH, the scan is dropped with no feedback. Otherwise it is
		/// accepted only when valid and addressed to this location's site code.
		/// </summary>
		void ParseBarCode(string barcode)
		{
			if (barcode.StartsWith("00"))
			{
				barcode = barcode.Remove(0, 2);
			}

			barcode = barcode.Trim();

			if (barcode.StartsWith(ZalravanBarcode.BARCODE_PREFIX))
			{
				barcode = barcode.SafeSubstring(ZalravanBarcode.BARCODE_PREFIX.Length + ZalravanBarcode.BARCODE_PARAM_LENGTH);
			}

			if(string.IsNullOrEmpty(barcode.SafeSubstring(ZalravanBarcode.SERIAL_START, ZalravanBarcode.SERIAL_LENGTH)))
				return;

			barcode = barcode.Trim();

			var barCodeObject = new ZalravanBarcode(barcode);

			if (barCodeObject.IsValid && barCodeObject.Destination == this.mDeliveryLocation.Location.SiteCode)
			{
				this.mBarcode = barCodeObject;
				this.UpdateView();
			}else
			{
				// show feedback
				MessageBarManager.SharedInstance.HideAll();
				BaseScanViewController.PlayLineaSound(this.LineaDevice, 100, this.ErrorTone);
				MessageBarManager.SharedInstance.ShowMessage("ERROR! Invalid Barcode", "The scanned barcode is invalid", MessageType.Error);
			}
		}

		#endregion

		#region Keyboard methods

		/// <summary>
		/// Tokens returned by AddObserver, kept so the same observers can be removed in
		/// UnregisterKeyboardNotifications.
		/// </summary>
		NSObject _keyboardObserverWillShow;
		NSObject _keyboardObserverWillHide;

		protected virtual void RegisterForKeyboardNotifications()
		{
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}

		protected virtual void UnregisterKeyboardNotifications()
		{
			if (_keyboardObserverWillShow != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);

			if (_keyboardObserverWillHide != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
		}

		protected virtual UIView KeyboardGetActiveView()
		{
			return View.FindFirstResponder();
		}
		
		/// <summary>
		/// Pads the bottom of the nearest enclosing scroll view by the keyboard height, then
		/// scrolls just far enough to bring the focused view's bottom edge above the keyboard.
		/// Example: View 600 high and keyboard 260 leave a visible area 340 high; a field at Y 400
		/// that is 40 high, with offset 0, lies outside it, so the new offset is 400 + 40 + 0 - 340
		/// = 100.
		/// </summary>
		protected virtual void KeyboardWillShowNotification(NSNotification notification)
		{
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView != null)
			{			
				// Convert the keyboard frame to the same co-ordinate system as our content inset
				var keyboardFrame = UIKeyboard.BoundsFromNotification(notification);
				var padding = new UIEdgeInsets(0,0,keyboardFrame.Size.Height,0);
				
				scrollView.ContentInset = padding;
				scrollView.ScrollIndicatorInsets = padding;																  
				
				// Find out how much we have to scroll by to prevent our field from being covered by the keyboard
				// This gets tricky as our active view could be contained within a number of content views
				var adjustFrame = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height)); 
				
				CGRect frame = activeView.Superview.ConvertRectToView(activeView.Frame, View);
				if (!adjustFrame.Contains(frame))
				{
					CGPoint point = new CGPoint(0, frame.Location.Y + frame.Height + scrollView.ContentOffset.Y- adjustFrame.Height); 
					scrollView.SetContentOffset(point, true);
				}
			}
		}
		
		/// <summary>
		/// Animates the insets back to zero over the keyboard's own animation duration; the scroll
		/// offset is left where it is.
		/// </summary>
		protected virtual void KeyboardWillHideNotification(NSNotification notification)
		{
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			
			var animationDuration = UIKeyboard.AnimationDurationFromNotification(notification);
			var contentInsets = new UIEdgeInsets(0, 0, 0, 0);
			UIView.Animate(animationDuration, 
				() => {
					scrollView.ContentInset = contentInsets;
					scrollView.ScrollIndicatorInsets = contentInsets;
				}
			);
		}
		#endregion

		#region Designer Outlets

		/// <summary>
		/// Disposes each outlet that is not null and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (BarCodeTF != null)
			{
				BarCodeTF.Dispose();
				BarCodeTF = null;
			}

			if (DescriptionTF != null)
			{
				DescriptionTF.Dispose();
				DescriptionTF = null;
			}

			if (DocketNoTF != null)
			{
				DocketNoTF.Dispose();
				DocketNoTF = null;
			}

			if (MessageLbl != null)
			{
				MessageLbl.Dispose();
				MessageLbl = null;
			}
		}

		#endregion
	}
}
