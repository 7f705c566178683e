/*
 * Records that a location's delivery could not be unloaded. Reasons come from the code table named
 * by UNABLE_TO_DELIVER_TASK_CODE_TABLE_NAME, and the picker, PIN check and Cancel work as on the
 * load screen. This screen adds a photo segment and, for home locations, a rebook-date button. The
 * TAKE_PHOTO segment sets photoPath. Confirm passes that path to RunStatusManager, Cancel deletes
 * the file, and disappearing, disposal or a memory warning while off screen only drop the
 * reference. While the camera is up, the takingPhoto flag lets ViewWillAppear keep the chosen
 * rebook date. After confirming, it may route to an SMS screen for the next home customer.
 */
using System;
using UIKit;
using System.Collections.Generic;
using ZalraVan.Core;
using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;
using static ZalraVan.BusinessLayer.Managers.LocationStateManagement;
using ZalraVan.Views.DataPickers;
using System.Linq;
using ZalraVan.Settings.IOS;
using Mivoza.Runtime.Logging;
using System.Text.RegularExpressions;
using au.com.pelreza.mobile.runsheetmanagement;
using XamDialogs;
using CoreGraphics;
using System.IO;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views
{
	public partial class UnableToUnLoadLocationViewController : BaseViewController
	{
		#region Variables

		LocationWithDockets location;
		public LocationWithDockets Location { get { return this.location; } set { location = value; } }

		LOCATION_STATUS finalStatus;
		public LOCATION_STATUS FinalStatus { get { return this.finalStatus; } set { this.finalStatus = value; } }

		List<LocationWithDockets> runSheetLocations;
		public List<LocationWithDockets> RunSheetLocations { get { return this.runSheetLocations; } set { this.runSheetLocations = value; } }

		/// <summary>
		/// If no row has been picked yet, it selects the first row on the model, so a reason is
		/// returned by default. The setter discards its value.
		/// </summary>
		public Code SelectedCode
		{
			get
			{
				//set to first data
				if (null != this.DataModel && null == this.DataModel.SelectedCode)
					this.DataModel.Selected(this.ReasonSelector, 0, 0);
				return (DataModel.SelectedCode);
			}
			set { }
		}

		public CodeTables codeTables { get; set; }

		/// <summary>
		/// This is unable to unload screen (not Unable to pick up). So corresponding codeTabels is
		/// UNABLE_TO_DELIVER_TASK_CODE_TABLE_NAME
		/// </summary>
		UnableToUnLoadData DataModel;

		UIButton RebookButton;
		EventHandler RebookButtonTouchUpInside;
		string photoPath;
		EventHandler ConfirmCancelBTNSValueChanged;
		DateTime? RebookDate;
		bool takingPhoto;

		public Code[] Reasons { get; set; }

		#endregion

		enum SEGMENT_INDEX
		{
			CONFIRM,
			TAKE_PHOTO,
			CANCEL
		}

		#region Constructors

		public UnableToUnLoadLocationViewController(LocationWithDockets location, LOCATION_STATUS status, List<LocationWithDockets> runSheetLocations)
			: base("UnableToUnLoadLocationViewController", null)
		{
			this.location = location;
			this.finalStatus = status;
			this.runSheetLocations = runSheetLocations;

			try{
				using (var uow = Catnap.UnitOfWork.Start())
				{
					var codeTablesCriteria = Catnap.Criteria.For<CodeTables>().Equal(x => x.Name, CodeTableManager.UNABLE_TO_DELIVER_TASK_CODE_TABLE_NAME);
					var codeTablesList = uow.Session.List<CodeTables>(codeTablesCriteria);
					// The count check avoids the exception First() would throw on an empty result
					// and leaves codeTables null. The placeholder code is then used.
					if (codeTablesList != null && codeTablesList.Count > 0)
					{
						this.codeTables = codeTablesList.First();
					}
					else
					{
						this.codeTables = null;
					}
				}
			}
			catch(Exception e)
			{
				Mivoza.Runtime.Logging.Log.LogWarn("Cannot set up CodeTable for Unable to Load Item " + e.Message);
			}

			if (null != this.codeTables && null != this.codeTables.Codes)
			{
				this.Reasons = this.codeTables.Codes.ToArray ();
			} 
			else
			{
				// A single placeholder keeps the picker non-empty when no codes are available.
				Reasons = new Code[1];
				Reasons[0] = new Code { Value = "No Codes Available", Guid="" };
			}
			this.DataModel = new UnableToUnLoadData(this.Reasons);
		}

		#endregion
		
		#region iPhone Lifecycle
		
		/// <summary>
		/// The path is cleared only when the view is not loaded or not in a window, so a visible
		/// screen keeps its photo.
		/// </summary>
		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();

			//clear the temporary photo path when the screen is not shown
			if (!this.IsViewLoaded || null == this.View.Window)
				this.ReleaseMemory();
		}
		#endregion
		
		#region View lifecycle
		
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7,0))
				this.EdgesForExtendedLayout = UIRectEdge.None;

			this.PinTF.SecureTextEntry = true;
			this.PinTF.ReturnKeyType = UIReturnKeyType.Done;

			this.PinTF.SetKeyboardEditorWithCloseButton(UIKeyboardType.NumberPad, "Done");

			this.PinTF.ShouldReturn = (textField) =>
				{
					textField.ResignFirstResponder();
					return true;
				};

			// The lambda is async so the TAKE_PHOTO case can await the camera without blocking the
			// UI thread. The other cases finish synchronously.
			this.ConfirmCancelBTNSValueChanged = async (sender, e) =>
				{
					switch ((SEGMENT_INDEX)(sender as UISegmentedControl).SelectedSegment)
					{
						case SEGMENT_INDEX.CONFIRM:
						{
							CodeTables validCodes = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);
							// The PIN is accepted when the field is hidden, when there is no PIN
							// table, or when the text matches a code's Name. Otherwise the
							// Retry/Cancel alert is shown.
							if (this.PinTF.Hidden || null == validCodes || null == validCodes.Codes || 0 == validCodes.Codes.Count
								|| validCodes.Codes.Exists((Code c) => { return c.Name == this.PinTF.Text; }))
							{
								if (null != SelectedCode)
								{
									this.UnableToComplete(SelectedCode.Guid, PinTF.Text, RebookDate);
								}
								else
								{
									Code defaultReason = CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_MANUAL_UNLOAD_REASON_CODE_NAME);
									if (null != defaultReason)
									{
										this.UnableToComplete(defaultReason.Guid, PinTF.Text, RebookDate);
									}
									else
									{
										this.UnableToComplete(null, PinTF.Text, RebookDate);
									}
								}
								
							}
							else
							{
								var alert = new UIAlertView { Title = "Invalid PIN", Message = "An invalid PIN has been entered." };
								alert.AddButton("Retry");
								alert.AddButton("Cancel");
								alert.CancelButtonIndex = 1;
								alert.Clicked += delegate(object sendit, UIButtonEventArgs buttonEvt)
								{
									if (0 == buttonEvt.ButtonIndex)
										return;
									else
										AppDelegate.RunSheetNavigationController.PopViewController(true);
								};
								alert.Show();
							}

							break;
						}
						case SEGMENT_INDEX.TAKE_PHOTO:
						{
							//flag that we have come here by user taking photo
							this.takingPhoto = true;
							// takingPhoto stays true for the whole await, so a ViewWillAppear that
							// runs when the camera closes keeps RebookDate. The path is stored
							// only after the await completes.
							this.photoPath = await Utils.TakePhotoReturnFilePath (AppDelegate.runSheetViewController.RunSheet);
							this.takingPhoto = false;
							break;
						}
						case SEGMENT_INDEX.CANCEL:
						{
							//delete temporary photo if user cancel it
							if (!String.IsNullOrEmpty (this.photoPath))
							{
								try
								{
									//delete photo when click cancel button
									File.Delete (photoPath);
								}
								catch(Exception ex)
								{
									Log.LogErrorStr("Error removing photo - " + photoPath, ex);
								}
							}

							AppDelegate.RunSheetNavigationController.PopViewController(true);

							break;
						}
						default:
							break;
					}
				};

			// Selecting row 0 makes the picker show the first reason, matching the default that
			// SelectedCode falls back to.
			if (null != ReasonSelector)
			{
				ReasonSelector.Model = DataModel;
				ReasonSelector.Select(0, 0, true);
			}

			// The button is created once here. ViewWillAppear adds it to the view or removes it
			// depending on the location type.
			this.initRebookDateButton ();
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			this.LocationNameLBL.Text = this.location.Location.Name;

			// only shown at the warehouse
			this.PinTF.Hidden = this.PinLabel.Hidden = !ApplicationStateManager.IsAtWarehouse;
			this.PinTF.Text = string.Empty;

			// The rebook button appears only for home locations. Its date resets on each
			// appearance unless the screen is returning from the camera.
			if(this.Location.Location.IsHome())
			{
				//keep the chosen rebook date when coming back from taking a photo, otherwise reset it
				if(!this.takingPhoto)
					this.RebookDate = null;
				
				// The Superview check stops the button from being added twice across appearances.
				if(null == this.RebookButton.Superview)
				{
					this.View.AddSubview(this.RebookButton);
				}
			}
			else
			{
				if(null != this.RebookButton.Superview)
				{
					this.RebookButton.RemoveFromSuperview();
				}
			}

			//add touch event
			this.ConfirmCancelBTNS.ValueChanged += this.ConfirmCancelBTNSValueChanged;
			// Both handlers are attached on each appearance and detached in ViewWillDisappear,
			// keeping exactly one subscription while the screen is visible.
			this.RebookButton.TouchUpInside += this.RebookButtonTouchUpInside;

			//set flag as false for next coming
			this.takingPhoto = false;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			if (null != this.ConfirmCancelBTNS)
				this.ConfirmCancelBTNS.ValueChanged -= this.ConfirmCancelBTNSValueChanged;

			if(null != this.RebookButton)
			{
				//remove touch event
				this.RebookButton.TouchUpInside -= this.RebookButtonTouchUpInside;
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Passes the rebook date (null if none was chosen or it was reset) and the current photo
		/// path (null if no photo was taken or it was cleared).
		/// </summary>
		private void UnableToComplete(string reasonUID, string reasonPin, DateTime? rebookDate)
		{
			RunStatusManager.UnableToComplete (this.location, this.finalStatus, reasonUID, reasonPin, rebookDate, photoPath);

			AppDelegate.WorkFlow.MoveNext (Command.Back);

			// In the else branch it collects the run sheet locations whose status is TASK_READY or
			// TASK_WARNING, in list order. If the first is a home location whose phone (null
			// treated as empty) matches MobileNumberRegex, it opens the SMS flow; otherwise it
			// pops to the root.
			if(finalStatus == LOCATION_STATUS.TASK_ARRIVED)
			{
				AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDepartLocationController(this.location, this.runSheetLocations, false), true);
			}
			else
			{
				//update badge to the right spot -it wont be home by the time we get here
				var nextActiveLocations = RunSheetLocations.Where(l => (l.Location.Status == LocationStateManagement
						.GetLocationStatus(LOCATION_STATUS.TASK_READY) || l.Location.Status ==
						LocationStateManagement.GetLocationStatus(LOCATION_STATUS.TASK_WARNING))).ToList();

				//if the next location is a home delivery with a mobile number, show the sms screen
				if (nextActiveLocations?.Count > 0 && nextActiveLocations[0].Location.IsHome() && 
					Regex.IsMatch (nextActiveLocations[0].Location.Phone ?? string.Empty, Settings.IOS.Settings.MobileNumberRegex)) {
					// This will direct you back to Main run sheet list 
					// with a nav stack composed of root VM and VM with top item that you want 
					AppDelegate.RunSheetNavigationController.PopToRootViewController (false);
					// It pops to the root without animation, then pushes that location's details
					// and finally the SMS screen. This leaves the stack as root, details, SMS, so
					// Back from the SMS screen lands on the details.
					AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationDetailsController (nextActiveLocations [0],
						RunSheetLocations), false);
					// now you push nextCustomerSmsVC on top of LocationDetailVC
					var nextCustomerSmsVC = new NextCustomerSmsViewController (nextActiveLocations [0]);
					AppDelegate.RunSheetNavigationController.PushViewController (nextCustomerSmsVC, true);
				} else
					AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
			}
		}

		#region Memory Release

		public override void ViewDidDisappear(bool animated)
		{
			base.ViewDidDisappear(animated);

			//clear the temporary photo path
			this.ReleaseMemory();
		}

		/// <summary>
		/// The reference is cleared before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//clear the temporary photo path
			this.ReleaseMemory();

			base.Dispose(disposing);
		}

		/// <summary>
		/// This only drops the in-memory path. The photo file stays on disk; only the Cancel
		/// segment deletes it.
		/// </summary>
		private void ReleaseMemory()
		{
			//release photo path stored in memory
			if(null != this.photoPath)
			{
				this.photoPath = null;
			}
		}

		#endregion

		#region Utils functions

		//init rebook date button
		private void initRebookDateButton()
		{
			this.RebookButton = new UIButton (UIButtonType.RoundedRect);
			this.RebookButton.Bounds = new CGRect (0, 0, 200, 30);
			// Setting Frame after Bounds overrides the bounds size, so the button ends up 260 by
			// 30 at (35, 115).
			this.RebookButton.Frame = new CGRect 	(35, 115, 260, 30);
			this.RebookButton.Font       = UIFont.FromName ("Helvetica", 17);
			this.RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Normal);
			this.RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Highlighted);
			this.RebookButton.SetTitle ("Rebook Date - Not Confirmed", UIControlState.Selected);

			// Each tap builds a new date dialog that starts at the current date with OK and Cancel
			// buttons.
			this.RebookButtonTouchUpInside = (object sender, EventArgs ee) => {
				XamDatePickerDialog dialog = new XamDatePickerDialog (UIDatePickerMode.Date) {
					Title = "Rebook Date",
					Message = "Choose rebook date",
					BlurEffectStyle = UIBlurEffectStyle.ExtraLight,
					CancelButtonText = "Cancel",
					ConstantUpdates = false,
					SelectedDate = DateTime.Now,
					ButtonMode = ButtonMode.OkCancel
				};

				// On a confirmed change it writes the date as day/month/two-digit year into the
				// title for all three control states. This keeps the label the same when the
				// button is pressed or selected.
				dialog.OnSelectedDateChanged += (s2, e2) => {

					var date = (s2 as XamDatePickerDialog).SelectedDate;
					var d_str = date.ToString ("dd/MM/yy");// format
					this.RebookButton.SetTitle ("Rebook Date " + d_str, UIControlState.Normal);
					this.RebookButton.SetTitle ("Rebook Date " + d_str, UIControlState.Highlighted);
					this.RebookButton.SetTitle ("Rebook Date " + d_str, UIControlState.Selected);

					// Only the date part is stored, so the time of day from DateTime.Now is
					// dropped before the date reaches UnableToComplete.
					this.RebookDate = date.Date; 
				};

				dialog.Show ();
			};
		}
		#endregion

		#endregion

	}
}
