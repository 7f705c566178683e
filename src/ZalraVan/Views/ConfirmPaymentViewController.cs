/*
 * Drives the screen where a driver confirms payment for the delivery dockets at one location,
 * either as a payment collected now or as one already paid in store. ViewDidLoad builds the button
 * handlers. ViewWillAppear loads the store and warehouse lists, picks the next group of dockets
 * with SetNextDockets and draws them with ReloadView. The confirm handler checks the collected
 * amount against GetTotalToCollect and then calls CompletePayment, which saves each selected
 * docket and either reloads for the next group or calls Done. docketsToPay holds the candidate
 * dockets and docketsSelected the subset being paid; the payments on the first selected docket
 * stand for the whole subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Settings.IOS;
using ZalraVan.Views.DataPickers;
using MonoTouch.Dialog;
using UIKit;
using Mivoza.Runtime.Logging;
using Foundation;
using System.Text.RegularExpressions;
using ZalraVan.Views.Components;
using CoreGraphics;

namespace ZalraVan.Views
{
	public partial class ConfirmPaymentViewController : BaseViewController
	{
		
		
		/// <summary>
		/// Created the first time SetPayments runs and reused after that; later calls only swap in
		/// the first selected docket's payment list and reload the table.
		/// </summary>
		private PaymentTableDataSource paymentTableDataSource;
		/// <summary>
		/// Picker models and their source lists for the paid-in-store location. ViewWillAppear
		/// rebuilds them on every appearance, and SetPaidInStore and CompletePayment read whichever
		/// model matches the StoreOrWarehouseButtons segment.
		/// </summary>
		private StoreLocationData storeLocationData;
		private List<Core.MT.BusinessLayer.StoreLocation> storeLocations;
		private LocationData warehouseLocationData;
		private List<Location> warehouseLocations;

		/// <summary>
		/// The values are cast to int and compared with StoreOrWarehouseButtons.SelectedSegment, so
		/// their order must match the segment order in the storyboard.
		/// </summary>
		private enum SEGMENT_INDEX_LOCATION_TYPE {
			STORE,
			WAREHOUSE
		}

		/// <summary>
		/// Segment indices of SegmentedButtons, which switches between the Pay Now panel and the
		/// Paid In Store panel.
		/// </summary>
		private enum SEGMENT_INDEX_VIEW {
			PAY_NOW,
			PAID_IN_STORE
		}

		/// <summary>
		/// Assigned in ViewDidLoad and kept in fields so that ViewWillDisappear and ReloadView can
		/// detach the same delegate instances they attached.
		/// </summary>
		private EventHandler SegmentedButtonsValueChanged;
		private EventHandler addPaymentClicked;
		private EventHandler confirmClicked;

		/// <summary>
		/// The location whose delivery dockets are being paid. It must be set before the view
		/// appears, because SetNextDockets and ReloadView dereference it.
		/// </summary>
		public LocationWithDockets LocationWithDockets { get; set; }

		public List<LocationWithDockets> Locations { get; set; }

		/// <summary>
		/// Called when no docket needs payment or the last group has been completed; if it is null
		/// at the end of CompletePayment, the controller pops itself instead.
		/// </summary>
		public Action Done { get; set; }

		/// <summary>
		/// docketsToPay is the current group of candidate dockets and docketsSelected is the part
		/// of it being paid. Every selected docket is expected to carry copies of the same
		/// payments.
		/// </summary>
		private List<Docket> docketsToPay;
		private List<Docket> docketsSelected;
		private DocketsToPayTableDataSource docketsToPayTableDataSource;

		/// <summary>
		/// This first instance is shown by ViewDidLoad; each ReloadView discards it and installs a
		/// new button.
		/// </summary>
		UIBarButtonItem confirm = new UIBarButtonItem (UIBarButtonSystemItem.Done);


		public ConfirmPaymentViewController(LocationWithDockets LocationWithDockets, List<LocationWithDockets> Locations) 
			: base ("ConfirmPaymentViewController", null) {
			this.LocationWithDockets = LocationWithDockets;
			this.Locations = Locations;
		}

		public ConfirmPaymentViewController() 
			: base ("ConfirmPaymentViewController", null) {
		}
		
		/// <summary>
		/// Handlers are attached here on each appearance and detached in ViewWillDisappear, so they
		/// are not stacked. The picker is reset to store data before SetNextDockets and ReloadView
		/// so that SetPaidInStore can still switch it to the warehouse list.
		/// </summary>
		public override void ViewWillAppear (bool animated)
		{
			Log.LogDebug("ConfirmPaymentViewController::ViewWillAppear - Start");
			base.ViewWillAppear (animated);
			RegisterForKeyboardNotifications();
			this.storeLocations = LocationManager.GetAllStoreLocations ();
			this.storeLocationData = new StoreLocationData (storeLocations);
			this.warehouseLocations = LocationManager.GetAllWarehouseLocationsForRunSheet ();
			this.warehouseLocationData = new LocationData (warehouseLocations);
			StoreOrWarehouseButtons.SelectedSegment = (int)SEGMENT_INDEX_LOCATION_TYPE.STORE; // Set to STORE by default.
			PaidInStoreLocation.Model = storeLocationData; // Set to STORE data by default.
			SetNextDockets ();
			ReloadView ();
			AddPaymentButton.TouchUpInside += addPaymentClicked;
			SegmentedButtons.ValueChanged += SegmentedButtonsValueChanged;
			StoreOrWarehouseButtons.ValueChanged += StoreOrWarehouseButtons_ValueChanged;
			Log.LogDebug("ConfirmPaymentViewController::ViewWillAppear - End");
		}

		/// <summary>
		/// Holds the pushed docket selector so the done callback below can run after the user
		/// returns.
		/// </summary>
		SelectDocketsToPayTableController selectDocketsViewController;
		/// <summary>
		/// Opens the docket selector. Its done callback reconciles payments with the selection as
		/// it stands then: dockets in docketsToPay but not in docketsSelected lose all their
		/// payments, and selected dockets with no payments get copies of the current payment list.
		/// SetPayments then refreshes the payments table.
		/// </summary>
		private void EditDocketsSelected(object sender, EventArgs e) {
			Action done = () => {
				List<Payment> paymentsToUpdate = paymentTableDataSource.Payments;
				// Delete all payments from dockets deselected
				foreach (var docket in docketsToPay.Except(docketsSelected)) {
					if (docket.Payments.Count > 0) {
						DocketManager.DeleteAllPayments (docket);
					}
				}
				// Add payments to the selected docket that doesn't have a payment.
				if (paymentsToUpdate?.Count > 0) {
					// Only dockets without payments get copies, so dockets that already carry the
					// shared payments do not receive them a second time.
					foreach (var docket in docketsSelected.FindAll(d => d.Payments.Count <= 0)) {
						foreach (var payment in paymentsToUpdate) {
							// Each docket gets its own Payment object but keeps the same
							// TransactionGuid; the delete callback in SetPayments uses that GUID
							// to remove the matching payment from every selected docket.
							var newPayment = new Payment () {
								TransactionGuid = payment.TransactionGuid,
								Amount = payment.Amount,
								PaymentType = payment.PaymentType
							};
							docket.Payments.Add(newPayment);
						}
						DocketManager.SaveDocket (docket);
					}
				}
				SetPayments ();
			};
			selectDocketsViewController = new SelectDocketsToPayTableController (docketsSelected, docketsToPay, done);
			AppDelegate.RunSheetNavigationController.PushViewController (selectDocketsViewController, true);
		}

		/// <summary>
		/// Redraws the screen for the current docket group. If docketsToPay is empty, it falls back
		/// to delivery dockets that are not paid in store, have no receipt number and have at least
		/// one delivered item, and it selects all of them.
		/// </summary>
		private void ReloadView() {
			// Records whether the list was empty on entry; the alert branch below is chosen from
			// this value.
			bool noDocketsToPay = !(docketsToPay?.Count > 0);
			if (noDocketsToPay) {
				docketsToPay = LocationWithDockets.DeliveryDockets.FindAll(d => d.PayedInStore == false && string.IsNullOrEmpty(d.ReceiptNumber) && d.Items.Exists(i => i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED)));
				docketsSelected = new List<Docket>(docketsToPay);
			}

			ContactLBL.Text = LocationWithDockets?.Location?.Contact;

			SetDocketsTable ();
			// The old button is detached before it is replaced, so the handler is not kept alive
			// by a button that is no longer shown.
			if (confirm != null) {
				confirm.Clicked -= confirmClicked;
			}
			confirm = new UIBarButtonItem ();
			confirm.Style = UIBarButtonItemStyle.Done;
			// Example: with 2 delivery payments remaining the title is "Next"; with 1 remaining
			// and no pickup items it is "Done". The underpayment dialog reuses this title for its
			// confirm button.
			confirm.Title = LocationWithDockets.DeliveryDocketPaymentsRemaining > 1 || ItemsToPickup ? "Next" : "Done";
			confirm.Clicked += confirmClicked;
			NavigationItem.RightBarButtonItem = confirm;

			if (noDocketsToPay) {
				UIAlertView alertView = new UIAlertView ("No Payment Required", "You are not required to collect a payment from this customer.", null, "Next");
				alertView.Clicked += (sender, e) => {
					if (Done != null) {
						Done ();
					};
				};
				alertView.Show ();
			} else {
				SetPayments ();
				SetPaidInStore ();
			}

			// Places PayView 8 points below the docket table, then sets the scroll content height
			// to end at PayView's bottom edge. A width of 0 keeps horizontal scrolling off.
			var r = PayView.Frame;
			r.Y = DocketTable.Frame.Y + DocketTable.Frame.Height + 8;
			PayView.Frame = r;
			var size = new CGSize (0, calculateViewHeight());
			ScrollView.ContentSize = size;
		}

		/// <summary>
		/// Bottom edge of PayView, used as the scroll view's content height.
		/// </summary>
		nfloat calculateViewHeight() {
			return PayView.Frame.Y + PayView.Frame.Height;
		}

		/// <summary>
		/// Loads the next docket group from the location. The current selection is kept unless some
		/// selected docket is no longer in the group. Example: if the group is {A, B} and only A
		/// has payments, the selection becomes {A}; if neither has payments, it becomes {A, B}.
		/// </summary>
		private void SetNextDockets() {
			docketsToPay = LocationWithDockets.GetNextDocketsToPay ();
			// Refresh the docketsSelected if the list has changed.
			if (docketsSelected == null || docketsSelected.Any(d => !docketsToPay.Contains(d))) {
				docketsSelected = docketsToPay.FindAll (d => d.Payments?.Count > 0); // Try to grab the dockets with payment attached.
				if (docketsSelected.Count == 0) {
					docketsSelected = new List<Docket> (docketsToPay);
				}
			}
		}

		UIView docketsTableHeader;
		UILabel docketsTableHeaderLabel;
		/// <summary>
		/// Installs the header and footer, then binds the docket table to the selected dockets. The
		/// header is measured with the compressed fitting size after a forced layout, and its frame
		/// is resized to that height before it is assigned again.
		/// </summary>
		private void SetDocketsTable() {
			
			DocketTable.TableHeaderView = GetDocketsToPayHeader ();
			docketsTableHeader.SetNeedsLayout ();
			docketsTableHeader.LayoutIfNeeded ();

			var height = docketsTableHeader.SystemLayoutSizeFittingSize (UIView.UILayoutFittingCompressedSize).Height;

			var frame = docketsTableHeader.Frame;
			frame.Size = new CGSize (frame.Size.Width, height);

			docketsTableHeader.Frame = frame;

			// Set docketsTableHeader again to ensure size and position is correct.
			DocketTable.TableHeaderView = docketsTableHeader;

			// The footer is built, laid out, given a new frame and assigned again as the table's
			// footer view.
			DocketTable.TableFooterView = GetDocketsToPayFooter ();
			docketsTableFooter.SetNeedsLayout ();
			docketsTableFooter.LayoutIfNeeded ();


			var heightFooter = docketsTableHeader.SystemLayoutSizeFittingSize (UIView.UILayoutFittingCompressedSize).Height;

			var framef = docketsTableHeader.Frame;
			framef.Size = new CGSize (framef.Size.Width, heightFooter);

			docketsTableFooter.Frame = framef;

			DocketTable.TableFooterView = docketsTableFooter;



			// The table lists only docketsSelected, not every candidate in docketsToPay.
			docketsToPayTableDataSource = new DocketsToPayTableDataSource (docketsSelected, false, null, UITableViewCellStyle.Value1, false, false);
			DocketTable.Source = docketsToPayTableDataSource;;
		}


		UILabel docketsTableTotalValueLabel;
		UIView docketsTableFooter;

		/// <summary>
		/// Builds the header once and caches it; later calls only rewrite the label. Example: 3
		/// selected gives "3 Dockets", and 1 or 0 gives "1 Docket" or "0 Docket", because the "s"
		/// is added only when the count is above 1.
		/// </summary>
		UIView GetDocketsToPayHeader() {
			if (docketsTableHeader == null) {
				var stackView = new UIStackView {
					Axis = UILayoutConstraintAxis.Horizontal,
					Distribution = UIStackViewDistribution.Fill,
					Alignment = UIStackViewAlignment.Center,
					LayoutMargins = new UIEdgeInsets (0, 16, 0, 16),
					LayoutMarginsRelativeArrangement = true
				};
				docketsTableHeaderLabel = new UILabel {
					Text = string.Format("{0} Docket{1}", docketsSelected.Count, docketsSelected.Count > 1 ? "s" : ""),
					TextAlignment = UITextAlignment.Left
				};
				stackView.AddArrangedSubview (docketsTableHeaderLabel);
				// Create edit button
				var editBtn = new UIButton (UIButtonType.System);
				editBtn.SetTitle ("Edit", UIControlState.Normal);
				editBtn.HorizontalAlignment = UIControlContentHorizontalAlignment.Right;
				editBtn.TouchUpInside += EditDocketsSelected;
				stackView.AddArrangedSubview (editBtn);
				// The line is added as a plain subview at index 0 rather than as an arranged
				// subview, so it sits behind the label and button. Pinned to all four edges, it
				// fills the stack as a light gray background.
				var line = new UIView { BackgroundColor = UIColor.LightGray };
				line.TranslatesAutoresizingMaskIntoConstraints = false;
				stackView.InsertSubview (line, 0);
				NSLayoutConstraint.ActivateConstraints(new [] {
					line.LeadingAnchor.ConstraintEqualTo(stackView.LeadingAnchor),
					line.TrailingAnchor.ConstraintEqualTo(stackView.TrailingAnchor),
					line.TopAnchor.ConstraintEqualTo(stackView.TopAnchor),
					line.BottomAnchor.ConstraintEqualTo(stackView.BottomAnchor)
				});

				docketsTableHeader = stackView;
			} else {
				docketsTableHeaderLabel.Text = string.Format ("{0} Docket{1}", docketsSelected.Count, docketsSelected.Count > 1 ? "s" : "");
			}
			return docketsTableHeader;
		}

		/// <summary>
		/// Builds the footer once and caches it; later calls only refresh the total. The "C" format
		/// prints the total in the current culture's currency.
		/// </summary>
		UIView GetDocketsToPayFooter() {
			if (docketsTableFooter == null) {
				var stackView = new UIStackView {
					Axis = UILayoutConstraintAxis.Horizontal,
					Distribution = UIStackViewDistribution.Fill,
					Alignment = UIStackViewAlignment.Center,
					LayoutMargins = new UIEdgeInsets (0, 16, 0, 16),
					LayoutMarginsRelativeArrangement = true
				};

				var label = new UILabel {
					Text = "Total to Collect",
					TextAlignment = UITextAlignment.Left
				};
				stackView.AddArrangedSubview (label);
				docketsTableTotalValueLabel = new UILabel {
					Text = GetTotalToCollect().ToString ("C"),
					TextAlignment = UITextAlignment.Right
				};
				stackView.AddArrangedSubview (docketsTableTotalValueLabel);
				var line = new UIView { BackgroundColor = UIColor.LightGray };
				line.TranslatesAutoresizingMaskIntoConstraints = false;
				stackView.InsertSubview (line, 0);
				NSLayoutConstraint.ActivateConstraints(new [] {
					line.LeadingAnchor.ConstraintEqualTo(stackView.LeadingAnchor),
					line.TrailingAnchor.ConstraintEqualTo(stackView.TrailingAnchor),
					line.TopAnchor.ConstraintEqualTo(stackView.TopAnchor),
					line.BottomAnchor.ConstraintEqualTo(stackView.BottomAnchor)
				});

				docketsTableFooter = stackView;
			} else {
				docketsTableTotalValueLabel.Text = GetTotalToCollect().ToString ("C");
			}
			return docketsTableFooter;
		}

		/// <summary>
		/// Sums ToCollectAsFloat over the selected dockets and returns 0 when none are selected.
		/// Example: dockets owing 12.50 and 7.25 give 19.75.
		/// </summary>
		float GetTotalToCollect() {
			float total = 0.0f;
			foreach (var docket in docketsSelected) {
				total = total + docket.ToCollectAsFloat ();
			}
			return total;
		}

		/// <summary>
		/// Returns early if the outlet is not loaded. It reads docketsSelected[0], so at least one
		/// docket must be selected. The table shows the first docket's payments; deleting a row
		/// removes the payment with the same TransactionGuid from every selected docket. If the
		/// first docket already has a receipt number, its receipt and comments are restored and the
		/// Pay Now panel is shown.
		/// </summary>
		private void SetPayments() {
			if (PaymentsTable == null) { return; }
			var docket = docketsSelected [0];
			
			PaymentsTable.RowHeight = 40;
			if (paymentTableDataSource == null) {
				paymentTableDataSource = new PaymentTableDataSource (docketsSelected, docket.Payments, p => {
					foreach (var d in docketsSelected) {
						var paymentForDocket = d.Payments.Find(dp => dp.TransactionGuid == p.TransactionGuid);
						if (paymentForDocket != null) {
							DocketManager.DeletePayment(d, paymentForDocket);
						}
					}
					PaymentsTable.ReloadData();
				});
					
				PaymentsTable.Source = paymentTableDataSource;
			} else {
				paymentTableDataSource.Payments = docket.Payments;
				PaymentsTable.Source = paymentTableDataSource;;
				PaymentsTable.ReloadData ();
			}
			if (!string.IsNullOrEmpty (docket.ReceiptNumber)) {
				ReceiptNumberTF.Text = docket.ReceiptNumber;
				CommentsTV.Text = docket.Comments;
				SegmentedButtons.SelectedSegment = (int)SEGMENT_INDEX_VIEW.PAY_NOW;
				showPayNowView (false);
			}
		}

		/// <summary>
		/// Used both to write the paid-in-store comment in CompletePayment and, turned into a
		/// regex, to read it back in SetPaidInStore.
		/// </summary>
		const string PAID_IN_STORE_COMMENTS_FORMAT = "Confirmed Paid In Store with {0} at {1}";

		/// <summary>
		/// Restores the Paid In Store panel when the first selected docket is flagged as paid in
		/// store, by parsing the name and location out of its comment. The location is searched in
		/// the store list first and then in the warehouse list; if neither matches, row 0 of the
		/// current picker model is selected.
		/// </summary>
		private void SetPaidInStore() {
			var docket = docketsSelected [0];
			if (docket.PayedInStore) {
				// Parse data
				Regex regex = new Regex(string.Format(PAID_IN_STORE_COMMENTS_FORMAT, "(?<PaidInStoreName>.+)", "(?<PaidInStoreLocation>.+)"));
				// The name group is greedy, so the split happens at the last " at ". Example:
				// "Confirmed Paid In Store with Front Desk at Main at North" gives the name "Front
				// Desk at Main" and the location "North".
				var match = regex.Match(docket.Comments);
				PaidInStoreName.Text = match.Groups ["PaidInStoreName"].Value;
				string PaidInStoreLocationString = match.Groups ["PaidInStoreLocation"].Value;
				if (!string.IsNullOrEmpty (PaidInStoreLocationString)) {
					// Try set the location.
					nint locationIndex = storeLocationData.Locations.FindIndex (l => l.Name == PaidInStoreLocationString);
					if (locationIndex >= 0) {
						StoreOrWarehouseButtons.SelectedSegment = (int)SEGMENT_INDEX_LOCATION_TYPE.STORE;
						PaidInStoreLocation.Model = storeLocationData;
					} else {
						locationIndex = warehouseLocationData.Locations.FindIndex (l => l.Name == PaidInStoreLocationString);
						if (locationIndex >= 0) {
							StoreOrWarehouseButtons.SelectedSegment = (int)SEGMENT_INDEX_LOCATION_TYPE.WAREHOUSE;
							PaidInStoreLocation.Model = warehouseLocationData;
						}
					}

					if (locationIndex < 0) {
						locationIndex = 0;
					}
					
					PaidInStoreLocation.ReloadAllComponents ();
					PaidInStoreLocation.Select (locationIndex, 0, false);
				}
				SegmentedButtons.SelectedSegment = (int)SEGMENT_INDEX_VIEW.PAID_IN_STORE;
				showPaidInStoreView (false);
			}
		}


		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning();
		}

		/// <summary>
		/// Configures the input fields and builds the three handlers that ViewWillAppear attaches;
		/// ViewDidLoad runs before that, so the fields are set by then.
		/// </summary>
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			this.Title = "Confirm Payments";

			showPayNowView (false);

			ReceiptNumberTF.ReturnKeyType = UIReturnKeyType.Done;
			ReceiptNumberTF.SetKeyboardEditorWithCloseButton (UIKeyboardType.NumberPad, "Done");
			ReceiptNumberTF.Placeholder = "Tap here to enter the receipt number";
			ReceiptNumberTF.ShouldReturn = delegate(UITextField a) {
				ReceiptNumberTF.ResignFirstResponder();
				return true;
			};
			// An edit is accepted only while the current text is shorter than 100 characters; the
			// same rule applies to PaidInStoreName below.
			ReceiptNumberTF.ShouldChangeCharacters = delegate(UITextField textField, NSRange range, string replacementString) {
				return ReceiptNumberTF.Text.Length < 100;
			};

			PaidInStoreName.ShouldReturn = delegate(UITextField a) {
				PaidInStoreName.ResignFirstResponder();
				return true;
			};
			PaidInStoreName.ShouldChangeCharacters = delegate(UITextField textField, NSRange range, string replacementString) {
				return PaidInStoreName.Text.Length < 100;
			};

			CommentsTV.Placeholder = "Tap here to add comments";
			CommentsTV.AddKeyboardToolbar ((s, e) => {
				CommentsTV.ResignFirstResponder();
			}, UIBarStyle.BlackTranslucent);
				


			// Hide the extended layout
			if (UIDevice.CurrentDevice.CheckSystemVersion(7,0)) {
				// Stops the content from extending under the navigation bar.
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}

			SegmentedButtonsValueChanged = (sender, e) => {
				switch (SegmentedButtons.SelectedSegment) {
					case (int)SEGMENT_INDEX_VIEW.PAY_NOW:
						showPayNowView(true);
						break;
					case (int)SEGMENT_INDEX_VIEW.PAID_IN_STORE:
						showPaidInStoreView(true);
						break;
				}
			};
			addPaymentClicked = (sender, e) => {
				// Opens the payment collection screen for the selected dockets; returning to this
				// screen runs ViewWillAppear, which reloads the payments.
				AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetCollectPaymentViewController(docketsSelected, null), true);
			};
			// Validates the input in order before finalising. Pay Now: nothing collected against a
			// positive total is rejected; an underpayment or overpayment is refused for several
			// dockets and needs confirmation for one; a collected amount needs a receipt number.
			// Example: total 50 with 30 collected on one docket shows the Underpayment dialog,
			// which completes without checking the receipt. With a total of 0 and nothing
			// collected, it completes directly. Paid In Store needs a name and warns before
			// deleting existing payments.
			confirmClicked = (sender, e) => {
				// Finalise Payment
				if (docketsToPay == null || docketsToPay.Count <= 0) {
					// Done
					if (Done != null) {
						Done();
					}
				} else {
					if (SegmentedButtons.SelectedSegment == (int)SEGMENT_INDEX_VIEW.PAY_NOW) {
					
						// Only the first docket's payments are summed, since every selected docket
						// carries copies of the same payments.
						float totalAmount = docketsSelected[0].Payments.Sum(p => p.Amount);
						float totalRequired = GetTotalToCollect();
					
						if (totalRequired > 0 && totalAmount <= 0) {
							new UIAlertView("No Payment Collected", string.Format("The customer is required to pay a total of {0}.", totalRequired.ToString("C")), null, "OK").Show();
						} else if (totalAmount < totalRequired) {
							// Amount collected is less than total required.
							// Ask if this is correct.
							if (docketsSelected.Count > 1) {
								new UIAlertView("Underpayment", "Cannot accept payment that is less than the total when there is more than one docket selected.", null, "Go Back").Show();
							} else {
								// Button index 0 is Cancel and index 1 is the confirm button,
								// whose title is copied from the bar button.
								UIAlertView alertView = new UIAlertView ("Underpayment", "The total amount has not been collected.", null, "Cancel", confirm.Title);
								alertView.CancelButtonIndex = 0;
								alertView.Clicked += (sender2, e2) => {
									if (e2.ButtonIndex == 1) {
										CompletePayment (false);
									}
								};
								alertView.Show ();
							}
						} else if (totalAmount > 0 && string.IsNullOrWhiteSpace(ReceiptNumberTF.Text)) {
							new UIAlertView ("Missing Receipt Number", "Please enter the receipt number.", null, "OK").Show ();
						} else if (totalAmount > 0 && totalAmount > totalRequired) {
							if (docketsSelected.Count > 1) {
								new UIAlertView("Overpayment", "Cannot accept payment that is more than the total when there is more than one docket selected.", null, "Go Back").Show();
							} else {
								UIAlertView alertView = new UIAlertView ("Overpayment", "The total collected is more than required. Are you sure this is correct?", null, "Cancel", "Continue");
								alertView.CancelButtonIndex = 0;
								alertView.Clicked += (sender2, e2) => {
									if (e2.ButtonIndex == 1) {
										CompletePayment (false);
									}
								};
								alertView.Show ();
							}
						} else {
							CompletePayment (false);
						}
					
					
					} else if (string.IsNullOrWhiteSpace (PaidInStoreName.Text)) {
						new UIAlertView ("Missing Name", "Please enter the name of the person that confirmed the payment in store.", null, "OK").Show ();
					} else if (docketsSelected[0].Payments != null && docketsSelected[0].Payments.Count > 0) { // Check docket only, as payments should be the same for all.
						UIAlertView alertView = new UIAlertView ("Removing Payments", "Warning: You have selected Paid In Store, but you had entered in payments earlier. The payments will be removed.", null, "Cancel", "OK");
						alertView.CancelButtonIndex = 0;
						alertView.Clicked += (sender2, e2) => {
							if (e2.ButtonIndex == 1) {
								// Continue and remove payment.
								CompletePayment (true);
							}
						};
						alertView.Show ();
					} else {
						// No payments
						CompletePayment (true);
					}
				}
			};

			// Shows the initial Done button until ReloadView replaces it, and clears all three
			// text fields.
			NavigationItem.RightBarButtonItem = confirm;
			CommentsTV.Text = ReceiptNumberTF.Text = PaidInStoreName.Text = String.Empty;
		}


		/// <summary>
		/// Saves the outcome on every selected docket. Paid in store: set the flag, clear the
		/// receipt, delete the payments and write the formatted comment with the location taken
		/// from the picker model that matches the segment. Pay now: finalise the payments, then
		/// store the receipt number and comments. It then loads the next docket group and either
		/// reloads for it after an alert or finishes.
		/// </summary>
		private void CompletePayment(bool paidInStore) {
			if (paidInStore) { // Paid In Store
				foreach (var docket in docketsSelected) {
					docket.PayedInStore = true;
					// Clear
					docket.ReceiptNumber = String.Empty;
					DocketManager.DeleteAllPayments (docket);
					string PaidInStoreLocationName = string.Empty;
					if (StoreOrWarehouseButtons.SelectedSegment == (int)SEGMENT_INDEX_LOCATION_TYPE.STORE) {
						PaidInStoreLocationName = storeLocationData.SelectedLocation.Name;
					} else {
						PaidInStoreLocationName = warehouseLocationData.SelectedLocation.Name;
					}
					docket.Comments = string.Format(PAID_IN_STORE_COMMENTS_FORMAT, PaidInStoreName.Text, PaidInStoreLocationName);
					DocketManager.SaveDocket (docket);
				}
			} else { // Pay Now
				DocketManager.FinalisePayments (docketsSelected);
				foreach (var docket in docketsSelected) {
					docket.ReceiptNumber = ReceiptNumberTF.Text;
					// Save Comments
					if (CommentsTV.Placeholder != CommentsTV.Text) {
						docket.Comments = CommentsTV.Text;
					}
					DocketManager.SaveDocket(docket);
				}
			}
				

			// Picks the next docket group after the save; a non-empty result means another round
			// on this screen.
			SetNextDockets();
            
			if (docketsToPay?.Count > 0) {
				UIAlertView nextPaymentAlert = new UIAlertView("Next Payment", "There is another docket to confirm payment", null, null, "Ok");
				nextPaymentAlert.Clicked += delegate(object sender2, UIButtonEventArgs e2) {
					CommentsTV.Text = ReceiptNumberTF.Text = PaidInStoreName.Text = String.Empty;
					// Fields are cleared before ReloadView so values from the group just saved do
					// not carry over.
					ReloadView();
				};
				nextPaymentAlert.Show();
			} else {
				if (Done != null) {
					Done ();
				} else {
					AppDelegate.RunSheetNavigationController.PopViewController (true);
				}
			}
		}

		/// <summary>
		/// Switching between store and warehouse clears the newly shown model's selected location,
		/// swaps the picker model, reloads it and moves it back to row 0.
		/// </summary>
		void StoreOrWarehouseButtons_ValueChanged(object sender, EventArgs e) {
			switch (StoreOrWarehouseButtons.SelectedSegment) {
				case (int)SEGMENT_INDEX_LOCATION_TYPE.STORE:
					storeLocationData.SelectedLocation = null;
					PaidInStoreLocation.Model = storeLocationData;
					break;
				case (int)SEGMENT_INDEX_LOCATION_TYPE.WAREHOUSE:
					warehouseLocationData.SelectedLocation = null;
					PaidInStoreLocation.Model = warehouseLocationData;
					break;
			}

			PaidInStoreLocation.ReloadAllComponents ();
			PaidInStoreLocation.Select (0, 0, false);
		}
		
		/// <summary>
		/// With animation, PayNowView starts at an x equal to PayView's width, just past its right
		/// edge, and slides to PayView's x over 0.5 seconds. PaidInStoreView's hidden flag changes
		/// at once, because Hidden is not an animatable property.
		/// </summary>
		private void showPayNowView(bool animate) {
			if (animate) {
				PayNowView.Frame = new CGRect(PayView.Frame.Width, PayNowView.Frame.Y, PayNowView.Frame.Width, PayNowView.Frame.Height);
				UIView.Animate (0.5, () => {
					PayNowView.Hidden = false;
					PayNowView.Frame = new CGRect(PayView.Frame.X, PayNowView.Frame.Y, PayNowView.Frame.Width, PayNowView.Frame.Height);
					PaidInStoreView.Hidden = true;
				});
			} else {
				PayNowView.Hidden = false;
				PayNowView.Frame = new CGRect(PayView.Frame.X, PayNowView.Frame.Y, PayNowView.Frame.Width, PayNowView.Frame.Height);
				PaidInStoreView.Hidden = true;
			}
		}

		/// <summary>
		/// Mirror of showPayNowView for the Paid In Store panel.
		/// </summary>
		private void showPaidInStoreView(bool animate) {
			if (animate) {
				PaidInStoreView.Frame = new CGRect(PayView.Frame.Width, PaidInStoreView.Frame.Y, PaidInStoreView.Frame.Width, PaidInStoreView.Frame.Height);
				UIView.Animate (0.5, () => {
					PaidInStoreView.Hidden = false;
					PaidInStoreView.Frame = new CGRect(PayView.Frame.X, PaidInStoreView.Frame.Y, PaidInStoreView.Frame.Width, PaidInStoreView.Frame.Height);
					PayNowView.Hidden = true;
				});
			} else {
				PaidInStoreView.Hidden = false;
				PaidInStoreView.Frame = new CGRect(PayView.Frame.X, PaidInStoreView.Frame.Y, PaidInStoreView.Frame.Width, PaidInStoreView.Frame.Height);
				PayNowView.Hidden = true;
			}
		}

		//Determines if there are any items for pickup at this location
		private bool ItemsToPickup {
			get {
				// An item counts as waiting for pickup when its status is null or equals the
				// RECEIVED status.
				return LocationWithDockets.PickupItems.Exists(item => item.Status == null || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.RECEIVED));
			}
		}


		/// <summary>
		/// Marks the location departed, advances the workflow with DEPART and sets the tab badge to
		/// the number of locations that are in transit or pending. With none left, it offers end of
		/// day or a return to the warehouse. If the next location is Home and its phone matches the
		/// mobile pattern, it opens the location details with the SMS screen on top; otherwise it
		/// pops to the root. Any exception is logged.
		/// </summary>
		private void Depart ()
		{
			
			RunStatusManager.DepartLocation(this.LocationWithDockets);
			
			AppDelegate.WorkFlow.MoveNext (Command.DEPART);


			//Check for number of remaining locations
			try
			{
				//Get the pending locations to be supplied into the next command
				List<LocationWithDockets> allLocations = AppDelegate.runSheetViewController.Locations;
				
				//We have requirement to give "pending" as well as "in-transit" deliveries as pending
				var pendingLocations = allLocations.Where(l => l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.IN_TRANSIT) || l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.PENDING)).ToList();
				
				if(pendingLocations != null)
					AppDelegate.RunSheetNavigationController.TabBarItem.BadgeValue = pendingLocations.Count.ToString();
				
				//Check for remaining Pending locations
				if(pendingLocations == null || pendingLocations.Count == 0)
				{
					var alert = new UIAlertView()
					{
						Title = "Run Completed?",
						Message = "There are no more locations to process for this Run. Either select confirm end of day or Continue to return to the warehouse next."
					};

					// Button indexes follow the order added: 0 is end of day and 1 is Continue.
					alert.AddButton ("Confirm End of Day");
				    alert.AddButton ("Continue");
				    alert.Clicked += delegate(object sender2, UIButtonEventArgs e2) {
				        if (e2.ButtonIndex == 0) {
				            //Confirm End of day clicked 
							AppDelegate.RunSheetNavigationController.PopToRootViewController(false);
							AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetEndOfDayViewController(),true);							
				        }
						else {
							AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
							// Show "next" tip
							if (!SettingsManager.DisableReturnToWarehouseTip) {
								var alert2 = new UIAlertView() {
									Title = "Tip: Return to Warehouse",
									Message = "Use the menu to confirm you have returned to the warehouse and ready to start unloading.\r\n\r\nTap 'Got It' to not show this message again."
								};
								// "Got It" is index 0 and turns the tip off through the setting;
								// "Ok" dismisses it only for now.
								alert2.AddButton ("Got It");
								alert2.AddButton ("Ok");
								alert2.Clicked += delegate(object sender3, UIButtonEventArgs e3) {
									if (e3.ButtonIndex == 0) {
										SettingsManager.DisableReturnToWarehouseTip = true;
									}
								};
								alert2.Show ();
							}
						}
				    };
					
				    alert.Show();
				}
				//If the next location is Home and has a valid mobile number, show the location details followed by the customer SMS
				else if (pendingLocations[0].Location.IsHome () && Regex.IsMatch(pendingLocations[0].Location.Phone ?? string.Empty, ZalraVan.Settings.IOS.Settings.MobileNumberRegex))
				{
					//Close this DeliveryListView and DeliveryItem and TabItem nodes.  Go back to first DeliveryListView (not 'first' if Pickup was named first)
					AppDelegate.RunSheetNavigationController.PopToRootViewController(false);
					
					//Move on to Delivery Instructions screen
					AppDelegate.RunSheetNavigationController.PushViewController( ViewsFactory.GetLocationDetailsController(pendingLocations[0],allLocations), false );
					
					// The details screen is pushed without animation and the SMS screen is pushed
					// on top of it, so going back from the SMS screen lands on the details.
					NextCustomerSmsViewController controller = new NextCustomerSmsViewController(pendingLocations[0]);
					AppDelegate.RunSheetNavigationController.PushViewController(controller, true );
				}
				else
				{
					//Close this DeliveryListView and DeliveryItem and TabItem nodes.  Go back to first DeliveryListView (not 'first' if Pickup was named first)
					AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
				}
				
			}
			catch (Exception e)
			{
				Log.LogErrorStr("Failed to Depart Location",e);
				
			}
		}

		/// <summary>
		/// Undoes the subscriptions made in ViewWillAppear and ReloadView. The null checks allow
		/// for outlets that have already been released.
		/// </summary>
		public override void ViewWillDisappear (bool animated)
		{
			Log.LogDebug("ConfirmPaymentViewController::ViewWillDisappear - Start");
			base.ViewWillDisappear (animated);
			UnregisterKeyboardNotifications();
			if (SegmentedButtons != null) {
				SegmentedButtons.ValueChanged -= SegmentedButtonsValueChanged;
			}
			if (AddPaymentButton != null) {
				AddPaymentButton.TouchUpInside -= addPaymentClicked;
			}
			if (confirm != null) {
				confirm.Clicked -= confirmClicked;
			}
			if (StoreOrWarehouseButtons != null) {
				StoreOrWarehouseButtons.ValueChanged -= StoreOrWarehouseButtons_ValueChanged;
			}
			Log.LogDebug("ConfirmPaymentViewController::ViewWillDisappear - End");
		}

		/// <summary>
		/// Tokens returned by NSNotificationCenter.AddObserver; they are needed to remove the
		/// keyboard observers.
		/// </summary>
		NSObject _keyboardObserverWillShow;
		NSObject _keyboardObserverWillHide;

		/// <summary>
		/// Called from ViewWillAppear and balanced by UnregisterKeyboardNotifications in
		/// ViewWillDisappear.
		/// </summary>
		protected virtual void RegisterForKeyboardNotifications() {
			// Notify when the keyboard shows/hides so we can take care of our text field.
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}

		protected virtual void UnregisterKeyboardNotifications() {
			if (_keyboardObserverWillShow != null) {
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);
			}
			if (_keyboardObserverWillHide != null) {
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillHide);
			}
		}

		/// <summary>
		/// The first responder inside the view is the field that the keyboard handlers keep
		/// visible.
		/// </summary>
		protected virtual UIView KeyboardGetActiveView() {
			return View.FindFirstResponder ();
		}

		/// <summary>
		/// Sets the bottom inset of the enclosing scroll view to the keyboard's height and scrolls
		/// if the focused field falls outside the area left uncovered. Example: view height 600 and
		/// keyboard 260 leave 340 visible; a field at y 400 with height 30 and offset 0 scrolls to
		/// 400 + 30 + 0 - 340 = 90.
		/// </summary>
		protected virtual void KeyboardWillShowNotification(NSNotification notification) {
			var activeView = KeyboardGetActiveView ();
			if (activeView == null)
				return;
			var scrollView = activeView.FindSuperviewOfType (View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			var keyboardFrame = UIKeyboard.BoundsFromNotification (notification);
			var contentInsets = new UIEdgeInsets (0.0f, 0.0f, keyboardFrame.Size.Height, 0.0f);
			scrollView.ContentInset = contentInsets;
			scrollView.ScrollIndicatorInsets = contentInsets;
			var aRect = new CGRect (View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height));
			// Convert activeView frame relative to the View
			var activeViewBaseFrame = activeView.Superview.ConvertRectToView(activeView.Frame, View); // Convert activeView to be relative to the view (Not UIScrollView)
			// If active text field is hidden by keyboard, scroll it so it's visible
			if (!aRect.Contains (activeViewBaseFrame)) {
				var scrollPoint = new CGPoint (0.0f, activeViewBaseFrame.Location.Y + activeViewBaseFrame.Height + scrollView.ContentOffset.Y - aRect.Height);
				scrollView.SetContentOffset (scrollPoint, true);
			}
		}
		
		/// <summary>
		/// Removes the keyboard insets using the keyboard's own animation duration, so the content
		/// moves back together with the keyboard.
		/// </summary>
		protected virtual void KeyboardWillHideNotification(NSNotification notification) {
			var activeView = KeyboardGetActiveView ();
			if (activeView == null)
				return;
			var scrollView = activeView.FindSuperviewOfType (View, typeof(UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			var duration = UIKeyboard.AnimationDurationFromNotification (notification);
			// Restore dialog to it's original position
			var contentInsets = new UIEdgeInsets (0.0f, 0.0f, 0.0f, 0.0f);
			UIView.Animate (duration, () => {
				scrollView.ContentInset = contentInsets;
				scrollView.ScrollIndicatorInsets = contentInsets;
			});
		}


	}
}
