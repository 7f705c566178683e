/*
 * Copies scheduled events between the business ScheduledEvent and the stored DALScheduledEvent
 * row. LocationIdentifier maps to Location, while LocationName is never stored, so events read
 * back have it null. Each method opens and disposes its own UnitOfWork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catnap;
using UICalendar.DataAccessLayer.Model;

namespace UICalendar.BusinessLayer.Managers
{
    // The delivery windows of the run, kept in ScheduledEvents (Location holds the location identifier, the site code).
    public static class ScheduleManager
    {
        public static void AddEvent(ScheduledEvent scheduledEvent)
        {
            var row = new DALScheduledEvent
            {
                ScheduledEventId = scheduledEvent.ScheduledEventId,
                StartDate = scheduledEvent.StartDate,
                EndDate = scheduledEvent.EndDate,
                AllDay = scheduledEvent.AllDay,
                Title = scheduledEvent.Title,
                Location = scheduledEvent.LocationIdentifier,
                Description = scheduledEvent.Description
            };
            using (var uow = UnitOfWork.Start())
            {
                uow.Session.SaveOrUpdate(row);
            }
            // The id is copied back from the row after the save, so the caller's object gets
            // whatever id the save left on the row.
            scheduledEvent.ScheduledEventId = row.ScheduledEventId;
        }

        public static List<ScheduledEvent> ListTodaysEvents()
        {
            IList<DALScheduledEvent> rows;
            using (var uow = UnitOfWork.Start())
            {
                rows = uow.Session.List<DALScheduledEvent>();
            }
            // Every row is loaded and filtered in memory: rows without a StartDate are skipped,
            // today is the local DateTime.Today, and results come in start order.
            return rows.Where(r => r.StartDate.HasValue && r.StartDate.Value.Date == DateTime.Today)
                .OrderBy(r => r.StartDate)
                .Select(r => new ScheduledEvent
                {
                    ScheduledEventId = r.ScheduledEventId,
                    StartDate = r.StartDate,
                    EndDate = r.EndDate,
                    AllDay = r.AllDay,
                    Title = r.Title,
                    LocationIdentifier = r.Location,
                    Description = r.Description
                }).ToList();
        }

        public static void ClearSchedule()
        {
            using (var uow = UnitOfWork.Start())
            {
                // Deletes every row with one SQL command, not row by row.
                uow.Session.ExecuteNonQuery(new DbCommandSpec().SetCommandText("DELETE FROM ScheduledEvents"));
            }
        }
    }
}
