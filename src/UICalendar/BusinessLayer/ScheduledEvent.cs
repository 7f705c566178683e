/*
 * Business copy of a scheduled event; ScheduleManager stores LocationIdentifier but not
 * LocationName, and skips a null StartDate when listing today's events.
 */
using System;

namespace UICalendar.BusinessLayer
{
    public class ScheduledEvent
    {
        public int ScheduledEventId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool AllDay { get; set; }
        public string Title { get; set; }
        public string LocationName { get; set; }
        public string LocationIdentifier { get; set; }
        public string Description { get; set; }
    }
}
