/*
 * Records that a location's pickup could not be completed. The constructor reads the code table
 * named by UNABLE_TO_PICKUP_TASK_CODE_TABLE_NAME, or falls back to one placeholder code, and gives
 * the codes to UnableToLoadData, which backs the ReasonSelector picker. ViewWillAppear hides the
 * PIN field away from the warehouse and attaches the segmented-control handler, and
 * ViewWillDisappear detaches it. Confirm checks the PIN, reports the reason through
 * RunStatusManager and moves on to another screen. Cancel pops back.
 */
using System;
using UIKit;
using System.Collections.Generic;
using System.Linq;
using ZalraVan.Core;
using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;
using static ZalraVan.BusinessLayer.Managers.LocationStateManagement;
using ZalraVan.Views.DataPickers;
using au.com.pelreza.mobile.codetablemanagement;


namespace ZalraVan.Views
{
	public partial class UnableToLoadLocationViewController : BaseViewController
	{
		#region Variables

		LocationWithDockets location;
		public LocationWithDockets Location { get { return this.location; } set { location = value; } }

		LOCATION_STATUS finalStatus;
		public LOCATION_STATUS FinalStatus { get { return this.finalStatus; } set { this.finalStatus = value; } }

		List<LocationWithDockets> runSheetLocations;
		public List<LocationWithDockets> RunSheetLocations { get { return this.runSheetLocations; } set { this.runSheetLocations = value; } }

		public Code SelectedCode
		{
			// If no row has been picked yet, it selects row 0 of component 0 on the model, so
			// callers get the first reason instead of null.
			get
			{
				//set to first data
				if (null != this.DataModel && null == this.DataModel.SelectedCode)
					this.DataModel.Selected(this.ReasonSelector, 0, 0);
				return (DataModel.SelectedCode);
			}
			// Assignments are ignored; the value always comes from the picker model.
			set { }
		}

		public CodeTables codeTables { get; set; }

		UnableToLoadData DataModel;
		EventHandler ConfirmCancelBTNSValueChanged;

		public Code[] Reasons { get; set; }

		#endregion

		enum SEGMENT_INDEX
		{
			CONFIRM,
			CANCEL
		}

		#region Constructors

		public UnableToLoadLocationViewController(LocationWithDockets location, LOCATION_STATUS status, List<LocationWithDockets> runSheetLocations)
			: base("UnableToLoadLocationViewController", null)
		{
			this.location = location;
			this.finalStatus = status;
			this.runSheetLocations = runSheetLocations;

			// First() throws when no table has the name. The catch logs a warning and leaves
			// codeTables null, so the placeholder branch below runs.
			try{
				using (var uow = Catnap.UnitOfWork.Start())
				{
					var codeTablesCriteria = Catnap.Criteria.For<CodeTables>().Equal(x => x.Name, CodeTableManager.UNABLE_TO_PICKUP_TASK_CODE_TABLE_NAME);
					this.codeTables = uow.Session.List<CodeTables>(codeTablesCriteria).First();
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
				// A single placeholder keeps the picker from being empty when no codes could be
				// loaded.
				Reasons = new Code[1];
				Reasons[0] = new Code { Value = "No Codes Available", Guid="" };
			}

			this.DataModel = new UnableToLoadData(this.Reasons);
		}

		#endregion
		
		#region iPhone Lifecycle
		
		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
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

			// The handler is kept in a field so the same delegate instance can be removed in
			// ViewWillDisappear.
			this.ConfirmCancelBTNSValueChanged = (sender, e) =>
				{
					switch ((SEGMENT_INDEX)(sender as UISegmentedControl).SelectedSegment)
					{
						case SEGMENT_INDEX.CONFIRM:
						{
							CodeTables validCodes = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);
							// The PIN passes when the field is hidden, when the PIN table is
							// missing or empty, or when the typed text equals the Name of any code
							// in it. For example, with codes named "1234" and "5678", typing
							// "5678" passes and "999" raises the alert.
							if (this.PinTF.Hidden || null == validCodes || null == validCodes.Codes || 0 == validCodes.Codes.Count
								|| validCodes.Codes.Exists((Code c) => { return c.Name == this.PinTF.Text; }))
							{
								// The getter already defaults to the first row, so the
								// default-code fallback is reached only if the model still yields
								// no code.
								if (null != SelectedCode)
									UnableToComplete(SelectedCode.Guid, PinTF.Text);
								else
								{
									Code defaultReason = CodeTableManager.GetCodeByName(CodeTableManager.DEFAULT_UNABLE_TO_PICKUP_CODE_NAME);
									if (null != defaultReason)
										UnableToComplete(defaultReason.Guid, PinTF.Text);
									else
										UnableToComplete(null, PinTF.Text);
								}
							}
							else
							{
								var alert = new UIAlertView { Title = "Invalid PIN", Message = "An invalid PIN has been entered." };
								alert.AddButton("Retry");
								alert.AddButton("Cancel");
								alert.CancelButtonIndex = 1;
								// Retry (index 0) only dismisses the alert and leaves this screen
								// open. Cancel pops this controller.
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
						case SEGMENT_INDEX.CANCEL:
						{
							AppDelegate.RunSheetNavigationController.PopViewController(true);

							break;
						}
						default:
							break;
					}
				};
			this.ReasonSelector.Model = this.DataModel;
		}
	
		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			this.LocationNameLBL.Text = this.location.Location.Name;

			// only shown at the warehouse
			this.PinTF.Hidden = this.PinLabel.Hidden = !ApplicationStateManager.IsAtWarehouse;
			this.PinTF.Text = string.Empty;

			// Subscribed on every appearance and removed on every disappearance, so the handler is
			// never attached twice.
			this.ConfirmCancelBTNS.ValueChanged += this.ConfirmCancelBTNSValueChanged;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			if (null != this.ConfirmCancelBTNS)
				this.ConfirmCancelBTNS.ValueChanged -= this.ConfirmCancelBTNSValueChanged;
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Reports the reason and PIN with no rebook date or photo, then steps the workflow back.
		/// An arrived location goes on to the depart screen; any other status returns to the run
		/// sheet root.
		/// </summary>
		private void UnableToComplete(string reasonUID, string reasonPin)
		{
			RunStatusManager.UnableToComplete (this.location, this.finalStatus, reasonUID, reasonPin, null, null);

			AppDelegate.WorkFlow.MoveNext (Command.Back);

			if(finalStatus == LOCATION_STATUS.TASK_ARRIVED)
			{
				AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDepartLocationController(this.location, this.runSheetLocations, false), true);
			}
			else
				AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
		}

		#endregion
	}
}
