/*
 * Records why a run-sheet item could not be unloaded. The constructor loads reason codes from a
 * code table into Reasons and wraps them in the picker data model. ViewDidLoad wires up the picker
 * and PIN field, builds the segmented-control handler and creates the rebook button.
 * ViewWillAppear refreshes the text and which controls are visible, then attaches the handlers
 * that ViewWillDisappear detaches. Complete checks the PIN, updates the item's status and reason,
 * saves it, attaches any photo to its docket and pops the screen. Cancel deletes any photo file
 * and pops.
 */
using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;
using UIKit;
using System;
using System.Linq;
using Foundation;
using System.Collections.Generic;
using XamDialogs;
using Code = au.com.pelreza.mobile.codetablemanagement.Code;
using Item = au.com.pelreza.mobile.runsheetmanagement.Item;

namespace ZalraVan.Views
{
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under this name, so the nib can
	/// connect the outlets below.
	/// </summary>
	[Register ("UnableToUnloadItemsViewController")]
	public class UnableToUnloadItemsViewController : BaseViewController
	{
		private Item item;
		/// <summary>
		/// Built in code by initRebookDateButton, not loaded from the nib. UpdateView adds it to
		/// the view or removes it instead of hiding it.
		/// </summary>
		private UIButton RebookButton;
		/// <summary>
		/// Created in the constructor from Reasons. It tracks which reason code is selected in the
		/// picker.
		/// </summary>
		private DataPickers.UnableToUnLoadData DataModel;
		/// <summary>
		/// Looked up from the item in UpdateView and again after a save. The rebook date handler
		/// writes RebookDate into it.
		/// </summary>
		private au.com.pelreza.mobile.runsheetmanagement.Docket docket;
		/// <summary>
		/// Stays null until a photo is taken. Cancel deletes this file; ReleaseMemory only forgets
		/// the path.
		/// </summary>
		private string photoPath;
		/// <summary>
		/// Kept in fields so the same delegate instances can be detached in ViewWillDisappear; a
		/// new lambda passed to -= would remove nothing.
		/// </summary>
		private EventHandler CompleteCancelButtonsValueChanged, RebookButtonTouchUpInside;
		private bool takingPhoto;

		// Keyboard
		NSObject _keyboardObserverWillShow;
		/// <summary>
		/// Tokens returned by AddObserver, needed later to remove the observers.
		/// </summary>
		NSObject _keyboardObserverWillHide;

		public Item Item 
		{
			get { return item; }
			set { item = value; }
		}

		/// <summary>
		/// If the model has no selection yet, the getter simulates selecting row 0 of component 0,
		/// so the first reason counts as chosen.
		/// </summary>
		public Code SelectedCode
		{
			get 
			{
				if (DataModel != null && DataModel.SelectedCode == null) 
				{
					DataModel.Selected (ReasonSelector, 0, 0); 
				}

				return DataModel.SelectedCode; 
			}
			set { }
		}

		public au.com.pelreza.mobile.codetablemanagement.CodeTables codeTables {
			get;
			set;
		}

		/// <summary>
		/// Either every code from the table, or a single placeholder entry so the picker always has
		/// a row.
		/// </summary>
		public Code[] Reasons { 
			get; 
			set; 
		}

		[Outlet]
		private UISegmentedControl CompleteCancelButtons { get; set; }

		[Outlet]
		private UILabel ItemDescriptionLBL { get; set; }

		[Outlet]
		private UILabel PINLabel { get; set; }

		[Outlet]
		private UITextField PinTF { get; set; }

