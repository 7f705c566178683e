/*
 * Builds a fixed-layout form in ViewDidLoad and exposes its results to the controller that pushes
 * it. ReceiverName and Signature read straight from the controls, and Photos collects file paths
 * from the camera or the photo picker. Done is made in the constructor so it exists before the
 * view loads. Whether the location is home picks the settings used: customer ones at home, store
 * ones elsewhere. These settings set the photo limits and whether Choose Photo shows.
 * ViewWillAppear uses controls that ViewDidLoad creates, so it relies on that order.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using UIKit;
using Xamarin.Controls;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;

namespace ZalraVan.Views
{
	/// <summary>
	/// Proof of delivery at a location: the receiver's name, signature and photos. The controller that pushes it
	/// handles Done and adds them to the dockets as PODs.
	/// </summary>
	public class ProofOfDeliveryViewController : BaseViewController
	{
		SignaturePadView signatureView;
		UITextField NameTF { get; set; }
		UILabel PhotosLBL { get; set; }
		UIButton TakePhotoBTN { get; set; }
		UIButton ChoosePhotoBTN { get; set; }

		public UIBarButtonItem Done { get; private set; }

		public LocationWithDockets Location { get; set; }

		public List<Base64Image> Photos { get; private set; }

		/// <summary>
		/// Null until the view has loaded, since the field is made in ViewDidLoad.
		/// </summary>
		public string ReceiverName {
			get { return NameTF != null ? NameTF.Text : null; }
		}

		/// <summary>
		/// Null before the view loads and while the pad is blank, so an untouched pad never yields
		/// an empty image.
		/// </summary>
		public UIImage Signature {
			get { return signatureView == null || signatureView.IsBlank ? null : signatureView.GetImage (); }
		}

		public ProofOfDeliveryViewController (LocationWithDockets location)
		{
			Location = location;
			Photos = new List<Base64Image> ();
			Title = "Proof of Delivery";
			Done = new UIBarButtonItem ();
			Done.Title = "Done";
			Done.Style = UIBarButtonItemStyle.Done;
		}

		bool AtHome {
			get { return Location.Location.IsHome (); }
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			View.BackgroundColor = UIColor.White;
			var width = View.Frame.Width;

			View.Add (new UILabel (new CGRect (10, 10, width - 20, 20)) { Text = "Received by" });
			NameTF = new UITextField (new CGRect (10, 35, width - 20, 30)) {
				Placeholder = "Receiver's name",
				AutocapitalizationType = UITextAutocapitalizationType.Words,
				ReturnKeyType = UIReturnKeyType.Done
			};
			NameTF.ShouldReturn = textField => textField.ResignFirstResponder ();
			View.Add (NameTF);

			View.Add (new UILabel (new CGRect (10, 75, width - 100, 20)) { Text = "Signature" });
			var clearBTN = new UIButton (UIButtonType.RoundedRect) { Frame = new CGRect (width - 90, 70, 80, 30) };
			clearBTN.SetTitle ("Clear", UIControlState.Normal);
			clearBTN.TouchUpInside += (sender, e) => signatureView.Clear ();
			View.Add (clearBTN);
			signatureView = new SignaturePadView (new CGRect (10, 100, width - 20, 180));
			signatureView.BackgroundColor = UIColor.FromRGB (225, 225, 225);
			View.Add (signatureView);

			PhotosLBL = new UILabel (new CGRect (10, 290, width - 20, 20));
			View.Add (PhotosLBL);
			// The two buttons split the width with 10-point margins and a 10-point gap. At width
			// 320 each is 145 wide: Take starts at x 10 and Choose at x 165, ending at 310.
			TakePhotoBTN = new UIButton (UIButtonType.RoundedRect) { Frame = new CGRect (10, 315, (width - 30) / 2, 40) };
			TakePhotoBTN.SetTitle ("Take Photo", UIControlState.Normal);
			// The photo call is awaited before AddPhoto runs. AddPhoto drops a null or empty path,
			// so a result with no path adds nothing.
			TakePhotoBTN.TouchUpInside += async (sender, e) => AddPhoto (await Utils.TakePhotoReturnFilePath (AppDelegate.runSheetViewController.RunSheet));
			View.Add (TakePhotoBTN);
			ChoosePhotoBTN = new UIButton (UIButtonType.RoundedRect) { Frame = new CGRect (20 + (width - 30) / 2, 315, (width - 30) / 2, 40) };
			ChoosePhotoBTN.SetTitle ("Choose Photo", UIControlState.Normal);
			ChoosePhotoBTN.TouchUpInside += async (sender, e) => AddPhoto (await Utils.PickPhotoReturnFilePath (AppDelegate.runSheetViewController.RunSheet));
			View.Add (ChoosePhotoBTN);

			NavigationItem.RightBarButtonItem = Done;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			Title = "Proof of Delivery @" + Location.Location.Name;
			// Choose Photo is shown only when the home or store picking setting allows it.
			ChoosePhotoBTN.Hidden = !(AtHome ? Settings.IOS.Settings.EnableCustomerPODPickingImages : Settings.IOS.Settings.EnableStorePODPickingImages);
			ShowPhotoCount ();
		}

		int MaximumPhotos {
			get { return AtHome ? Settings.IOS.Settings.MaximumCustomerPODPhotos : Settings.IOS.Settings.MaximumStorePODPhotos; }
		}

		void AddPhoto (string path)
		{
			if (string.IsNullOrEmpty (path))
				return;
			Photos.Add (new Base64Image { FilePath = path });
			ShowPhotoCount ();
		}

		void ShowPhotoCount ()
		{
			// The minimum is only displayed; nothing in this class enforces it.
			var minimum = AtHome ? Settings.IOS.Settings.MinimumCustomerPODPhotos : Settings.IOS.Settings.MinimumStorePODPhotos;
			PhotosLBL.Text = string.Format ("Photos: {0} (minimum {1}, maximum {2})", Photos.Count, minimum, MaximumPhotos);
			// Both buttons are disabled once the count reaches the maximum. With a maximum of 3,
			// the third photo makes 3 < 3 false.
			TakePhotoBTN.Enabled = ChoosePhotoBTN.Enabled = Photos.Count < MaximumPhotos;
		}
	}
}
