using Foundation;
using System.CodeDom.Compiler;
using UIKit;

namespace ZalraVan.Views
{
	[Register ("CollectPaymentViewController")]
	partial class CollectPaymentViewController
	{
		[Outlet]
		UIKit.UITextField AmountTF { get; set; }

		[Outlet]
		UIKit.UISegmentedControl CollectCancelBTNS { get; set; }

		[Outlet]
		UIKit.UIPickerView PaymentTypeSelector { get; set; }

		[Outlet]
		UIKit.UILabel RequiredLBL { get; set; }

		[Outlet]
		UIKit.UIScrollView ScrollView { get; set; }

		[Outlet]
		UIKit.UILabel TotalLBL { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (AmountTF != null) {
				AmountTF.Dispose ();
				AmountTF = null;
			}
			if (CollectCancelBTNS != null) {
				CollectCancelBTNS.Dispose ();
				CollectCancelBTNS = null;
			}
			if (PaymentTypeSelector != null) {
				PaymentTypeSelector.Dispose ();
				PaymentTypeSelector = null;
			}
			if (RequiredLBL != null) {
				RequiredLBL.Dispose ();
				RequiredLBL = null;
			}
			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}
			if (TotalLBL != null) {
				TotalLBL.Dispose ();
				TotalLBL = null;
			}
		}
	}
}
