/*
 * Exposes the remote code-table service as typed methods, each passing its arguments to
 * DoHessianMethodCall in the HessianWrapper base along with the expected result type. Connection
 * details live in static fields that belong to this class alone. SetSettings must therefore run
 * before the parameterless or timeout-only constructors, which otherwise pass null strings and a
 * zero timeout.
 */
namespace ZalraVan.Services
{
    using au.com.pelreza.mobile.codetablemanagement.svc;
    using au.com.pelreza.mobile.codetablemanagement;

    public class HessianCodeTableWrapper : HessianWrapper, MobileCodeTableManagementService
    {
        private const int DEFAULT_TIMEOUT = 60000;
        private static string defaultServer;
        private static string defaultServiceName;
        private static string defaultUsername;
        private static string defaultPassword;
        private static int defaultTimeout;

        /// <summary>
        /// Takes the timeout in seconds but stores milliseconds: 30 becomes 30000, while 0 or a
        /// negative value falls back to 60000.
        /// </summary>
        public static void SetSettings(string server, string serviceName, string username, string password, int timeoutSeconds = 0)
        {
            defaultServer = server;
            defaultServiceName = serviceName;
            defaultUsername = username;
            defaultPassword = password;
            defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : DEFAULT_TIMEOUT;
        }

        public HessianCodeTableWrapper() : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
        {
        }

        public HessianCodeTableWrapper(int timeoutMilliseconds)
            : base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Uses the given endpoint, but the timeout still comes from the last SetSettings call.
        /// </summary>
        public HessianCodeTableWrapper(string server, string serviceName, string username, string password) : base(server, serviceName, username, password, defaultTimeout)
        {
        }

        public CodeTables[] GetCodeTables()
        {  
            return DoHessianMethodCall<CodeTables[]>();
        }

        public CodeTables GetCodeTableByName(string codeTableName)
        {
            return DoHessianMethodCall<CodeTables>(codeTableName);
        }
    }
}
