/*
 * Screen that lets a driver manually mark one item as unloaded after re-entering the logon
 * password and choosing a reason from a picker. The constructor loads the reason codes from a code
 * table into a picker model. ViewDidLoad builds the segmented-control handler, ViewWillAppear
 * attaches it and ViewWillDisappear detaches it. A confirmed unload changes the item's status
 * according to the current workflow state, stamps the chosen reason's Guid, saves the item and
 * pops the run-sheet navigation controller. Keyboard observers added and removed at the same two
 * points adjust an enclosing scroll view so the password field stays visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using UIKit;
using Foundation;
using CoreGraphics;
using ZalraVan.Views.DataPickers;
using ZalraVan.BusinessLayer.Managers;
using ObjCRuntime;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.ComponentModel;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using au.com.pelreza.mobile.codetablemanagement;
using Catnap;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
	[Register ("ManualRecordUnloadItemViewController")]
	public class ManualRecordUnloadItemViewController : BaseViewController
	{
        /// <summary>
        /// Values match the segment order of UnloadCancelBTN: segment 0 is Unload, segment 1 is
        /// Cancel.
        /// </summary>
        private enum SEGMENT_INDEX {
            UNLOAD = 0,
            CANCEL = 1
        }

        /// <summary>
        /// Picker model built once in the constructor from Reasons; it is both the picker's data
        /// source and where the chosen code is read.
        /// </summary>
        private ManualLoadData DataModel = null;

        /// <summary>
        /// Kept in a field so the same delegate instance can be added in ViewWillAppear and removed
        /// in ViewWillDisappear, giving one subscription per appearance.
        /// </summary>
        private EventHandler UnloadCancelBTNValueChanged;

        /// <summary>
        /// Reasons always ends up non-empty: if the lookup throws, including when First finds no
        /// matching table, the warning is logged and a single placeholder code is used instead.
        /// </summary>
        public ManualRecordUnloadItemViewController(Item item) : base ("ManualRecordUnloadItemViewController", null)
		{
            Item = item;
            try {
                using ( IUnitOfWork unitOfWork = UnitOfWork.Start() )
                {
                    // Looks up the code table by its configured name; the unit of work is disposed
                    // straight after the read.
                    var criteria = Criteria.For<CodeTables>().Equal(x=>x.Name, CodeTableManager.MANUAL_RECORD_LOAD_ITEM_TABLE_NAME);
                    var list = unitOfWork.Session.List<CodeTables>(criteria);
                    codeTables = list.First();
                }
            }catch(Exception e) {
                Log.LogWarn("Cannot set up CodeTable for Manual Load Item " + e.Message);
            }
            // The placeholder gives the picker one row to show when no codes could be loaded.
            if(codeTables != null && codeTables.Codes != null) {
                Reasons = codeTables.Codes.ToArray();
            }else {
                Reasons = new Code[1];
                Reasons[0] = new Code();
                Reasons[0].Value = "No Codes Available";
                Reasons[0].Guid = "";
            }

            DataModel = new ManualLoadData(Reasons);
		}

        public Item Item {get;set;}

        /// <summary>
        /// Reads the model's selection; when nothing has been picked yet it first passes row 0,
        /// component 0 to the model's Selected handler so a default can be filled in before
        /// returning.
        /// </summary>
        public Code SelectedCode {
            get {
                if (DataModel != null) {
                    if(DataModel.SelectedCode == null) {
                        DataModel.Selected(ReasonSelector, 0, 0);
                    }
                    return DataModel.SelectedCode;
                }
                return null;
            }
            set {
            }
        }

        public CodeTables codeTables {
            get;
            set;
        }

        public Code[] Reasons {
            get;
            set;
        }

        [Outlet]
        private UILabel DescriptionLBL { get; set; }

        [Outlet]
        private UITextField PasswordTF { get; set; }

        [Outlet]
        private UIPickerView ReasonSelector { get; set; }

        [Outlet]
        private UISegmentedControl UnloadCancelBTN { get; set; }

        /// <summary>
        /// Runs from both ViewDidLoad and ViewWillAppear, so the password field is cleared every
        /// time the screen is shown.
        /// </summary>
        private void UpdateView()
        {
            Title = "Manual Record Unload Item";
            PasswordTF.Text = "";
            DescriptionLBL.Text = Item.Description;
        }

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

        public override void ViewDidLoad () {
            base.ViewDidLoad();

            // for ios7 apps
            if(UIDevice.CurrentDevice.CheckSystemVersion(7,0)) {
                EdgesForExtendedLayout = UIRectEdge.None;
            }

            PasswordTF.SecureTextEntry = true;
            PasswordTF.ReturnKeyType = UIReturnKeyType.Done;
            // The Done key only dismisses the keyboard; the unload is started by the segmented
            // control, not by the return key.
            PasswordTF.ShouldReturn = ( (UITextField uitextfield) => 
                                 {
                        uitextfield.ResignFirstResponder();
                        return true;
                    } );

            // With no back button, the screen is left only through the Unload or Cancel segments
            // or the alert's Cancel button.
            NavigationItem.HidesBackButton = true;

            // Preselects the first reason so the picker shows a visible default matching what
            // SelectedCode falls back to.
            if (ReasonSelector != null) {
                ReasonSelector.Model = DataModel;
                ReasonSelector.Select(0, 0, true);
            }
            UnloadCancelBTNValueChanged = ((sender, e) => { 

                int index = (int)(sender as UISegmentedControl).SelectedSegment;
                switch (index) {
                    case (int)SEGMENT_INDEX.UNLOAD:
                        // The entered text must equal the password held by AuthenticationManager
                        // for the current session.
                        if(PasswordTF.Text == AuthenticationManager.Current.Password) {
                            
                            // In the warehouse-unload workflow state the status change depends on
                            // the item's current status (see processWarehouseUnload); in any other
                            // state the item is marked unable to return and its unable reason is
                            // cleared.
                            if(AppDelegate.WorkFlow.CurrentState == ApplicationStateManager.APPLICATION_STATUS.WRKD_UNLOAD) {
                                processWarehouseUnload();
                            }else {
                                Item.UnableReasonGuid = null;
                                Item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_UNABLE_TO_RETURN);
                            }
                            
                            // If there is no selected code, the named default manual-unload reason
                            // is used; if that is not found either, ScanReasonGuid is left
                            // unchanged.
                            if(SelectedCode != null) {
                                Item.ScanReasonGuid = SelectedCode.Guid;
                            }else {
                                Code defaultCode =  CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_MANUAL_UNLOAD_REASON_CODE_NAME);
                                if(defaultCode != null) {
                                    Item.ScanReasonGuid = defaultCode.Guid;
                                }
                            }

                            // On the warehouse path processWarehouseUnload may already have saved;
                            // this save also persists ScanReasonGuid.
                            ItemManager.Save(Item);
                            // When the keyboard is up it is dismissed first, and the pop is
                            // delayed 500 ms on a background task, so the keyboard's hide
                            // animation and the pop animation do not run together.
                            if(PasswordTF.IsFirstResponder) {
                                PasswordTF.ResignFirstResponder();
                                Task.Factory.StartNew(() => {
                                    try {
                                        System.Threading.Thread.Sleep(500);
                                        // UIKit must be called on the main thread, so the pop is
                                        // marshalled back from the background task.
                                        UIApplication.SharedApplication.InvokeOnMainThread( () => {
                                            AppDelegate.RunSheetNavigationController.PopViewController(true);
                                        });
                                    }catch(Exception uiException) {
                                        Log.LogErrorStr("Error closing ManualRecordUnloadItemViewController", uiException);
                                    }
                                });
                            }else {
                                AppDelegate.RunSheetNavigationController.PopViewController(true);
                            }

                        }else {
                            
                            // A wrong password saves nothing; Retry just closes the alert and
                            // leaves the screen open for another attempt, while Cancel leaves the
                            // screen.
                            UIAlertView alert = new UIAlertView();
                            alert.Title = "Password Error";
                            alert.Message = "An incorrect password has been entered. Please enter the same password as you used to log on to the application.";
                            alert.AddButton("Retry");
                            alert.AddButton("Cancel");
                            alert.CancelButtonIndex = 1;
                            alert.Clicked += ((sendit, buttonEvt) => {
                                if(buttonEvt.ButtonIndex == 0) {
                                    
                                }else {
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                }
                            });
                            
                            alert.Show();



                        }

                        break;
                    // Cancel pops the screen without changing or saving the item.
                    case (int)SEGMENT_INDEX.CANCEL:
                       AppDelegate.RunSheetNavigationController.PopViewController(true);
                        break;
                    default:
                        break;
                }


            });

            UpdateView();

        }


		/// <summary>
		/// Status moves: available-to-return or carrier-scanned become loaded, with UnableToReturn
		/// cleared; delivery-scanned becomes unable-to-return. Any other status is left as it is
		/// and not saved here.
		/// </summary>
		private void processWarehouseUnload () {
			if (Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_AVAILABLE_TO_RETURN ) ||
				Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_CARRIER_SCANNED))
			{
				Item.Status =  ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_LOADED);
                Item.UnableToReturn = null;
				ItemManager.Save(Item);
			}else if (Item.Status ==  ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_DELIVERY_SCANNED))
			{
				Item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.ITEM_STATUS_UNABLE_TO_RETURN);
				ItemManager.Save(Item);
			}
		}


		/// <summary>
		/// UIKit runs ViewDidLoad before the first ViewWillAppear, so UnloadCancelBTNValueChanged
		/// is already assigned when it is attached here.
		/// </summary>
		public override void ViewWillAppear (bool animate)
		{
			base.ViewWillAppear (animate);
			RegisterForKeyboardNotifications();

			UpdateView ();

            UnloadCancelBTN.ValueChanged += UnloadCancelBTNValueChanged;
		}

		/// <summary>
		/// Null checks cover outlets that ReleaseDesignerOutlets may already have disposed and
		/// cleared.
		/// </summary>
		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
			UnregisterKeyboardNotifications();
            if (PasswordTF != null && PasswordTF.IsFirstResponder) {
                PasswordTF.ResignFirstResponder();
            }
            if(UnloadCancelBTN != null) {
                UnloadCancelBTN.ValueChanged -=UnloadCancelBTNValueChanged;
            }
		}

		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			
			// Clear any references to subviews of the main view in order to
			// allow the Garbage Collector to collect them sooner.
			ReleaseDesignerOutlets ();
		}

		/// <summary>
		/// Disposes each outlet's native wrapper and nulls the property, so later code has to check
		/// outlets for null before using them.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (DescriptionLBL != null) {
				DescriptionLBL.Dispose ();
				DescriptionLBL = null;
			}
			if (PasswordTF != null) {
				PasswordTF.Dispose ();
				PasswordTF = null;
			}
			if (ReasonSelector != null) {
				ReasonSelector.Dispose ();
				ReasonSelector = null;
			}
			if (UnloadCancelBTN != null) {
				UnloadCancelBTN.Dispose ();
				UnloadCancelBTN = null;
			}
		}

		#region Keyboard Notification Handlers
		
		// Keyboard up/down handling code from Apple adapted from http://developer.apple.com/library/ios/#documentation/StringsTextFonts/Conceptual/TextAndWebiPhoneOS/KeyboardManagement/KeyboardManagement.html#//apple_ref/doc/uid/TP40009542-CH5-SW7

		#region keyboard notifiers

		NSObject _keyboardObserverWillShow;
		NSObject _keyboardObserverWillHide;

		/// <summary>
		/// Called from ViewWillAppear and paired with UnregisterKeyboardNotifications in
		/// ViewWillDisappear, so the handlers run only while the screen is showing.
		/// </summary>
		protected virtual void RegisterForKeyboardNotifications()
		{
			// create the keyboard observers
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}
		
		protected virtual void UnregisterKeyboardNotifications()
		{
			// remove the keyboard observers
			if (_keyboardObserverWillShow != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);
			if (_keyboardObserverWillHide != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
		}

		protected virtual UIView KeyboardGetActiveView()
		{
			// find the child view that is the first responder (the current textfield or textview getting input)
			// - could just declare the _activeView every time there is an editing event, but am not doing that currently
			return View.FindFirstResponder();
		}

		/// <summary>
		/// Finds the focused view and its nearest enclosing UIScrollView; if either is missing,
		/// nothing is adjusted.
		/// </summary>
		protected virtual void KeyboardWillShowNotification(NSNotification notification)
		{
			// get the active view, if not set then nothing for us to do here
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
		
			// get the scroll view
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			
			// adjust the scroll bottom view inset
			var keyboardBounds = UIKeyboard.BoundsFromNotification(notification);
			// A bottom inset equal to the keyboard height lets the content scroll clear of the
			// keyboard.
			var contentInsets = new UIEdgeInsets(0, 0, keyboardBounds.Size.Height, 0);
			scrollView.ContentInset = scrollView.ScrollIndicatorInsets = contentInsets;
		
			// scroll to the active element
			CGRect viewableFrame = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardBounds.Size.Height));
			var convertedRectOfView = activeView.Superview.ConvertRectToView(activeView.Frame, View);
			// Scrolls so the field's bottom meets the bottom of the area above the keyboard.
			// Example: view height 480, keyboard 216, so viewable height 264; a field at y 300,
			// height 30, with offset 0 gives a new offset of 300 + 30 + 0 - 264 = 66.
			if (!viewableFrame.Contains(convertedRectOfView))
				scrollView.SetContentOffset(new CGPoint(0, convertedRectOfView.Location.Y + convertedRectOfView.Height  + scrollView.ContentOffset.Y - viewableFrame.Height), true);
		}

		
		/// <summary>
		/// Undoes the show handler by returning both insets to zero; the content offset set there
		/// is left unchanged.
		/// </summary>
		protected virtual void KeyboardWillHideNotification(NSNotification notification)
		{
			// get the active view, if not set then nothing for us to do here
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			
			// get the scroll view
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			
			// get the animation duration			
			var duration = UIKeyboard.AnimationDurationFromNotification(notification);
			var contentInsets = new UIEdgeInsets(0, 0, 0, 0);
			
			// Uses the keyboard's own animation duration so the inset change moves in step with
			// the keyboard.
			UIView.Animate(duration,
				() => 
				{	
					scrollView.ContentInset = scrollView.ScrollIndicatorInsets = contentInsets;
				});
		}

		#endregion

		#endregion

	}
}
