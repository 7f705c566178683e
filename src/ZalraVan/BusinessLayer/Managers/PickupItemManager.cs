/*
 * Turns items picked up at a location into dockets on the run sheet and pushes them to the server.
 * Bulk creation groups unscheduled, unactioned items by docket number, final destination and
 * warehouse flag. It builds one docket per group through the private builder, orders them after
 * the location's last docket, saves the run sheet and, if asked, pushes them at once. Dockets
 * built without pushing get NEW status and go out later through SendNewDocketsToServer. Each
 * docket item is the caller's own Item object, marked picked up and given fresh identifiers.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using Mivoza.Runtime.Logging;

namespace ZalraVan.BusinessLayer.Managers
{
    public class PickupItemManager
    {
        public PickupItemManager()
        {
        }

        /// <summary>
        /// Adds one item to the loading location's docket that has the same docket number, unless
        /// an item with that barcode is already there, in which case nothing changes; this path
        /// saves only that docket. With no such docket it builds a new one instead.
        /// </summary>
        public static void CreateDocketForNewPickupItem(PickupItem Item, LocationWithDockets LoadingLocation, LocationWithDockets DeliveryLocation)
        {
            //Docket under call
            Docket docket = LoadingLocation.Dockets.Find(d => d.DocketNumber == Item.DocketNumber);
            if (docket != null)
            {
                if (!docket.Items.Exists(i => i.Barcode == Item.Item.Barcode))
                {

                    docket.Items.Add(CreateNewItem(Item));
                    DocketManager.SaveDocket(docket);
                    return;
                }
            }
            else
            {
                //Docket not found then create a new docket
                docket = CreateDocketForNewPickupItems(new PickupItem[] { Item }, LoadingLocation, false);

                //add order ID to the new docket
                int ordinal = LoadingLocation.Dockets[LoadingLocation.Dockets.Count - 1].Ordinal + 1;
                // The new docket has NEW status and is already in the loading location and run
                // sheet from the builder. It takes an ordinal one above the last docket in that
                // location's list as read now, and is also added to the delivery location.
                docket.Ordinal = ordinal;

                //add created docket to the delivery location
                DeliveryLocation.Add(docket);

                RunSheetManager.Update(LoadingLocation.RunSheet);
            }
        }
        
        public static int CreateDocketsForNewPickupItems(List<PickupItem> Items, LocationWithDockets currentLocation)
        {
            return CreateDocketsForNewPickupItems(Items, currentLocation, true);
        }

        /// <summary>
        /// Returns the number of dockets created; a null or empty list, or one where no item passes
        /// the filter, gives 0 and saves nothing.
        /// </summary>
        public static int CreateDocketsForNewPickupItems(List<PickupItem> Items, LocationWithDockets currentLocation, bool sendToServer)
        {
            if (Items == null || Items.Count == 0)
                return 0;

            //<DocketNumber · FinalDestination · DeliverToWarehouse, list(PickupItem)>
            Dictionary<string, List<PickupItem>> dict = new Dictionary<string, List<PickupItem>>();

            foreach (var newPickupItem in Items)
            {
                // Scheduled items are skipped, and so are items whose status is neither null nor
                // the unactioned status.
                if (!newPickupItem.isScheduled)
                    if (newPickupItem.Item.Status == null || (newPickupItem.Item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED)))
                    {

                        // Grouping key: two items with "D1", "SYD" and true both go under
                        // "D1SYDTrue" and so share one docket.
                        string docketKey = DocketKey(newPickupItem.DocketNumber, newPickupItem.FinalDestination, newPickupItem.DeliverToWarehouse);

                        if (!dict.ContainsKey(docketKey))
                            dict.Add(docketKey, new List<PickupItem>());

                        dict[docketKey].Add(newPickupItem);
                    }
            }


            int newDocketsCount = 0;

            List<Docket> newDockets = new List<Docket>();

            foreach (List<PickupItem> orderedItems in dict.Values)
            {
                newDocketsCount++;
                Docket d = CreateDocketForNewPickupItems(orderedItems, currentLocation, sendToServer);
                // Ordinal is the Ordinal of the last docket in currentLocation.Dockets, read after
                // this docket is built, plus the running count: if that reads 5 for the second
                // group, the docket gets 7.
                int ordinal = currentLocation.Dockets[currentLocation.Dockets.Count - 1].Ordinal + newDocketsCount;
                d.Ordinal = ordinal;
                newDockets.Add(d);
            }

            // The push callbacks only log, so the push's outcome changes no docket; the run sheet
            // is saved whether or not the dockets were pushed.
            if (newDocketsCount > 0)
            {
                //need to sending add new dockets to server
                if (sendToServer)
                    DocketManager.AddDocketsToServer(newDockets.ToArray(),
                        () =>
                        {
                            Log.LogInfo("Added new Docket(s) to server ");

                        },
                        () =>
                        {
                            Log.LogError("Failed to update Docket(s) to server ");
                        });

                //save newly created docket to database
                RunSheetManager.Update(currentLocation.RunSheet);
            }
            return newDocketsCount;
        }

        /// <summary>
        /// Every shared value and the delivery target come from the first item, so callers must
        /// pass a non-empty group sharing docket number, final destination and warehouse flag. The
        /// docket is appended to the run sheet and to the location before it is returned.
        /// </summary>
        private static Docket CreateDocketForNewPickupItems(IList<PickupItem> DocketItems, LocationWithDockets currentLocation, bool sendingToServer)
        {
            Location locationFrom = LocationManager.Clone(currentLocation.Location);
            Location locationTo;
            Docket docket = DocketManager.CreateDocket();

            // The warehouse flag is checked first: it gives a cloned warehouse destination and
            // STORE_PICKUP even when the pickup happens at a warehouse.
            if (DocketItems[0].DeliverToWarehouse)
            {
                locationTo = LocationManager.Clone(LocationManager.GetWarehouseLocation());
                docket.Type = DocketManager.STORE_PICKUP;
            }
            else if (currentLocation.Location.IsWarehouse)
            {
                // The item's own DeliveryLocation object is used here without cloning, so the
                // TaskUID and Status set below also change it on the pickup item.
                locationTo = DocketItems[0].DeliveryLocation;
                docket.Type = DocketManager.STORE_PICKUP_AT_WAREHOUSE;
            }
            else
            {
                locationTo = DocketItems[0].DeliveryLocation;
                docket.Type = DocketManager.STORE_TO_STORE;
            }

            docket.FinalDestination = DocketItems[0].FinalDestination;
            locationTo.TaskUID = Guid.NewGuid().ToString().ToUpper();
            locationFrom.TaskUID = Guid.NewGuid().ToString().ToUpper();

            locationFrom.Status = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED);
            locationTo.Status = LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNACTIONED);

            DateTime dt = DateTime.Now;

            docket.PickupLocation = locationFrom;
            docket.DeliveryLocation = locationTo;
            docket.ActualStartDate = dt;
            docket.DocketDate = dt;

            docket.DocketNumber = DocketItems[0].DocketNumber;

            docket.DocketUID = Guid.NewGuid().ToString().ToUpper();
            docket.LoadDepartTime = dt;
            docket.RunNumber = currentLocation.RunSheet.RunNumber;

            // STARTED when the docket is sent right away, NEW when it is left for
            // SendNewDocketsToServer.
            if (!sendingToServer)
                docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.NEW);
            else
                docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED);

            docket.Items = new List<Item>();

            foreach (PickupItem PickedItem in DocketItems)
            {
                Item newItem = CreateNewItem(PickedItem);
                docket.Items.Add(newItem);
            }

            currentLocation.RunSheet.Dockets.Add(docket);
            currentLocation.Add(docket);

            return docket;
        }

        /// <summary>
        /// Each NEW docket is set to STARTED before its push so a later pass skips it. It is saved
        /// locally only in the success callback.
        /// </summary>
        public static void SendNewDocketsToServer(LocationWithDockets location)
        {
            foreach (Docket docket in location.Dockets)
                if (DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.NEW) == docket.Status)
                {

                    docket.Status = DocketStateManagement.GetDocketStatus(DocketStateManagement.DOCKET_STATUS.STARTED);

                    DocketManager.AddDocketToServer(docket,
                        () =>
                        {
                            Log.LogInfo(String.Format("Added new Docket {0} to server ", docket.DocketNumber));
                            DocketManager.SaveDocket(docket);
                        },
                        () =>
                        {
                            Log.LogError(String.Format("Failed to update Docket {0} to server ", docket.DocketNumber));
                        });
                }
        }

        /// <summary>
        /// Works on the pickup item's own Item object, not a copy; quantity is forced to 1 and
        /// three fresh uppercase GUIDs are assigned.
        /// </summary>
        private static Item CreateNewItem(PickupItem CreatedItem)
        {
            Item newItem = CreatedItem.Item;

            if (CreatedItem.DeliverToWarehouse)
                newItem.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP);
            else
                newItem.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP);

            newItem.Quantity = 1;
            newItem.CorrelationUID = Guid.NewGuid().ToString().ToUpper();
            newItem.PickupInstanceUID = Guid.NewGuid().ToString().ToUpper();
            newItem.DeliveryInstanceUID = Guid.NewGuid().ToString().ToUpper();

            return newItem;
        }

        private static string DocketKey(string docketNumber, string finalDestination, bool deliverToWarehouse)
        {
            return String.Format("{0}{1}{2}", docketNumber, finalDestination, deliverToWarehouse);
        }
    }
}
