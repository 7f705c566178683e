/*
 * Detail screen for one LocationWithDockets showing the address, the contact, a tappable phone
 * button, a map button and a table of the location's dockets. ViewDidLoad builds the phone and map
 * handlers around the location read at load time. ViewWillAppear fills the labels, rebinds the
 * docket table and attaches the handlers, and ViewWillDisappear detaches them. Removing dockets
 * from the table runs a callback set in SetDockets that updates the location, marks it unable to
 * complete when no dockets remain, and reports the removed dockets through DocketsRemoved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Foundation;
using UIKit;
using CoreGraphics;

using static ZalraVan.Utils;

using Mivoza.Runtime.iOS;

using au.com.pelreza.mobile.runsheetmanagement;
using Mivoza.Runtime.Logging;

using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;
using System.Net;

namespace ZalraVan.Views
{
	[Register ("LocationWithDocketsDetailsViewController")]
	public class LocationWithDocketsDetailsViewController : BaseViewController
	{
		private MapViewController mapViewController;

		public LocationWithDockets LocationWithDockets { get; set; }

		// Lock for list updates
		private object lockThis = new object();

		DocketTableDataSource docketTableDataSource;

		private EventHandler ContactPhoneLBLTouchDown;
		private EventHandler MapBTNTouchUpInside;


		public LocationWithDocketsDetailsViewController (LocationWithDockets locationWithDockets, Action<List<Docket>> docketsRemoved) 
			: base ("LocationWithDocketsDetailsViewController", null)
		{
			LocationWithDockets = locationWithDockets;
			DocketsRemoved = docketsRemoved;

			// Because the source is created here, SetDockets takes its else branch on first use
			// and replaces this run-number display name with "Dockets for" and the location name.
			docketTableDataSource = new DocketTableDataSource (LocationWithDockets.Dockets,
				LocationWithDockets.RunSheet.RunNumber, DocketTableDataSource.TABLE_TYPE.LOAD);
		}

		/// <summary>
		/// Optional callback that receives the list of removed dockets after the location has
		/// dropped them; when it is null, no one is notified.
		/// </summary>
		public Action<List<Docket>> DocketsRemoved { get; set; }

		public override void DidReceiveMemoryWarning ()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning ();
			// Release any cached data, images, etc that aren't in use.
		}

		#region View lifecycle
		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			// UpdateView runs before SetDockets, and both run on every appearance so changes made
			// elsewhere show when the user returns.
			UpdateView ();
			SetDockets ();

			// Paired with the removals in ViewWillDisappear so each handler is attached once per
			// appearance.
			ContactPhoneLBL.TouchDown += ContactPhoneLBLTouchDown;
			MapBTN.TouchUpInside += MapBTNTouchUpInside;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (ContactPhoneLBL != null) {
				ContactPhoneLBL.TouchDown -= ContactPhoneLBLTouchDown;
			}

			if (MapBTN != null) {
				MapBTN.TouchUpInside -= MapBTNTouchUpInside;
			}
		}
		#endregion

		#region Public Methods
		public void SetDockets ()
		{
			// The lock serialises rebinding of the table source and its removal callback across
			// callers.
			lock (lockThis) {
				// Before the view has loaded, the table outlet is null and nothing is bound.
				if (DocketsTable == null) {
					return;
				}

				DocketsTable.RowHeight = 90;

				// Only create a new datasource if it is null
				if (docketTableDataSource == null) {
					docketTableDataSource = new DocketTableDataSource (LocationWithDockets.Dockets, 
						"Dockets for " + LocationWithDockets.Location.Name, DocketTableDataSource.TABLE_TYPE.LOAD);
					DocketsTable.Source = docketTableDataSource;
				} else {
					// Rebinding the existing source and reloading picks up the location's current
					// docket list; because the constructor always creates a source, this is the
					// usual path.
					DocketsTable.Source = docketTableDataSource;
					docketTableDataSource.Dockets = LocationWithDockets.Dockets;
					docketTableDataSource.TableDisplayName = "Dockets for " + LocationWithDockets.Location.Name;

					DocketsTable.ReloadData ();
				}

				// Set the action to perform when rows are removed
				docketTableDataSource.BeforeDocketsRemoved = dockets => {

					// Set action date and set location status
					if (LocationWithDockets.Dockets.Count - dockets.Count <= 0) {

						// Reached when the dockets being removed cover all that remain: removing 3
						// of 3 gives 0 and enters here, while removing 1 of 3 leaves 2 and skips
						// it. The location is marked UNABLE_TO_COMPLETE before the alert is shown.
						RunStatusManager.UnableToComplete (LocationWithDockets, LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE, null, null, null, null);

						var alert = new UIAlertView {
							Title = "Removing Location",
							Message = "There are no more dockets for this location. This location will be removed from the run."
						};

						alert.AddButton ("Ok");

						// On Ok, the removal is applied and the app returns to the run sheet root,
						// because this location is leaving the run.
						alert.Clicked += (object sender, UIButtonEventArgs e) => {
							LocationWithDockets.Remove (dockets);
							AppDelegate.RunSheetNavigationController.PopToRootViewController (true);
						};

						alert.Show ();
					}

					// Runs immediately in every case, before any alert button is tapped, so
					// DocketsRemoved is called without waiting for the user.
					LocationWithDockets.Remove (dockets);

					if (DocketsRemoved != null) {
						DocketsRemoved (dockets);
					}
				};
			}
		}
		#endregion

		#region Private Methods
		private void UpdateView ()
		{
			Location location = LocationWithDockets.Location;
			// The title falls back to "Unknown" when the location or its name is missing; when
			// location is null, the labels keep whatever text they already had.
			if (location != null && location.Name != null) {
				this.Title = location.Name;
			} else {
				this.Title = "Unknown";
			}

			setFont (Address1LBL);
			setFont (Address2LBL);
			setFont (SuburbLBL);
			setFont (PostcodeLBL);
			setFont (StateLBL);
			setFont (ContactLBL);

			if (location == null) {
				return;
			}

			// A warehouse shows only its name in the first address line and blanks the other
			// address labels.
			if (location.IsWarehouse) {
				Address1LBL.Text = location.Name;
				Address2LBL.Text = "";
				SuburbLBL.Text = "";
				PostcodeLBL.Text = "";
				StateLBL.Text = "";
			} else {
				Address1LBL.Text = location.Address1;
				Address2LBL.Text = location.Address2;
				SuburbLBL.Text = location.Suburb;
				PostcodeLBL.Text = location.Postcode;
				StateLBL.Text = location.State;
			}
			ContactLBL.Text = location.Contact;
			// Only spaces are trimmed from each end; a null Phone throws inside the try, is logged
			// as a warning, and leaves the button title unchanged.
			char[] trimChars = { ' ' };
			try {
				ContactPhoneLBL.SetTitle (location.Phone.TrimEnd (trimChars).TrimStart (trimChars), UIControlState.Normal);
				ContactPhoneLBL.SetTitle (location.Phone.TrimEnd (trimChars).TrimStart (trimChars), UIControlState.Highlighted);
				ContactPhoneLBL.SetTitle (location.Phone.TrimEnd (trimChars).TrimStart (trimChars), UIControlState.Selected);
			} catch (Exception e) {
				Log.LogWarn ("Can't trim contact phone number " + e.Message);
			}
		}

		private void setFont (UILabel label)
		{
			label.Font = UIFont.FromName ("Helvetica", 14f);
		}
		#endregion

		#region Lifecycle

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// layout under navigation bar on iOS 7
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				EdgesForExtendedLayout = UIRectEdge.None;
			}

			// Captured by the handlers below, so they keep using the location present at load
			// time.
			var location = LocationWithDockets.Location;


			// Fixed content sizes: the scroll view covers 750 points of height at a 320-point
			// width.
			ScrollView.ContentSize = new CGSize (320, 750);
			DocketsTable.ContentSize = new CGSize (320, 400);

			ContactPhoneLBLTouchDown = (sender, e) => {
				// No alert appears for an empty or blank number. Inner spaces are removed for the
				// tel: URL, and the alert's button 1 is OK because Cancel is button 0.
				if (!String.IsNullOrWhiteSpace (location.Phone)) {
					var phoneNo = location.Phone.Replace (" ", "");
					var alert = new UIAlertView ("Confirm Phone Call", "Would you like to call " + phoneNo + "?", null, "Cancel", new string [] { "OK" });
					alert.Clicked += (sender2, e2) => {
						if (e2.ButtonIndex == 1) {
							var url = new NSUrl ("tel:" + phoneNo);
							if (UIApplication.SharedApplication.OpenUrl (url) == false) {
								new UIAlertView ("Not Supported", "Scheme 'tel:' is not supported on this device", null, "Ok", null).Show ();
							}
						}
					};
					alert.Show ();
				}
			};

			// Template rendering makes the map icon follow the view's tint colour.
			var buttonImage = MapBTN.CurrentImage.ImageWithRenderingMode (UIImageRenderingMode.AlwaysTemplate); 
			MapBTN.SetImage (buttonImage, UIControlState.Normal);
			MapBTN.TintColor = View.TintColor;

			MapBTNTouchUpInside = (sender, e) => {
				string s = null;
				// Address2 is included only when it is non-empty, which avoids a double space in
				// the query.
				if ((location.Address2 != null) && (location.Address2.Length > 0)) {
					s = location.Address1 + " " + location.Address2 + " " + location.Suburb + " " + location.Postcode;
				} else {
					s = location.Address1 + " " + location.Suburb + " " + location.Postcode;
				}

				// Spaces become '+' before UrlEncode, which then encodes each '+' as %2B, so "A B"
				// is sent as "A%2BB".
				s = s.Replace (" ", "+");

				var url = new NSUrl (String.Format ("http://maps.apple.com/?q={0}", WebUtility.UrlEncode (s)));
				// OpenUrl returning false means no app accepted the URL, so the user is told to
				// install a map app.
				if (UIApplication.SharedApplication.OpenUrl (url) == false) {
					new UIAlertView ("Not Supported", "Ensure there is a map app installed on this device.", null, "Ok", null).Show ();
				}
			};

		}
		#endregion

		#region Outlets
		[Outlet]
		private UILabel Address1LBL { get; set; }

		[Outlet]
		private UILabel Address2LBL { get; set; }

		[Outlet]
		private UILabel ContactLBL { get; set; }

		[Outlet]
		private UIButton ContactPhoneLBL { get; set; }

		[Outlet]
		private UITableView DocketsTable { get; set; }

		[Outlet]
		private UIButton MapBTN { get; set; }

		[Outlet]
		private UILabel PostcodeLBL { get; set; }

		[Outlet]
		private UIScrollView ScrollView { get; set; }

		[Outlet]
		private UILabel StateLBL { get; set; }

		[Outlet]
		private UILabel SuburbLBL { get; set; }

		/// <summary>
		/// Disposes and nulls each outlet; the null checks in ViewWillDisappear then skip the
		/// cleared ones.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (Address1LBL != null) {
				Address1LBL.Dispose ();
				Address1LBL = null;
			}

			if (Address2LBL != null) {
				Address2LBL.Dispose ();
				Address2LBL = null;
			}

			if (ContactLBL != null) {
				ContactLBL.Dispose ();
				ContactLBL = null;
			}

			if (ContactPhoneLBL != null) {
				ContactPhoneLBL.Dispose ();
				ContactPhoneLBL = null;
			}

			if (DocketsTable != null) {
				DocketsTable.Dispose ();
				DocketsTable = null;
			}

			if (MapBTN != null) {
				MapBTN.Dispose ();
				MapBTN = null;
			}

			if (PostcodeLBL != null) {
				PostcodeLBL.Dispose ();
				PostcodeLBL = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}

			if (StateLBL != null) {
				StateLBL.Dispose ();
				StateLBL = null;
			}

			if (SuburbLBL != null) {
				SuburbLBL.Dispose ();
				SuburbLBL = null;
			}
		}
		#endregion
	}
}
