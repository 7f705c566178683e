// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
using UIKit;

namespace ZalraVan.Views {
	[Register ("ConfirmPaymentViewController")]
	partial class ConfirmPaymentViewController {
		[Outlet]
		UIKit.UIButton AddPaymentButton { get; set; }

		[Outlet]
		ZalraVan.Views.Components.PlaceholderTextView CommentsTV { get; set; }

		[Outlet]
		UIKit.UILabel ContactLBL { get; set; }

		[Outlet]
		UIKit.UITableView DocketTable { get; set; }

		[Outlet]
		UIKit.UIPickerView PaidInStoreLocation { get; set; }

		[Outlet]
		UIKit.UITextField PaidInStoreName { get; set; }

		[Outlet]
		UIKit.UIView PaidInStoreView { get; set; }

		[Outlet]
		UIKit.UITableView PaymentsTable { get; set; }

		[Outlet]
		UIKit.UIView PayNowView { get; set; }

		[Outlet]
		UIKit.UIView PayView { get; set; }

		[Outlet]
		UIKit.UITextField ReceiptNumberTF { get; set; }

		[Outlet]
		UIKit.UIScrollView ScrollView { get; set; }

		[Outlet]
		UIKit.UISegmentedControl SegmentedButtons { get; set; }

		[Outlet]
		UIKit.UISegmentedControl StoreOrWarehouseButtons { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (AddPaymentButton != null) {
				AddPaymentButton.Dispose ();
				AddPaymentButton = null;
			}

			if (CommentsTV != null) {
				CommentsTV.Dispose ();
				CommentsTV = null;
			}

			if (ContactLBL != null) {
				ContactLBL.Dispose ();
				ContactLBL = null;
			}

			if (DocketTable != null) {
				DocketTable.Dispose ();
				DocketTable = null;
			}

			if (PaidInStoreLocation != null) {
				PaidInStoreLocation.Dispose ();
				PaidInStoreLocation = null;
			}

			if (PaidInStoreName != null) {
				PaidInStoreName.Dispose ();
				PaidInStoreName = null;
			}

			if (PaidInStoreView != null) {
				PaidInStoreView.Dispose ();
				PaidInStoreView = null;
			}

			if (PaymentsTable != null) {
				PaymentsTable.Dispose ();
				PaymentsTable = null;
			}

			if (PayNowView != null) {
				PayNowView.Dispose ();
				PayNowView = null;
			}

			if (ReceiptNumberTF != null) {
				ReceiptNumberTF.Dispose ();
				ReceiptNumberTF = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}

			if (SegmentedButtons != null) {
				SegmentedButtons.Dispose ();
				SegmentedButtons = null;
			}

			if (StoreOrWarehouseButtons != null) {
				StoreOrWarehouseButtons.Dispose ();
				StoreOrWarehouseButtons = null;
			}

			if (PayView != null) {
				PayView.Dispose ();
				PayView = null;
			}
		}
	}
}
