/*
 * Records one Item as loaded by hand, once the user re-enters their login password and picks a
 * reason. The constructor reads the reasons from the code table named by
 * CodeTableManager.MANUAL_RECORD_LOAD_ITEM_TABLE_NAME, and ViewDidLoad binds them to
 * ReasonSelector through a ManualLoadData model. ViewDidLoad also builds the segmented-control
 * handler, which ViewWillAppear attaches and ViewWillDisappear detaches, so ViewDidLoad must run
 * before the first appearance. On Load with a matching password, the item gets a scan reason GUID
 * and LOADED status, is saved, and the screen is popped from
 * AppDelegate.RunSheetNavigationController; Cancel pops without saving. Keyboard observers live
 * from appear to disappear and shift an enclosing scroll view so the focused field stays visible.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using UIKit;
using CoreGraphics;

using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Views.DataPickers;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Catnap.Citeria.Conditions;
using Mivoza.Runtime.Logging;
using System.Threading.Tasks;

namespace ZalraVan.Views
{
    public partial class ManualRecordLoadItemViewController : BaseViewController
    {
        /// <summary>
        /// The handler casts SelectedSegment straight to this enum, so segment 0 of LoadCancelBTN
        /// must be Load and segment 1 Cancel.
        /// </summary>
        enum SEGMENT_INDEX : int
        {
            LOAD = 0,
            CANCEL = 1
        }

        #region Public Properties

        public Item Item { get; set; }

        /// <summary>
        /// If the user never touched the picker, the getter fakes a pick of row 0 in component 0,
        /// so the first reason is used by default; the setter ignores its value.
        /// </summary>
        public Code SelectedCode
        {
            get
            {
                if (DataModel != null && DataModel.SelectedCode == null)
                {
                    DataModel.Selected(ReasonSelector, 0, 0);
                }
                return DataModel.SelectedCode;
            }
            set { }
        }

        public CodeTables codeTables { get; set; }

        public Code[] Reasons { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Created once in the constructor from Reasons; it is both the picker's data source and
        /// the holder of the code the user picked.
        /// </summary>
        private ManualLoadData DataModel;

        /// <summary>
        /// Kept in a field so ViewWillDisappear can remove the same delegate instance that
        /// ViewWillAppear added; a new lambda would not unsubscribe.
        /// </summary>
        private EventHandler LoadCancelBTNValueChanged;

        #endregion

        #region ctor

        /// <summary>
        /// Runs before the view loads, so Reasons and DataModel are ready when ViewDidLoad assigns
        /// the picker model.
        /// </summary>
        public ManualRecordLoadItemViewController(Item item)
            : base("ManualRecordLoadItemViewController", null)
        {
            Item = item;
            try
            {
                using (var uow = UnitOfWork.Start())
                {
                    // First throws when no table has this name; the catch below logs a warning and
                    // leaves codeTables null, which leads to the placeholder branch.
                    codeTables = uow.Session.List<CodeTables>(Criteria.For<CodeTables>().
                        Equal(x => x.Name, CodeTableManager.MANUAL_RECORD_LOAD_ITEM_TABLE_NAME)).First();
                }
            }

            catch (Exception ex)
            {
                Log.LogWarn("Cannot set up CodeTable for Manual Load Item " + ex.Message);
            }
            
            // With no table or no codes, the picker gets one placeholder row whose Guid is empty,
            // so it is never empty.
            if (codeTables != null && codeTables.Codes != null)
            {
                Reasons = codeTables.Codes.ToArray();
            }
            else
            {
                Reasons = new Code[1];
                Reasons[0] = new Code { Value = "No Codes Available", Guid = "" };
            }
            DataModel = new ManualLoadData(Reasons);
        }

        #endregion ctor

        #region Private Functions

        /// <summary>
        /// Called at the end of ViewDidLoad and again on every ViewWillAppear, so each time the
        /// screen shows, the password is cleared and the picker goes back to row 0.
        /// </summary>
        private void UpdateView()
        {
            Title = "Manual Load Item " + Item.Description;
            DescriptionLBL.Text = Item.Description;
            ReasonSelector.Select(0, 0, true);
            PasswordTF.Text = "";
        }

        #endregion

        #region Activity Lifecycle

        #region public

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }
        public override void ViewWillAppear(bool animate)
        {
            base.ViewWillAppear(animate);
			
            RegisterForKeyboardNotifications();
            UpdateView();
            // One subscription per appearance; it is removed again in ViewWillDisappear.
            LoadCancelBTN.ValueChanged += LoadCancelBTNValueChanged;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            UnregisterKeyboardNotifications();
            // Hides the keyboard when the screen leaves while the password field has focus.
            if (PasswordTF != null && PasswordTF.IsFirstResponder)
            {
                PasswordTF.ResignFirstResponder();
            }

            if (LoadCancelBTN != null)
            {
                LoadCancelBTN.ValueChanged -= LoadCancelBTNValueChanged;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // On iOS 7 and later, stops the view from extending under the navigation and tool
            // bars.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }
            // Perform any additional setup after loading the view, typically from a nib.
            PasswordTF.SecureTextEntry = true;
            PasswordTF.ReturnKeyType = UIReturnKeyType.Done;
			// Return only closes the keyboard; it does not submit the form.
			PasswordTF.ShouldReturn = a =>
            {
                PasswordTF.ResignFirstResponder();
				return true;
			};

            // With the back button hidden, the only ways off this screen are the segmented control
            // and the password alert, both popping the run sheet navigation controller.
            NavigationItem.HidesBackButton = true;
            if (ReasonSelector != null)
            {
                // The model must be set before Select, or row 0 would not exist.
                ReasonSelector.Model = DataModel;
                ReasonSelector.Select(0, 0, true);
            }
			
            LoadCancelBTNValueChanged = (sender, e) =>
            {
                var currSegment = (SEGMENT_INDEX)(sender as UISegmentedControl).SelectedSegment;
                switch (currSegment)
                {
                    case SEGMENT_INDEX.LOAD:
                        {
                            //validate password
                            if (PasswordTF.Text == AuthenticationManager.Current.Password)
                            {
                                // A loaded item has no unable-to-load reason, so any earlier one
                                // is cleared.
                                Item.UnableReasonGuid = null;
                                // SelectedCode is normally non-null because its getter forces a
                                // row-0 pick; the default manual-load code is looked up only when
                                // the model still has no code, and if that lookup fails too the
                                // scan reason is left unchanged.
                                if (SelectedCode != null)
                                {
                                    Item.ScanReasonGuid = SelectedCode.Guid;
                                }
                                else
                                {
                                    var manualCode = CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_MANUAL_LOAD_REASON_CODE_NAME);
                                    if (manualCode != null)
                                    {
                                        Item.ScanReasonGuid = manualCode.Guid;
                                    }
						
                                }
                                // Status is set before the save, so the saved record is already
                                // LOADED.
                                Item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED);

                                ItemManager.Save(Item);

                                // If the keyboard is still up, it is dismissed first and the pop
                                // runs about 500 ms later; otherwise the pop happens at once.
                                if (PasswordTF.IsFirstResponder)
                                {
                                    PasswordTF.ResignFirstResponder();

                                    // The sleep runs on a task thread so the main thread is not
                                    // blocked while waiting.
                                    Task.Factory.StartNew(()=>{
                                        try
                                        {
                                            System.Threading.Thread.Sleep(500); 

                                            // The pop touches UIKit, so it is sent back to the
                                            // main thread.
                                            UIApplication.SharedApplication.InvokeOnMainThread(()=>
                                            {
                                                //pop back to the runsheet view
                                                AppDelegate.RunSheetNavigationController.PopViewController(true);
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure is only logged; the screen then stays
                                            // open, but the item is already saved.
                                            Log.LogErrorStr("Error closing ManualRecordLoadItemViewController",ex);
                                        }
                                    });
                                }
                                else
                                {
                                    //pop back to the runsheet view
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                }
                            }
                            else
                            {
                                //wrong password alert
                                var wrongPasswordAlert = new UIAlertView
                                {
                                    Title = "Password Error",
                                    Message = "An incorrect password has been entered. Please enter the same password as you used to log on to the application."
                                };

                                // Retry is index 0 and Cancel is index 1; the Clicked handler
                                // relies on these indices.
                                wrongPasswordAlert.AddButton("Retry");
                                wrongPasswordAlert.AddButton("Cancel");
                                wrongPasswordAlert.CancelButtonIndex = 1;

                                wrongPasswordAlert.Clicked += delegate(object sendit, UIButtonEventArgs buttonEvt)
                                {
                                    // Retry just closes the alert and leaves the form for another
                                    // try; Cancel leaves the screen. Neither changes the item.
                                    if (buttonEvt.ButtonIndex == 0)
                                        return;

                                    //pop back to the runsheet view
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                };

                                wrongPasswordAlert.Show();
                            }
                        }
                        break;
                    // Leaves the screen without changing or saving the item.
                    case SEGMENT_INDEX.CANCEL:
                        {
                            //pop back to the runsheet view
                            AppDelegate.RunSheetNavigationController.PopViewController(true);
                        }
                        break;
                }
            };
			

			// Fills the label, picker and password field for the first display; ViewWillAppear
			// repeats this.
			UpdateView();
		}

		/// <summary>
		/// After this, the outlets are null, which is why ViewWillDisappear checks PasswordTF and
		/// LoadCancelBTN before using them.
		/// </summary>
		public override void ViewDidUnload()
		{
			base.ViewDidUnload();
			
			// Release any retained subviews of the main view.
			ReleaseDesignerOutlets();
		}
        #region Keyboard Handling

        /// <summary>
        /// The returned tokens are kept so UnregisterKeyboardNotifications can remove exactly these
        /// observers.
        /// </summary>
        protected virtual void RegisterForKeyboardNotifications()
        {
            _keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(
                UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
            _keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(
                UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
        }

        /// <summary>
        /// Called from ViewWillDisappear so no keyboard callbacks reach the controller while it is
        /// off screen.
        /// </summary>
        protected virtual void UnregisterKeyboardNotifications()
        {
            if (_keyboardObserverWillShow != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);
            }
            if (_keyboardObserverWillHide != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
            }
        }

        /// <summary>
        /// Helper method that returns the current FirstResponder UIView within the View
        /// </summary>
        /// <returns>The view if only one is active on the screen or null.</returns>
        /// <remarks>
        /// Can be overridden by subclasses if they need to be able to locate the active view.
        /// </remarks>
        protected virtual UIView KeyboardGetActiveView()
        {
            return View.FindFirstResponder();
        }

        /// <summary>
        /// Runs only when some subview is first responder inside a UIScrollView below View;
        /// otherwise it returns without changes.
        /// </summary>
        protected virtual void KeyboardWillShowNotification(NSNotification notification)
        {
            // Find the active UIView
            UIView activeView = KeyboardGetActiveView();
            if (activeView == null)
            {
                return;
            }

            // Find the UIScrollView superview of activeView, if one exists
            if (!(activeView.FindSuperviewOfType(View, typeof(UIScrollView)) is UIScrollView scrollView))
            {
                return;
            }

            // Only the keyboard's height is used below.
            var keyboardFrame = UIKeyboard.BoundsFromNotification(notification);
            // Work out and apply any necessary content insets to the UIScrollView
            var contentInset = new UIEdgeInsets (0, 0, keyboardFrame.Size.Height, 0);
            // A bottom inset equal to the keyboard height lets the content scroll clear of the
            // keyboard.
            scrollView.ContentInset = contentInset;
            scrollView.ScrollIndicatorInsets = contentInset;

            // The part of View above the keyboard: with a 568-point view and a 216-point keyboard,
            // it is 352 points tall.
            var viewableSpace = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height));

            // Work out the rect of the activeView within the viewable area of the screen, that is, the area
            // not obscured by the keyboard
            var activeViewRect = activeView.Superview.ConvertRectToView(activeView.Frame, View);

            // Scroll the scrollView to make the active view visible, if required
            if (!viewableSpace.Contains(activeViewRect))
            {
                // Scrolls so the field's bottom edge meets the keyboard's top: a field at y 400,
                // 30 tall, with offset 0 and 352 points visible gives y 400 + 30 + 0 - 352 = 78.
                var scrollPoint = new CGPoint(0, activeViewRect.Location.Y + activeViewRect.Height + scrollView.ContentOffset.Y - viewableSpace.Height);
                scrollView.SetContentOffset(scrollPoint, true);
            }
        }

        /// <summary>
        /// Animates the insets back to zero over the keyboard's own duration; the content offset is
        /// left as it is.
        /// </summary>
        protected virtual void KeyboardWillHideNotification(NSNotification notification)
        {
            // Find the active UIView
            UIView activeView = KeyboardGetActiveView();
            if (activeView == null)
            {
                return;
            }

            // Find the UIScrollView superview of activeView, if one exists
            if (!(activeView.FindSuperviewOfType(View, typeof(UIScrollView)) is UIScrollView scrollView))
            {
                return;
            }

            double duration = UIKeyboard.AnimationDurationFromNotification(notification);

            var contentInsets = new UIEdgeInsets(0, 0, 0, 0);
            UIView.Animate(duration, delegate
                {
                    scrollView.ContentInset = contentInsets;
                    scrollView.ScrollIndicatorInsets = contentInsets;
                });

        }

        /// <summary>
        /// Set in RegisterForKeyboardNotifications and removed in UnregisterKeyboardNotifications.
        /// </summary>
        private NSObject _keyboardObserverWillShow;
        private NSObject _keyboardObserverWillHide;
        #endregion
        #endregion
        #endregion
    }
}
