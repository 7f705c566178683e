// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace ZalraVan
{
	partial class LoginDialogController
	{
		[Outlet]
		UIKit.UIButton AboutButton { get; set; }

		[Outlet]
		UIKit.UITextField PasswordTF { get; set; }

		[Outlet]
		UIKit.UITextField UsernameTF { get; set; }

		[Outlet]
		UIKit.UITextField VehicleTF { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (AboutButton != null) {
				AboutButton.Dispose ();
				AboutButton = null;
			}

			if (PasswordTF != null) {
				PasswordTF.Dispose ();
				PasswordTF = null;
			}

			if (UsernameTF != null) {
				UsernameTF.Dispose ();
				UsernameTF = null;
			}

			if (VehicleTF != null) {
				VehicleTF.Dispose ();
				VehicleTF = null;
			}
		}
	}
}
