using Foundation;

namespace ZalraVan.Views
{
	partial class UnableToLoadDocketViewController
	{
		[Outlet]
		UIKit.UISegmentedControl CompleteCancelButtons { get; set; }

		[Outlet]
		UIKit.UILabel DocketNumberLbl { get; set; }

		[Outlet]
		UIKit.UITextField PinTF { get; set; }

		[Outlet]
		UIKit.UIPickerView ReasonSelector { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (CompleteCancelButtons != null) {
				CompleteCancelButtons.Dispose ();
				CompleteCancelButtons = null;
			}

			if (DocketNumberLbl != null) {
				DocketNumberLbl.Dispose ();
				DocketNumberLbl = null;
			}

			if (PinTF != null) {
				PinTF.Dispose ();
				PinTF = null;
			}

			if (ReasonSelector != null) {
				ReasonSelector.Dispose ();
				ReasonSelector = null;
			}
		}
	}
}
