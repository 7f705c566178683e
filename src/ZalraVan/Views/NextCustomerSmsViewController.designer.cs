using System.CodeDom.Compiler;
using Foundation;
using UIKit;

namespace ZalraVan.Views
{
	partial class NextCustomerSmsViewController
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel AddressLbl { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIButton ClearETABtn { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel ContactNumberLbl { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel CustomerNameLbl { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel EtaLbl { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel EtaTitleLbl { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UILabel PreviousETATxt { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIView PreviousETAView { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIScrollView Scrollview { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIButton SetEtaBtn { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (AddressLbl != null) {
				AddressLbl.Dispose ();
				AddressLbl = null;
			}
			if (ClearETABtn != null) {
				ClearETABtn.Dispose ();
				ClearETABtn = null;
			}
			if (ContactNumberLbl != null) {
				ContactNumberLbl.Dispose ();
				ContactNumberLbl = null;
			}
			if (CustomerNameLbl != null) {
				CustomerNameLbl.Dispose ();
				CustomerNameLbl = null;
			}
			if (EtaLbl != null) {
				EtaLbl.Dispose ();
				EtaLbl = null;
			}
			if (EtaTitleLbl != null) {
				EtaTitleLbl.Dispose ();
				EtaTitleLbl = null;
			}
			if (PreviousETATxt != null) {
				PreviousETATxt.Dispose ();
				PreviousETATxt = null;
			}
			if (PreviousETAView != null) {
				PreviousETAView.Dispose ();
				PreviousETAView = null;
			}
			if (Scrollview != null) {
				Scrollview.Dispose ();
				Scrollview = null;
			}
			if (SetEtaBtn != null) {
				SetEtaBtn.Dispose ();
				SetEtaBtn = null;
			}
		}
	}
}
