/*
 * Drives a run sheet's life cycle on the device: fetching it, acknowledging or rejecting the
 * dispatch, starting it, changing its status, ending the day and completing it. It also handles
 * drop-zone requests and builds the day's calendar. Each state change is written locally through
 * RunSheetRepository and reported to the server by creating a TaskQueue object and calling Enqueue
 * or Invoke. Status strings come from RunSheetStateManagement and DocketStateManagement, so local
 * records and server messages use the same text. Most methods work on GetCurrent, which prefers
 * the repository's current sheet and falls back to the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVan.Core.MT;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.DataAccessLayer;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.securitymanagement;
using Mivoza.Runtime.QueueManagement;
using UICalendar.BusinessLayer.Managers;
using UICalendar.BusinessLayer;
using ZalraVan.Settings.IOS;


namespace ZalraVan.BusinessLayer.Managers
{
    public class RunSheetManager 
    {
        #region member variables
        /// <summary>
        /// GetRunSheetNumbers returns this value after starting a fetch. Nothing in this class
        /// assigns it, so it can still hold an earlier result or null.
        /// </summary>
        public static List<string> RunSheetNumbers { get; set; }
        #endregion

        #region static methods
        public static void GetRunSheetFromServer(Action done, Action fail)
        {
            new TaskQueueGetRunSheetForDevice(Settings.IOS.Settings.DeviceID, done, fail).Enqueue();
        }

        /// <summary>
        /// When invoke is true the task's Invoke is called, otherwise it is queued with Enqueue;
        /// done and fail are handed to the task unchanged.
        /// </summary>
        public static void GetRunSheetFromServerByGUID(string guid, bool invoke, Action done, Action fail)
        {
            if (invoke)
                new TaskQueueGetRunSheet(guid, done, fail).Invoke();
            else
                new TaskQueueGetRunSheet(guid, done, fail).Enqueue();
        }

        /// <summary>
        /// An unknown runSheetID returns silently. The sheet and every docket are set to
        /// Acknowledged and saved before the server is told. That local change stays even when the
        /// guid or device id is missing and only an error is logged.
        /// </summary>
        public static void AcknowledgeRunSheetDispatch(int runSheetID)
        {
            RunSheet runSheet = RunSheetRepository.Find(runSheetID);
            if (runSheet == null)
                return;
            var deviceId = ZalraVan.Settings.IOS.Settings.DeviceID;
            runSheet.Status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.ACKNOWLEDGED);
            foreach (var docket in runSheet.Dockets)
                docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.ACKNOWLEDGED);
            RunSheetManager.Update(runSheet);
            if (deviceId != null && runSheet.Guid != null)
                new TaskQueueAcknowledgeRunSheetDispatch(runSheet.Guid, deviceId, DateTime.Now).Enqueue();
            else
                Log.LogError("Failed to acknowlwdge Runsheet dispatch - either guid or device id not set");

        }

        /// <summary>
        /// The local sheet is deleted first; the server message needs only the guid, status string
        /// and reason, so it is still sent after the record is gone.
        /// </summary>
        public static void RejectRunsheetDispatch(string runSheetGUID, string reason)
        {
            var status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.REJECTED);
            RunSheetManager.DeleteRunSheet(runSheetGUID);
            new TaskQueueUpdateRunSheetStatus(runSheetGUID, status, reason, DateTime.Now).Enqueue();
        }

        /// <summary>
        /// Same steps as RejectRunsheetDispatch with a null reason, taking the guid from runSheet,
        /// which must not be null.
        /// </summary>
        public static void RejectRunsheet(RunSheet runSheet)
        {
            var status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.REJECTED);
            RunSheetManager.DeleteRunSheet(runSheet.Guid);
            new TaskQueueUpdateRunSheetStatus(runSheet.Guid, status, null, DateTime.Now).Enqueue();
        }

        /// <summary>
        /// Order matters: statuses and times are changed in memory and saved with Update, then the
        /// Started status and the dockets are sent, so the server messages carry values already
        /// stored.
        /// </summary>
        public static void StartRunSheet(RunSheet runsheet)
        {
            //Update status locally first
            runsheet.Status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.STARTED);

            //Update all Dockets to Started status
            foreach (Docket docket in runsheet.Dockets)
            {
                // Rejected dockets keep their status and times. Every other docket is set to
                // Started with a new start time, and its arrival, completion, load-depart and
                // rebook times are cleared.
                if (docket.Status != DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED))
                {
                    docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED);
                    docket.ActualStartDate = DateTime.Now;
                    docket.ArrivedDeliveryDate = null;
                    docket.ActualDateCompleted = null;
                    docket.LoadDepartTime = null;
                    docket.RebookDate = null;
                    // The test works by exclusion: every docket type other than customer delivery
                    // and customer pickup has its window cleared.
                    if (docket.Type != DocketTypeManagement.GetDocketType(DocketTypeManagement.DOCKET_TYPE.CUSTOMER_DELIVERY) &&
                         docket.Type != DocketTypeManagement.GetDocketType(DocketTypeManagement.DOCKET_TYPE.CUSTOMER_PICKUP))
                    {
                        // clear the delivery window for store dockets
                        docket.WindowEnd = null;
                        docket.WindowStart = null;
                    }
                }
            }
            Update(runsheet);

            //Use QueueManager to send status to server

            new TaskQueueUpdateRunSheetStatus(runsheet.Guid, runsheet.Status, null, DateTime.Now).Enqueue();

            //Start Dockets
            DocketManager.UpdateDocketsToServer(runsheet.Dockets, null, null);
        }

        /// <summary>
        /// Only the status is saved, through SaveStatus. When UseNewServices is false,
        /// DEPARTED_WAREHOUSE (and its aliases such as EN_ROUTE), END_OF_DAY and
        /// RETURNED_TO_WAREHOUSE are saved locally but not sent. For example, END_OF_DAY under the
        /// old services only changes the local record.
        /// </summary>
        public static void UpdateRunSheetStatus(RunSheet runsheet, RunSheetStateManagement.RUN_SHEET_STATUS status)
        {
            runsheet.Status = RunSheetStateManagement.GetRunSheetStatus(status);
            RunSheetRepository.SaveStatus(runsheet.RunSheetId, runsheet.Status);
            
            if (!Settings.IOS.Settings.UseNewServices)
            {
                if (status == RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE || status == RunSheetStateManagement.RUN_SHEET_STATUS.END_OF_DAY || status == RunSheetStateManagement.RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE)
                    return;
            }

	    new TaskQueueUpdateRunSheetStatus(runsheet.Guid, runsheet.Status, null, DateTime.Now).Enqueue();
        }

        /// <summary>
        /// A null sheet does nothing. Home-pickup dockets are finalised before the Completed status
        /// is queued and saved, and only after that are the stored run sheets and the calendar
        /// schedule cleared.
        /// </summary>
        public static void CompleteRunSheet(RunSheet runSheet)
        {
            if (runSheet != null)
            {
                // set rejected status for dockets that were 'home pickups'
                RunStatusManager.FinaliseRejectedHomePickups(runSheet.Dockets);
                runSheet.Status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED);
                new TaskQueueUpdateRunSheetStatus(runSheet.Guid, runSheet.Status, null, DateTime.Now).Enqueue();
                Update(runSheet);
                ClearRunSheets();
                ScheduleManager.ClearSchedule();
            }
        }

        /// <summary>
        /// Falls back to GetNext when there is no current sheet, and the result can still be null.
        /// GetWarehouseLocationWithDocketsForUnloading, EndOfDay and RequestDropZoneForItems need
        /// it to be non-null.
        /// </summary>
        public static RunSheet GetCurrent()
        {
            RunSheet current = RunSheetRepository.GetCurrent();
            if (current == null)
                current = RunSheetManager.GetNext();
            return current;
        }

        /// <summary>
        /// Returns string.Empty rather than null when there is neither a current nor a next sheet.
        /// </summary>
        public static string GetCurrentRunSheetGUID()
        {
            RunSheet current = GetCurrent();
            if (current != null)
                return current.Guid;
            return string.Empty;
        }

        public static RunSheet GetNext()
        {
            return RunSheetRepository.GetNext();
        }

        public static RunSheet FindByRunSheetNumber(string runSheetNumber)
        {
            return RunSheetRepository.FindByRunSheetNumber(runSheetNumber);
        }

        public static RunSheet FindByGUID(string runSheetGUID)
        {
            return RunSheetRepository.FindByGUID(runSheetGUID);
        }

        /// <summary>
        /// Uses the delivery location of the first docket that delivers to a warehouse, or else the
        /// first warehouse from LocationManager, which may be null. Every docket must have a
        /// DeliveryLocation for the search to run.
        /// </summary>
        public static LocationWithDockets GetWarehouseLocationWithDocketsForUnloading()
        {
            RunSheet runsheet = GetCurrent();
            Location warehouse = null;
            Docket warehouseDocket = runsheet.Dockets.Find((Docket d) =>
                {
                    return d.DeliveryLocation.IsWarehouse;
                });
            if (warehouseDocket != null)
                warehouse = warehouseDocket.DeliveryLocation;
            else
                warehouse = LocationManager.GetWarehouseLocation();
            LocationWithDockets locWithDockets = new LocationWithDockets(warehouse, runsheet, true);

            foreach (Docket docket in  runsheet.Dockets)
            {
                // Only dockets whose status is Started are added; dockets in any other status are
                // left out.
                if (docket.Status == DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED))
                {
                    locWithDockets.Add(docket);
                }
            }
            return locWithDockets;
        }

        /// <summary>
        /// A location is kept if at least one of its dockets is picked up at the warehouse's
        /// SiteCode, and the break adds it only once. Example: dockets picked up at W1 and S5 with
        /// warehouse W1 → kept; only S5 → dropped. Input order is kept.
        /// </summary>
        public static List<LocationWithDockets> FilterLocationsToLoadFromWarehouse(Location warehouse, List<LocationWithDockets> locations)
        {
            List<LocationWithDockets> filteredLocations = new List<LocationWithDockets>();
            foreach (LocationWithDockets loc in locations)
            {
                foreach(var docket in loc.Dockets)
                {
                    if (docket.PickupLocation.SiteCode == warehouse.SiteCode)
                    {
                        filteredLocations.Add(loc);
                        break;
                    }
                }
            }
            return filteredLocations;
        }

        public static void Update(RunSheet runSheet)
        {
            RunSheetRepository.Save(runSheet);
        }

        public static void UpdateRunSheetPOPImage(LocationWithDockets warehouse, string base64Image, string receiverName, DocketManager.POD_TYPE type)
        {
            // Only the warehouse's PickupDockets receive the image and receiver name.
            DocketManager.AddPOPImageToDockets(warehouse.PickupDockets, base64Image, receiverName, type);
        }

        /// <summary>
        /// With enqueue, a fetch task is queued only when none is already waiting in its queue, so
        /// repeated calls do not stack duplicates; without enqueue the task is invoked. The return
        /// value is whatever RunSheetNumbers holds when this method ends, or an empty list if
        /// starting the task threw.
        /// </summary>
        public static List<string> GetRunSheetNumbers(bool enqueue)
        {
            try
            {

                if (enqueue)
                {

                    if (ServerUpdateQueue.GetQueueCount(TaskQueueGetRunSheetNumbers.QUEUE_NAME) == 0)
                        new TaskQueueGetRunSheetNumbers(300000).Enqueue();

                }
                else
                    new TaskQueueGetRunSheetNumbers(10000).Invoke();

            }
            catch (Exception e)
            {
                Log.LogErrorStr("Failed to retrieve Runsheet numbers from the server", e);
                return new List<string>();
            }
            return RunSheetNumbers;
        }

        /// <summary>
        /// Needs a current run sheet. Authentication data is saved for the sheet first. Then
        /// END_OF_DAY is set and saved through UpdateRunSheetStatus, and a separate end-of-day task
        /// is queued with the current authentication and time.
        /// </summary>
        public static void EndOfDay()
        {
            RunSheet runSheet = RunSheetManager.GetCurrent();
            //ensure authntication is saved
            AuthenticationManager.SaveAuthenticationQueueData(runSheet);
            Authentication authentication = AuthenticationManager.Current;
            UpdateRunSheetStatus (runSheet, RunSheetStateManagement.RUN_SHEET_STATUS.END_OF_DAY);
            // add task to q to send to server
            new TaskQueueEndOfDay(runSheet.Guid, runSheet.RunNumber, authentication, DateTime.Now).Enqueue();
        }

        public static void ClearRunSheets()
        {
            RunSheetRepository.ClearRunSheets();
        }

        public static void DeleteRunSheet(string runsheetGuid)
        {
            RunSheetRepository.Delete(runsheetGuid);
        }

        public static void RequestDropZoneForItems()
        {
            // Only queues the request and needs a non-null current sheet; GetDropZonesForItems
            // below does nothing, and never calls done, when there is no sheet.
            RunSheet runSheet = GetCurrent();
            new TaskQueueRequestDropZonesForItems(runSheet.Guid, runSheet.RunNumber, AuthenticationManager.Current).Enqueue();
        }

        /// <summary>
        /// This will request the drop zones for the items and then also wait and get th zones returned..
        /// </summary>
        /// <param name="done"></param>
        public static void GetDropZonesForItems(Action done)
        {
            RunSheet runSheet = GetCurrent();
            if (runSheet != null)
                new TaskQueueGetDropZonesForItems(runSheet.Guid, AuthenticationManager.Current, done).Invoke();
        }

        public static void RequestRunSheetDispatch()
        {
            new TaskQueueRequestRunSheetDispatchForLoggedInDriver(AuthenticationManager.Current).Enqueue();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Work out the delivery windows for each location and add as ScheduledEvent objects into calendar
        /// </summary>
        /// <param name="locationList"></param>
        public static void CreateSchedule(List<LocationWithDockets> locationList, DateTime StartOfDay)
        {
            // The schedule is cleared first, so the calendar afterwards holds only these
            // locations' events; an empty list just clears it.
            ScheduleManager.ClearSchedule();
            for (int i = 0; i < locationList.Count; i++)
            {
                LocationWithDockets locWithDockets = locationList[i];
                ScheduledEvent scEv = new ScheduledEvent();
                scEv.AllDay = false;
                scEv.LocationName = locWithDockets.Location.Name;
                scEv.LocationIdentifier = locWithDockets.Location.SiteCode;
                scEv.Title= locWithDockets.GetLocationTypeDescription() + " @ " + locWithDockets.Location.Name;
              
                bool hadTimes = false;
                // Missing windows chain from the previous location. With StartOfDay 08:00 and
                // DeliveryWindowDefaultHours 2, a first location with no times gets 08:00–10:00
                // and a second gets 10:00–12:00. The previous entry's WindowEnd always has a value
                // by then, because this loop fills the list in place.
                if (!locWithDockets.WindowStart.HasValue)
                {
                    hadTimes = true;
                    if (i == 0)
                    {
                        locWithDockets.WindowStart = StartOfDay;
                        locWithDockets.WindowEnd = StartOfDay.AddHours(Settings.IOS.Settings.DeliveryWindowDefaultHours);
                    }
                    else
                    {
                        locWithDockets.WindowStart = locationList[i - 1].WindowEnd;
                        locWithDockets.WindowEnd = locWithDockets.WindowStart.Value.AddHours(Settings.IOS.Settings.DeliveryWindowDefaultHours);
                    }
                }
                // A location that has a start but no end gets the start plus the default hours,
                // e.g. 13:00 → 15:00.
                if (!locWithDockets.WindowEnd.HasValue)
                {
                    hadTimes = true;
                    locWithDockets.WindowEnd = locWithDockets.WindowStart.Value.AddHours(Settings.IOS.Settings.DeliveryWindowDefaultHours);
                }
                
                // hadTimes is set only when a window was filled in above. In that case the
                // generated times are written to the location's dockets, while windows that came
                // with the data are not rewritten.
                if (hadTimes)
                {
                    DocketManager.UpdateDocketsDeliveryTimes(locWithDockets.Dockets, locWithDockets.WindowStart, locWithDockets.WindowEnd);
                }

                scEv.StartDate = locWithDockets.WindowStart;
                scEv.EndDate = locWithDockets.WindowEnd;
          
                Log.LogInfo("Adding Scheduled event - Start: " + scEv.StartDate + " End: " + scEv.EndDate);
                // A failure to add one event is logged and the loop carries on with the next
                // location.
                try
                {
                    ScheduleManager.AddEvent(scEv);
                }
                catch (Exception e)
                {
                    Log.LogErrorStr("Failed to add ScheduledEvent", e);
                }
            }
        }
        #endregion
    }
}
