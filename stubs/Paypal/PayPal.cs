// Stand-in for the PayPal iOS SDK binding (namespace Paypal): it never charges anything. When its payment screen appears the payment
// answers cancelled (DidCancelPayment), unless a test's own call set PayPalPaymentViewController.NextPaymentCompletes.
using Foundation;
using UIKit;

namespace Paypal
{
	public class PayPalConfiguration : NSObject
	{
		public bool AcceptCreditCards { get; set; }
		public string LanguageOrLocale { get; set; }
		public string MerchantName { get; set; }
		public NSUrl MerchantPrivacyPolicyURL { get; set; }
		public NSUrl MerchantUserAgreementURL { get; set; }
	}

	public class PayPalItem : NSObject
	{
		public string Name { get; set; }
		public nuint Quantity { get; set; }
		public string Currency { get; set; }
		public string Sku { get; set; }
	}

	public class PayPalPayment : NSObject
	{
		public NSDecimalNumber Amount { get; set; }
		public string CurrencyCode { get; set; }
		public string ShortDescription { get; set; }
		public PayPalItem[] Items { get; set; }
	}

	public abstract class PayPalPaymentDelegate : NSObject
	{
		public abstract void DidCancelPayment(PayPalPaymentViewController paymentViewController);
		public abstract void DidCompletePayment(PayPalPaymentViewController paymentViewController, PayPalPayment completedPayment);
	}

	public class PayPalPaymentViewController : UINavigationController
	{
		readonly PayPalPayment payment;
		readonly PayPalPaymentDelegate paymentDelegate;

		public PayPalPaymentViewController(PayPalPayment payment, PayPalConfiguration configuration, PayPalPaymentDelegate paymentDelegate)
		{
			this.payment = payment;
			this.paymentDelegate = paymentDelegate;
		}

		// Stand-in only: a test sets it so that the next payment shown completes; it is reset when used.
		public static bool NextPaymentCompletes { get; set; }

		public override void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear(animated);
			if (NextPaymentCompletes)
			{
				NextPaymentCompletes = false;
				paymentDelegate.DidCompletePayment(this, payment);
			}
			else
				paymentDelegate.DidCancelPayment(this);
		}
	}
}
