/*
 * Gives the app static access to two sets of locations: run-sheet Location records from
 * LocationRepository (warehouses, stores, customers) and the catalogue of StoreLocation records
 * from StoreLocationRepository. Most methods pass straight through to a repository. The extra
 * logic picks a default warehouse and filters run-sheet stores by status string. It also compares
 * the catalogue with the run sheet by SiteCode, converts catalogue entries to Location and clones
 * a Location field by field. The catalogue is refreshed through TaskQueueGetAllStoreLocations,
 * which is queued when entries already exist and invoked otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using ZalraVan.DataAccessLayer;
using Mivoza.Runtime.Logging;

namespace ZalraVan.BusinessLayer.Managers
{
    public class LocationManager
    {
        #region static methods
        /// <summary>
        /// Returns the first warehouse in repository order. When the repository gives null or an
        /// empty list, it logs a warning and returns null, so callers must handle null.
        /// </summary>
        public static Location GetWarehouseLocation()
        {
            Location warehouseLocation = null;
            var locations = GetAllWarehouseLocationsForRunSheet();
            if (locations != null && locations.Count > 0)
                warehouseLocation = locations[0];
            else
                Log.LogWarn("No Warehouse locations in the system!!");
            return warehouseLocation;
        }

        public static void Save(Location location)
        {
            LocationRepository.Save(location);
        }

        public static Location FindBySiteCode(string siteCode)
        {
            return LocationRepository.FindBySiteCode(siteCode);
        }

        public static Location FindByName(string name)
        {
            return LocationRepository.FindByName(name);
        }

        public static List<Location> GetAllWarehouseLocationsForRunSheet()
        {
            return LocationRepository.FindWareHouses();
        }

        public static List<Location> GetAllStoreLocationsForRunSheet()
        {
            return LocationRepository.FindStores();
        }

        /// <summary>
        /// Keeps stores whose Status string is "Unactioned" or "Unknown", the strings
        /// LocationStateManagement produces for those two values. A null store list yields an empty
        /// list rather than null.
        /// </summary>
        public static List<Location> GetAllUnActionedStoreLocationsForRunSheet()
        {
            List<Location> stores = GetAllStoreLocationsForRunSheet();
            if (stores == null)
                return new List<Location>();
            return (from Location l in stores 
                    where (l.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNACTIONED) || 
                           l.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNKNOWN)) 
                    select l).ToList<Location>();
        }

        public static List<Location> GetAllCustomerLocationsForRunSheet()
        {
            return LocationRepository.FindCustomers();
        }
        #endregion

        #region static methods store locations
        /// <summary>
        /// Example: with 0 stored catalogue entries the download task is invoked directly; with 1
        /// or more it is queued.
        /// </summary>
        public static void DownloadStoreLocations()
        {
            DownloadStoreLocations(StoreLocationRepository.Count() > 0);
        }

        public static void DownloadStoreLocations(bool enqueue)
        {
            if (enqueue)
                new TaskQueueGetAllStoreLocations().Enqueue();
            else
                new TaskQueueGetAllStoreLocations().Invoke();
        }

        public static void Save(Core.MT.BusinessLayer.StoreLocation location)
        {
            StoreLocationRepository.Save(location);
        }

        public static void DeleteAllStoreLocations()
        {
            StoreLocationRepository.DeleteAll();
        }

        /// <summary>
        /// Sorted by Name with the default string ordering; each call builds a new list.
        /// </summary>
        public static List<Core.MT.BusinessLayer.StoreLocation> GetAllStoreLocations()
        {
            return new List<Core.MT.BusinessLayer.StoreLocation>(StoreLocationRepository.GetAll().OrderBy(s => s.Name).ToList<Core.MT.BusinessLayer.StoreLocation>());
        }

        /// <summary>
        /// A catalogue entry is dropped when its SiteCode equals the SiteCode of any run-sheet
        /// store, e.g. catalogue {A,B,C} with run stores {B} gives {A,C}. The SiteCode projection
        /// of the run stores is rebuilt for each catalogue entry.
        /// </summary>
        public static List<Core.MT.BusinessLayer.StoreLocation> GetAllStoreLocationsNotInRun()
        {
            var runStores = GetAllStoreLocationsForRunSheet();
            return StoreLocationRepository.GetAll().Where(a => !runStores.Select(r => r.SiteCode).Contains(a.SiteCode)).ToList<Core.MT.BusinessLayer.StoreLocation>();
        }

        /// <summary>
        /// Converts each catalogue entry with toLocation, keeping the Name order from
        /// GetAllStoreLocations.
        /// </summary>
        public static List<Location> GetAllStoreLocationsAsLocations()
        {
            List<Location> storeLocations = new List<Location>();
            var locations = GetAllStoreLocations();
            foreach (Core.MT.BusinessLayer.StoreLocation loc in locations)
                storeLocations.Add(loc.toLocation());
            return storeLocations;
        }

        /// <summary>
        /// Unlike its neighbours this is an instance method, so callers need a LocationManager
        /// object to use it.
        /// </summary>
        public Core.MT.BusinessLayer.StoreLocation GetStoreLocationByName(string name)
        {
            return StoreLocationRepository.GetStoreLocationByName(name);
        }

        #endregion

        #region static methods
        /// <summary>
        /// Copies thirteen fields into a new Location and leaves any other field at its default. If
        /// copying throws, for example because location is null, the error is logged and the partly
        /// filled or empty object is still returned, so the result is never null.
        /// </summary>
        public static Location Clone(Location location)
        {
            Location cloned = new Location();
            try
            {
                cloned.Address1 = location.Address1;
                cloned.Address2 = location.Address2;
                cloned.Contact = location.Contact;
                cloned.IsStore = location.IsStore;
                cloned.IsWarehouse = location.IsWarehouse;
                cloned.Name = location.Name;
                cloned.Phone = location.Phone;
                cloned.Postcode = location.Postcode;
                cloned.SiteCode = location.SiteCode;
                cloned.State = location.State;
                cloned.Status = location.Status;
                cloned.Suburb = location.Suburb;
                cloned.TaskUID = location.TaskUID;
            }
            catch (Exception e)
            {
                Log.LogErrorStr("Failed to clone location", e);
            }
            return cloned;
        }
        #endregion
    }
}
