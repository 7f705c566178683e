/*
 * A client for the security service: device login and logoff, notification registration and pings.
 * Like the other wrappers, it passes each method's arguments to the base DoHessianMethodCall,
 * which finds the remote method from the calling method. The endpoint, credentials and timeout
 * come from static fields that SetSettings fills.
 */
using hessiancsharp.client;
using hessiancsharp.io;
using au.com.pelreza.mobile.securitymanagement.svc;
using au.com.pelreza.mobile.securitymanagement;

namespace ZalraVan.Services
{
	public class HessianSecurityWrapper : HessianWrapper, SecurityManagementService
	{
		/// <summary>
		/// 60000 ms, which is one minute, chosen when SetSettings gets a timeoutSeconds of 0 or
		/// less.
		/// </summary>
		const int DEFAULT_TIMEOUT = 60000;

		static string defaultServer;
		static string defaultServiceName;
		static string defaultUsername;
		static string defaultPassword;
		static int defaultTimeout;

		public static void SetSettings(string server, string serviceName, string username, string password, int timeoutSeconds=0)
		{
			defaultServer = server;
			defaultServiceName = serviceName;
			defaultUsername = username;
			defaultPassword = password;
			// timeoutSeconds is optional here: leaving it out gives 60000, and 20 gives 20000.
			defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds*1000 : DEFAULT_TIMEOUT;
		}


		public HessianSecurityWrapper()
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
		{
		}

		public HessianSecurityWrapper(int timeoutMilliseconds)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
		{
		}

		public HessianSecurityWrapper(string server, string serviceName, string username, string password)
			: base(server, serviceName, username, password, defaultTimeout)
		{
		}


		public bool RegisterDeviceIDForNotifications (string phoneToken, string deviceID)
		{
			return DoHessianMethodCall<bool> (phoneToken, deviceID);
		}

		public Authentication LoginAndRegister (string deviceId, string deviceIPAddress, Authentication authenticationToken)
		{
			// Under XCS, an Enqueue or Send action, or an empty invoke reply, makes this return
			// null instead of an Authentication.
			return DoHessianMethodCall<Authentication> (deviceId, deviceIPAddress, authenticationToken);
		}

		public Authentication LogoffAndDeRegister (string deviceId, string deviceIPAddress, Authentication authenticationToken)
		{
			return DoHessianMethodCall<Authentication> (deviceId, deviceIPAddress, authenticationToken);
		}

		public bool DevicePing (string deviceId, string deviceIPAddress)
		{
			return DoHessianMethodCall<bool> (deviceId, deviceIPAddress);
		}
	}
}
