/*
 * Shows one event's title and location in text fields, with start and end times in labels.
 * ViewDidLoad builds the four controls at fixed frames. ViewWillAppear fills them from TheEvent
 * each time the view appears, so changes to TheEvent or EditingEnabled show on the next
 * appearance. TheEvent must be set before the view appears.
 */
using System;
using CoreGraphics;
using UIKit;
using UICalendar.BusinessLayer;

namespace UICalendar
{
    /// <summary>
    /// Shows a scheduled event: title, location, start and end; the fields take edits only when EditingEnabled.
    /// </summary>
    public class ScheduledEventEditor : UIViewController
    {
        const string TIME_FORMAT = "HH:mm";

        UITextField titleField;
        UITextField locationField;
        UILabel startLabel;
        UILabel endLabel;

        public ScheduledEventEditor(ScheduledEvent theEvent, string title)
        {
            TheEvent = theEvent;
            Title = title;
            // Editing is on by default; set EditingEnabled to false before the view appears to
            // show the event read-only.
            EditingEnabled = true;
        }

        public ScheduledEvent TheEvent { get; set; }

        public bool EditingEnabled { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.BackgroundColor = UIColor.White;
            titleField = new UITextField(new CGRect(20, 20, 280, 30));
            locationField = new UITextField(new CGRect(20, 60, 280, 30));
            startLabel = new UILabel(new CGRect(20, 100, 280, 30));
            endLabel = new UILabel(new CGRect(20, 140, 280, 30));
            View.AddSubview(titleField);
            View.AddSubview(locationField);
            View.AddSubview(startLabel);
            View.AddSubview(endLabel);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            titleField.Text = TheEvent.Title;
            // LocationName is shown here, and events read through ScheduleManager have it null, so
            // for them this field is empty.
            locationField.Text = TheEvent.LocationName;
            // Only the two text fields follow EditingEnabled; the time labels never take input.
            titleField.Enabled = locationField.Enabled = EditingEnabled;
            // A missing time shows as "-"; times use the 24-hour format, so 2:05 pm reads 14:05.
            startLabel.Text = "Starts " + (TheEvent.StartDate.HasValue ? TheEvent.StartDate.Value.ToString(TIME_FORMAT) : "-");
            endLabel.Text = "Ends " + (TheEvent.EndDate.HasValue ? TheEvent.EndDate.Value.ToString(TIME_FORMAT) : "-");
        }
    }
}
