/*
 * Wraps a ScheduledEvent as a day-calendar event view and turns taps on it into click callbacks.
 * The constructor copies the event's id, dates, title and location into base-class fields and
 * stretches very short events. The touch overrides share the multipleTouches flag: TouchesBegan
 * sets it when more than one finger is down, and TouchesEnded ignores taps while it is set. Tap
 * callbacks go to the parent CalendarDayScheduledTimelineView when there is one, otherwise to this
 * view's own handlers.
 */
using System;
using System.Linq;
using Foundation;
using CoreGraphics;
using UIKit;
using UICalendar.BusinessLayer;

namespace UICalendar
{
    public class CalendarDayScheduledEventView : CalendarDayEventView
    {
        public ScheduledEvent TheEvent { get; set; }

        /// <summary>
        /// Set in TouchesBegan when more than one touch is on this view. While it is true,
        /// TouchesEnded fires no callbacks, and it is cleared only once every touch on the view has
        /// ended.
        /// </summary>
        private bool multipleTouches = false;
        private bool twoFingerTapIsPossible = true;

        public CalendarDayScheduledEventView (ScheduledEvent theEvent )
        {
            if (theEvent != null)
            {
                TheEvent = theEvent;
                eventIdentifier = theEvent.ScheduledEventId.ToString();
                nsStartDate = theEvent.StartDate.HasValue ? DateTimeToNSDate(theEvent.StartDate.Value) : null;
                nsEndDate = theEvent.EndDate.HasValue ? DateTimeToNSDate(theEvent.EndDate.Value) : null;
                // A missing date becomes DateTime.MinValue, so an event with neither date has a
                // zero span and skips the stretch below.
                startDate = theEvent.StartDate.HasValue ? theEvent.StartDate.Value : DateTime.MinValue;
                endDate = theEvent.EndDate.HasValue ? theEvent.EndDate.Value : DateTime.MinValue;
                TimeSpan ts = endDate - startDate;
                AllDay = theEvent.AllDay;
                // Events between 1 and 30 minutes long are lengthened to 30 minutes. For example,
                // 10:00–10:10 is 10 minutes, so endDate gains 20 and becomes 10:30. Only endDate
                // changes; nsEndDate keeps the real end.
                if (ts.TotalMinutes < 30 && ts.TotalMinutes > 1)
                {
                    endDate=endDate.AddMinutes(30 - ts.TotalMinutes);
                }
                Title = theEvent.Title;
                location = theEvent.LocationName;
                color = UIColor.Blue.ColorWithAlpha(.5F);
            }
            Frame = new System.Drawing.RectangleF(0, 0, 0, 0);
            setupCustomInitialisation();
        }


        private NSDate DateTimeToNSDate(DateTime date)
        {
            // An Unspecified kind is relabelled as UTC without changing the clock value, so the
            // NSDate conversion gets a definite kind.
            if (date.Kind == DateTimeKind.Unspecified) date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return (NSDate)date;
        }

        public override void TouchesBegan(NSSet touches, UIEvent evt)
        {
            // see if the user tried to do a multi-touch gesture in the flow...
            if (evt.TouchesForView(this).Count > 1)
                multipleTouches = true;

            if (evt.TouchesForView(this).Count > 2)
                twoFingerTapIsPossible = true;

            base.TouchesBegan(touches, evt);
        }

        public override void TouchesEnded(NSSet touches, UIEvent evt)
        {
            // check whether all touches have ended...
            bool isOk = (touches.Count == evt.TouchesForView(this).Count);

            // single and double taps can't be combined with other multi-touch gestures
            if (!this.multipleTouches)
            {
                // Any one of the ending touches is used, and its TapCount tells a single tap from
                // a double tap.
                UITouch touch = (UITouch)touches.AnyObject;

                // When this cast succeeds, only the parent's handlers are considered. If the
                // parent's handler is null, nothing fires, and this view's own handler is not
                // used.
                CalendarDayScheduledTimelineView parentTimeLineView = this.ParentView as CalendarDayScheduledTimelineView;

                // single tap
                if (touch.TapCount == 1)
                {
                    if (parentTimeLineView != null)
                    {
                        if (parentTimeLineView.OnEventClicked != null)
                            parentTimeLineView.OnEventClicked(this);
                    }
                    else
                    {
                        if (this.OnEventClicked != null)
                            this.OnEventClicked(this);
                    }
                }
                        // double tap    
                else if (touch.TapCount == 2)
                {
                    if (parentTimeLineView != null)
                    {
                        if (parentTimeLineView.OnEventDoubleClicked != null)
                            parentTimeLineView.OnEventDoubleClicked(this);
                    }
                    else
                    {
                        if (this.OnEventDoubleClicked != null)
                            this.OnEventDoubleClicked(this);
                    }
                }
            }

            // Waiting for the last finger keeps a multi-finger gesture from registering as a tap
            // when its fingers lift one at a time.
            if (isOk)
                multipleTouches = false;

            base.TouchesEnded(touches, evt);
        }
    }
}
