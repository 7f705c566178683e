/*
 * Sends a batch of device positions for a driver to the remote geolocation service and returns the
 * boolean that DoHessianMethodCall in the HessianWrapper base yields. Endpoint, credentials and
 * timeout come from static defaults that SetSettings fills for this class only. Each wrapper class
 * keeps its own copy, so configuring another wrapper does not configure this one.
 */
namespace ZalraVan.Services
{
    using au.com.pelreza.mobile.geolocationmanagement.svc;
    using au.com.pelreza.mobile.geolocationmanagement;

    public class HessianGeoLocationWrapper : HessianWrapper, GeolocationManagementService
    {
        private const int DEFAULT_TIMEOUT = 60000;
        private static string defaultServer;
        private static string defaultServiceName;
        private static string defaultUsername;
        private static string defaultPassword;
        private static int defaultTimeout;

        public static void SetSettings(string server, string serviceName, string username, string password, int timeoutSeconds = 0)
        {
            defaultServer = server;
            defaultServiceName = serviceName;
            defaultUsername = username;
            defaultPassword = password;
            // Seconds in, milliseconds stored; a non-positive value selects the 60000 ms default.
            defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : DEFAULT_TIMEOUT;
        }

        public HessianGeoLocationWrapper() : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
        {
        }

        /// <summary>
        /// Overrides only the timeout, in milliseconds; the other connection values still come from
        /// SetSettings.
        /// </summary>
        public HessianGeoLocationWrapper(int timeoutMilliseconds)
            : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
        {
        }

        public HessianGeoLocationWrapper(string server, string serviceName, string username, string password)
            : base(server, serviceName, username, password, defaultTimeout)
        {
        }

        public bool ReportGeoPositions(string driverGUID, string deviceIPAddress, MobileWebPositionCollection webPositions)
        {
			return DoHessianMethodCall<bool>(driverGUID, deviceIPAddress, webPositions);
        }
    }
}
