using System;
using System.Collections.Generic;
using System.Threading;

using Mivoza.Runtime.Logging;

using au.com.pelreza.mobile.runsheetmanagement;

using ZalraVan.BusinessLayer;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.DataAccessLayer;

using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Core.MT
{
    /// <summary>
    /// Moves locations, dockets and items through arrive, depart, unable-to-complete and return.
    /// Departs are held back on a timer per SiteCode so the driver can still go back. The site
    /// codes are kept in app state so a restart can reschedule them.
    /// </summary>
    public class RunStatusManager
    {
	    #region Arrive Location

        /// <summary>
        /// Without a done callback; a failure is only logged.
        /// </summary>
        public static void ArriveLocation(LocationWithDockets location)
        {
            ArriveLocation(location, null, delegate {
                // Failed to send Arrive request update to server
                Log.LogError("Failed to send 'Arrive Location' update to the server.");
            });
        }

        /// <summary>
        /// At a warehouse being unloaded, home-bound dockets are sent and rejected home pickups
        /// finalised before any status below changes.
        /// </summary>
        public static void ArriveLocation(LocationWithDockets location, Action done, Action fail)
        {
            if(location.UnloadingAtWarehouse && location.Dockets.Count > 0)
            {
                // Check if any of the dockets are going home.
                // They'll need to be updated on the server as soon as we arrive.
                if(location.Dockets.FindAll(d => d.DeliveryLocation.IsHome()).Count > 0)
                    DocketManager.UpdateDocketsToServer(location.Dockets, null, null);
                
                // Are any of the dockets going home, unable to be picked up. They get
                // finalised here...
                FinaliseRejectedHomePickups(location.Dockets);
            }
            
            var dockets = new List<Docket>();
				
            var arrivedStatus = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED);
				
            // The location is marked ARRIVED before its dockets.
            location.Location.Status = arrivedStatus;
				
            var arriveTime = DateTime.Now;
			
            // Update pickup dockets
            if(!location.Location.IsWarehouse || !location.UnloadingAtWarehouse)
            {
                // Pickups are skipped only at a warehouse that is the unloading point.
                foreach(var pickup in location.PickupDockets)
                {
                    pickup.PickupLocation.Status = arrivedStatus;
						
                    // The first arrival is kept; arriving again does not overwrite
                    // ActualStartDate.
                    if(!pickup.ActualStartDate.HasValue)
                        pickup.ActualStartDate = arriveTime;
						
                    // If part of a consignment had issues on departure, and now we are back in
                    // NZ, set them to unctioned so they can actually be picked up.
                    foreach(var item in pickup.Items)
                    {
                        // Items left UNABLE_TO_PICKUP go back to UNACTIONED so they can be picked
                        // up on this arrival. Items must be non-null here.
                        if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP))
                        {
                            item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED);
                            ItemManager.Save(item);
                        }
                    }
						
                    dockets.Add(pickup);
						
                    // Each docket is saved locally now, and all of them go to the server in one
                    // batch at the end.
                    DocketManager.SaveDocket(pickup);
                }
            }
				
            // Update delivery dockets
            if(!location.Location.IsWarehouse || location.UnloadingAtWarehouse)
            {
                // Deliveries are processed at a warehouse only when unloading there. Rejected
                // dockets are neither updated nor sent, and a depart still pending for the same
                // docket is sent first.
                foreach(var docket in location.DeliveryDockets)
                {
                    // For every active docket (not rejected) send a exists update.
					
                    if(docket.Status != DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED))
                    {
                        // Deliveries which haven't been updated will be changed
                        // to pickups on the web app.
                        SendPendingPickupDepart(docket);
						
                        // here we are updating the return location to meet what is currently 
                        // on the server
                        Location returnLocation = docket.DeliveryLocation;
						
                        var comparer = new LocationComparer();
                        // When this is not the docket's delivery location (for example, unloading
                        // at the warehouse), a clone of the current location with a new upper-case
                        // TaskUID becomes the ReturnLocation. The docket's DeliveryLocation is
                        // left unchanged.
                        if(!comparer.Equals(docket.DeliveryLocation, location.Location))
                        {
                            returnLocation = LocationManager.Clone(location.Location); // not actually the warehouse - where we are the warehouse
                            returnLocation.TaskUID = Guid.NewGuid().ToString().ToUpper();
                            docket.ReturnLocation = returnLocation;
                        }
                        else
                        {
                            // The arrival date is only recorded at the real delivery location, and
                            // only the first time.
                            if(!docket.ArrivedDeliveryDate.HasValue)
                                docket.ArrivedDeliveryDate = arriveTime;
                        }
							
                        // This is either the clone or the docket's own DeliveryLocation.
                        returnLocation.Status = arrivedStatus;
							
                        dockets.Add(docket);
						
                        DocketManager.SaveDocket(docket);
                    }
                }
            }						
					
            // One batch holds the updated pickups and the non-rejected deliveries. done and fail
            // are passed on as given.
            DocketManager.UpdateDocketsToServer(dockets, done, fail);
        }

		#endregion Arrive Location
		
        #region Depart Location

        /// <summary>
        /// At most one pending depart per SiteCode. Changes are made under timerLock.
        /// </summary>
        private static Dictionary<string, DepartTimerData> DepartTimers = new Dictionary<string, DepartTimerData>();
        private static readonly object timerLock = new object();

        private class DepartTimerData
        {
            public Timer Timer { get; set; }
            public LocationWithDockets Location { get; set; }
        }

        /// <summary>
        /// Drops every pending depart without sending it. The app-state list is not touched, so
        /// RestoreDepartTimers can still find these site codes.
        /// </summary>
        public static void ClearDepartTimers()
        {
            lock(timerLock)
            {
                foreach(var timerData in DepartTimers.Values)
                {
                    // Stop the timer, then remove from dictionary
                    try
                    {
                        // Change(-1, -1) stops further firing before Dispose.
                        timerData.Timer.Change(-1, -1);
                        timerData.Timer.Dispose();
                        timerData.Timer = null;
                    }
                    catch(Exception e)
                    {
                        // A failure on one timer does not stop the others, and every entry is
                        // still cleared below.
                        Log.LogErrorStr("ClearDepartTimers::Exception stopping timer for location " + timerData.Location.Location.Name, e);
                    }
                }

                DepartTimers.Clear();
            }
        }

        /// <summary>
        /// Sends every pending depart now instead of waiting for its timer.
        /// </summary>
        public static void InvokeDepartUpdatesNow()
        {
            lock(timerLock)
            {
                // This copy is needed because DepartTimerCallback removes entries from
                // DepartTimers during this loop.
                var timerDataValues = new List<DepartTimerData>(DepartTimers.Values);

                foreach(var timerData in timerDataValues)
                {
                    // Stop the timer, call the timer function, remove the timer from the dictionary
                    try
                    {
                        timerData.Timer.Change(-1, -1);
                        timerData.Timer.Dispose();
                        timerData.Timer = null;

                        // The callback takes timerLock again; the lock is re-entrant on the same
                        // thread, so this does not deadlock.
                        DepartTimerCallback(timerData.Location);
                    }
                    catch(Exception e)
                    {
                        Log.LogErrorStr("InvokeDepartUpdatesNow::Exception invoking timer for location " + timerData.Location.Location.Name, e);
                    }
                }

                DepartTimers.Clear();
            }
        }

        /// <summary>
        /// Local state changes at once. The server only hears after DepartUpdateDelay, which leaves
        /// time for ReturnToLastLocation to cancel it.
        /// </summary>
        public static void DepartLocation(LocationWithDockets location)
        {
            DepartLocationLocally(location);
            ScheduleDepartUpdateToServer(location, false);
        }

        private static void SendPickupDocketsDepart(List<Docket> pickupDockets)
        {            
            foreach(var pickup in pickupDockets)
            {
                // Dockets that already have ArrivedDeliveryDate are skipped; they were sent when
                // their delivery location was arrived at.
                if(!pickup.ArrivedDeliveryDate.HasValue)
                    SendPickupDocketDepart(pickup);
            }

            // This runs over every pickup docket, including the ones skipped above.
            CleanupUnableToLoad(pickupDockets);
        }

        /// <summary>
        /// The update is queued with the time of sending, which comes a timer delay after the local
        /// depart time.
        /// </summary>
        private static void SendPickupDocketDepart(Docket pickupDocket)
        {
            // Send an update right away.
            new TaskQueueUpdateDocket(
                pickupDocket,
                DateTime.Now,
                delegate { },
                delegate { throw new Exception("Failed to Update Docket"); }).Enqueue();
        }

        private static void SendDeliveryDocketsDepart(List<Docket> deliveryDockets)
        {
            foreach(var delivery in deliveryDockets)
            {
                // Send an update right away.
                new TaskQueueUpdateDocket(
                    delivery,
                    DateTime.Now,
                    delegate { },
                    delegate { throw new Exception("Failed to Update Dockets"); }).Enqueue();
            }
        }

        /// <summary>
        /// Persisting the site code lets RestoreDepartTimers rebuild the timer after the app
        /// restarts.
        /// </summary>
        private static void AddLocationDocketsToAppState(LocationWithDockets location)
        {
            var appState = ApplicationStateManager.Current;
            var locationList = appState.GetScheduledDepartUpdatesList();
            locationList.Add(location.Location.SiteCode);
            appState.SaveScheduledDepartUpdatesList(locationList);
            ApplicationStateManager.Update(appState);
        }

        private static void RemoveLocationDocketsFromAppState(string locationSiteCode)
        {
            // remove all the dockets for this location from the app state
            var appState = ApplicationStateManager.Current;
            var locationList = appState.GetScheduledDepartUpdatesList();
            // List.Remove takes out only the first matching entry.
            locationList.Remove(locationSiteCode);
            appState.SaveScheduledDepartUpdatesList(locationList);
            ApplicationStateManager.Update(appState);
        }

        /// <summary>
        /// restoring is true when rebuilding from app state, so the site code is not added to it a
        /// second time.
        /// </summary>
        private static void ScheduleDepartUpdateToServer(LocationWithDockets location, bool restoring)
        {
            lock(timerLock)
            {
            if(DepartTimers.ContainsKey(location.Location.SiteCode))
            {
                Log.LogWarn("RunStatusManager::ScheduleDepartUpdateToServer - Already scheduled a depart timer for this location (site code: " + location.Location.SiteCode + ")");
                return;
            }

            // The setting is in seconds; for example, 30 becomes 30000 ms.
            int delayMilliseconds = Settings.IOS.Settings.DepartUpdateDelay * 1000;

            // add the site code to the appState so we can retrieve it if the app gets destroyed
            if(!restoring)
                AddLocationDocketsToAppState(location);

            // create a timer for sending the dockets.
            var timerData = new DepartTimerData { Location = location, Timer = new Timer(DepartTimerCallback, location, delayMilliseconds, -1) };
            
            // The timer fires once (period -1). It is added while the lock is held, and the
            // callback also needs timerLock, so even a zero delay cannot remove the entry before
            // it is added.
            DepartTimers.Add(location.Location.SiteCode, timerData);            
            }
        }

        private static void DepartTimerCallback(object state)
        {
            // state is the LocationWithDockets given when the timer was created.
            var location = (LocationWithDockets)state;

            try
            {
                lock(timerLock)
                {
                    // remove the timer data from the dictionary
                    DepartTimers.Remove(location.Location.SiteCode);
                    
                    // A warehouse depart sends only its pickup dockets.
                    if(location.Location.IsWarehouse)
                        SendPickupDocketsDepart(location.PickupDockets);
                    else
                    {
                        SendPickupDocketsDepart(location.PickupDockets);
                        SendDeliveryDocketsDepart(location.DeliveryDockets);
                    }

                    // actually remove it now we are done                    
                    RemoveLocationDocketsFromAppState(location.Location.SiteCode);
                }
            }
            catch(Exception e)
            {
                // Exceptions are caught here so they do not escape on the timer thread. If a send
                // throws, the app-state entry stays behind.
                Log.LogErrorStr("Depart Timer Error", e);
            }
        }

        /// <summary>
        /// Only locations still DEPARTED are rescheduled. Site codes matching no location are
        /// skipped and left in the list.
        /// </summary>
        public static void RestoreDepartTimers(List<LocationWithDockets> locations)
        {
            foreach(var locationSiteCode in ApplicationStateManager.Current.GetScheduledDepartUpdatesList())
            {
                var locationWithDockets = locations.Find(l => l.Location.SiteCode == locationSiteCode);

                if(locationWithDockets == null)
                    continue;
	            
                if(locationWithDockets.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.DEPARTED))
                    ScheduleDepartUpdateToServer(locationWithDockets, true);
            }
        }

        /// <summary>
        /// True while a depart has not been sent yet, or when a home location was left unable to
        /// complete.
        /// </summary>
        public static bool CanReturnToLocation(Location location)
        {
            bool locationIsPendingDepart, homeUnableToDeliver;
            // return true if the location is departed, and not sent to server yet
            locationIsPendingDepart = DepartTimers.ContainsKey(location.SiteCode);

            if(locationIsPendingDepart == false)
                //see if the home site has unable to deliver or unable to comple choices
                homeUnableToDeliver = IsHomeUnableToDeliver(location);
            else
                homeUnableToDeliver = false;

            return locationIsPendingDepart | homeUnableToDeliver;

        }

        private static bool IsHomeUnableToDeliver(Location location)
        {
            if(location.IsHome())
            {
                var arrivedButUnable = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE);
                var unableToComplete = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE);
                return location.Status == arrivedButUnable || location.Status == unableToComplete;
            }
            return false;
        }

        /// <summary>
        /// Changes local state only; the server is updated by the depart timer.
        /// </summary>
        private static void DepartLocationLocally(LocationWithDockets location)
        {
            // Using the Run Status Manager
            var departedStatus = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.DEPARTED);
            var arrivedButUnable = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE);
            
            var rejected = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED);
               
            var departTime = DateTime.Now;
			
			location.Location.Status = departedStatus;

            // Pickups
            if(!location.Location.IsWarehouse || !location.UnloadingAtWarehouse)
            {
                foreach(var pickup in location.PickupDockets)
                {
                    // A rejected pickup marks the location arrived-but-unable and turns its
                    // UNACTIONED items into UNABLE_TO_PICKUP. Any other pickup gets STARTED if its
                    // status is null or UNKNOWN, and records LoadDepartTime.
                    if(pickup.Status == rejected)
                    {
                        pickup.PickupLocation.Status = arrivedButUnable;

                        // If items are unactioned, that means we haven't picked them up, so we set to
                        // Unable to pickup.
                        foreach(var item in pickup.Items)
                        {
                            if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED))
                            {
                                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP);
                                ItemManager.Save(item);
                            }
                        }
                    }
                    else
                    {
                        // This prevents docket's from being rejected automatically when there are no items.
                        if(pickup.Status == null || pickup.Status == DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.UNKNOWN))
						   pickup.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED);
						
                        pickup.PickupLocation.Status = departedStatus;
						
                        // So we know how late we were
                        pickup.LoadDepartTime = departTime;
                    }
                    // Mark complete
                    if(ReadyForCompletion(pickup))
                    {
                        // ReadyForCompletion is only true for delivery-type dockets with a POD.
                        // The completion date is set only when the docket is also delivered at
                        // this same site.
                        pickup.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.COMPLETED);
                        
                        // If pick up location is the deliver location
                        if(pickup.DeliveryLocation.SiteCode == location.Location.SiteCode)
                            pickup.ActualDateCompleted = departTime;
                    }
                    DocketManager.SaveDocket(pickup);
                }
            }
			
            if(!location.Location.IsWarehouse || location.UnloadingAtWarehouse)
            {
                foreach(var delivery in location.DeliveryDockets)
                {
                    // A rejected delivery turns its PICKEDUP items into UNABLE_TO_DELIVER. The
                    // docket can still complete below if every item is then complete.
                    if(delivery.Status == rejected)
                    {
                        delivery.DeliveryLocation.Status = arrivedButUnable;

                        // If items are pickedup, that means we haven't delivered them, so we set to
                        // Unable to deliver.
                        foreach(var item in delivery.Items)
                        {
                            if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP))
                            {
                                item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_DELIVER);
                                ItemManager.Save(item);
                            }
                        }
                    }
                    else
                    {
                        delivery.DeliveryLocation.Status = departedStatus;
                    }

                    // Mark complete
                    if(ReadyForCompletion(delivery))
                    {
                        delivery.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.COMPLETED);
                        delivery.ActualDateCompleted = departTime;
                    }
					
                    DocketManager.SaveDocket(delivery);
                }
            }
        }
		
        /// <summary>
        /// Check if currently scheduled items need to be updated. Only should happen once 
        /// we are back in NZ and arriving for the second time.
        /// </summary>
        private static void SendPendingPickupDepart(Docket docket)
        {
            // If a pending depart holds a pickup with this DocketId, it is sent now. It is then
            // replaced in that list by this docket instance, so the timer later works with the
            // current object. Only the first match is handled.
            lock(timerLock)
            {
                foreach(var timerData in DepartTimers.Values)
                {
                    var found = false;
                    var pickups = timerData.Location.PickupDockets;

                    for(int i = 0; i < pickups.Count; i++)
                        if(pickups[i].DocketId == docket.DocketId)
                        {
                            found = true;
							
                            // send the scheduled pickup right away
                            SendPickupDocketDepart(pickups[i]);
							
                            // since we did the update here, update this docket which won't be updated yet.
                            pickups[i] = docket;
                            
                            break;
                        }

                    if(found)
                        break;
                }
            }
        }
		
        #endregion Depart Location
        
        #region UnableToComplete

        /// <summary>
        /// The failure is only logged, and updateServer follows the rule of the overload below.
        /// </summary>
        public static void UnableToComplete(
            LocationWithDockets location,
            LocationStateManagement.LOCATION_STATUS unableToStatus,
            string reasonUID,
            string reasonPin,
            DateTime? rebookDate,
            string photoPath)
        {
            UnableToComplete(location, unableToStatus, reasonUID, reasonPin,
                             rebookDate, photoPath, null, delegate {
													
                //Failed to send 'Unable To Complete' request to server
                Log.LogError("Failed to send 'Unable To Complete' update to the server.");
            });
        }
        
        public static void UnableToComplete(
            LocationWithDockets location,
            LocationStateManagement.LOCATION_STATUS unableToStatus,
            string reasonUID,
            string reasonPin,
            DateTime? rebookDate,
            string photoPath,
            Action done,
            Action fail)
        {
            // Home locations are not sent to the server on this path.
            var updateServer = !Extensions.IsHome(location.Location);
            UnableToComplete(location, unableToStatus, reasonUID, reasonPin, rebookDate, photoPath, done, fail, updateServer);
        }

        public static void UnableToComplete(
            LocationWithDockets location,
            LocationStateManagement.LOCATION_STATUS unableToStatus,
            string reasonUID,
            string reasonPin,
            DateTime? rebookDate,
            string photoPath,
            Action done,
            Action fail,
            bool updateServer)
        {
            var statusUnableTo = LocationStateManagement.GetLocationStatus(unableToStatus);
			
            // Capture POD Images
            var imageUIDs = new List<string>();
            Base64Image image = null;
            if(!String.IsNullOrEmpty(photoPath))
            {
                // One stored image is attached to every docket at this location.
                image = new Base64Image { FilePath = photoPath };
                ImageRepository.Save(image);
            }
			
            // Update pickup dockets
            location.Location.Status = statusUnableTo;

            // Save POD
			DocketManager.POD_TYPE podType = Settings.IOS.Settings.UseNewServices ? DocketManager.POD_TYPE.PICKUP_SERIAL : DocketManager.POD_TYPE.PICKUP;
			
            // Each pickup docket gets the image as a POP, plus the reason and the unable status.
            foreach(var pickup in location.PickupDockets)
            {
                if(image != null)
                {
                    // Save it
                    string title = "Unable to Pickup @" + location.Location.Name;
                    var pop = DocketManager.AddPOPImageToDocket(pickup, image, false, title, podType, false);
                    imageUIDs.Add(pop.Poduid);						
                }

                pickup.PickupLocation.Status = statusUnableTo;
                pickup.ReasonUID = reasonUID;
                pickup.ReasonPIN = reasonPin;
							
                DocketManager.SaveDocket(pickup);
            }
			
            // A pending depart for the same docket is sent first; otherwise the server would still
            // see it as a pickup when the unable-to-deliver arrives.
            foreach(var delivery in location.DeliveryDockets)
            {
                // Make sure scheduled updates are done immediately
                // A scheduled Pickup delivery will show as pickup for unable to deliver!
                SendPendingPickupDepart(delivery);
				
                if(image != null)
                {
                    // Save it
                    string title = "Unable to Deliver @" + location.Location.Name;
                    var pod = DocketManager.AddPODImageToDocket(delivery,  image, false, title, DocketManager.POD_TYPE.UTD, false);
                    imageUIDs.Add(pod.Poduid);
                }

                delivery.DeliveryLocation.Status = statusUnableTo;
                delivery.ReasonUID = reasonUID;
                delivery.ReasonPIN = reasonPin;
                // Only deliveries carry the rebook date.
                delivery.RebookDate = rebookDate;

                DocketManager.SaveDocket(delivery);
            }
			
            // update unactioned items as unable to pickup
            foreach(var item in location.PickupItems)
            {
                if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED))
                {
                    item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP);
                    ItemManager.Save(item);
                }
            }

            // added this back in to make the Internet run sheet quantities work again for Mivoza
            // ... repeat for collected at delivery
            foreach(var item in location.DeliveryItems)
            {
                if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP))
                {
                    item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_DELIVER);
                    ItemManager.Save(item);
                }
            }

            // Update the server
            if(updateServer)
                DocketManager.UpdateDocketsToServer(
                    location.Dockets,
                    delegate {
						// done may be null here; fail is passed on unchanged.
						if(done != null)
							done();
                    },
                    fail);
        }

        /// <summary>
        /// Turns pickup dockets with no items, or with every item UNABLE_TO_PICKUP, into REJECTED.
        /// The empty case must come first: TrueForAll on an empty list is true, and that case goes
        /// through UpdateDocketStatus instead.
        /// </summary>
        private static void CleanupUnableToLoad(List<Docket> dockets)
        {
            foreach(var docket in dockets)
            {
                // From the home site, if the driver marked a docket as a rejection, and
                // no items were loaded, then we don't move the status from 'started'
                // to 'rejected'.
                if(docket.Items == null || docket.Items.Count == 0)
                {
                    DocketManager.UpdateDocketStatus(docket, DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED), docket.ReasonUID);
                }
                else if(docket.Items.TrueForAll(i => i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP)))
                {
                    var reason = docket.ReasonUID;
						
                    // Grab the reason from one of the items if the docket doesn't have one, as
                    // the older version of the store app uses the item reason instead.
                    if(String.IsNullOrEmpty(reason))
                    {
                        // The first item that has a reason supplies it.
                        var item = docket.Items.Find(i => String.IsNullOrEmpty(i.UnableReasonGuid) == false);
                        if(item != null)
                            reason = item.UnableReasonGuid;
                    }
                    
                    docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED);
                    docket.ReasonUID = reason;

                    DocketManager.SaveDocket(docket);
                    // Saved locally before the server update.
                    DocketManager.UpdateDocketToServer(docket, null, null);
                }
            }
        }

        public static void FinaliseRejectedHomePickups(List<Docket> docketsToAssess)
        {
            // Matches home pickups that are still STARTED but already have a reason.
            // PickupLocation must be non-null.
            var homePickups = docketsToAssess.FindAll(d => d.PickupLocation.IsHome() && !String.IsNullOrEmpty(d.ReasonUID) && d.Status == DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED));
            if(homePickups.Count > 0)
            {
                foreach(var docket in homePickups)
                {
                    docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED);
                    DocketManager.SaveDocket(docket);
                    DocketManager.UpdateDocketToServer(docket, null, null);
                }
            }
        }
		
        /// <summary>
        /// Returns false, changing nothing, when no depart is pending and the location is not a
        /// home that was unable to complete. Otherwise the pending depart is cancelled so it is
        /// never sent, and statuses are put back.
        /// </summary>
        public static bool ReturnToLastLocation(LocationWithDockets locationWithDockets)
        {
            DepartTimerData timerData = null;

            // If we're still in the timer period, the update hasn't been posted yet to the server
            // so we cancel the timer
            if(!DepartTimers.TryGetValue(locationWithDockets.Location.SiteCode, out timerData))
            {
                // if a location is not in the depart timers list, but is a 'home' location,
                // and has completed, this is ok to return to the location.
                if(IsHomeUnableToDeliver(locationWithDockets.Location) == false)
                    return false;
            }
            else
            {
                lock(timerLock)
                {
                    // stop the timer and discard
                    timerData.Timer.Change(-1, -1);
                    timerData.Timer.Dispose();
                    timerData.Timer = null;
					
                    DepartTimers.Remove(locationWithDockets.Location.SiteCode);
                     
                    // remove all the dockets for this location from the app state
                    RemoveLocationDocketsFromAppState(locationWithDockets.Location.SiteCode);                   
                }
            }
			
            // Update pickup dockets
            var arrivedStatus = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED);
            var rejected = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.REJECTED);
			
            locationWithDockets.Location.Status = arrivedStatus;
				
            foreach(var pickup in locationWithDockets.PickupDockets)
            {
                pickup.PickupLocation.Status = arrivedStatus;
					
                // Non-rejected pickups get their UNABLE_TO_PICKUP items back as UNACTIONED. A
                // rejected one that never arrived for delivery has its LoadDepartTime cleared.
                if(pickup.Status != rejected)
                {
                    // If items work unable to load, return them to pick to be picked up again.
                    foreach(var item in pickup.Items)
                    {
                        if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP))
                        {
                            item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED);
                            ItemManager.Save(item);
                        }
                    }
                }
                else if(pickup.ArrivedDeliveryDate == null)
                    pickup.LoadDepartTime = null;                
					
                DocketManager.SaveDocket(pickup);
            }
							
            // Update delivery dockets
            foreach(var delivery in locationWithDockets.DeliveryDockets)
            {
                delivery.DeliveryLocation.Status = arrivedStatus;
					
                if(delivery.Status != rejected)
                {
                    // If items were unable to deliver, pick then up again.
                    foreach(var item in delivery.Items)
                    {
                        if(item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_DELIVER))
                        {
                            item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP);
                            ItemManager.Save(item);
                        }
                    }
                }
					
                // Completed deliveries go back to STARTED with no completion date, so the next
                // depart can complete them again.
                if(delivery.Status == DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.COMPLETED))
                {
                    delivery.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED);
                    delivery.ActualDateCompleted = null;
                }
					
                DocketManager.SaveDocket(delivery);
            }

            return true;
        }	
        #endregion UnableToComplete

        #region Complete Location

        /// <summary>
        /// Only delivery-type dockets can complete: all items must be complete and there must be at
        /// least one POD. Items must be non-null.
        /// </summary>
        private static bool ReadyForCompletion(Docket docket)
        {
            // Check if all the items have been handled
            bool allItemsComplete = docket.Items.TrueForAll(delegate (Item i) { return i.IsComplete(); });
			
            var docketType = DocketTypeManagement.GetDocketType(docket);

            bool isDelivery = docketType == DocketTypeManagement.DOCKET_TYPE.CUSTOMER_DELIVERY ||
                docketType == DocketTypeManagement.DOCKET_TYPE.STORE_DELIVERY || 
                docketType == DocketTypeManagement.DOCKET_TYPE.CONDEV ||
                docketType == DocketTypeManagement.DOCKET_TYPE.STORE_PICKUP_AT_WAREHOUSE;
			
            // if delivery check pod only if relevant
            var pod = isDelivery && (docket.Pods != null && docket.Pods.Count > 0);
            // With no items, TrueForAll is true, so a docket with a POD and no items completes.
            return pod && allItemsComplete;
        }   
        #endregion Complete Run

        #region Complete at Unloading Warehouse

        /// <summary>
        /// Goes through dockets at the warehouse, and considers them complete
        /// if items are complete. Completed dockets are sent to the server.
        /// </summary>
        public static void FinishUnloadingAtWarehouse(LocationWithDockets warehouse)
        {
            foreach(var docket in warehouse.Dockets)
            {
                // Unlike ReadyForCompletion, this needs no POD. Dockets already COMPLETED are
                // skipped, so they are not sent again.
                if(docket.Status != DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.COMPLETED) && docket.Items.TrueForAll(i => i.IsComplete()))
                {
                    docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.COMPLETED);
                    docket.ActualDateCompleted = DateTime.Now;

                    DocketManager.SaveDocket(docket);

                    DocketManager.UpdateDocketToServer(docket, null, null);
                }
            }
        }        
		
        #endregion Complete at Unloading Warehouse

        #region Images

        private static void SendUTDImages(List<Docket> dockets)
        {
            foreach(var docket in dockets)
                SendUTDImages(docket);
        }

        /// <summary>
        /// Looks for a UTD POD image first, then a pickup POP image. An update is queued only when
        /// one is found.
        /// </summary>
        private static void SendUTDImages(Docket docket)
        {
            string image = null;

            // Legacy
            if(docket.Pods != null && docket.Pods.Count > 0)
            {
                var utd = docket.Pods.Find(p => p.Type == DocketManager.GetPodType(DocketManager.POD_TYPE.UTD));

                if(utd != null)
                {
                    var imagesRecord = DocketManager.GetPODImage(utd);
                    if(imagesRecord != null)
                        image = imagesRecord.Image;
                }
            }
			
            if(image == null && docket.Pops != null && docket.Pops.Count > 0)
            {
                //If we are using the new services then we look for a pickup serial otherwise we use Pick up
                DocketManager.POD_TYPE podType = Settings.IOS.Settings.UseNewServices ? DocketManager.POD_TYPE.PICKUP_SERIAL : DocketManager.POD_TYPE.PICKUP;
                var utd = docket.Pops.Find(p => p.Type == DocketManager.GetPodType(podType));
                if(utd != null)
                {
                    var imageRecord = DocketManager.GetPOPImage(utd);
                    if(imageRecord != null)
                        image = imageRecord.Image;
                }
            }

            // If we have an image, send it
            if(image != null)
            {
                new TaskQueueUpdateDocket(
                    docket,
                    DateTime.Now,
                    delegate { },
                    delegate { throw new Exception("Failed to Update Dockets"); }).Enqueue();
            }
        }

        #endregion Images
    }
}
