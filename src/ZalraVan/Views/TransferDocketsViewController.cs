/*
 * Shows the dockets the user has selected and lets them transfer those dockets to another run,
 * reject (unallocate) them, or cancel, using a three-segment control. The constructor captures the
 * docket lists and the current run number. Each time the view appears, it loads the other
 * available run numbers in the background into a shared picker model, refreshes the docket table,
 * and attaches the event handlers. It detaches them again when the view disappears. Transfer and
 * reject both check the PIN against a code table and ask for confirmation, then call DocketManager
 * and pop back.
 */
using System;
using System.Collections.Generic;

using CoreGraphics;
using Foundation;
using UIKit;

using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;

using ZalraVan.Core.MT;
using ZalraVan.Mono.Views;
using ZalraVan.Mono.Views.Components.ModalPicker;
using ZalraVan.Settings.IOS;
using ZalraVan.BusinessLayer.Managers;

using System.Threading.Tasks;

namespace ZalraVan.Views
{

    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name so the storyboard or
    /// nib can find it.
    /// </summary>
    [Register("TransferDocketsViewController")]
    public class TransferDocketsViewController : BaseViewController
    {
        // Holds data for UIPickerView RunNoTF
        private MyRunSheetNumberData runsheetNumberData;
        /// <summary>
        /// The run the dockets currently belong to, worked out once in the constructor. It is
        /// removed from the loaded list so a docket cannot be transferred to its own run.
        /// </summary>
        private string currentRunNumber;

        /// <summary>
        /// The handlers are kept in fields so the same delegate instances can be added in
        /// ViewWillAppear and removed in ViewWillDisappear. A fresh lambda would not match on "-="
        /// and would leave a duplicate subscription each time the view reappears.
        /// </summary>
        EventHandler RunNoBTNTouchUpInside;
        EventHandler TransferUnAllocateCancelBTNSValueChanged;
        EventHandler SelectMoreButtonTouchUpInside;

        /// <summary>
        /// The dockets being acted on. Counted in SetDockets, passed to DocketManager, and handed
        /// to the select-more screen.
        /// </summary>
        public List<Docket> SelectedDockets { get; set; }

        /// <summary>
        /// Every docket on the run. It is the first source for the current run number and is passed
        /// to the select-more screen.
        /// </summary>
        public List<Docket> AllDockets { get; set; }

        /// <summary>
        /// Created on the first SetDockets call and then reused, so later calls only swap its data
        /// and reload.
        /// </summary>
        DocketTableDataSource docketTableDataSource;
        //UIKeyboardWillShowNotification
        protected NSObject _keyboardObserverWillShow;
        //UIKeyboardWillHideNotification
        protected NSObject _keyboardObserverWillHide;

        /// <summary>
        /// Invoked after a confirmed transfer or reject, once this screen has been popped. It may
        /// be null.
        /// </summary>
        public Action CompleteAction { get; set; }


        /// <summary>
        /// Both lists and completeAction are stored before getRunNumber runs, because that method
        /// reads AllDockets and SelectedDockets.
        /// </summary>
        public TransferDocketsViewController(List<Docket> selectedDockets, List<Docket> allDockets, Action completeAction) : base("TransferDocketsViewController", null)
        {
            this.SelectedDockets = selectedDockets;
            this.AllDockets = allDockets;
            this.CompleteAction = completeAction;
            this.currentRunNumber = this.getRunNumber();
            this.runsheetNumberData = new MyRunSheetNumberData(null);
        }

        /// <summary>
        /// Sets up only things that must happen once per load: the layout edges, the PIN keyboard,
        /// and the handler delegates. Subscription happens in ViewWillAppear.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // On iOS 7 and later this stops content from running under the navigation bar.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                this.EdgesForExtendedLayout = UIRectEdge.None;
            }

            // A number pad has no return key, so the editor adds a "Done" button to close it.
            PinTF.SetKeyboardEditorWithCloseButton(UIKeyboardType.NumberPad, "Done");

            this.RunNoBTNTouchUpInside = new EventHandler(RunNumberPickerButtonTapped);
            this.SelectMoreButtonTouchUpInside = new EventHandler(SelectMoreButtonTapped);

            this.RunNoTF.ReturnKeyType = UIReturnKeyType.Done;
            // Returning true after giving up first responder dismisses the keyboard when Done is
            // tapped in the run number field.
            RunNoTF.ShouldReturn = (textField) =>
            {
                textField.ResignFirstResponder();
                return true;
            };

