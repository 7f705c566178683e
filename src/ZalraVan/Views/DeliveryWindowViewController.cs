/*
 * Shows a day timeline of scheduled events and keeps CurrentDate in step with the date the
 * timeline reports. ViewDidLoad builds the timeline and wires its handlers, and ViewWillAppear
 * reloads it each time the screen returns. Tapping an event pushes a read-only editor onto the
 * app-wide delivery window navigation stack. Editor_EventSaved copies a saved event's times onto
 * the matching run-sheet location and its dockets.
 */
using System;
using Foundation;
using UIKit;
using UICalendar;
using UICalendar.BusinessLayer;
using UICalendar.BusinessLayer.Managers;
using System.Drawing;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
	[Register("DeliveryWindowViewController")]
	public class DeliveryWindowViewController : BaseViewController
	{
		public CalendarDayScheduledTimelineView DayView { get; set; }
		public RunSheet RunSheet { get; set; }
		public DateTime CurrentDate { get; set; }

		/// <summary>
		/// Keeps the given run sheet; the parameterless constructor below leaves RunSheet null.
		/// </summary>
		public DeliveryWindowViewController(RunSheet runSheet)
			: base("DeliveryWindowViewController", null)
		{
			Title = NSBundle.MainBundle.LocalizedString("Run Schedule", "Run Schedule");
			TabBarItem.Image = UIImage.FromBundle("run-schedule");
			this.RunSheet = runSheet;
		}

		public DeliveryWindowViewController()
			: base("DeliveryWindowViewController", null)
		{
			Title = NSBundle.MainBundle.LocalizedString("Run Schedule", "Run Schedule");
			TabBarItem.Image = UIImage.FromBundle("run-schedule");
		}

		public override void DidReceiveMemoryWarning()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning();
		}

		public override void ViewWillAppear(bool animated)
		{
			// DayView is created in ViewDidLoad, which UIKit runs before the first ViewWillAppear.
			base.ViewWillAppear(animated);
			// Refresh the day view
			DayView.EventsNeedRefresh = true;
			DayView.reloadDay();
			ScheduleManager.ListTodaysEvents();
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
                EdgesForExtendedLayout = UIRectEdge.None;
			
			DayView = new CalendarDayScheduledTimelineView();
			DayView.dateChanged += (theDate) => 
			{
				CurrentDate = theDate;
			};
			// Initialise the Day View
			DayView.SetDate(DateTime.Now);
			DayView.OnEventClicked += (theEvent) => {
				// The cast assumes every clicked event is a CalendarDayScheduledEventView; any
				// other type throws InvalidCastException inside the handler.
				ScheduledEventEditor Editor = new ScheduledEventEditor(((CalendarDayScheduledEventView)theEvent).TheEvent, "Delivery Window");
				Editor.EditingEnabled = false;
				AppDelegate.DeliveryWindowNavigationController.PushViewController(Editor, true);
			};
			Add (DayView);
		}
		/// <summary>
		/// Finds the first location whose SiteCode equals the event's LocationIdentifier; when none
		/// matches, nothing is changed.
		/// </summary>
		private void Editor_EventSaved(ScheduledEvent theEvent)
		{
			var location = AppDelegate.runSheetViewController.Locations.Find(l => l.Location.SiteCode == theEvent.LocationIdentifier);
			if (location != null) {
				location.WindowStart = theEvent.StartDate;
				location.WindowEnd = theEvent.EndDate;
				DocketManager.UpdateDocketsDeliveryTimes(location.Dockets, theEvent.StartDate, theEvent.EndDate);
			}
		}

		[Obsolete ("Deprecated in iOS 6.0")]
		public override void ViewDidUnload ()
		{
			DayView.RemoveFromSuperview();
			DayView.Dispose();
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
