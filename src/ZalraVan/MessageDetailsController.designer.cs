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
	partial class MessageDetailsController
	{
		[Outlet]
		UIKit.UILabel MessageDate { get; set; }

		[Outlet]
		UIKit.UILabel MessageSubject { get; set; }

		[Outlet]
		UIKit.UITextView MessageBody { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (MessageDate != null) {
				MessageDate.Dispose ();
				MessageDate = null;
			}

			if (MessageSubject != null) {
				MessageSubject.Dispose ();
				MessageSubject = null;
			}

			if (MessageBody != null) {
				MessageBody.Dispose ();
				MessageBody = null;
			}
		}
	}
}
