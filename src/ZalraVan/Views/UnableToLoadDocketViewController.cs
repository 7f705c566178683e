/*
 * Records why a docket could not be loaded. The constructor reads the reason codes from the
 * database into a picker model, falling back to one placeholder reason. On Confirm, the typed PIN
 * is checked against the reason-PIN code table. UnableToComplete then stores the reason Guid and
 * PIN on the docket, saves it, runs CompleteAction and pops to the root screen. An invalid PIN
 * raises an alert, and Cancel pops back without saving.
 */
using System;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Views.DataPickers;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;
using System.Collections.Generic;
using Mivoza.Runtime.Logging;
using Catnap;
using SmartFormat;
using System.Linq;
using Catnap.Citeria.Conditions;

namespace ZalraVan.Views
{
	[Register ("UnableToLoadDocketViewController")]
	public partial class UnableToLoadDocketViewController : BaseViewController {
		public Docket Docket { get; set; }

		private CodeTables codeTable;
		private Code[] Reasons;

		/// <summary>
		/// When nothing has been picked yet, asks the model to select row 0 of component 0 before
		/// reading SelectedCode.
		/// </summary>
		public Code SelectedCode {
			get {
				if (this.DataModel != null)
					if (this.DataModel.SelectedCode == null)
						this.DataModel.Selected (ReasonSelector, 0, 0);

				return this.DataModel.SelectedCode;
			}
			set {}
		}

		public Action CompleteAction { get; set; }
		
		private UnableToLoadData DataModel;
        private EventHandler CompleteCancelButtonsValueChanged;
		private enum SEGMENT_INDEX {
			CONFIRM = 0,
			CANCEL = 1
		}

		public UnableToLoadDocketViewController(Docket docket, Action completeAction) : base ("UnableToLoadDocketViewController", null)
		{
			this.Docket = docket;
			this.CompleteAction = completeAction;

			// First() throws when no code table has that name; the catch logs database and lookup
			// failures alike and leaves codeTable null.
			try {
				using (IUnitOfWork unitOfWork = UnitOfWork.Start ()) {
					ICriteria<CodeTables> criteria = Criteria.For<CodeTables>()
						.Equal (x => x.Name, CodeTableManager.UNABLE_TO_PICKUP_TASK_CODE_TABLE_NAME);
					this.codeTable = unitOfWork.Session.List<CodeTables>(criteria).First();
				}
			}
			catch (Exception exception) {
				Log.LogWarn ("Cannot set up CodeTable for Unable to Load Docket " + exception.Message);
			}

			// The placeholder gives the picker one row when the table or its code list is null.
			if (this.codeTable != null && this.codeTable.Codes != null)
				this.Reasons = this.codeTable.Codes.ToArray ();
			else {
				this.Reasons = new Code[1];
				this.Reasons[0] = new Code {
					Value = "No Codes Available",
					Guid = ""
				};
			}

			this.DataModel = new UnableToLoadData(Reasons);
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
			// Release any cached data, images, etc that aren't in use.
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				this.EdgesForExtendedLayout = UIRectEdge.None;

			// Secure text fields for PIN
			PinTF.SecureTextEntry = true;
			PinTF.ReturnKeyType = UIReturnKeyType.Done;
			PinTF.SetKeyboardEditorWithCloseButton (UIKeyboardType.NumberPad , "Done");
            PinTF.ShouldReturn = (UITextField a) => {
                PinTF.ResignFirstResponder();
                return true;
            };
                
			CompleteCancelButtonsValueChanged = (sender, e) => {
				switch ((SEGMENT_INDEX)(int)((UISegmentedControl)sender).SelectedSegment) {
				case SEGMENT_INDEX.CONFIRM:
					var pinTable = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME);

					// Any PIN passes when the PIN table is missing or empty. Otherwise the text
					// must equal some code's Name exactly, so with a code named 1234, typing 1234
					// passes and 01234 fails.
					if (pinTable == null || pinTable.Codes == null || pinTable.Codes.Count == 0 || pinTable.Codes.Exists(c => c.Name == PinTF.Text)) {
						if (this.SelectedCode != null)
							UnableToComplete (this.SelectedCode.Guid, PinTF.Text);
						else {
							// No reason picked: fall back to the default code, and save a null
							// reason if that is missing too.
							var code = CodeTableManager.GetCodeByName (CodeTableManager.DEFAULT_UNABLE_TO_PICKUP_CODE_NAME);
							if (code != null)
								UnableToComplete (code.Guid, PinTF.Text);
							else
								UnableToComplete (null, PinTF.Text);
						}
					} else {
						var errorAlert = new UIAlertView () { Title = "Invalid PIN", Message = "An invalid PIN has been entered." };
						errorAlert.AddButton ("Retry");
						errorAlert.AddButton ("Cancel");
						errorAlert.CancelButtonIndex = 1;
						errorAlert.Clicked += ((sendit, buttonEvt) =>  {
							// Retry (index 0) leaves the user on this screen to re-enter the PIN;
							// Cancel pops back without saving.
							if (buttonEvt.ButtonIndex == 0)
								return;
							AppDelegate.RunSheetNavigationController.PopViewController (true);
						});

						errorAlert.Show ();
					}

					break;
				case SEGMENT_INDEX.CANCEL:
					AppDelegate.RunSheetNavigationController.PopViewController (true);
					break;
				}
				
			};
			ReasonSelector.Model = DataModel;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			DocketNumberLbl.Text = this.Docket.DocketNumber;

			CompleteCancelButtons.ValueChanged += CompleteCancelButtonsValueChanged;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
			
			if (CompleteCancelButtons != null) {
				CompleteCancelButtons.ValueChanged -= CompleteCancelButtonsValueChanged;
			}
		}

		/// <summary>
		/// Order: write the reason and PIN, save, run the caller's CompleteAction, then return to
		/// the root screen.
		/// </summary>
		private void UnableToComplete(string reasonUID, string reasonPin)
		{
			this.Docket.ReasonUID = reasonUID;
			this.Docket.ReasonPIN = reasonPin;
			DocketManager.SaveDocket (this.Docket);
			if (this.CompleteAction != null)
				this.CompleteAction ();
			AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
		}
	}
}
