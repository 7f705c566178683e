using Foundation;
using System.CodeDom.Compiler;
using UIKit;

namespace ZalraVan.Views
{
	[Register ("UnableToUnLoadLocationViewController")]
	partial class UnableToUnLoadLocationViewController
	{
		[Outlet]
		UIKit.UISegmentedControl ConfirmCancelBTNS { get; set; }

		[Outlet]
		UIKit.UILabel LocationNameLBL { get; set; }

		[Outlet]
		UIKit.UILabel PinLabel { get; set; }

		[Outlet]
		UIKit.UITextField PinTF { get; set; }

		[Outlet]
		UIKit.UIPickerView ReasonSelector { get; set; }
		
		void ReleaseDesignerOutlets()
		{
			if (ConfirmCancelBTNS != null) {
				ConfirmCancelBTNS.Dispose ();
				ConfirmCancelBTNS = null;
			}

			if (LocationNameLBL != null) {
				LocationNameLBL.Dispose ();
				LocationNameLBL = null;
			}

			if (PinLabel != null) {
				PinLabel.Dispose ();
				PinLabel = null;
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
