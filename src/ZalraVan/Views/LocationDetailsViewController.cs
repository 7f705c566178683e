/*
 * Shows one run-sheet stop with its address, contact phone, a map pin and any docket notes, and
 * offers buttons to call, open directions, send an SMS ETA, and arrive. The constructor sets the
 * stop. ViewDidLoad builds the button handlers once and stores them in fields. ViewWillAppear
 * fills the screen through UpdateView and attaches those handlers, and ViewWillDisappear detaches
 * them, so the handlers do not pile up across appearances. The Arrive button runs
 * arriveAtLocation, which checks warehouse and in-transit state before it advances the workflow
 * and pushes the next screen. LocationAnnotation holds the fixed coordinate, title and subtitle
 * for the map pin.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Settings.IOS;
using CoreGraphics;
using CoreLocation;
using Foundation;
using MapKit;
using MessageUI;
using UIKit;
using System.Text.RegularExpressions;

using Mivoza.Runtime.Logging;

using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	[Register ("LocationDetailsViewController")]
	public class LocationDetailsViewController : BaseViewController
	{
		/// <summary>
		/// Backing field for LocationWithDockets; the property setter also keeps Location in step
		/// with it.
		/// </summary>
		LocationWithDockets locationWithDockets;
		public List<LocationWithDockets> RunsheetLocations;
		MapViewController mapViewController;
		/// <summary>
		/// Each handler lives in a field so that ViewWillDisappear can remove the same delegate
		/// instance that ViewWillAppear added; a fresh lambda would not match and would not be
		/// removed.
		/// </summary>
		EventHandler ContactNoBTNTouchDown;
		EventHandler MapDirectionBTNTouchUpInside;
		EventHandler SmsEtaBTNTouchUpInside;
		EventHandler SegmentedButtonsValueChanged;

		/// <summary>
		/// These values must match the segment order of MapNotesButtons, because the value-changed
		/// handler and UpdateView compare them against SelectedSegment.
		/// </summary>
		enum SEGMENT_INDEX_VIEW
		{
			MAP = 0,
			NOTES = 1
		}

		/// <summary>
		/// The setter copies Location from the wrapper, so a null value throws before Location is
		/// touched.
		/// </summary>
		public LocationWithDockets LocationWithDockets {
			get { return locationWithDockets; }
			set {
				locationWithDockets = value;
				Location = locationWithDockets.Location;
			}
		}

		/// <summary>
		/// Set separately from LocationWithDockets, so assigning it directly can make the two
		/// disagree.
		/// </summary>
		public Location Location { get; set; }

		public LocationDetailsViewController (LocationWithDockets locationWithDockets, List<LocationWithDockets> runsheetLocations)
			: base ("LocationDetailsViewController", null)
		{
			LocationWithDockets = locationWithDockets;
			RunsheetLocations = runsheetLocations;
			Location = locationWithDockets.Location;
			// UpdateView later replaces this with Location.Name, and ViewWillAppear sets the slide
			// menu title to this same text.
			Title = "Directions to " + locationWithDockets.Location.Name;
		}

		public LocationDetailsViewController () : base ("LocationDetailsViewController", null)
		{
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

		/// <summary>
		/// There are three paths: a warehouse asks for confirmation; a load already in transit at
		/// another site is refused; any other stop is marked arrived and the arrive screen is
		/// pushed.
		/// </summary>
		void arriveAtLocation ()
		{
			// The warehouse path does not call RunStatusManager.ArriveLocation. If the stop has no
			// delivery dockets, it stays on this screen after confirming.
			if(LocationWithDockets.Location.IsWarehouse)
			{
				UIAlertView alert = new UIAlertView()
				{
					Title = "Arrive at Warehouse",
					Message = "Are you sure you have returned to the warehouse?"
				};
				alert.AddButton("Yes");
				alert.AddButton("No");

				alert.Clicked += (object sender, UIButtonEventArgs e) =>
				{
					// "Yes" was added first, so it is index 0. "No" (index 1) does nothing.
					if(e.ButtonIndex==0)
					{
						AppDelegate.WorkFlow.MoveNext(Command.ArrivingAtLocation);
						ApplicationStateManager.SetLocation(LocationWithDockets.Location);
						if(LocationWithDockets.DeliveryDockets.Count > 0)
						{
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnloadLocationItemsViewController(LocationWithDockets), true);
						}
					}
				};

				alert.Show();
				return;
			}

			// A null CurrentLocationSiteCode means no stop has been recorded yet, so arrival goes
			// ahead. Arriving again at the same site code is also allowed.
			if(ApplicationStateManager.CurrentStatus == ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD && 
				ApplicationStateManager.Current.CurrentLocationSiteCode != null && ApplicationStateManager.Current.CurrentLocationSiteCode != LocationWithDockets.Location.SiteCode)
			{
				UIAlertView alert = new UIAlertView()
				{
					Title = "Cannot Arrive",
					Message = "You have already arrived at another location."
				};
				alert.AddButton("OK");
				alert.Show();
				return;
			}

			try
			{
				// Only a pending stop is marked arrived. A stop that has already arrived skips
				// this call but still reaches the arrive screen.
				if(LocationWithDockets.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.PENDING))
				{
					RunStatusManager.ArriveLocation(LocationWithDockets);
				}
				
				// Starts execution only when not already transporting, so the workflow is not
				// moved twice on repeat arrivals.
				if(AppDelegate.WorkFlow.CurrentState != ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD)
				{
					AppDelegate.WorkFlow.MoveNext(Command.DriverStartExecution);
				}
				
				ApplicationStateManager.SetLocation(LocationWithDockets.Location);
				AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetArriveLocationWithDocketsController(LocationWithDockets, RunsheetLocations) ,true);
			}
			catch(Exception ex)
			{
				// Steps that finished before the exception, such as the status change, are not
				// undone here.
				Log.LogErrorStr("Error arriving at location", ex);
				UIAlertView alert = new UIAlertView()
				{
					Title = "Problem trying to arrive",
					Message = "Please try again later."
				};
				alert.AddButton("OK");
				alert.Show();
			}
		}

		void setFont(UILabel label) 
		{
			label.Font = UIFont.FromName("Helvetica", 14);
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
            // Reads the backing field directly, so it throws if the parameterless constructor was
            // used and no location was set.
            this.SlideMenuController().Title = "Directions to " + locationWithDockets.Location.Name;
			UpdateView();

			// These delegates come from ViewDidLoad, which runs before the first ViewWillAppear.
			ContactNoBTN.TouchDown += ContactNoBTNTouchDown;
			MapDirectionBTN.TouchUpInside += MapDirectionBTNTouchUpInside;
			MapNotesButtons.ValueChanged += SegmentedButtonsValueChanged;
			SmsEtaBtn.TouchUpInside += SmsEtaBTNTouchUpInside;
		}

        public override void ViewWillDisappear(bool animated)
        {
			// Outlets may already be null after ReleaseDesignerOutlets, so each is checked before
			// detaching.
			base.ViewWillDisappear(animated);

			if (ContactNoBTN != null)
				ContactNoBTN.TouchDown -= ContactNoBTNTouchDown;

			if (MapDirectionBTN != null)
				MapDirectionBTN.TouchUpInside -= MapDirectionBTNTouchUpInside;

			if (MapNotesButtons != null)
				MapNotesButtons.ValueChanged -= SegmentedButtonsValueChanged;

			if (SmsEtaBtn != null)
				SmsEtaBtn.TouchUpInside -= SmsEtaBTNTouchUpInside;
        }

		/// <summary>
		/// Fills the labels, phone button, map pin and notes from Location. The segmented control
		/// and SMS button are shown or hidden according to the stop type, the phone number and
		/// whether notes exist.
		/// </summary>
		void UpdateView()
		{
			Title = Location.Name;
			setFont (Address1LBL);
			setFont (Address2LBL);
			setFont (SuburbLBL);
			setFont (PostCodeLBL);
			setFont (ContactNameLBL);

			// Falls back to the name and site code when the stop is a warehouse or all four
			// address parts are empty; for example, name "Depot" and site "D1" give "Depot(D1)",
			// with no space before the parenthesis.
			if(Location.IsWarehouse || (string.IsNullOrEmpty(Location.Address1) && string.IsNullOrEmpty(Location.Address2) && string.IsNullOrEmpty(Location.Suburb) && string.IsNullOrEmpty(Location.Postcode)))
			{
				Address1LBL.Text = Location.Name + "(" + Location.SiteCode + ")";
				Address2LBL.Text = "";
				SuburbLBL.Text = "";
				PostCodeLBL.Text= "";
			}
			else
			{
				Address1LBL.Text = Location.Address1;
				Address2LBL.Text = Location.Address2;
				SuburbLBL.Text = Location.Suburb;
				PostCodeLBL.Text= Location.Postcode;
			}
			
			ContactNameLBL.Text	= Location.Contact;
			
			// Only spaces are trimmed; tabs and other whitespace stay in the title.
			var trimChars = new char[1];
			trimChars[0] = ' ';
			var phone = Location.Phone != null ? Location.Phone.TrimEnd(trimChars).TrimStart(trimChars) : string.Empty; 

			// The same title is set for all three states so the text does not change while the
			// button is pressed.
			ContactNoBTN.SetTitle(phone, UIControlState.Normal);
			ContactNoBTN.SetTitle(phone, UIControlState.Selected);
			ContactNoBTN.SetTitle(phone, UIControlState.Highlighted);

			MapView.ShowsUserLocation = true;
			// The map is set up inside the GeoCode callback, so the pin appears only once
			// coordinates are available. Each call of UpdateView adds another annotation.
			LocationWithDockets.GeoCode (() => {
				var latitude = LocationWithDockets.Latitude;
				var longitude = LocationWithDockets.Longitude;

				var position = new CLLocationCoordinate2D (latitude,longitude);
				var subtitle = string.Empty;
                // Address2 is left out when it is null or empty, which avoids a double space in
                // the subtitle.
                if (Location.Address2 != null && Location.Address2.Length > 0) {
                    subtitle = Location.Address1 + " " + Location.Address2 + " " + Location.Suburb + " " + Location.Postcode;
                } else {
                    subtitle = Location.Address1 + " " + Location.Suburb + " " + Location.Postcode;
                }
				// A span of 0.025 degrees in latitude and longitude gives a street-level view
				// around the pin.
				var span = new MKCoordinateSpan (0.025,0.025);
				var region = new MKCoordinateRegion(position, span);
				MapView.SetCenterCoordinate(position, true);
				MapView.SetRegion(region, true);
				var pointAnnotation = new LocationAnnotation(position, Location.Name, subtitle);
				MapView.AddAnnotation(pointAnnotation);
			});

			// For a store, notes and SMS are never offered: the segmented control is hidden, the
			// map is shown without animation, and the method returns early.
			if (LocationWithDockets.Location.IsStore)
			{
				MapNotesButtons.Hidden = true;
				showMapView(false);
				 
				SmsEtaBtn.Hidden = true;		 
				return;
			}
			
			// The SMS button shows only when the phone matches the mobile-number pattern from
			// Settings; a matching landline pattern would still hide it.
			if(string.IsNullOrEmpty(LocationWithDockets.Location.Phone) || !Regex.IsMatch(LocationWithDockets.Location.Phone, Settings.IOS.Settings.MobileNumberRegex))
			{
				SmsEtaBtn.Hidden = true;
				
			}

			Docket docketWithNote = null;

			// The first delivery docket with non-blank notes wins. Pickup dockets are checked only
			// when no delivery docket has notes, and only one docket's notes are shown.
			if(LocationWithDockets.DeliveryDockets.Exists((Docket d) => !String.IsNullOrWhiteSpace(d.NotesString())))
				docketWithNote = LocationWithDockets.DeliveryDockets.Find((Docket d) => !String.IsNullOrWhiteSpace(d.NotesString()));
			else if(LocationWithDockets.PickupDockets.Exists((Docket d) => !String.IsNullOrWhiteSpace(d.NotesString())))
				docketWithNote = LocationWithDockets.PickupDockets.Find((Docket d) => !String.IsNullOrWhiteSpace(d.NotesString()));

			// When notes exist, the notes view opens first, and the segment is set to match so the
			// control and the visible view agree.
			if(docketWithNote != null)
			{
				MapNotesButtons.Hidden = false;
				NotesTF.Selectable = true;
				NotesTF.DataDetectorTypes = UIDataDetectorType.PhoneNumber;
				NotesTF.Text = docketWithNote.NotesString();
				showNotesView();
				MapNotesButtons.SelectedSegment = (int)SEGMENT_INDEX_VIEW.NOTES;
				return;
			}

			MapNotesButtons.Hidden = true;
			showMapView(false);
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			// From iOS 7 on, this keeps content from extending under the navigation bar.
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			// A fixed scroll area of 325 by 750 points, independent of the device size.
			ScrollView.ContentSize = new CGSize (325, 750);
			
			ContactNoBTNTouchDown = (object sender, EventArgs e) => 
			{
				if (!string.IsNullOrWhiteSpace(Location.Phone))
				{
					// Spaces are stripped to form the tel: URL; for example, "12 34" becomes
					// "1234".
					string phoneNo = Location.Phone.Replace (" ", "");
					UIAlertView alert = new UIAlertView ("Confirm Phone Call", "Would you like to call " + phoneNo + "?", null, "Cancel", new[] { "OK" });

					alert.Clicked += (object sender2, UIButtonEventArgs e2) => 
					{
						// Cancel is the cancel button at index 0, so OK is index 1.
						if (e2.ButtonIndex == 1) 
						{
							var url = new NSUrl ("tel:" + phoneNo);
							
							// OpenUrl returns false when no app handles tel:, which triggers the
							// "Not Supported" alert.
							if (!UIApplication.SharedApplication.OpenUrl (url)) 
							{
								var av = new UIAlertView ("Not Supported", "Scheme 'tel:' is not supported on this device", null, "Ok", null);
								av.Show ();
							}
						}
					};

					alert.Show ();
				}
			};

			// Template rendering makes the image take TintColor instead of its own colours.
			UIImage origImage = MapDirectionBTN.CurrentImage;
			UIImage modifiedImage = origImage.ImageWithRenderingMode(UIImageRenderingMode.AlwaysTemplate);
			MapDirectionBTN.SetImage(modifiedImage, UIControlState.Normal);
			MapDirectionBTN.TintColor = View.TintColor;
			
			MapDirectionBTNTouchUpInside = (object sender, EventArgs e) =>
			{
				String address = string.Empty;
                if (Location.Address2 != null && Location.Address2.Length > 0) {
                    address = Location.Address1 + " " + Location.Address2 + " " + Location.Suburb + " " + Location.Postcode;
                } else {
                    address = Location.Address1 + " " + Location.Suburb + " " + Location.Postcode;
                }
				// After spaces become '+', UrlEncode turns each '+' into "%2B"; for example, "1
				// Main St" becomes "1+Main+St" and then "1%2BMain%2BSt".
				address = address.Replace(" ", "+");
				var url = new NSUrl(string.Format (@"http://maps.apple.com/?q={0}", WebUtility.UrlEncode (address)));
			
				if (!UIApplication.SharedApplication.OpenUrl (url)) 
				{
					var av = new UIAlertView ("Not Supported", "Ensure there is a map app installed on this device.", null, "Ok", null);
					av.Show ();
				}
			};
			
			SmsEtaBTNTouchUpInside = (object sender, EventArgs e) =>
			{
				// Uses the backing field, which holds the same object as LocationWithDockets.
				NextCustomerSmsViewController viewController = new NextCustomerSmsViewController(locationWithDockets);
				AppDelegate.RunSheetNavigationController.PushViewController(viewController, true);
			};
			
			CreateCurveAndShadow (CurvedView);
			
			UIBarButtonItem arriveBTN = new UIBarButtonItem ("Arrive", UIBarButtonItemStyle.Done,
				(s, e) => {
					arriveAtLocation();
				});
			
			this.NavigationItem.RightBarButtonItem = arriveBTN;

			SegmentedButtonsValueChanged = (object sender, EventArgs e) => 
			{
				// Any segment index other than MAP or NOTES is ignored.
				switch(MapNotesButtons.SelectedSegment)
				{
				case (int)SEGMENT_INDEX_VIEW.MAP:
					showMapView(true);
					break;
					
				case (int)SEGMENT_INDEX_VIEW.NOTES:
					showNotesView();
					break;
				}
			};
		}

		/// <summary>
		/// With animate set, CurvedView is first placed just past the right edge, then slides back
		/// to the view's X over 0.5 seconds. Hidden flags set inside the animation block are not
		/// animated and take effect at once.
		/// </summary>
		void showMapView(bool animate)
		{
			if(animate)
			{
				CurvedView.Frame = new CGRect(View.Frame.Width, CurvedView.Frame.Y, CurvedView.Frame.Width, CurvedView.Frame.Height);
				UIView.Animate (0.5, () => 
				{
					CurvedView.Hidden = false;
					CurvedView.Frame = new CGRect(View.Frame.X, CurvedView.Frame.Y, CurvedView.Frame.Width, CurvedView.Frame.Height);
					NotesView.Hidden = true;
				});
			}
			else
			{
				CurvedView.Hidden = false;
				CurvedView.Frame = new CGRect(View.Frame.X, CurvedView.Frame.Y, CurvedView.Frame.Width, CurvedView.Frame.Height);
				NotesView.Hidden = true;
			}

			
		}

		void showNotesView()
		{
			// Always animated: the notes view starts just past the right edge and slides in over
			// 0.5 seconds while the map card is hidden.
			NotesView.Frame = new CGRect(View.Frame.Width, NotesView.Frame.Y, NotesView.Frame.Width, NotesView.Frame.Height);
			UIView.Animate (0.5, () => 
			{
				NotesView.Hidden = false;
				NotesView.Frame = new CGRect(View.Frame.X, NotesView.Frame.Y, NotesView.Frame.Width, NotesView.Frame.Height);
				CurvedView.Hidden = true;
			});
		}

		void CreateCurveAndShadow(UIView CurvedView)
		{
			//View Curving and Shadow
			CurvedView.Layer.MasksToBounds = false;
			CurvedView.Layer.CornerRadius = 10;
			CurvedView.Layer.ShadowColor = UIColor.DarkGray.CGColor;
			CurvedView.Layer.ShadowOpacity = 1.0f;
			CurvedView.Layer.ShadowRadius = 6f;
			CurvedView.Layer.ShadowOffset = new CGSize (0f, 3f);
		}

		[Outlet]
		UILabel Address1LBL { get; set; }

		[Outlet]
		UILabel Address2LBL { get; set; }

		[Outlet]
		UILabel ContactNameLBL { get; set; }

		[Outlet]
		UIButton ContactNoBTN { get; set; }

		[Outlet]
		UIView CurvedView { get; set; }

		[Outlet]
		UIButton MapDirectionBTN { get; set; }

		[Outlet]
		UISegmentedControl MapNotesButtons { get; set; }

		[Outlet]
		MKMapView MapView { get; set; }

		[Outlet]
		UITextView NotesTF { get; set; }

		[Outlet]
		UIView NotesView { get; set; }

		[Outlet]
		UILabel PostCodeLBL { get; set; }

		[Outlet]
		UIScrollView ScrollView { get; set; }

		[Outlet]
		UIButton SmsEtaBtn { get; set; }

		[Outlet]
		UILabel StateLBL { get; set; }

		[Outlet]
		UILabel SuburbLBL { get; set; }

		/// <summary>
		/// Disposes each outlet and sets it to null, after which the null checks in
		/// ViewWillDisappear skip detaching.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (Address1LBL != null) {
				Address1LBL.Dispose ();
				Address1LBL = null;
			}

			if (Address2LBL != null) {
				Address2LBL.Dispose ();
				Address2LBL = null;
			}

			if (ContactNameLBL != null) {
				ContactNameLBL.Dispose ();
				ContactNameLBL = null;
			}

			if (ContactNoBTN != null) {
				ContactNoBTN.Dispose ();
				ContactNoBTN = null;
			}

			if (CurvedView != null) {
				CurvedView.Dispose ();
				CurvedView = null;
			}

			if (MapDirectionBTN != null) {
				MapDirectionBTN.Dispose ();
				MapDirectionBTN = null;
			}

			if (MapNotesButtons != null) {
				MapNotesButtons.Dispose ();
				MapNotesButtons = null;
			}

			if (MapView != null) {
				MapView.Dispose ();
				MapView = null;
			}

			if (NotesTF != null) {
				NotesTF.Dispose ();
				NotesTF = null;
			}

			if (NotesView != null) {
				NotesView.Dispose ();
				NotesView = null;
			}

			if (PostCodeLBL != null) {
				PostCodeLBL.Dispose ();
				PostCodeLBL = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}

			if (SmsEtaBtn != null) {
				SmsEtaBtn.Dispose ();
				SmsEtaBtn = null;
			}

			if (SuburbLBL != null) {
				SuburbLBL.Dispose ();
				SuburbLBL = null;
			}
		}
	}

	/// <summary>
	/// Map pin whose coordinate, title and subtitle are fixed at construction and returned by
	/// read-only overrides of the base properties.
	/// </summary>
	public class LocationAnnotation : MKPointAnnotation
	{
		private CLLocationCoordinate2D _coordinate;
		private String _title;
		private String _subtitle;

		public override CLLocationCoordinate2D Coordinate  
		{
			get 
			{
				return _coordinate;
			}
		}

		public override string Title 
		{
			get 
			{
				return _title;
			}
		}

		public override String Subtitle 
		{
			get 
			{
				return _subtitle;
			}
		}
	
		public LocationAnnotation (CLLocationCoordinate2D coord, String t, String s)  
		{
			_coordinate = coord;
			_title = t;
			_subtitle = s;
		}
	}
}