		[Outlet]
		private UIPickerView ReasonSelector { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnableToUnloadItemsViewController"/> class.
		/// </summary>
		public UnableToUnloadItemsViewController(au.com.pelreza.mobile.runsheetmanagement.Item item) 
			: base ("UnableToUnloadItemsViewController", null)
		{
			this.Item = item;

			try {
				// Finds the code table by name. First() throws when nothing matches; the catch
				// logs this and leaves codeTables null, which leads to the placeholder reason
				// below.
				using(var unitOfWork = Catnap.UnitOfWork.Start())
				{
					var codeTableList = unitOfWork.Session.List<au.com.pelreza.mobile.codetablemanagement.CodeTables>(Catnap.Criteria.For<au.com.pelreza.mobile.codetablemanagement.CodeTables>().Equal(x => x.Name, CodeTableManager.UNABLE_TO_UNLOAD_ITEM_TABLE_NAME));
					codeTables = codeTableList.First();
				}
			}
			catch(Exception e) {
				Mivoza.Runtime.Logging.Log.LogWarn("Cannot set up CodeTable for Unable to Unload Item " + e.Message);
			}

			if (codeTables != null && codeTables.Codes != null) {
				Reasons = codeTables.Codes.ToArray();
			} else {
				Reasons = new au.com.pelreza.mobile.codetablemanagement.Code[1];
				Reasons [0] = new au.com.pelreza.mobile.codetablemanagement.Code { Value = "No Codes Available", Guid = "" };
			}

			DataModel = new DataPickers.UnableToUnLoadData (Reasons);
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning();
			// Frees memory only when the view is not loaded or not in a window, so a visible
			// screen keeps its photo path.
			if (!IsViewLoaded || View.Window == null)
			{
				ReleaseMemory ();
			}
		}

		private void UpdateView()
		{
			Title = "Unable To Unload Item";

			ReasonSelector.Select(0, 0, true); // reset the picker

			docket = ItemManager.GetDocketForItem (item);

			// There are three layouts: at the warehouse a PIN is required; for a customer-delivery
			// docket a rebook date button is shown; otherwise only a reason is asked for.
			if (ApplicationStateManager.IsAtWarehouse) 
			{
				ItemDescriptionLBL.Text = "If the item " + item.Description + " cannot be unloaded then please enter a PIN and select a reason why the item cannot be unloaded from the list below.";
				PinTF.Text = "";
				PinTF.Hidden = PINLabel.Hidden = false;
				if (RebookButton.Superview != null) 
				{
					RebookButton.RemoveFromSuperview();
				}
			} 
			else 
			{
				PinTF.Hidden = PINLabel.Hidden = true;
				if (docket != null && docket.Type == DocketManager.CUSTOMER_DELIVERY) 
				{
					ItemDescriptionLBL.Text = "If the item " + item.Description + " cannot be unloaded then please confirm the rebook date and select a reason why the item cannot be unloaded from the list below.";
                    // Formatted as day/month/two-digit year, or shown as not confirmed when the
                    // docket has no rebook date.
                    string dateStr = "- Not Confirmed";
                    if (docket != null && docket.RebookDate != null)
                    {
                        dateStr = docket.RebookDate.Value.ToString("dd/MM/yy");
                    }
					// The title is set for all three control states, so the text does not change
					// while the button is pressed or selected.
					RebookButton.SetTitle("Rebook Date " + dateStr, UIControlState.Normal);
					RebookButton.SetTitle("Rebook Date " + dateStr, UIControlState.Highlighted);
					RebookButton.SetTitle("Rebook Date " + dateStr, UIControlState.Selected);
					if (RebookButton.Superview == null) 
					{
						View.AddSubview (RebookButton);
					}
				} 
				else 
				{
					ItemDescriptionLBL.Text = "If the item " + item.Description + " cannot be unloaded then please select a reason why the item cannot be unloaded from the list below.";
					if (RebookButton.Superview != null) 
					{
						RebookButton.RemoveFromSuperview();
					}
				}
			}
		}

		public override void ViewWillAppear(bool animate)
		{
			base.ViewWillAppear (animate);

			// UpdateView relies on RebookButton, which initRebookDateButton creates in ViewDidLoad
			// before this runs.
			RegisterForKeyboardNotifications ();
			UpdateView();
			// Attached on every appearance and removed on every disappearance, so the handler
			// never runs twice per tap.
			CompleteCancelButtons.ValueChanged += CompleteCancelButtonsValueChanged;

			if (RebookButton != null) 
			{
				RebookButton.TouchUpInside += RebookButtonTouchUpInside;
			}

			takingPhoto = false;
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

            PinTF.SecureTextEntry = true;
            PinTF.ReturnKeyType = UIReturnKeyType.Done;
            PinTF.SetKeyboardEditorWithCloseButton(UIKeyboardType.NumberPad, "Done");
            PinTF.ShouldReturn = delegate(UITextField textField) 
            {
                PinTF.ResignFirstResponder();
                return true;
            };

			// With the back button hidden, the screen is closed only by the segment handlers
			// below.
			NavigationItem.HidesBackButton = true;

			if (ReasonSelector != null) 
			{
				ReasonSelector.Model = DataModel;
				ReasonSelector.Select(0, 0, true);
			}

			CompleteCancelButtonsValueChanged = async delegate(object sender, EventArgs e) 
			{
				// The segment index maps to SEGMENT_INDEX, whose values must follow the segment
				// order in the nib.
				int segIndexSelected = (int)(sender as UISegmentedControl).SelectedSegment;
				switch (segIndexSelected)
				{
				case /* POD COMPLETE BUTTON TAPPED*/ (int)SEGMENT_INDEX.COMPLETE :
				{
					var PINS = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);

					// The PIN passes if the field is hidden (away from the warehouse), if the PIN
					// table is missing or empty, or if a code's Name exactly equals the typed
					// text.
					if (PinTF.Hidden || PINS == null || PINS.Codes == null || PINS.Codes.Count == 0 || PINS.Codes.Exists(c => c.Name == PinTF.Text))
					{
						item.ReasonPIN = PinTF.Text;

						// The reason Guid comes from the picker. If there is no selection, it
						// falls back to the default code looked up by name, and stays null if that
						// is missing too.
						string code = null;
						if (SelectedCode != null) 
						{
							code = SelectedCode.Guid;
						} 
						else 
						{
							au.com.pelreza.mobile.codetablemanagement.Code customCode = CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_UNABLE_TO_LOAD_ITEM_CODE_NAME);
							if (customCode != null) 
							{
								code = customCode.Guid;
							}
						}

						// An item already NEAR_WAREHOUSE moves to AT_WAREHOUSE and is flagged
						// UnableToReturn. Any other status becomes NEAR_WAREHOUSE and records the
						// reason Guid. The reason is stored only on that second path.
						if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NEAR_WAREHOUSE)) 
						{
							item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.AT_WAREHOUSE);
							item.UnableToReturn = bool.TrueString;
						} 
						else 
						{
							item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.NEAR_WAREHOUSE);
							item.UnableReasonGuid = code;
						}
					
