/*
 * Lets the user pick a delivery window start and end time for one LocationWithDockets, writing
 * each choice straight back to that object. ViewDidLoad builds two buttons and two time-only
 * ActionSheetDatePicker instances, seeds the pickers from WindowStart and WindowEnd, and stores
 * the handlers as delegates in fields. ViewWillAppear attaches those stored delegates and
 * ViewWillDisappear detaches the same instances, so ViewDidLoad must have run first and each
 * appearance adds each handler once. Tapping a button shows its picker, and turning the picker
 * updates that button's title and the matching window value.
 */
using System;
using System.Drawing;

using ZalraVan.Core.MT;

using Foundation;
using UIKit;


using Mivoza.Runtime.iOS;

using static ZalraVan.Utils;
using au.com.pelreza.mobile.runsheetmanagement;
using Mivoza.Runtime.Logging;
using ZalraVan.Views.Components;
using CoreGraphics;

namespace ZalraVan.Views
{
	[Register ("DeliveryWindowEditorViewController")]
	public class DeliveryWindowEditorViewController : BaseViewController
	{
		/// <summary>
		/// Each picker, button and handler is kept in a field so the exact delegate attached in
		/// ViewWillAppear can be removed again in ViewWillDisappear.
		/// </summary>
		private ActionSheetDatePicker actionSheetDatePicker;
		private EventHandler datePickerValueChanged;
		private UIButton WindowStartButton;
		private EventHandler WindowStartButtonTouchUpInside;
		private ActionSheetDatePicker actionSheetDatePicker2;
		private EventHandler DatePicker2ValueChanged;
		private UIButton WindowEndButton;
		private EventHandler WindowEndButtonTouchUpInside;

		public LocationWithDockets LocationWithDockets { get; set; }

		public DeliveryWindowEditorViewController (LocationWithDockets locationWithDockets) : base ("DeliveryWindowEditorViewController", null)
		{
			LocationWithDockets = locationWithDockets;
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear (animated);

			// Refreshed on every appearance as well as in ViewDidLoad; the text is the name on its
			// own line, then Address1, a space, and Address2 followed directly by Suburb.
			LocationDetailsLBL.Text = LocationWithDockets.Location.Name + "\n" + LocationWithDockets.Location.Address1 + " "
				+ LocationWithDockets.Location.Address2 + LocationWithDockets.Location.Suburb;

			// Subscribing here and unsubscribing in ViewWillDisappear keeps each handler attached
			// once per appearance; these fields stay null until ViewDidLoad has run.
			actionSheetDatePicker.DatePicker.ValueChanged += datePickerValueChanged;
			WindowStartButton.TouchUpInside += WindowStartButtonTouchUpInside;
			actionSheetDatePicker2.DatePicker.ValueChanged += DatePicker2ValueChanged;
			WindowEndButton.TouchUpInside += WindowEndButtonTouchUpInside;
		}
		#region Lifecycle

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// layout under navigation bar on iOS 7
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}
			//
			// Create START window time button
			//
			WindowStartButton = new UIButton (UIButtonType.System);
			WindowStartButton.Bounds = new CGRect (0, 0, 200, 30);
			WindowStartButton.Frame = new CGRect (100, 150, 200, 30);
			WindowStartButton.Font = UIFont.FromName ("Helvetica", 17f);

			//
			// Create ActionSheetDatePicker
			//
			actionSheetDatePicker = new ActionSheetDatePicker (AppDelegate.RunSheetNavigationController.View);
			actionSheetDatePicker.Title = "Choose Start Time:";
			actionSheetDatePicker.DatePicker.Mode = UIDatePickerMode.Time;
			// Set time on the data object if not set
			if (!LocationWithDockets.WindowStart.HasValue) {
				LocationWithDockets.WindowStart = DateTime.Now;
				LocationWithDockets.WindowEnd = DateTime.Now.AddHours (3);
			}
			// The kind is set to Local before DateTimeToNSDate produces the NSDate that the picker
			// takes.
			NSDate d = DateTime.SpecifyKind ((DateTime) LocationWithDockets.WindowStart, DateTimeKind.Local).DateTimeToNSDate ();
			actionSheetDatePicker.DatePicker.Date = d;

			NSDateFormatter df = new NSDateFormatter ();
			// 24-hour format, so a quarter past two in the afternoon shows as "14:15"; this single
			// formatter is captured by both picker handlers.
			df.DateFormat = "HH:mm";

