/*
 * Exposes the remote driver service's lookup of a driver by username as a typed call through
 * DoHessianMethodCall in the HessianWrapper base. SetSettings fills static defaults private to
 * this class, which the parameterless and timeout constructors read, so it has to run before they
 * are used.
 */
namespace ZalraVan.Services
{
    using au.com.pelreza.mobile.drivermanagement.svc;
    using au.com.pelreza.mobile.drivermanagement;

    public class HessianDriverWrapper : HessianWrapper, MobileDriverManagementService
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
            defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : DEFAULT_TIMEOUT;
        }

        public HessianDriverWrapper() : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
        {
        }

        /// <summary>
        /// Unlike SetSettings, this argument is already in milliseconds and is passed to the base
        /// unchanged.
        /// </summary>
        public HessianDriverWrapper(int timeoutMilliseconds)
            : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Uses the given endpoint and credentials with the timeout from SetSettings, which is zero
        /// if that has not run.
        /// </summary>
        public HessianDriverWrapper(string server, string serviceName, string username, string password)
            : base(server, serviceName, username, password, defaultTimeout)
        {
        }

        public Driver GetDriver(string username)
        {
            return DoHessianMethodCall<Driver>(username);
        }
    }
}
