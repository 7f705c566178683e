/*
 * Lays out a 24-hour day in a scroll view, with an hour label in the left column of each 44-point
 * row. reloadDay removes the old event blocks and adds one block per event from
 * ScheduleManager.ListTodaysEvents, placed by its times. SetDate raises dateChanged, sets
 * EventsNeedRefresh and reloads, while a direct reloadDay call does nothing unless
 * EventsNeedRefresh is set.
 */
using System;
using System.Linq;
using CoreGraphics;
using UIKit;
using UICalendar.BusinessLayer.Managers;

namespace UICalendar
{
    public delegate void DateChanged(DateTime newDate);

    /// <summary>
    /// A day of hours with a block for each of today's scheduled events; a tap on a block raises OnEventClicked.
    /// </summary>
    public class CalendarDayScheduledTimelineView : UIView
    {
        const double HOUR_HEIGHT = 44;
        const double TIME_WIDTH = 50;

        public EventClicked OnEventClicked;
        public EventClicked OnEventDoubleClicked;
        public event DateChanged dateChanged;

        public bool EventsNeedRefresh { get; set; }

        readonly UIScrollView scrollView;

        public CalendarDayScheduledTimelineView() : base(UIScreen.MainScreen.Bounds)
        {
            scrollView = new UIScrollView(Bounds)
            {
                ContentSize = new CGSize((double)Bounds.Width, 24 * HOUR_HEIGHT)
            };
            for (int hour = 0; hour < 24; hour++)
            {
                scrollView.AddSubview(new UILabel(new CGRect(0, hour * HOUR_HEIGHT, TIME_WIDTH, HOUR_HEIGHT))
                {
                    Text = hour.ToString("00") + ":00"
                });
            }
            AddSubview(scrollView);
        }

        public void SetDate(DateTime date)
        {
            if (dateChanged != null)
                dateChanged(date);
            EventsNeedRefresh = true;
            reloadDay();
        }

        public void reloadDay()
        {
            if (!EventsNeedRefresh)
                return;
            // Only event blocks are removed, so the hour labels stay.
            foreach (var oldEventView in scrollView.Subviews.OfType<CalendarDayScheduledEventView>())
                oldEventView.RemoveFromSuperview();

            foreach (var theEvent in ScheduleManager.ListTodaysEvents())
            {
                var eventView = new CalendarDayScheduledEventView(theEvent) { ParentView = this };
                // For example, an event from 9:30 to 9:40 gets top 9.5 × 44 = 418, and its height
                // of about 7.3 is raised to the 22-point minimum; an all-day event spans 0 to
                // 1056.
                var top = eventView.AllDay ? 0 : eventView.startDate.TimeOfDay.TotalHours * HOUR_HEIGHT;
                var height = eventView.AllDay ? 24 * HOUR_HEIGHT : Math.Max((eventView.endDate - eventView.startDate).TotalHours * HOUR_HEIGHT, HOUR_HEIGHT / 2);
                eventView.Frame = new CGRect(TIME_WIDTH, top, (double)Bounds.Width - TIME_WIDTH, height);
                scrollView.AddSubview(eventView);
            }
            // The flag is cleared only after the blocks are rebuilt, so the next reloadDay skips
            // work until SetDate or the caller sets it again.
            EventsNeedRefresh = false;
        }
    }
}
