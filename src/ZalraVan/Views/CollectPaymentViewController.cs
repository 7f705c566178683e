/*
 * Lets a user record a new payment, or edit the Payment passed in, against one or more dockets.
 * The constructor loads the payment-type codes into a picker model. ViewDidLoad wires up the
 * amount field, the picker and the collect/cancel handler, which ViewWillAppear attaches and
 * ViewWillDisappear detaches. Collecting checks the type and amount and compares the running total
 * with what the dockets require. Card payments go to PayPal, whose delegate saves on completion;
 * other payments are saved directly through SavePayment, which writes the payment into every
 * docket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CoreGraphics;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;
using Catnap;
using ZalraVan.BusinessLayer.Managers;
using Logging = Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{

	public partial class CollectPaymentViewController : BaseViewController
	{
		/// <summary>
		/// Values match segment positions 0 and 1 of CollectCancelBTNS, because the handler casts
		/// SelectedSegment straight to this enum.
		/// </summary>
		enum SEGMENT_INDEX
		{
			COLLECT,
			CANCEL
		}


		/// <summary>
		/// Picker model built from PaymentTypes in the constructor; it tracks the selected code
		/// that SelectedCode reads.
		/// </summary>
		ZalraVan.Views.DataPickers.PaymentTypeData DataModel;
		/// <summary>
		/// Set in ViewDidLoad and kept in a field so that ViewWillDisappear removes the exact
		/// delegate ViewWillAppear added; without that, each appearance would stack another
		/// handler.
		/// </summary>
		EventHandler CollectCancelBTNSValueChanged;
		/// <summary>
		/// Tokens returned by AddObserver, kept so UnregisterKeyboardNotifications can remove these
		/// two registrations.
		/// </summary>
		NSObject _keyboardObserverWillShow;
		NSObject _keyboardObserverWillHide;
		public List<Docket> Dockets { get; set; }
		public Code SelectedCode { 
			get{
				// if there is a selected code return it
				// if we have a picker and data model set and there is not selectec code
				// select the first object on the picker FORCING the selection of the item
				// then return it

				if ((DataModel != null) && (DataModel.SelectedCode == null)) {
					// Row 0, component 0: this makes the picker's first payment type the
					// selection, as if the user had tapped it.
					DataModel.Selected (PaymentTypeSelector, 0, 0);
				}

				return DataModel.SelectedCode;		
			}
		}
		public CodeTables codeTables { get; set; }
		public Code[] PaymentTypes { get; set; }
		/// <summary>
		/// Null when adding a new payment, otherwise the payment being edited, which Reload
		/// displays and CurrentTotal discounts. For card payments it also carries the pending
		/// payment over to PPDelegate.
		/// </summary>
		public Payment Payment { get; set; }

		/// <summary>
		/// Receives PayPal's result. The parent must be the CollectPaymentViewController that
		/// presented PayPal, since completion casts it back to read and save its Payment.
		/// </summary>
		protected class PPDelegate : Paypal.PayPalPaymentDelegate
		{
			private UIViewController parent;
			public PPDelegate(UIViewController myParent)
			{
				parent = myParent;
			}

			public override void DidCancelPayment(Paypal.PayPalPaymentViewController paymentViewController)
			{
				Logging.Log.LogInfo("Payment Cancelled");
				// Cancelling dismisses PayPal, shows the alert and pops this screen off the run
				// sheet, so nothing is saved.
				parent.DismissViewController(true, null);
				var alert = new UIAlertView { Title = "Payment Cancelled", Message = "The current payment was cancelled. Please try again or choose another payment option." };
				alert.AddButton("Ok");
				alert.Show();
				AppDelegate.RunSheetNavigationController.PopViewController(true);
			}

			public override void DidCompletePayment(Paypal.PayPalPaymentViewController paymentViewController, Paypal.PayPalPayment completedPayment)
			{
				Logging.Log.LogInfo("Payment Completed");
				var collect = (CollectPaymentViewController)parent;
				// The collect handler set Payment just before presenting PayPal, so this saves the
				// amount and type the user entered.
				collect.SavePayment(collect.Payment);
				var alert = new UIAlertView { Title = "Payment Completed", Message = "The current payment has been successfully submitted to Pay Pal for processing" };
				alert.AddButton("Ok");
				alert.Show();
				parent.DismissViewController(true, null);
				AppDelegate.RunSheetNavigationController.PopViewController(true);
			}

		}

		public CollectPaymentViewController (List<Docket> dockets, Payment payment) : base ("CollectPaymentViewController", null)
		{
			Dockets = dockets;
			Payment = payment;

			try{
				using(var unit = UnitOfWork.Start())
				{
					// First throws when no table has the payment-type name; the catch logs this
					// and leaves codeTables null, which leads to the placeholder branch below.
					codeTables = unit.Session.List<CodeTables>(Criteria.For<CodeTables>().Equal (x => x.Name, CodeTableManager.PAYMENT_TYPE_TABLE_NAME)).First ();
				}
			}catch(Exception ex){
				Logging.Log.LogWarn ("Cannot set up CodeTable for Collect Payment Type " + ex.Message);
			}

			if ((codeTables != null) && (codeTables.Codes != null)) {
				// Sorting on IsNullOrWhiteSpace first puts tagged codes before untagged ones,
				// because false sorts before true; then they are ordered by tag. Tags "B", blank,
				// "A" come out as "A", "B", blank.
				PaymentTypes = (
									from c in codeTables.Codes
									orderby string.IsNullOrWhiteSpace(c.Tag), c.Tag
									select c
								).ToArray();
			} else {
				
				// A single placeholder row keeps the picker non-empty when the code table could
				// not be loaded.
				PaymentTypes = new Code [1];
				PaymentTypes [0] = new Code () { Value = "No Codes Available", Guid="" };
			}

			DataModel = new ZalraVan.Views.DataPickers.PaymentTypeData(PaymentTypes);
		}

		public CollectPaymentViewController() : base("CollectPaymentViewController", null)
		{
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			Title = "Add Payment";
			Reload();
			// Subscribed here rather than in ViewDidLoad so that it pairs with the removal in
			// ViewWillDisappear.
			this.CollectCancelBTNS.ValueChanged += CollectCancelBTNSValueChanged;
		}

		/// <summary>
		/// The stored payment type is a code Guid, so it is mapped to that code's Name and then to
		/// a picker row by name. An unknown Guid or name falls back to row 0.
		/// </summary>
		void Reload()
		{
			if (Payment == null) {

				PaymentTypeSelector.Select (0, 0, true);
				AmountTF.Text = "";

			} else {
				var codeChosen = PaymentTypes.DefaultIfEmpty(null).FirstOrDefault (pt => pt != null && pt.Guid == Payment.PaymentType);
				var paymentType = (codeChosen != null) ? codeChosen.Name : string.Empty;

				if (DataModel.GetIndex (paymentType) >= 0) {
					PaymentTypeSelector.Select (DataModel.GetIndex (paymentType), 0, true);
				} else {
					PaymentTypeSelector.Select (0, 0, true);
				}

				AmountTF.Text = Payment.Amount.ToString();
			}
			// The total shows only the first docket's saved payments, while the required figure
			// sums the outstanding amount of every docket.
			TotalLBL.Text = Dockets[0].Payments.Sum (p => p.Amount).ToString ("C");
			RequiredLBL.Text = Dockets.Sum (d => d.ToCollectAsFloat ()).ToString ("C");
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
		}

		/// <summary>
		/// Sum of saved payments across all dockets, minus the edited Payment so it is not counted
		/// twice, plus whatever the amount field parses to (0 if it is not a number). Example:
		/// saved 30 and 20 while editing the 20, with "25" typed, gives 50 − 20 + 25 = 55.
		/// </summary>
		float CurrentTotal {
			get{ 
				float total = Dockets.Sum (d => d.Payments.Sum (p => p.Amount));
				if (Payment != null) total -= Payment.Amount;
				float amount = 0.0f;
				float.TryParse (AmountTF.Text, out amount);
				total += amount;
				return total;
			}
		}
		float RequiredTotal {
			get{ 
				return Dockets.Sum (d => d.ToCollectAsFloat ());
			}
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// On iOS 7 and later this keeps content from sliding under the navigation bar.
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
			{
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}
			// Perform any additional setup after loading the view, typically from a nib.
			RegisterForKeyboardNotifications  ();

			AmountTF.ReturnKeyType = UIReturnKeyType.Done;
			AmountTF.ShouldReturn = delegate (UITextField a) {
				AmountTF.ResignFirstResponder();
				return true;
			};

			AmountTF.SetKeyboardEditorWithCloseButton (UIKeyboardType.DecimalPad, "Done");

			// The observer fires for every text field, so the sender is checked. The live total
			// turns red below the required amount, orange above it, and green only on exact float
			// equality.
			NSNotificationCenter.DefaultCenter.AddObserver( UITextField.TextFieldTextDidChangeNotification, notification => {
				if (AmountTF == notification.Object) {
					var current = CurrentTotal;
					TotalLBL.Text = current.ToString("C");
					var required = RequiredTotal;
					if (current < required)
						TotalLBL.TextColor = UIColor.Red;
					else if (current > required)
						TotalLBL.TextColor = UIColor.Orange;
					else
						TotalLBL.TextColor = UIColor.Green;
				}
			});

			// With the back button hidden, the segmented control is the way off this screen.
			NavigationItem.HidesBackButton = true;

			if (PaymentTypeSelector != null)
			{
				PaymentTypeSelector.Model = DataModel;
				PaymentTypeSelector.Select(0, 0, true);
			}

			// Collect requires a selected type and a parseable amount before anything is stored. A
			// new payment gets a fresh TransactionGuid, which SavePayment later uses to find its
			// copy in each docket. Card payments leave saving to PPDelegate; all other payments
			// are checked against the totals first.
			CollectCancelBTNSValueChanged = (sender, e) => {

				var segIndex = (sender as UISegmentedControl).SelectedSegment;

				switch ((SEGMENT_INDEX) segIndex) {
				case SEGMENT_INDEX.COLLECT:
					{
						var payment = Payment;

						// Check for values
						if (SelectedCode != null) {
							if(payment == null)
							{
								payment = new Payment();
								payment.TransactionGuid = Guid.NewGuid().ToString();
							}
							payment.PaymentType = SelectedCode.Guid;
						} else {
							var alert = new UIAlertView { Title = "Payment Error", Message = "A payment type must be entered. Please select the type of payment that will be made." };
							alert.AddButton("Ok");
							alert.CancelButtonIndex = 0;
							alert.Show();
							return;
						}

						if (float.TryParse (AmountTF.Text, out var amount))
							payment.Amount = amount;
						else {
							var alert = new UIAlertView { Title = "Payment Amount Error", Message = "A valid payment amount must be entered . Please enter the amount as dollors DOT cents." };
							alert.AddButton("Ok");
							alert.CancelButtonIndex = 0;
							alert.Show();
							return;
						}

						if (SelectedCode.Name == "Card") {
							// Stored so that PPDelegate.DidCompletePayment can save it; PayPal
							// receives the amount in AUD, with the first docket's number as the
							// description.
							Payment = payment;
							PresentViewController (new Paypal.PayPalPaymentViewController (new Paypal.PayPalPayment { Amount = new NSDecimalNumber ((NSDecimal)amount), CurrencyCode = "AUD", ShortDescription = Dockets [0].DocketNumber }, new Paypal.PayPalConfiguration { AcceptCreditCards = true }, new PPDelegate (this)), true, null);
							return;
						}

						// With several dockets, the payment is only saved if
						// CheckMultipleDocketPayment accepts the split; otherwise the user stays
						// on the form.
						if (Dockets.Count > 1) {
							if (CheckMultipleDocketPayment (payment)) {
								SavePayment (payment);
								AppDelegate.RunSheetNavigationController.PopViewController (true);
								return;
							} else {
								var errorAlert = new UIAlertView { 
									Title = "Payment Total Not Acceptable", 
									Message = "When paying for more than one docket, a single payment must equal the full total OR each payment must equal a single docket total." 
								};
								errorAlert.AddButton ("OK");
								errorAlert.Show ();

								return;
							}
						} else {
							var current 	= CurrentTotal;
							var required 	= RequiredTotal;
							if (current < required) {
								// Indices follow the AddButton order: 0 Cancel, 1 Edit, 2 Save and
								// Add. Index 0 saves and leaves, and index 2 saves, clears Payment
								// and reloads for the next payment. Index 1 matches neither
								// branch, so the alert just closes and editing continues.
								var KEEP_EDITING = 0;
								var SAVE_CONTINUE = 2;
								var alert = new UIAlertView { 
									Title = "Add Another Payment", 
									Message = "The total to collect has not been fulfilled. Do you wish to add another payment?" 
								};
								alert.AddButton ("Cancel");
								alert.AddButton ("Edit");
								alert.AddButton ("Save and Add");
								alert.CancelButtonIndex = 0;
								alert.Clicked += 
									(sender2, e2) => {

									if (e2.ButtonIndex == SAVE_CONTINUE) {
										SavePayment (payment);
										Payment = null;
										Reload ();
										return;
									} else if (e2.ButtonIndex == KEEP_EDITING) {
										SavePayment (payment);
										AppDelegate.RunSheetNavigationController.PopViewController (true);
										return;
									}
								};
								alert.Show ();
								return;
							} else if (current > required) {
								// Continue (index 1) saves and leaves; Cancel keeps the form open
								// for correction.
								var OVERPAY_CONTINUE = 1;
								var alert = new UIAlertView { 
									Title = "Overpayment", 
									Message = "The customer has paid over the requirement amount. If this is correct they must use the receipt for them to collect the difference at the store." 
								};
								alert.AddButton ("Cancel");
								alert.AddButton ("Continue");
								alert.CancelButtonIndex = 0;
								alert.Clicked += 
									(sender2, e2) => {

									if (e2.ButtonIndex == OVERPAY_CONTINUE) {
										SavePayment (payment);
										AppDelegate.RunSheetNavigationController.PopViewController (true);
										return;
									}
								};
								alert.Show ();
								return;
							} else {
								// An amount exactly matching the requirement saves and returns to
								// the run sheet without asking.
								SavePayment (payment);
								AppDelegate.RunSheetNavigationController.PopViewController (true);
								return;
							}
						}
					}
				case SEGMENT_INDEX.CANCEL:
					// Leaves without saving.
					AppDelegate.RunSheetNavigationController.PopViewController (true);
					break;
				}
			};
		}

		/// <summary>
		/// SavePayment writes payments into every docket, so the first docket's list is used for
		/// all of them. The edited payment's old copy is swapped for the new one, then each payment
		/// must equal a different docket's outstanding amount exactly. With dockets of 40 and 60,
		/// payments of 40 and 60 pass, 40 alone passes, and 50 and 50 fail. With no earlier
		/// payments, the entered total must equal the required total exactly.
		/// </summary>
		bool CheckMultipleDocketPayment(Payment newPayment)
		{
			if (Dockets [0].Payments.Count > 0) {
				var docketsLeft = new List<Docket> (Dockets);
				var payments	= new List<Payment>(Dockets[0].Payments);
				payments.RemoveAll (p => p.TransactionGuid == newPayment.TransactionGuid);
				payments.Add (newPayment);

				foreach (var p in payments) {
					var docket = docketsLeft.FirstOrDefault (d => p.Amount == d.ToCollectAsFloat ());
					if (docket != null)
						docketsLeft.Remove (docket);
					else
						return false;
				}
			} else {
				var current 	= CurrentTotal;
				var required 	= RequiredTotal;
				if (current < required) {
					return false;
				} else if (current > required) {
					return false;
				}
			}
			return true;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			if (CollectCancelBTNS != null) {
				CollectCancelBTNS.ValueChanged -= CollectCancelBTNSValueChanged;
			}
		}

		/// <summary>
		/// Upserts by TransactionGuid: each docket gets its own Payment object with the same guid,
		/// created on the first save and updated after that, and each docket is persisted as it
		/// changes. Saving the same payment twice updates it rather than duplicating it.
		/// </summary>
		void SavePayment (Payment payment)
		{
			foreach (var d in Dockets) {
				
				var paymentToBeUpdated = d.Payments.Find (p => p.TransactionGuid == payment.TransactionGuid);
				if (paymentToBeUpdated == null) {
					paymentToBeUpdated = new Payment () {
						TransactionGuid = payment.TransactionGuid
					};
					d.Payments.Add (paymentToBeUpdated);
				}

				paymentToBeUpdated.Amount = payment.Amount;
				paymentToBeUpdated.PaymentType = payment.PaymentType;
				DocketManager.SaveDocket (d);
			}
		}

		protected virtual void RegisterForKeyboardNotifications ()
		{
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
		}

		protected virtual void UnregisterKeyboardNotifications ()
		{
			if (_keyboardObserverWillShow != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);
			if (_keyboardObserverWillHide != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
		}

		protected virtual UIView KeyboardGetActiveView ()
		{

			return View.FindFirstResponder();
		}

		protected virtual void KeyboardWillShowNotification (NSNotification notification)
		{
			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;
			// Only fields inside a scroll view are handled; any other first responder is left
			// where it is.
			UIScrollView scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;

			if (scrollView == null)
				return;

			// Get the keyboard size
			var keyboardBounds = UIKeyboard.BoundsFromNotification(notification);

			// A bottom inset of the keyboard's height lets the content scroll clear of the
			// keyboard.
			var contentInsets = new UIEdgeInsets(0, 0, keyboardBounds.Size.Height, 0);

			// Set the content insets
			scrollView.ContentInset = contentInsets;
			scrollView.ScrollIndicatorInsets = contentInsets;

			// Check if the active text field is visible
			var visibleContentArea = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardBounds.Size.Height));
			var activeRect = activeView.Superview.ConvertRectToView(activeView.Frame, View);

			if (!visibleContentArea.Contains(activeRect))
			{
				// Scrolls so the field's bottom edge meets the top of the keyboard. With a view
				// height of 600 and a keyboard of 260, the visible height is 340; a field at y
				// 400, height 30, offset 0 gives 400 + 30 + 0 − 340 = 90.
				var pt = new CGPoint(0, activeRect.Location.Y + activeRect.Height + scrollView.ContentOffset.Y - visibleContentArea.Height);
				scrollView.SetContentOffset(pt, true);
			}
		}

		protected virtual void KeyboardWillHideNotification(NSNotification notification) {

			var activeView = KeyboardGetActiveView();
			if (activeView == null)
				return;

			UIScrollView scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;

			if (scrollView == null)
				return;

			var duration = UIKeyboard.AnimationDurationFromNotification (notification);
			var contentInsets = new UIEdgeInsets (0, 0, 0, 0);

			// The insets return to zero over the keyboard's own animation duration, so the content
			// settles as the keyboard slides away.
			UIView.Animate (duration, delegate {
				scrollView.ContentInset = contentInsets;
				scrollView.ScrollIndicatorInsets = contentInsets;

			});
		}
	}
}
