/*
 * Confirms rejection of a run sheet behind an optional PIN check. A segmented control's
 * value-changed handler drives the flow and is attached on appear and detached on disappear.
 * Reject checks the PIN against the reason-PIN code table, asks for confirmation, then calls
 * RunSheetManager.RejectRunsheet, pops the screen and runs CompleteAction; Cancel only pops.
 * Keyboard observers inset and scroll the enclosing scroll view while the number-pad PIN field is
 * edited.
 */
using System;

using UIKit;
using ZalraVan.BusinessLayer.Managers;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;
using Foundation;

namespace ZalraVan.Views
{
	[Register("RejectRunViewController")]
	public class RejectRunViewController : BaseViewController
	{
		#region Enums

		/// <summary>
		/// Values match segment positions in RejectCancelBTNS and are compared with
		/// SelectedSegment.
		/// </summary>
		public enum SEGMENT_INDEX : int
		{
			REJECT = 0x00,
			CANCEL = 0x01
		}

		#endregion

		#region Computed Properties
		/// <summary>
		/// Optional callback, run only after a confirmed rejection, never on cancel or an invalid
		/// PIN.
		/// </summary>
		public System.Action CompleteAction { get; set; }

		[Outlet]
		UILabel MessageLabel { get; set; }

		[Outlet]
		UILabel PinLabel { get; set; }

		[Outlet]
		UITextField PinTF { get; set; }

		[Outlet]
		UISegmentedControl RejectCancelBTNS { get; set; }

		[Outlet]
		UIScrollView ScrollView { get; set; }

		/// <summary>
		/// Built once in ViewDidLoad, so the same delegate instance can be added and removed on
		/// each appearance.
		/// </summary>
		private EventHandler RejectCancelBTNSValueChanged = null;
		RunSheet runsheet;

		#endregion

		#region Constructors

		public RejectRunViewController (RunSheet runsheet, System.Action completeAction = null) : base ("RejectRunViewController", null)
		{
			CompleteAction = completeAction;

			this.runsheet = runsheet;
		}
		#endregion

		#region Override Methods

		#region View lifecycle

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			this.PinTF.SetKeyboardEditorWithCloseButton(UIKeyboardType.NumberPad, "Done");

			this.RejectCancelBTNSValueChanged = (sender, e) =>
			{
				switch((sender as UISegmentedControl).SelectedSegment)
				{

					case (int)RejectRunViewController.SEGMENT_INDEX.REJECT:

						CodeTables pins = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);

						// The PIN check is skipped when the field is hidden or the PIN table is
						// missing or empty. Otherwise the text must exactly equal the Name of some
						// code, so an empty field fails whenever codes exist.
						if ( PinTF.Hidden || pins == null || pins.Codes == null || pins.Codes.Count == 0 || pins.Codes.Exists(c => c.Name == PinTF.Text))
						{
							var confirm = new UIAlertView {Title = "Reject Run", Message = "Do you really want to reject run " + runsheet.RunNumber + "?"};
							confirm.AddButton ("No");

							confirm.AddButton("Yes");
							// "No" at index 0 is the cancel button; only "Yes" at index 1 rejects.
							confirm.CancelButtonIndex = 0;

							confirm.Clicked += (sender2, e2) => {
								if(e2.ButtonIndex == 1)
								{
									// The run is rejected before the screen pops and before
									// CompleteAction runs.
									RunSheetManager.RejectRunsheet(runsheet);
									AppDelegate.RunSheetNavigationController.PopViewController(true);

									if (CompleteAction != null) 
										CompleteAction ();
								}
							};
							confirm.Show();
						}

						else
						{
							var message = new UIAlertView {Title = "Invalid PIN", Message = "An invalid PIN has been entered."};
							message.AddButton("Retry");
							message.AddButton("Cancel");
							// Retry at index 0 only closes the alert and leaves the screen for
							// another attempt; Cancel at index 1 pops it.
							message.CancelButtonIndex = 1;

							message.Clicked += (sendit, buttonEvt) => 
							{
								if(buttonEvt.ButtonIndex != 0)
								{
									AppDelegate.RunSheetNavigationController.PopViewController(true);
								}
							};

							message.Show();
						}

						break;

					case (int)RejectRunViewController.SEGMENT_INDEX.CANCEL:

						AppDelegate.RunSheetNavigationController.PopViewController(true);
						break;
				}

			};
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			RegisterForKeyboardNotifications();

			Title = "Reject Run";

			// The PIN and message are reset on every appearance, so an earlier attempt's PIN is
			// not carried over.
			this.PinTF.Text = string.Empty;

			this.MessageLabel.Text = string.Format("Are you sure you wish to reject run {0}?", runsheet.RunNumber);

			this.RejectCancelBTNS.ValueChanged += this.RejectCancelBTNSValueChanged;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			UnregisterKeyboardNotifications();

			if (RejectCancelBTNS != null)
				this.RejectCancelBTNS.ValueChanged -= this.RejectCancelBTNSValueChanged;
		}

		#endregion

		#endregion

		#region Keyboard methods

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
		/// Sets the bottom inset to the keyboard height, then scrolls so the focused field's bottom
		/// sits just above the keyboard. With View 600 high, keyboard 300, and a field at Y 350
		/// that is 30 high, offset 0: the visible height is 300, so the new offset is 350 + 30 + 0
		/// - 300 = 80.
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
				var adjustFrame = new CoreGraphics.CGRect(View.Frame.Location, new CoreGraphics.CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height)); 

				CoreGraphics.CGRect frame = activeView.Superview.ConvertRectToView(activeView.Frame, View);
				if (!adjustFrame.Contains(frame))
				{
					CoreGraphics.CGPoint point = new CoreGraphics.CGPoint(0, frame.Location.Y + frame.Height + scrollView.ContentOffset.Y- adjustFrame.Height); 
					scrollView.SetContentOffset(point, true);
				}
			}
		}

		/// <summary>
		/// Resets both insets to zero within the keyboard's animation duration.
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
			if (MessageLabel != null)
			{
				MessageLabel.Dispose();
				MessageLabel = null;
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

			if (RejectCancelBTNS != null)
			{
				RejectCancelBTNS.Dispose();
				RejectCancelBTNS = null;
			}

			if (ScrollView != null)
			{
				ScrollView.Dispose();
				ScrollView = null;
			}
		}

		#endregion
	}
}
