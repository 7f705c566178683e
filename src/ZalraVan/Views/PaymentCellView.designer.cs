using Foundation;
using System.CodeDom.Compiler;
using UIKit;

namespace ZalraVan.Views
{
	[Register ("PaymentCellView")]
	partial class PaymentCellView
	{
		[Outlet]
		UIKit.UILabel AmountLBL { get; set; }

		[Outlet]
		UIKit.UILabel PaymentTypeLBL { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (AmountLBL != null) {
				AmountLBL.Dispose ();
				AmountLBL = null;
			}
			if (PaymentTypeLBL != null) {
				PaymentTypeLBL.Dispose ();
				PaymentTypeLBL = null;
			}
		}
	}
}
