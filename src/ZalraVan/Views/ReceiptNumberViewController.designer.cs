using Foundation;

namespace ZalraVan.Views
{
	partial class ReceiptNumberViewController
	{
		[Outlet]
		UIKit.UISegmentedControl CompleteCancelBTNS { get; set; }

		[Outlet]
		UIKit.UITextField ReceiptNumberTF { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (CompleteCancelBTNS != null) {
				CompleteCancelBTNS.Dispose ();
				CompleteCancelBTNS = null;
			}

			if (ReceiptNumberTF != null) {
				ReceiptNumberTF.Dispose ();
				ReceiptNumberTF = null;
			}
		}
	}
}
