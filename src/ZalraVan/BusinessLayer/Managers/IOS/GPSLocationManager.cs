/*
 * Runs a CLLocationManager while GPS is enabled in settings. For a logged-on driver, it turns the
 * newest fix of each update into a MobileWebPosition and hands it to WebPositionsManager.
 * StartUpDatingLocations builds the manager and picks its distance filter from the battery charge
 * state, and StopUpdatingLocations tears it down. HandleLocationsUpdated throttles by the fixes'
 * own timestamps through lastReported, which each start resets.
 */
using System;
using CoreLocation;
using Mivoza.Runtime.Logging;
using UIKit;
using au.com.pelreza.mobile.geolocationmanagement;

namespace ZalraVan.BusinessLayer.Managers.IOS
{
    // Reports the device position of the logged on driver: one position per UpdatePeriod seconds of the positions' own time,
    // batched by WebPositionsManager.
    public class GPSLocationManager
    {
        private static GPSLocationManager instance;
        private static readonly object instanceLock = new object();

        private CLLocationManager locationManager;
        /// <summary>
        /// Timestamp of the last fix reported. MinValue makes the first fix after a start always
        /// pass the period check.
        /// </summary>
        private DateTime lastReported = DateTime.MinValue;

        // Seconds between two positions reported.
        public int UpdatePeriod { get; set; }

        private GPSLocationManager()
        {
            UpdatePeriod = ZalraVan.Settings.IOS.Settings.GPSUpdatePeriod;
        }

        public static GPSLocationManager getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new GPSLocationManager();
                return instance;
            }
        }

        // restart: start again with the current settings when already updating.
        public void StartUpDatingLocations(bool restart)
        {
            // If a manager is already running and restart is false, this call does nothing. With
            // restart, the old manager is stopped first, so a restart while GPS is disabled leaves
            // nothing running.
            if (locationManager != null)
            {
                if (!restart)
                    return;
                StopUpdatingLocations();
            }
            if (!ZalraVan.Settings.IOS.Settings.GPSEnabled)
            {
                Log.LogInfo("GPSLocationManager:: GPS is disabled in the settings.");
                return;
            }
            var state = BatteryStatusMonitor.Instance().BatteryState;
            // The distance filter is fixed here from the charge state at start time and changes
            // only when this method runs again.
            var onCharge = state == UIDeviceBatteryState.Charging || state == UIDeviceBatteryState.Full;
            locationManager = new CLLocationManager
            {
                DesiredAccuracy = ZalraVan.Settings.IOS.Settings.GPSAccuracy,
                DistanceFilter = onCharge ? ZalraVan.Settings.IOS.Settings.GPSDistanceFilter : ZalraVan.Settings.IOS.Settings.GPSDistanceOffChargeFilter
            };
            lastReported = DateTime.MinValue;
            locationManager.LocationsUpdated += HandleLocationsUpdated;
            locationManager.StartUpdatingLocation();
            Log.LogInfo("GPSLocationManager:: Started updating locations every " + UpdatePeriod + " seconds.");
        }

        public void StopUpdatingLocations()
        {
            if (locationManager == null)
                return;
            locationManager.StopUpdatingLocation();
            locationManager.LocationsUpdated -= HandleLocationsUpdated;
            locationManager = null;
        }

        private void HandleLocationsUpdated(object sender, CLLocationsUpdatedEventArgs e)
        {
            var auth = AuthenticationManager.Current;
            // Fixes are dropped while nobody is logged on, and lastReported does not advance for
            // them.
            if (auth == null || !auth.IsAuthenticated || e.Locations.Length == 0)
                return;
            // The last element is the newest fix in the batch.
            var location = e.Locations[e.Locations.Length - 1];
            // With UpdatePeriod 30 and the last report at 10:00:00, a fix stamped 10:00:20 is
            // skipped and one stamped 10:00:31 is sent.
            if (((DateTime)location.Timestamp).Subtract(lastReported).TotalSeconds < UpdatePeriod)
                return;
            lastReported = (DateTime)location.Timestamp;
            var position = new MobileWebPosition
            {
                latitude = location.Coordinate.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
                longitude = location.Coordinate.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
                speed = location.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture),
                accuracy = location.HorizontalAccuracy.ToString(System.Globalization.CultureInfo.InvariantCulture),
                heading = location.Course.ToString(System.Globalization.CultureInfo.InvariantCulture),
                eventTime = ((DateTime)location.Timestamp).ToLocalTime()
            };
            WebPositionsManager.AddLocationForBatchProcessing(auth.DriverGUID, ZalraVan.Settings.IOS.Settings.DeviceIP, position);
        }
    }
}
