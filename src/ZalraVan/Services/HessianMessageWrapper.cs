/*
 * Wraps the remote message service: it fetches all messages for a driver, a chosen set by GUID or
 * a single message, and acknowledges one message from a device. Every method forwards its
 * arguments to DoHessianMethodCall in the HessianWrapper base with the expected result type.
 * Connection defaults are static fields of this class set by SetSettings, which must run before
 * the parameterless or timeout-only constructor. Otherwise those constructors pass null strings
 * and a zero timeout.
 */
namespace ZalraVan.Services
{
    using au.com.pelreza.mobile.messagemanagement;
    using au.com.pelreza.mobile.messagemanagement.svc;

    public class HessianMessageWrapper : HessianWrapper, MessageManagementService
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
            // A timeout of 10 seconds is stored as 10000 ms; 0, the parameter default, gives 60000
            // ms.
            defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : DEFAULT_TIMEOUT;
        }

        public HessianMessageWrapper() : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
        {
        }

        public HessianMessageWrapper(int timeoutMilliseconds)
            : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
        {
        }

        public HessianMessageWrapper(string server, string serviceName, string username, string password)
            : base(server, serviceName, username, password, defaultTimeout)
        {
        }

        public System.Collections.Generic.List<Message> GetDriverMessages(string driverGUID)
        {
            return DoHessianMethodCall<System.Collections.Generic.List<Message>>(driverGUID);
        }
        
        /// <summary>
        /// The guids array and the driver GUID are forwarded as two separate arguments in that
        /// order.
        /// </summary>
        public System.Collections.Generic.List<Message> GetMessages(string[] guids, string driverGUID)
        {
            return DoHessianMethodCall<System.Collections.Generic.List<Message>>(guids, driverGUID);
        }
        
        public Message GetMessage(string guid, string driverGUID)
        {
            return DoHessianMethodCall<Message>(guid, driverGUID);
        }

        public bool AcknowledgeDriverMessage(string deviceId, string messageGUID)
        {
            return DoHessianMethodCall<bool>(deviceId, messageGUID);
        }
    }
}