            // Fires when a segment is chosen. The chosen index is cast to SEGMENT_INDEX to pick
            // the action. The handler is async so it can await the run number checks.
            TransferUnAllocateCancelBTNSValueChanged = async (sender, e) =>
            {
                // Ends any editing first, so the keyboard closes and PinTF.Text and RunNoTF.Text
                // hold their final values.
                this.View.EndEditing(true);
                // With no dockets selected, the user is warned. Only the Cancel segment carries on
                // to the switch, so Cancel still pops the screen, while Transfer and Unallocate
                // stop after the alert.
                if (this.SelectedDockets == null || this.SelectedDockets.Count == 0)
                {
                    var alert = new UIAlertView() { Title = "No Dockets Selected", Message = "Please select more dockets." };
                    alert.AddButton("Ok");
                    alert.CancelButtonIndex = 0;
                    alert.Show();
                    if ((SEGMENT_INDEX)(int)(sender as UISegmentedControl).SelectedSegment != SEGMENT_INDEX.CANCEL)
                        return;
                }
                switch ((SEGMENT_INDEX)(int)(sender as UISegmentedControl).SelectedSegment)
                {
                    case SEGMENT_INDEX.TRANSFER:
                        {

                            // Only the transfer path checks the run number. Reject does not use a
                            // target run.
                            if (!await validateRunNumber()) return;
                            var pinCodeTable = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);
                            // The PIN passes if the field is hidden (not at the warehouse or
                            // depot), if the reason-PIN table is missing or empty, or if
                            // PinTF.Text equals the Name of some code. For example, with codes
                            // "1234" and "5678", typing "5678" passes and "9999" fails.
                            if (this.PinTF.Hidden || pinCodeTable == null || pinCodeTable.Codes == null || pinCodeTable.Codes.Count == 0 || (pinCodeTable.Codes.Exists(c => c.Name == PinTF.Text)))
                            {

                                var alert = new UIAlertView() { Title = "Transfer Docket", Message = "Do you really want to transfer the selected dockets to Run " + RunNoTF.Text + " and remove them from your Run?" };
                                alert.AddButton("Yes");
                                alert.AddButton("No");
                                alert.CancelButtonIndex = 1;
                                // The transfer runs only on "Yes" (button 0). "No" is the cancel
                                // button and leaves the screen open.
                                alert.Clicked += (sender2, e2) =>
                                {
                                    if (e2.ButtonIndex == 0)
                                    {
                                        // RunNoTF.Text is read when "Yes" is tapped, not when the
                                        // alert was built.
                                        DocketManager.TransferDockets(this.SelectedDockets, RunNoTF.Text);
                                        AppDelegate.RunSheetNavigationController.PopViewController(true);
                                        if (this.CompleteAction != null)
                                            this.CompleteAction.Invoke();
                                    }
                                };
                                alert.Show();
                            }
                            else
                            {
                                // On "Retry" (button 0) the handler returns and the screen stays
                                // open for another PIN. On "Cancel" it pops this screen without
                                // transferring.
                                var alert = new UIAlertView() { Title = "Invalid PIN", Message = "An invalid PIN has been entered." };
                                alert.AddButton("Retry");
                                alert.AddButton("Cancel");
                                alert.CancelButtonIndex = 1;
                                alert.Clicked += (sendit, buttonEvt) =>
                                {
                                    if (buttonEvt.ButtonIndex == 0)
                                        return;
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                };
                                alert.Show();
                            }
                            break;
                        }
                    // Same PIN rule and alert flow as TRANSFER, but with no run number check.
                    case SEGMENT_INDEX.UNALLOCATE:
                        {
                            var pinCodeTable = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);
                            if (this.PinTF.Hidden || pinCodeTable == null || pinCodeTable.Codes == null || pinCodeTable.Codes.Count == 0 || (pinCodeTable.Codes.Exists(c => c.Name == PinTF.Text)))
                            {

                                var alert = new UIAlertView() { Title = "Reject Docket", Message = "Do you really want to reject the selected dockets and remove them from your Run?" };
                                alert.AddButton("Yes");
                                alert.AddButton("No");
                                alert.CancelButtonIndex = 1;
                                alert.Clicked += (sender2, e2) =>
                                {
                                    if (e2.ButtonIndex == 0)
                                    {
                                        // Passes the entered PIN to the reject call. When the
                                        // field is hidden, this is whatever text it holds.
                                        // ViewWillAppear only clears it when it is visible.
                                        DocketManager.RejectDockets(this.SelectedDockets, this.PinTF.Text);
                                        AppDelegate.RunSheetNavigationController.PopViewController(true);
                                        if (this.CompleteAction != null)
                                            this.CompleteAction.Invoke();
                                    }
                                };
                                alert.Show();
                            }
                            else
                            {
                                var alert = new UIAlertView() { Title = "Invalid PIN", Message = "An invalid PIN has been entered." };
                                alert.AddButton("Retry");
                                alert.AddButton("Cancel");
                                alert.CancelButtonIndex = 1;
                                alert.Clicked += (sendit, buttonEvt) =>
                                {
                                    if (buttonEvt.ButtonIndex == 0)
                                        return;
                                    AppDelegate.RunSheetNavigationController.PopViewController(true);
                                };
                                alert.Show();
                            }
                            break;
                        }
                    // Pops without changing any docket.
                    case SEGMENT_INDEX.CANCEL:
                        {
                            AppDelegate.RunSheetNavigationController.PopViewController(true);
                            break;
                        }
                }
            };
        }

        /// <summary>
        /// Returns false and shows an alert when RunNoTF is empty, or when its text is not in the
        /// loaded run list. The list is still null until the background load finishes, so during
        /// that window every number is reported as not found.
        /// </summary>
        private async Task<bool> validateRunNumber()
        {

            if (string.IsNullOrEmpty(RunNoTF.Text))
            {
                await Utils.ShowAlert("Runsheet Number is Required", "A Run Number is required to transfer this docket. Please enter the required Run and try again.", "OK");
                return false;
            }

            // The match is an exact, case-sensitive string match, and the current run has already
            // been removed from the list. Entering the docket's own run is therefore treated as
            // not found.
            if (this.runsheetNumberData.RunsheetNumbers == null || !this.runsheetNumberData.RunsheetNumbers.Contains(RunNoTF.Text))
            {
                await Utils.ShowAlert("Run Number Not Found", "Could not match the run number to the list of available runs", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the RunNumber of the first docket in AllDockets, falling back to the first
        /// selected docket. It returns an empty string when both lists are null or empty.
        /// </summary>
        private string getRunNumber()
        {
            string runNumber = string.Empty;
            if (this.AllDockets != null && this.AllDockets.Count > 0)
            {
                runNumber = this.AllDockets[0].RunNumber;
            }
            else if (this.SelectedDockets != null && this.SelectedDockets.Count > 0)
            {
                runNumber = this.SelectedDockets[0].RunNumber;
            }

            return runNumber;
        }

        /// <summary>
        /// Runs each time the screen appears, including on return from the select-more screen. That
        /// is why the PIN reset, the run list reload, the table refresh and the handler
        /// subscriptions all happen here.
        /// </summary>
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            RegisterForKeyboardNotifications();

            this.Title = "Unallocate / Transfer";

            // hide and show whether or not the pin label and pin textfield based on whether or not we're at the warehouse
            PinTF.Hidden = PinLabel.Hidden = !(ApplicationStateManager.IsAtWarehouse || ApplicationStateManager.CurrentStatus == ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_DEPOT);
            // Clears the PIN only when it is shown, so each appearance asks for it again.
            if (!PinTF.Hidden)
                PinTF.Text = string.Empty;

            // The run sheet lookup runs off the main thread, and a loading overlay is shown around
            // it.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                Utils.ShowLoadingOverlay("Retrieving available runs...");

                try
                {
                    List<string> RunSheetNos = RunSheetManager.GetRunSheetNumbers(false);
                    if (RunSheetNos != null)
                    {
                        // If currentRunNumber is empty or not in the list, Remove does nothing.
                        RunSheetNos.Remove(this.currentRunNumber);
                    }
                    // The picker model is read by UIKit, so its list is swapped in on the main
                    // thread. If the lookup returns null, the list stays null.
                    UIApplication.SharedApplication.InvokeOnMainThread(delegate { this.runsheetNumberData.RunsheetNumbers = RunSheetNos; });
                }
                finally
                {
                    // The overlay is hidden in finally, so it is hidden even if the lookup throws.
                    Utils.HideLoadingOverlay();
                }

            });

            // show the select more button if we're using the new services
            SelectMoreButton.Hidden = !Settings.IOS.Settings.UseNewServices;

            // Rebuilds the table title and rows from the current SelectedDockets.
            SetDockets();

            // Subscribed here and removed in ViewWillDisappear, so each appearance has exactly one
            // subscription.
            RunNoBTN.TouchUpInside += this.RunNoBTNTouchUpInside;
            TransferUnAllocateCancelBTNS.ValueChanged += this.TransferUnAllocateCancelBTNSValueChanged;
            this.SelectMoreButton.TouchUpInside += this.SelectMoreButtonTouchUpInside;
        }

        /// <summary>
        /// Undoes the subscriptions made in ViewWillAppear. The outlets are null-checked because
        /// they may already have been released.
        /// </summary>
        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);

            UnregisterKeyboardNotifications();

            if (RunNoBTN != null)
                this.RunNoBTN.TouchUpInside -= this.RunNoBTNTouchUpInside;
            if (TransferUnAllocateCancelBTNS != null)
                this.TransferUnAllocateCancelBTNS.ValueChanged -= TransferUnAllocateCancelBTNSValueChanged;
            if (SelectMoreButton != null)
                this.SelectMoreButton.TouchUpInside -= this.SelectMoreButtonTouchUpInside;
        }

        /// <summary>
        /// Does nothing if the table outlet is missing. The row height is set to 90 points before
        /// the source is attached.
        /// </summary>
        private void SetDockets()
        {
            if (this.DocketsTableView == null)
                return;
            this.DocketsTableView.RowHeight = 90;
            string tableDisplayName = "1 Selected Docket";
            // Builds the title from the count. For example, 1 gives "1 Selected Docket", and 3 or
            // 0 gives "3 Selected Dockets" or "0 Selected Dockets".
            if (this.SelectedDockets.Count != 1)
            {
                tableDisplayName = this.SelectedDockets.Count + " Selected Dockets";
            }

            // The first call creates a read-only data source. Later calls reuse it, replace its
            // dockets and title, and call ReloadData so the table shows the change.
            if (this.docketTableDataSource == null)
            {
                this.docketTableDataSource = new DocketTableDataSource(this.SelectedDockets, tableDisplayName, DocketTableDataSource.TABLE_TYPE.READ_ONLY);
                this.DocketsTableView.Source = this.docketTableDataSource;
            }
            else
            {
                this.DocketsTableView.Source = this.docketTableDataSource;
                this.docketTableDataSource.Dockets = this.SelectedDockets;
                this.docketTableDataSource.TableDisplayName = tableDisplayName;
                this.DocketsTableView.ReloadData();
            }
        }

        /// <summary>
        /// The values are the segment positions in TransferUnAllocateCancelBTNS, left to right.
        /// </summary>
        public enum SEGMENT_INDEX
        {
            UNALLOCATE = 0,
            TRANSFER = 1,
            CANCEL = 2
        }


        #region Keyboard Registers
        /// <summary>
        /// The returned observer tokens are stored so UnregisterKeyboardNotifications can remove
        /// exactly these observers.
        /// </summary>
        protected virtual void RegisterForKeyboardNotifications()
        {
            this._keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver
                (UIKeyboard.WillShowNotification, KeyboardWillShowNotification);

            this._keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver
                (UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
        }

        /// <summary>
        /// Skips tokens that were never created, so it is harmless if called before registration.
        /// </summary>
        protected virtual void UnregisterKeyboardNotifications()
        {
            if (this._keyboardObserverWillShow != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(this._keyboardObserverWillShow);

            if (this._keyboardObserverWillHide != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(this._keyboardObserverWillHide);
        }

        /// <summary>
        /// Returns the view inside this controller's view that has focus, or null if none.
        /// </summary>
        protected virtual UIView KeyboardGetActiveView()
        {
            return this.View.FindFirstResponder();
        }

        /// <summary>
        /// When the keyboard appears, this insets the enclosing scroll view by the keyboard height
        /// and scrolls so the focused field sits above the keyboard. It does nothing if no view has
        /// focus or no scroll view encloses it.
        /// </summary>
        protected virtual void KeyboardWillShowNotification(NSNotification notification)
        {
            // check if any of our text fields are first responders
            // if not we don't need to bother the rest of this
            var activeView = this.KeyboardGetActiveView();
            if (activeView == null)
            {
                return;
            }

            var scrollView = activeView.FindSuperviewOfType(this.View, typeof(UIScrollView)) as UIScrollView;
            if (scrollView == null)
            {
                return;
            }
            // The keyboard height sets the bottom inset. With the inset, content behind the
            // keyboard can still be scrolled into view.
            var keyboardBounds = UIKeyboard.BoundsFromNotification(notification);
            // set the content insets so that we can scoll our content

            var contentInsets = new UIEdgeInsets(0, 0, keyboardBounds.Size.Height, 0);

            scrollView.ContentInset = contentInsets;
            scrollView.ScrollIndicatorInsets = contentInsets;

            // setup the frame of the view without the keyboard visible
            var viewFrame = new CGRect(this.View.Frame.Location,
                new CGSize(this.View.Frame.Width, this.View.Frame.Size.Height - keyboardBounds.Size.Height));

            // Converts the focused view's frame into this controller's view coordinates, so it can
            // be compared with viewFrame.
            var activeFrame = activeView.Superview.ConvertRectToView(activeView.Frame, this.View);

            // Worked example: a view of height 600 with a keyboard of height 260 gives a visible
            // height of 340. A field with Y 370 and height 30 at offset 0 is outside that area.
            // The scroll goes to 370 + 30 + 0 − 340 = 60, which puts its bottom edge at the
            // keyboard's top.
            if (!viewFrame.Contains(activeFrame))
            {
                var point = new CGPoint(0, (activeFrame.Location.Y + activeFrame.Height + scrollView.ContentOffset.Y) - viewFrame.Height);
                scrollView.SetContentOffset(point, true);
            }
        }
        /// <summary>
        /// Resets the scroll view's insets to zero when the keyboard hides. The change is animated
        /// over the keyboard's own duration so the two move together.
        /// </summary>
        protected virtual void KeyboardWillHideNotification(NSNotification notification)
        {
            var activeView = this.KeyboardGetActiveView();
            if (activeView == null)
            {
                return;
            }

            var scrollView = activeView.FindSuperviewOfType(this.View, typeof(UIScrollView)) as UIScrollView;
            if (scrollView == null)
            {
                return;
            }

            var duration = UIKeyboard.AnimationDurationFromNotification(notification);


            var contentInsets = new UIEdgeInsets(0, 0, 0, 0);
            UIView.Animate(duration, () =>
            {
                scrollView.ContentInset = contentInsets;
                scrollView.ScrollIndicatorInsets = contentInsets;
            });
        }
        #endregion


        #region Events

        /// <summary>
        /// Presents a modal picker over the loaded run numbers and writes the chosen run into
        /// RunNoTF when the picker is dismissed.
        /// </summary>
        async void RunNumberPickerButtonTapped(object sender, EventArgs e)
        {
            var modalPicker = new ModalPickerViewController(ModalPickerType.Custom, "Run Number:", this)
            {
                HeaderBackgroundColor = UIColor.DarkGray,
                HeaderTextColor = UIColor.White,
                TransitioningDelegate = new ModalPickerTransitionDelegate(),
                ModalPresentationStyle = UIModalPresentationStyle.Custom

            };

            // The shared model is used as the picker's data, so the rows reflect whatever list the
            // background load has set by now.
            modalPicker.PickerView.Model = runsheetNumberData;
            modalPicker.OnModalPickerDismissed += (s, ea) =>
            {
                // A row the user actually selected takes priority. If none was selected, the row
                // the picker currently shows is used instead, so an untouched picker still fills
                // in its first or preselected run.
                var selectedRunSheetNumber = runsheetNumberData.SelectedRunSheetNumber;
                if (selectedRunSheetNumber != null)
                {
                    RunNoTF.Text = selectedRunSheetNumber;
                    return;
                }
                var idx = modalPicker.PickerView.SelectedRowInComponent(0);

                if (runsheetNumberData.RunsheetNumbers != null && idx >= 0 && runsheetNumberData.RunsheetNumbers.Count > 0)
                {
                    RunNoTF.Text = runsheetNumberData.RunsheetNumbers[(int)idx];
                }

            };
            // The picker starts on the first row when there is one run or the field is empty.
            // Otherwise it starts on the row matching the current text.
            if (runsheetNumberData.RunsheetNumbers != null && runsheetNumberData.RunsheetNumbers.Count > 0)
            {
                if (runsheetNumberData.RunsheetNumbers.Count == 1 || string.IsNullOrWhiteSpace(RunNoTF.Text))
                    modalPicker.PickerView.Select(0, 0, false);
                else
                {

                    var idx = runsheetNumberData.RunsheetNumbers.IndexOf(RunNoTF.Text);
                    modalPicker.PickerView.Select(idx, 0, false);
                }
            }

            // The picker is configured and its dismiss handler attached before it is presented.
            await PresentViewControllerAsync(modalPicker, true);
        }

        /// <summary>
        /// Kept in a field so the pushed controller stays referenced.
        /// </summary>
        private SelectDocketsTableController selectDocketsViewController;

        /// <summary>
        /// Pushes a screen built from both docket lists. When the user comes back, ViewWillAppear
        /// runs SetDockets again.
        /// </summary>
        private void SelectMoreButtonTapped(object sender, EventArgs e)
        {
            this.selectDocketsViewController = new SelectDocketsTableController(this.SelectedDockets, this.AllDockets);
            AppDelegate.RunSheetNavigationController.PushViewController(this.selectDocketsViewController, true);
        }
        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are connected from the interface file when the view loads, so they are null
        /// before then.
        /// </summary>
        [Outlet]
        UITableView DocketsTableView { get; set; }

        [Outlet]
        UILabel PinLabel { get; set; }

        [Outlet]
        UITextField PinTF { get; set; }

        [Outlet]
        UIButton RunNoBTN { get; set; }

        [Outlet]
        UITextField RunNoTF { get; set; }

        [Outlet]
        UIScrollView ScrollView { get; set; }

        [Outlet]
        UIButton SelectMoreButton { get; set; }

        [Outlet]
        UISegmentedControl TransferUnAllocateCancelBTNS { get; set; }

        /// <summary>
        /// Disposes each outlet that is connected and sets it to null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (DocketsTableView != null)
            {
                DocketsTableView.Dispose();
                DocketsTableView = null;
            }

            if (PinLabel != null)
            {
                PinLabel.Dispose();
                PinLabel = null;
            }

            if (PinTF != null)
            {
                PinTF.Dispose();
                PinTF = null;
            }

            if (RunNoBTN != null)
            {
                RunNoBTN.Dispose();
                RunNoBTN = null;
            }

            if (RunNoTF != null)
            {
                RunNoTF.Dispose();
                RunNoTF = null;
            }

            if (ScrollView != null)
            {
                ScrollView.Dispose();
                ScrollView = null;
            }

            if (SelectMoreButton != null)
            {
                SelectMoreButton.Dispose();
                SelectMoreButton = null;
            }

            if (TransferUnAllocateCancelBTNS != null)
            {
                TransferUnAllocateCancelBTNS.Dispose();
                TransferUnAllocateCancelBTNS = null;
            }
        }
        #endregion

    }



    /// <summary>
    /// Picker model with one column of run numbers. It records the last row the user picked and, if
    /// a text field is attached, writes the pick into that field.
    /// </summary>
    class MyRunSheetNumberData : UIPickerViewModel
    {
        /// <summary>
        /// May be null. The row count treats null as zero rows.
        /// </summary>
        public List<string> RunsheetNumbers { get; set; }

        // If the user picks one, hold the selection here:
        public string SelectedRunSheetNumber { get; set; }

        // To cache our outlet refs
        UITextField associated;
        /// <summary>
        /// When set, Selected writes each pick straight into this field.
        /// </summary>
        public UITextField Associated { get { return associated; } set { associated = value; } }




        /// <summary>
        /// Used by the transfer screen with null, leaving the numbers to be supplied later.
        /// </summary>
        public MyRunSheetNumberData(List<string> runSheetNos)
        {
            RunsheetNumbers = runSheetNos;

        }

        /// <summary>
        /// Attaches a text field that is updated on every selection.
        /// </summary>
        public MyRunSheetNumberData(List<string> runSheetNos, UITextField associated)
        {
            RunsheetNumbers = runSheetNos;
            this.associated = associated;
        }


        // How many columns?
        public override nint GetComponentCount(UIPickerView uipv)
        {
            return 1;
        }

        // How many rows in the component?
        public override nint GetRowsInComponent(UIPickerView uipv, nint comp)
        {
            // Returns 0 while the list is null, so an unloaded picker shows no rows.
            int count = 0;
            if (RunsheetNumbers != null)
                count = RunsheetNumbers.Count;
            return count;
        }


        // Individual row gets what name?
        public override string GetTitle(UIPickerView uipv, nint row, nint comp)
        {
            // UIKit asks only for rows below GetRowsInComponent, so the row is a valid index into
            // the current list.
            return RunsheetNumbers[(int)row];
        }

        /// <summary>
        /// Only user selections land here. Programmatic Select calls in the transfer screen leave
        /// SelectedRunSheetNumber unchanged.
        /// </summary>
        public override void Selected(UIPickerView uipv, nint row, nint comp)
        {
            if (RunsheetNumbers != null && RunsheetNumbers.Count > 0)
            {
                SelectedRunSheetNumber = RunsheetNumbers[(int)row];
                // Let it automatically update the text in the associated text field if it's been set
                if (associated != null)
                {
                    associated.Text = SelectedRunSheetNumber;
                }
            }

        }
        /// <summary>
        /// Every row is a fixed 40 points tall.
        /// </summary>
        public override nfloat GetRowHeight(UIPickerView uipv, nint comp)
        {
            return 40f;
        }
    }

    /// <summary>
    /// Table cell for a pickup item. It fills in the labels and colours the background by the
    /// item's scan status.
    /// </summary>
    [Register ("PickupItemCellView")]
	public class PickupItemCellView : UITableViewCell
	{
        public PickupItemCellView()
        {
        }

        public PickupItemCellView(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Sets a fixed 12-point Helvetica font on the given label.
        /// </summary>
        private void setFont(UILabel label)
        {
            label.Font = UIFont.FromName("Helvetica", 12f);
        }

        /// <summary>
        /// Colour by status: not scanned is faint white, scanned is faint green, and unable to scan
        /// is red without a reason or orange with one. A missing item is red. A status outside
        /// these cases leaves the earlier background in place.
        /// </summary>
        private void SetBackground(PickupItem data)
        {
            if (data.Item != null)
            {
                if (data.Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NOT_SCANNED))
                {
                    this.BackgroundColor = UIColor.White.ColorWithAlpha(0.6f);
                }
                else if (data.Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.SCANNED))
                {
                    this.BackgroundColor = UIColor.Green.ColorWithAlpha(0.1f);
                }
                else if (data.Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_SCAN))
                {
                    // A null UnableReasonGuid means no reason was recorded for the failed scan.
                    if (data.Item.UnableReasonGuid == null)
                        this.BackgroundColor = UIColor.Red.ColorWithAlpha(0.1f);
                    else
                        this.BackgroundColor = UIColor.Orange.ColorWithAlpha(0.1f);
                }
            }
            else
            {
                this.BackgroundColor = UIColor.Red.ColorWithAlpha(0.1f);
            }
        }

		/// <summary>
		/// Sets the barcode, description, docket and delivery labels, then the background and a
		/// fixed barcode image.
		/// </summary>
		public void BindDataToCell(PickupItem data)
		{
		    // When Item or DeliveryLocation is null, the matching labels are not assigned and keep
		    // whatever text they held before.
		    if(data.Item != null)
            {
                BarCodeLBL.Text = data.Item.Barcode;
                DescriptionLBL.Text = data.Item.Description;
		    }

			// The docket number is set whether or not the item exists.
			DocketLBL.Text = data.DocketNumber;

            if (data.DeliveryLocation != null)
            {
                DeliverToLBL.Text = data.DeliveryLocation.Name;
            }

            SetBackground(data);

            // Every cell shows the same bundled "barcode.png" image.
            ItemImageView.Image = UIImage.FromBundle("barcode.png");
		}

        [Outlet]
        UILabel BarCodeLBL { get; set; }

        [Outlet]
        UILabel DeliverToLBL { get; set; }

        [Outlet]
        UILabel DescriptionLBL { get; set; }

        [Outlet]
        UILabel DocketLBL { get; set; }

        [Outlet]
        UIImageView ItemImageView { get; set; }

        /// <summary>
        /// Disposes each connected cell outlet and sets it to null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BarCodeLBL != null)
            {
                BarCodeLBL.Dispose();
                BarCodeLBL = null;
            }

            if (DeliverToLBL != null)
            {
                DeliverToLBL.Dispose();
                DeliverToLBL = null;
            }

            if (DescriptionLBL != null)
            {
                DescriptionLBL.Dispose();
                DescriptionLBL = null;
            }

            if (DocketLBL != null)
            {
                DocketLBL.Dispose();
                DocketLBL = null;
            }

            if (ItemImageView != null)
            {
                ItemImageView.Dispose();
                ItemImageView = null;
            }
        }

	}


}