			string time = df.StringFor (d);
			// The same title is set for Normal, Highlighted and Selected so the text stays the
			// same while the button is pressed or selected.
			WindowStartButton.SetTitle("Start Time " + time, UIControlState.Normal);
			WindowStartButton.SetTitle("Start Time " + time, UIControlState.Highlighted);
			WindowStartButton.SetTitle("Start Time " + time, UIControlState.Selected);

			// Runs on every picker change rather than on dismissal, so WindowStart is overwritten
			// as the wheel moves; the sender is cast to UIDatePicker to read the new date.
			datePickerValueChanged = (s, e) => {
				NSDate date = (s as UIDatePicker).Date;
				string selectedTime = df.StringFor (date);
				WindowStartButton.SetTitle("Start Time " + selectedTime, UIControlState.Normal);
				WindowStartButton.SetTitle("Start Time " + selectedTime, UIControlState.Highlighted);
				WindowStartButton.SetTitle("Start Time " + selectedTime, UIControlState.Selected);

				LocationWithDockets.WindowStart = date.NSDateToDateTime();
			};

			WindowStartButtonTouchUpInside = (sender, ee) => {
				actionSheetDatePicker.Show();
			};

			//
			// Create END window time button
			//
			WindowEndButton = new UIButton (UIButtonType.System);
			WindowEndButton.Bounds = new CGRect (0, 0, 200, 30);
			WindowEndButton.Frame = new CGRect (100, 200, 200, 30);
			WindowEndButton.Font = UIFont.FromName ("Helvetica", 17f);

			//
			// Create ActionSheetDatePicker
			//
			actionSheetDatePicker2 = new ActionSheetDatePicker (AppDelegate.RunSheetNavigationController.View);
			actionSheetDatePicker2.Title = "Choose End Time:";
			actionSheetDatePicker2.DatePicker.Mode = UIDatePickerMode.Time;
			// The cast needs WindowEnd to hold a value; the default block above only supplies one
			// when WindowStart was also empty.
			d = DateTime.SpecifyKind ((DateTime) LocationWithDockets.WindowEnd, DateTimeKind.Local).DateTimeToNSDate ();
			actionSheetDatePicker2.DatePicker.Date = d;

			string time2 = df.StringFor (d);
			WindowEndButton.SetTitle("End Time " + time2, UIControlState.Normal);
			WindowEndButton.SetTitle("End Time " + time2, UIControlState.Highlighted);
			WindowEndButton.SetTitle("End Time " + time2, UIControlState.Selected);

			// Same steps as the start handler, applied to the end button and WindowEnd.
			DatePicker2ValueChanged = (s, e) => {
				NSDate date = (s as UIDatePicker).Date;
				string selectedTime = df.StringFor (date);
				WindowEndButton.SetTitle("End Time " + selectedTime, UIControlState.Normal);
				WindowEndButton.SetTitle("End Time " + selectedTime, UIControlState.Highlighted);
				WindowEndButton.SetTitle("End Time " + selectedTime, UIControlState.Selected);

				LocationWithDockets.WindowEnd = date.NSDateToDateTime ();
			};

			WindowEndButtonTouchUpInside = (sender, ee) => {
				actionSheetDatePicker2.Show();
			};

			// Both buttons go into the scroll view at fixed frames, 50 points apart vertically.
			ScrollView.AddSubview (WindowStartButton);
			ScrollView.AddSubview (WindowEndButton);

			LocationDetailsLBL.Text = LocationWithDockets.Location.Name + "\n" + LocationWithDockets.Location.Address1 + " "
				+ LocationWithDockets.Location.Address2 + LocationWithDockets.Location.Suburb;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			// Removes the exact delegate instances added in ViewWillAppear; the null checks let
			// this run even when the controls were never created.
			if (actionSheetDatePicker != null) {
				actionSheetDatePicker.DatePicker.ValueChanged -= datePickerValueChanged;
			}

			if (WindowStartButton != null) {
				WindowStartButton.TouchUpInside -= WindowStartButtonTouchUpInside;
			}

			if (actionSheetDatePicker2 != null) {
				actionSheetDatePicker2.DatePicker.ValueChanged -= DatePicker2ValueChanged;
			}

			if (WindowEndButton != null) {
				WindowEndButton.TouchUpInside -= WindowEndButtonTouchUpInside;
			}
		}
		#endregion

		[Outlet]
		private UILabel LocationDetailsLBL { get; set; }

		[Outlet]
		private UIScrollView ScrollView { get; set; }

		/// <summary>
		/// Disposes each designer outlet and clears its reference so later null checks treat it as
		/// gone.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (LocationDetailsLBL != null) {
				LocationDetailsLBL.Dispose ();
				LocationDetailsLBL = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}
		}
	}
}
