using Foundation;

namespace ZalraVan.Views
{
	partial class NewLocationViewController
	{
		[Outlet]
		UIKit.UIPickerView LocationSelector { get; set; }

		[Outlet]
		UIKit.UISegmentedControl SelectCancelBtns { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (LocationSelector != null) {
				LocationSelector.Dispose ();
				LocationSelector = null;
			}

			if (SelectCancelBtns != null) {
				SelectCancelBtns.Dispose ();
				SelectCancelBtns = null;
			}
		}
	}
}
