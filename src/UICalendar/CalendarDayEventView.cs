/*
 * Shows one event as a coloured block with white text. The caller sets color, Title and location,
 * and gives the view its frame, then calls setupCustomInitialisation, which reads those values
 * once to build the label.
 */
using System;
using Foundation;
using UIKit;

namespace UICalendar
{
    public delegate void EventClicked(CalendarDayEventView theEvent);

    /// <summary>
    /// The block of one event on the day timeline.
    /// </summary>
    public class CalendarDayEventView : UIView
    {
        public EventClicked OnEventClicked;
        public EventClicked OnEventDoubleClicked;
        public object ParentView;

        public string eventIdentifier { get; set; }
        public NSDate nsStartDate { get; set; }
        public NSDate nsEndDate { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public bool AllDay { get; set; }
        public string Title { get; set; }
        public string location { get; set; }
        public UIColor color { get; set; }

        public CalendarDayEventView()
        {
        }

        public void setupCustomInitialisation()
        {
            BackgroundColor = color;
            // The label starts at the current Bounds, and FlexibleDimensions makes it follow later
            // frame changes.
            AddSubview(new UILabel
            {
                Frame = Bounds,
                AutoresizingMask = UIViewAutoresizing.FlexibleDimensions,
                Lines = 0,
                TextColor = UIColor.White,
                Text = string.IsNullOrEmpty(location) ? Title : Title + "\n" + location
            });
        }
    }
}
