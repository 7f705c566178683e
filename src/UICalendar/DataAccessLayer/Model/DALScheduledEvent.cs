/*
 * Stored fields of a scheduled event that ScheduleManager copies to and from ScheduledEvent, with
 * Location holding its LocationIdentifier.
 */
using System;

namespace UICalendar.DataAccessLayer.Model
{
    // Row of table ScheduledEvents.
    public class DALScheduledEvent
    {
        public int ScheduledEventId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool AllDay { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
    }
}
