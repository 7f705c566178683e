/*
 * Builds a PayPal payment for a docket and shows a Pay button that presents the PayPal payment
 * screen. ViewDidLoad turns the docket's items and amount to collect into a PayPalPayment in AUD,
 * then creates the PayPal controller, a nested delegate and the button's handler. The handler is
 * attached in ViewWillAppear and detached in ViewWillDisappear, so it relies on ViewDidLoad having
 * run first.
 */
using System;
using CoreGraphics;
using Foundation;
using Paypal;
using UIKit;
using MobileCoreServices;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.runsheetmanagement;
using System.Collections.Generic;
using System.Linq;

namespace ZalraVan.Views
{
	public class CardPaymentViewController : BaseViewController
	{
		private Docket docket;

		private UIBarButtonItem done = new UIBarButtonItem (UIBarButtonSystemItem.Done);
		public UIBarButtonItem Done {
			get { return done; }
			private set {}
		}

		/// <summary>
		/// On either cancel or completion, the delegate only logs and dismisses whatever the parent
		/// controller is presenting, which is the PayPal screen.
		/// </summary>
		protected class PPDelegate : PayPalPaymentDelegate {
			private UIViewController parent;

			public PPDelegate (UIViewController myParent) {
				this.parent = myParent;
			}
		 
			public override void DidCancelPayment(PayPalPaymentViewController paymentViewController)
			{
				Log.LogInfo("Payment Cancelled");
				this.parent.DismissViewController (true, null);
			}

			public override void DidCompletePayment(PayPalPaymentViewController paymentViewController, PayPalPayment completedPayment)
			{
				Log.LogInfo("Payment Completed");
				this.parent.DismissViewController (true, null);
			}
		}

		private PayPalPaymentViewController paypalVC;
		private PPDelegate myDelegate;
		private UIButton payBtn;
		private EventHandler payBtnTouchUpInside;

		public CardPaymentViewController (Docket docket) : base ("CardPaymentViewController", null)
		{
			this.docket = docket;
		}

		public CardPaymentViewController () : base ("CardPaymentViewController", null) { }

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
			// Release any cached data, images, etc that aren't in use.
		}

		public override void ViewDidLoad ()
		{
			// Runs before base.ViewDidLoad so that, on iOS 7 and later, the view is laid out below
			// the bars rather than under them.
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				this.EdgesForExtendedLayout = UIRectEdge.None;

			base.ViewDidLoad ();

			PayPalConfiguration payPalConfiguration = new PayPalConfiguration ();
			payPalConfiguration.AcceptCreditCards = true;
			payPalConfiguration.LanguageOrLocale = "en";
			payPalConfiguration.MerchantName = "Merchant";
			payPalConfiguration.MerchantPrivacyPolicyURL = new NSUrl ("https://www.paypal.com/webapps/mpp/ua/privacy-full");         
			payPalConfiguration.MerchantUserAgreementURL = new NSUrl ("https://www.paypal.com/webapps/mpp/ua/useragreement-full");

			List<PayPalItem> itemList = new List<PayPalItem> ();

			// Each docket item becomes one PayPalItem, with its quantity cast to uint and its
			// barcode used as the SKU.
			foreach (var item in docket.Items) {
				var paypalItem = new PayPalItem ();
				paypalItem.Name = item.Description;
				paypalItem.Currency = "AUD";
				paypalItem.Quantity = (uint)item.Quantity;
				paypalItem.Sku = item.Barcode;
				itemList.Add (paypalItem);
			}

			// The docket's amount to collect is converted to NSDecimal, because PayPalPayment
			// takes its amount as an NSDecimalNumber.
			Payment amount = new Payment { Amount = docket.ToCollectAsFloat () };

			PayPalPayment payment = new PayPalPayment {
				Amount = new NSDecimalNumber ((NSDecimal)amount.Amount),
				CurrencyCode = "AUD",
				ShortDescription = docket.DocketNumber,
				Items = itemList.ToArray()
			};

			myDelegate = new PPDelegate (this);

			// The PayPal controller is built once when the view loads and is presented again on
			// every tap.
			paypalVC = new PayPalPaymentViewController (payment, payPalConfiguration, myDelegate);

			payBtn = new UIButton (new CGRect (60, 100, 200, 60));
			payBtn.SetTitle("Pay", UIControlState.Normal);
			payBtn.BackgroundColor = UIColor.Blue;

			// Before presenting PayPal, the tap copies the amount as text to the general
			// pasteboard, which is set to persist.
			payBtnTouchUpInside = ((object sender, EventArgs e) => {
				NSNumber amt = new NSNumber (amount.Amount);
				UIPasteboard.General.Persistent = true;
				UIPasteboard.General.SetValue(amt, UTType.Text);
				this.PresentViewController(paypalVC, true, null);
			});

			this.Add (payBtn);
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
			
			// The handler is attached here and removed on disappear, so repeated appearances leave
			// exactly one subscription.
			payBtn.TouchUpInside += payBtnTouchUpInside;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (payBtn != null)
				payBtn.TouchUpInside -= payBtnTouchUpInside;
		}
	}
}