						// The item is saved before its docket is fetched again. That docket is
						// wrapped in a one-element list because AddPODImageToDockets takes a list.
						ItemManager.Save(item);
						docket = ItemManager.GetDocketForItem (item);

						var list = new List<au.com.pelreza.mobile.runsheetmanagement.Docket>();
						list.Add(docket);

						if (photoPath != null) 
						{
							Base64Image podImage = new Base64Image();
							podImage.FilePath = photoPath;

							string description = "Unable to Deliver Item: " + item.Description;
							DocketManager.AddPODImageToDockets(list, podImage, description, DocketManager.POD_TYPE.NO_ACTION);
						}

						// Reached only after a successful save.
						AppDelegate.RunSheetNavigationController.PopViewController(true);
					} 
					else 
					{
						// Retry (button 0) leaves the screen open for another PIN. Cancel pops the
						// screen without saving anything.
						var pinAlert = new UIAlertView () {
							Title = "Invalid PIN",
							Message = "An invalid PIN has been entered."
						};
						pinAlert.AddButton("Retry");
						pinAlert.AddButton("Cancel");
						pinAlert.CancelButtonIndex = 1;
						pinAlert.Clicked += new EventHandler<UIButtonEventArgs>((object sendit, UIButtonEventArgs buttonEvt) => {
							if (buttonEvt.ButtonIndex == 0)
							{
								return;
							}
							AppDelegate.RunSheetNavigationController.PopViewController(true);
						});
						pinAlert.Show () ;
					}
				}
					break;

				case /* POD PHOTO TAPPED*/ (int)SEGMENT_INDEX.TAKE_PHOTO :
					takingPhoto = true;
					// The await lets the UI keep running while the camera is open. Each new
					// photo's path replaces the previous one.
					photoPath = await Utils.TakePhotoReturnFilePath (AppDelegate.runSheetViewController.RunSheet);
					takingPhoto = false;
					break;

				case /* POD CANCEL BUTTON TAPPED*/ (int)SEGMENT_INDEX.CANCEL :
					// A failed delete is only logged; the screen still pops.
					if ((photoPath != null) && (photoPath.Equals(String.Empty) == false))
					{
						try
						{
							System.IO.File.Delete(photoPath);
						}
						catch(Exception ex)
						{
							Mivoza.Runtime.Logging.Log.LogErrorStr("Error removing photo - " + photoPath, ex);
						}
					}
					AppDelegate.RunSheetNavigationController.PopViewController(true);
					break;

				default :
					break;
				}
			};

			// Runs after the handlers are set up and before the first ViewWillAppear, which needs
			// the button.
			initRebookDateButton();
		}

		public override void ViewDidUnload()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			UnregisterKeyboardNotifications();

			if (CompleteCancelButtons != null) 
			{
				// The null check matters because ReleaseDesignerOutlets may already have disposed
				// the outlets.
				CompleteCancelButtons.ValueChanged -= CompleteCancelButtonsValueChanged;
			}

			if (RebookButton != null) 
			{
				RebookButton.TouchUpInside -= RebookButtonTouchUpInside;
			}
		}

		private void initRebookDateButton ()
		{
			RebookButton = new UIButton (UIButtonType.RoundedRect);
			RebookButton.Bounds = new CoreGraphics.CGRect (0, 0, 200, 30);
            // Frame is set after Bounds and overrides it, so the button ends up 260 by 30 points
            // at (35, 115).
            RebookButton.Frame = new CoreGraphics.CGRect(35, 115, 260, 30);
			RebookButton.Font = UIFont.FromName("Helvetica", 17);
            RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Normal);
			RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Highlighted);
			RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Selected);

			RebookButtonTouchUpInside = delegate(object sender, EventArgs ee) 
			{
				XamDatePickerDialog picker = new XamDatePickerDialog (UIDatePickerMode.Date);

				picker.Title = "Rebook Date";
				picker.Message = "Choose rebook date";
				picker.BlurEffectStyle = UIBlurEffectStyle.ExtraLight;
				picker.CancelButtonText = "Cancel";
				picker.ConstantUpdates = false;

				// The picker opens at the docket's saved rebook date, or at the current time when
				// there is none.
				DateTime datetime = (docket == null || docket.RebookDate == null) ? DateTime.Now : docket.RebookDate.Value;
				picker.SelectedDate = datetime;
				picker.ButtonMode = XamDialogs.ButtonMode.Default;
				// On each chosen date, the button title is updated, only the date part is stored
				// on the docket, and the docket is saved at once. The button is shown only when a
				// docket was found.
				picker.OnSelectedDateChanged += delegate(object sender2, DateTime selecteddate2) 
				{
					DateTime datepickerResult = (sender2 as XamDatePickerDialog).SelectedDate;
					string date = datepickerResult.ToString("dd/MM/yy");
					RebookButton.SetTitle ("Rebook Date " + date, UIControlState.Normal);
					RebookButton.SetTitle ("Rebook Date " + date, UIControlState.Highlighted);
					RebookButton.SetTitle ("Rebook Date " + date, UIControlState.Selected);

					docket.RebookDate = datepickerResult.Date;
					DocketManager.SaveDocket(docket);
				};

				picker.Show ();
			};
		}

		public override void ViewDidDisappear (bool animated)
		{
			base.ViewDidDisappear (animated);
			// Runs on every disappearance, so a photo path does not carry over to a later
			// appearance.
			ReleaseMemory();
		}

		protected override void Dispose (bool disposing)
		{
			ReleaseMemory();
			base.Dispose (disposing);
		}

		/// <summary>
		/// Forgets the photo path but leaves the file on disk.
		/// </summary>
		private void ReleaseMemory()
		{
			if (photoPath != null) 
			{
				photoPath = null;
			}
		}

		/// <summary>
		/// Each outlet is disposed and then set to null, so later null checks skip it.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (CompleteCancelButtons != null)
			{
				CompleteCancelButtons.Dispose();
				CompleteCancelButtons = null;
			}

			if (ItemDescriptionLBL != null)
			{
				ItemDescriptionLBL.Dispose();
				ItemDescriptionLBL = null;
			}

			if (PINLabel != null)
			{
				PINLabel.Dispose();
				PINLabel = null;
			}

			if (PinTF != null)
			{
				PinTF.Dispose();
				PinTF = null;
			}

			if (ReasonSelector != null)
			{
				ReasonSelector.Dispose();
				ReasonSelector = null;
			}
		}

		private enum SEGMENT_INDEX : int  {
			COMPLETE = 0,
			TAKE_PHOTO = 1,
			CANCEL = 2
		}

		// Keyboard
		#region Keyboard
		protected virtual void RegisterForKeyboardNotifications ()
		{
			// Observers are registered in ViewWillAppear and removed in ViewWillDisappear, so
			// keyboard events reach this screen only while it is visible.
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}
		
		protected virtual void UnregisterKeyboardNotifications ()
		{
			if (_keyboardObserverWillShow != null) {
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillShow);
			}
			
			if (_keyboardObserverWillHide != null){
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillHide);
			}
		}
		
		protected virtual UIView KeyboardGetActiveView ()
		{
			// The view currently being edited, normally the PIN field.
			return View.FindFirstResponder();
		}
		
		protected virtual void KeyboardWillShowNotification (NSNotification notification)
		{
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			
			// Without an enclosing scroll view, the keyboard is ignored.
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			
			var keyboardFrame = UIKeyboard.BoundsFromNotification (notification);
			// A bottom inset equal to the keyboard height lets content scroll clear of the
			// keyboard.
			var contentInsets = new UIEdgeInsets (0.0f, 0.0f, keyboardFrame.Size.Height, 0.0f);
			scrollView.ContentInset = contentInsets;
			scrollView.ScrollIndicatorInsets = contentInsets;
			
			// Example: a view 568 high with a 216-high keyboard leaves 352 visible. A field whose
			// bottom edge is at 400, with content offset 0, scrolls to an offset of 400 - 352 =
			// 48.
			var viewableArea = new CoreGraphics.CGRect(View.Frame.Location, new CoreGraphics.CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height));
			var activeRect = activeView.Superview.ConvertRectToView(activeView.Frame, View);
			if (!viewableArea.Contains (activeRect)) {
				var scrollPoint = new CoreGraphics.CGPoint(0.0f, (activeRect.Location.Y + activeRect.Height + scrollView.ContentOffset.Y) - viewableArea.Height);
				scrollView.SetContentOffset (scrollPoint, true);
			}
		}
		
		protected virtual void KeyboardWillHideNotification (NSNotification notification)
		{
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			
			var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;

			var contentInsets = new UIEdgeInsets(0.0f, 0.0f, 0.0f, 0.0f);
			
			// The insets are reset using the keyboard's own animation duration, so the content
			// slides back in step with the keyboard.
			UIView.Animate (UIKeyboard.AnimationDurationFromNotification(notification), () => {
				scrollView.ContentInset = contentInsets;
				scrollView.ScrollIndicatorInsets = contentInsets;
			});
		}
		#endregion
	}
}
