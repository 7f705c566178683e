// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
using System.Linq;
using UIKit;
using MessageBar;
using ZalraVan.Mono.Views.Components;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	partial class PickupItemsEditorViewController
	{
		[Outlet]
		UIKit.UITextField BarCodeTF { get; set; }

		[Outlet]
		UIKit.UIButton DeliverToBTN { get; set; }

		[Outlet]
		UIKit.UITextField DescriptionTF { get; set; }

		[Outlet]
		UIKit.UITextField DocketNoTF { get; set; }

		[Outlet]
		UIKit.UIButton FinalDestinationBTN { get; set; }

		[Outlet]
		UIKit.UITextField FinalDestinationTF { get; set; }

		[Outlet]
		UIKit.UITextField ToDestinationTF { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (BarCodeTF != null) {
				BarCodeTF.Dispose ();
				BarCodeTF = null;
			}

			if (DeliverToBTN != null) {
				DeliverToBTN.Dispose ();
				DeliverToBTN = null;
			}

			if (DescriptionTF != null) {
				DescriptionTF.Dispose ();
				DescriptionTF = null;
			}

			if (DocketNoTF != null) {
				DocketNoTF.Dispose ();
				DocketNoTF = null;
			}

			if (FinalDestinationBTN != null) {
				FinalDestinationBTN.Dispose ();
				FinalDestinationBTN = null;
			}

			if (FinalDestinationTF != null) {
				FinalDestinationTF.Dispose ();
				FinalDestinationTF = null;
			}

			if (ToDestinationTF != null) {
				ToDestinationTF.Dispose ();
				ToDestinationTF = null;
			}
		}
	}
}
