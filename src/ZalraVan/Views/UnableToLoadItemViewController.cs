/*
 * Records that an Item could not be loaded. The user picks a reason from the code table named by
 * CodeTableManager.UNABLE_TO_LOAD_ITEM_TABLE_NAME and, when ApplicationStateManager.IsAtWarehouse
 * is true, enters a PIN checked against the REASON_PINS code table. Complete stores the PIN,
 * reason GUID and UNABLE_TO_LOAD status, saves the item and pops
 * AppDelegate.RunSheetNavigationController; Cancel pops without saving. For an item whose docket
 * is a DocketManager.CUSTOMER_DELIVERY, UpdateView shows a code-built RebookButton that opens a
 * date dialog and saves the chosen date to the docket at once, apart from Complete or Cancel.
 * ViewDidLoad builds the button and both handlers, ViewWillAppear refreshes the view and attaches
 * them, and ViewWillDisappear detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using UIKit;
using CoreGraphics;
using Mivoza.Runtime.Logging;
using Catnap;
using Catnap.Citeria.Conditions;
using XamDialogs;

using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views.DataPickers;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views
{
    public partial class UnableToLoadItemViewController : BaseViewController
    {
        #region Private Fields
        /// <summary>
        /// Left edge, in points, of RebookButton's frame.
        /// </summary>
        private const int XOffset = 35;
        /// <summary>
        /// Not an outlet: it is created in ViewDidLoad, and UpdateView adds it to View or removes
        /// it, so it is used only after ViewDidLoad.
        /// </summary>
        private UIButton RebookButton;

        /// <summary>
        /// The handler casts SelectedSegment to this enum, so segment 0 of CompleteCancelButtons
        /// must be Complete and segment 1 Cancel.
        /// </summary>
        enum SEGMENT_INDEX : int
        {
            COMPLETE = 0,
            CANCEL = 1
        }
        private Item item;
        private UnableToLoadData DataModel;

        /// <summary>
        /// Both handlers are stored so ViewWillDisappear can remove the same instances that
        /// ViewWillAppear added.
        /// </summary>
        private EventHandler CompleteCancelButtonsValueChanged;
        private EventHandler RebookButtonTouchUpInside;
        /// <summary>
        /// Looked up again on every UpdateView; the rebook dialog reads its current date and writes
        /// the new one.
        /// </summary>
        private Docket docket;
        #endregion

        #region Public Properties
        public Item Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        /// <summary>
        /// An untouched picker yields row 0 because the getter fakes that pick; the setter ignores
        /// its value.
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

        #region ctor

        /// <summary>
        /// Loads the reason codes before the view exists, so ViewDidLoad can bind the picker model.
        /// </summary>
        public UnableToLoadItemViewController(Item item)
            : base("UnableToLoadItemViewController", null)
        {
            this.item = item;
            try
            {
                using (var uow = UnitOfWork.Start())
                {
                    // First throws when no table has this name; the catch logs it and leaves
                    // codeTables null.
                    codeTables = uow.Session.List<CodeTables>(Criteria.For<CodeTables>().
                        Equal(x => x.Name, CodeTableManager.UNABLE_TO_LOAD_ITEM_TABLE_NAME)).First();
                }
            }

            catch (Exception ex)
            {
                Log.LogWarn("Cannot set up CodeTable for Unable to Load Item "+ex.Message);
            }
            // With no usable table, the picker gets a single placeholder row with an empty Guid.
            if (codeTables != null && codeTables.Codes != null)
            {
                Reasons = codeTables.Codes.ToArray();
            }
            else
            {
				Reasons = new Code[1];
				Reasons [0] = new Code{ Value = "No Codes Available", Guid = "" };
            }
            DataModel = new UnableToLoadData(Reasons);
        }

        #endregion ctor

        #region Activity Lifecycle

        #region public

        /// <summary>
        /// Resets the form each time the screen shows: PIN cleared, picker back to row 0, PIN
        /// widgets shown only at the warehouse, and the rebook button shown only for
        /// customer-delivery dockets.
        /// </summary>
        private void UpdateView()
        {
            Title = "Unable To Load Item " + item.Description;
            ReasonSelector.Select(0, 0, true);
            PinTF.Text = "";
            // Hides or shows both the field and its label; a hidden field means Complete skips the
            // PIN check.
            PinTF.Hidden = PinLabel.Hidden = !ApplicationStateManager.IsAtWarehouse;
            docket = ItemManager.GetDocketForItem(item);
            if (docket != null && docket.Type == DocketManager.CUSTOMER_DELIVERY)
            {
                // The date is printed as two-digit day, month and year; with no rebook date the
                // title says it is not confirmed.
                var rebookDate = docket != null && docket.RebookDate.HasValue ? docket.RebookDate.Value.ToString("dd/MM/yy") : "- Not Confirmed";
                RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Normal);
                RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Highlighted);
                RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Selected);
                // Adds the button only once, however many times the screen appears.
                if (RebookButton.Superview == null)
                {
                    this.View.AddSubview(RebookButton);
                }
            }
            else if (RebookButton.Superview != null)
            {
                RebookButton.RemoveFromSuperview();
            }
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }
        public override void ViewWillAppear(bool animate)
        {
            base.ViewWillAppear(animate);
            RegisterForKeyboardNotifications();
            UpdateView();
            CompleteCancelButtons.ValueChanged += CompleteCancelButtonsValueChanged;
            // Subscribed even when the button is not on screen; the subscription is dropped again
            // on disappear.
            RebookButton.TouchUpInside += RebookButtonTouchUpInside;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            UnregisterKeyboardNotifications();
            // Outlets may already be released by ViewDidUnload, hence the null checks.
            if (CompleteCancelButtons != null)
            {
                CompleteCancelButtons.ValueChanged -= CompleteCancelButtonsValueChanged;
            }
            if (RebookButton != null)
            {
                RebookButton.TouchUpInside -= RebookButtonTouchUpInside;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }

            // Perform any additional setup after loading the view, typically from a nib.
            PinTF.SecureTextEntry = true;
            PinTF.ReturnKeyType = UIReturnKeyType.Done;
            PinTF.SetKeyboardEditorWithCloseButton(UIKeyboardType.NumberPad, "Done");
            // Return only closes the keyboard and does not submit.
            PinTF.ShouldReturn = a =>
            {
                PinTF.ResignFirstResponder();
                return true;
            };

            // With the back button hidden, the segmented control and the alert are the only ways
            // off this screen.
            NavigationItem.HidesBackButton = true;
            if (ReasonSelector != null)
            {
                ReasonSelector.Model = DataModel;
                ReasonSelector.Select(0, 0, true);
            }

            // Built once at load, so it names the item passed to the constructor.
            InstructionsLBL.Text = "If the item " + item.Description + " cannot be loaded then please enter a PIN and select a reason why the item cannot be loaded from the list below.";
			
            CompleteCancelButtonsValueChanged = (sender, e) =>
            {
                var currSegment = (SEGMENT_INDEX)(sender as UISegmentedControl).SelectedSegment;
                switch (currSegment)
                {
                    case SEGMENT_INDEX.COMPLETE:
                        {
                            // Starts as true, so with the PIN field hidden any PIN, normally the
                            // empty string, is accepted.
                            bool validPin = true;

                            if (!PinTF.Hidden)
                            {
                                var reasonPinCodeTable = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);
                                // Accepted when the PIN table is missing, its code list is null or
                                // empty, or any code's Name equals the typed text exactly: with
                                // codes named 1234 and 5678, 1234 passes but 12345 and an empty
                                // entry fail.
                                validPin = reasonPinCodeTable == null || reasonPinCodeTable.Codes == null || reasonPinCodeTable.Codes.Count == 0 || reasonPinCodeTable.Codes.Exists(c => c.Name == PinTF.Text);
                            }

                            if (validPin)
                            {
                                // Stores the text as typed; when the field is hidden, UpdateView
                                // has cleared it, so an empty string is saved.
                                item.ReasonPIN = PinTF.Text;
                                // The default unable-to-load code is used only when no code is
                                // selected; if that lookup also fails, the reason is left
                                // unchanged.
                                if (SelectedCode != null)
                                {
                                    item.UnableReasonGuid = SelectedCode.Guid;
                                }
                                else
                                {
                                    var code = CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_UNABLE_TO_LOAD_ITEM_CODE_NAME);
                                    if (code != null)
                                    {
                                        item.UnableReasonGuid = code.Guid;
                                    }
									
                                }
                                // Status is set before the save so the stored item is already
                                // UNABLE_TO_LOAD.
                                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_LOAD);

                                ItemManager.Save(item);

                                //pop back to the runsheet view
                                AppDelegate.RunSheetNavigationController.PopViewController(true);
                            }
                            else
                            {
                                var invalidPinAlert = new UIAlertView
                                {
                                    Title = "Invalid PIN",
                                    Message = "An invalid PIN has been entered."
                                };

                                // Retry is index 0 and Cancel is index 1, matching the check in
                                // Clicked.
                                invalidPinAlert.AddButton("Retry");
                                invalidPinAlert.AddButton("Cancel");
                                invalidPinAlert.CancelButtonIndex = 1;

                                invalidPinAlert.Clicked += delegate(object sendit, UIButtonEventArgs buttonEvt)
                                {
                                    // Retry leaves the form open to try another PIN; Cancel leaves
                                    // the screen. Neither saves the item.
                                    if (buttonEvt.ButtonIndex == 0)
                                        return;

                                    //pop back to the runsheet view
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                };

                                invalidPinAlert.Show();
                            }
                        }
                        break;
                    // Leaves without saving the item; a rebook date picked earlier has already
                    // been saved to the docket.
                    case SEGMENT_INDEX.CANCEL:
                        {
                            //pop back to the runsheet view
                            AppDelegate.RunSheetNavigationController.PopViewController(true);
                        }
                        break;
                }
            };

            // The later Frame sets the final size, so the button ends up 260 by 30 points at (35,
            // 156).
            RebookButton = new UIButton(UIButtonType.System);
            RebookButton.Bounds = new CGRect(0, 0, 200, 30);
            RebookButton.Frame = new CGRect(XOffset, 156, 260, 30);
            RebookButton.Font = UIFont.FromName("Helvetica", 17);
            RebookButton.SetTitle("Rebook Date - Not Confirmed", UIControlState.Normal);
            RebookButton.SetTitle("Rebook Date - Not Confirmed", UIControlState.Highlighted);
            RebookButton.SetTitle("Rebook Date - Not Confirmed", UIControlState.Selected);
            // The dialog opens on the docket's rebook date, or on the current date when the docket
            // has none or there is no docket.
            RebookButtonTouchUpInside = (sender, ee) =>
            {
                var dateDialog = new XamDatePickerDialog(UIDatePickerMode.Date)
                {
                    Title = "Rebook Date",
                    Message = "Choose rebook date",
                    BlurEffectStyle = UIBlurEffectStyle.ExtraLight,
                    CancelButtonText = "Cancel",
                    ConstantUpdates = false,
                    SelectedDate = docket != null && docket.RebookDate.HasValue ? docket.RebookDate.Value : DateTime.Now,
                    ButtonMode = ButtonMode.OkAndCancel
                };

                // Each date the dialog reports updates all three title states and saves the docket
                // right away, not when Complete is pressed.
                dateDialog.OnSelectedDateChanged += (s2, e2) =>
                {
                    var dateselected = (s2 as XamDatePickerDialog).SelectedDate;
                    var rebookDate = dateselected.ToString("dd/MM/yy");
                    RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Normal);
                    RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Highlighted);
                    RebookButton.SetTitle("Rebook Date " + rebookDate, UIControlState.Selected);
                    // Only the date part is kept; the time of day is dropped.
                    docket.RebookDate = dateselected.Date;
                    DocketManager.SaveDocket(docket);
                };

                dateDialog.Show();
            };

            // Runs after RebookButton exists, since UpdateView uses it without a null check.
            UpdateView();

		}

        /// <summary>
        /// Releases only the outlets; RebookButton is not an outlet and is not released here.
        /// </summary>
        public override void ViewDidUnload()
        {
            base.ViewDidUnload();
			
            // Release any retained subviews of the main view.
            ReleaseDesignerOutlets();
        }

        #endregion

        #endregion

        #region Private Functions

        #region Keyboard Handling

        /// <summary>
        /// Called on every ViewWillAppear; the tokens let the matching unregister remove exactly
        /// these observers.
        /// </summary>
        protected virtual void RegisterForKeyboardNotifications()
        {
            _keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(
                UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
            _keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(
                UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
        }

        /// <summary>
        /// Runs on disappear so keyboard callbacks stop while the screen is hidden.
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
        /// Does nothing unless the first responder sits inside a UIScrollView below View.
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

            var keyboardFrame = UIKeyboard.BoundsFromNotification(notification);
            // Work out and apply any necessary content insets to the UIScrollView
            var contentInset = new UIEdgeInsets (0, 0, keyboardFrame.Size.Height, 0);
            // A bottom inset the height of the keyboard lets content scroll above it.
            scrollView.ContentInset = contentInset;
            scrollView.ScrollIndicatorInsets = contentInset;

            // The view's height minus the keyboard's height: 480 - 216 gives 264 visible points.
            var viewableSpace = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height));

            // Work out the rect of the activeView within the viewable area of the screen, that is, the area
            // not obscured by the keyboard
            var activeViewRect = activeView.Superview.ConvertRectToView(activeView.Frame, View);

            // Scroll the scrollView to make the active view visible, if required
            if (!viewableSpace.Contains(activeViewRect))
            {
                // Brings the field's bottom edge up to the keyboard's top: a field at y 300, 40
                // tall, with offset 10 and 264 visible points scrolls to y 300 + 40 + 10 - 264 =
                // 86.
                var scrollPoint = new CGPoint(0, activeViewRect.Location.Y + activeViewRect.Height + scrollView.ContentOffset.Y - viewableSpace.Height);
                scrollView.SetContentOffset(scrollPoint, true);
            }
        }

        /// <summary>
        /// Resets both insets to zero, animated over the keyboard's hide duration; the scroll
        /// offset is not changed.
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
        /// Tokens from AddObserver, kept for RemoveObserver.
        /// </summary>
        private NSObject _keyboardObserverWillShow;
        private NSObject _keyboardObserverWillHide;
        #endregion
        #endregion

    }
}
