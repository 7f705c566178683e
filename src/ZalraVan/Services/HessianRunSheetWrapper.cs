/*
 * A client for the run sheet service: it fetches run sheets and dockets and reports status,
 * acknowledgements, transfers and images. Each public method passes its own arguments, in order,
 * to the base DoHessianMethodCall. That helper takes the calling method from the stack and uses
 * its name and signature as the remote call. So these methods must stay direct callers and keep
 * the same names and parameters as RunSheetManagementService. Static defaults set by SetSettings
 * feed the constructors.
 */
using System;
using hessiancsharp.client;
using hessiancsharp.io;
using au.com.pelreza.mobile.runsheetmanagement.svc;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using System.Collections.Generic;

namespace ZalraVan.Services
{
	public class HessianRunSheetWrapper : HessianWrapper, RunSheetManagementService
	{
		/// <summary>
		/// 600000 ms, which is ten minutes, used when SetSettings gets no positive timeout.
		/// </summary>
		const int DEFAULT_TIMEOUT = 600000;

		static string defaultServer;
		static string defaultServiceName;
		static string defaultUsername;
		static string defaultPassword;
		static int defaultTimeout;

        /// <summary>
        /// timeoutSeconds:  if specified will be converted to miliseconds
        /// if 0 or less then default timeout is used.
        /// </summary>
        public static void SetSettings(string server, string serviceName, string username, string password, int timeoutSeconds)
		{
			defaultServer = server;
			defaultServiceName = serviceName;
			defaultUsername = username;
			defaultPassword = password;
			// Seconds become milliseconds: 45 gives 45000, while 0 or -5 gives 600000.
			defaultTimeout = timeoutSeconds > 0 ? timeoutSeconds*1000 : DEFAULT_TIMEOUT;
		}

		/// <summary>
		/// If SetSettings has not run, the server and service name are null and their concatenation
		/// is empty, so the Uri creation in the base constructor throws.
		/// </summary>
		public HessianRunSheetWrapper ()
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, defaultTimeout)
		{
		}

		public HessianRunSheetWrapper (int timeoutMilliseconds)
			: base(defaultServer, defaultServiceName, defaultUsername, defaultPassword, timeoutMilliseconds)
		{
		}

		/// <summary>
		/// Takes an explicit endpoint and credentials, but the timeout still comes from the static
		/// default, which stays 0 until SetSettings runs.
		/// </summary>
		public HessianRunSheetWrapper (string server, string serviceName, string username, string password)
			: base(server, serviceName, username, password, defaultTimeout)
		{
		}



		public bool RequestRunSheetDispatchForLoggedInDriver (Authentication auth)
		{
			// When XCS routing is on and the current action is Enqueue or Send, this returns true
			// once the message is handed off, without any answer from the server.
			return DoHessianMethodCall<bool> (auth);
		}


		public RunSheet GetRunSheet (string guid)
		{
			// Under XCS, an Enqueue or Send action, or an empty invoke reply, makes this return
			// null.
			return DoHessianMethodCall<RunSheet> (guid);
		}

		public RunSheet GetRunSheetForDevice (string deviceId)
		{
			return DoHessianMethodCall<RunSheet> (deviceId);
		}


		public bool EndOfDay (string runId, Authentication auth, DateTime date)
		{
			return DoHessianMethodCall<bool> (runId, auth, date);
		}


		public bool UpdateRunSheetStatus (string runSheetGUID, string status, string reason, DateTime date)
		{
			return DoHessianMethodCall<bool> (runSheetGUID, status, reason, date);
		}


		public Docket GetDocket (string docketUID)
		{
			return DoHessianMethodCall<Docket> (docketUID);
		}

		public bool UpdateDocket (Docket docket, DateTime date)
		{
			return DoHessianMethodCall<bool> (docket, date);
		}

		public bool AddDocket (Docket docket, string runSheetGuid, DateTime date)
		{
			return DoHessianMethodCall<bool> (docket, runSheetGuid, date);
		}

		public bool UpdateDockets (Docket[] dockets, DateTime date)
		{
			return DoHessianMethodCall<bool> (dockets, date); 
		}

		public bool UpdateDocketsStatus (string[] docketUIDs, string docketStatus, string reason, DateTime date)
		{
			return DoHessianMethodCall<bool> (docketUIDs, docketStatus, reason, date); 
		}


		public bool AcknowledgeRunSheetDispatch (string runsheetUID, string deviceID, DateTime date)
		{
			return DoHessianMethodCall<bool> (runsheetUID, deviceID, date);
		}


		public bool AcknowledgeDocketDispatch (string docketUID, string deviceID, DateTime date)
		{
			return DoHessianMethodCall<bool> (docketUID, deviceID, date);
		}


		public bool UpdateLocationStatus (string taskUID, string locationStatus, string reason, DateTime date)
		{
			return DoHessianMethodCall<bool> (taskUID, locationStatus, reason, date);
		}

		public bool UpdateLocationsStatus (string[] taskUIDs, string locationStatus, string reason, DateTime date)
		{
			return DoHessianMethodCall<bool> (taskUIDs, locationStatus, reason, date);
		}


		public bool UnallocateDocket (string docketUID, DateTime date)
		{
			return DoHessianMethodCall<bool> (docketUID, date);
		}

		public bool TransferDocket (string docketUID, string runID, DateTime date)
		{
			return DoHessianMethodCall<bool> (docketUID, runID, date);
		}

		public string[] GetAvailableRunIds()
		{
			// Sends an empty argument array, which matches the remote method with no parameters.
			return DoHessianMethodCall<string[]> ();
		}

		public bool UpdateImage (string[] UIDs, string base64Image, DateTime date)
		{
			return DoHessianMethodCall<bool> (UIDs, base64Image, date);
		}

		public bool RequestDropZonesForItems (string runID, Authentication auth)
		{
			return DoHessianMethodCall<bool> (runID, auth);
		}

		public List<Item> GetDropZonesForItems (string runGUID, Authentication auth)
		{
			return DoHessianMethodCall<List<Item>> (runGUID, auth);
		}

		public List<Location> GetAllStoreLocations()
		{
			return DoHessianMethodCall<List<Location>> ();
		}

		public bool TransferDockets (string[] docketUIDs, string runID, DateTime date)
		{
			return DoHessianMethodCall<bool> (docketUIDs, runID, date);
		}

		public Docket[] GetDockets (string[] docketUIDs)
		{
			// The cast to object makes the array travel as a single argument. Without it, the
			// params array would be the string array itself, and each UID would become a separate
			// argument.
			return DoHessianMethodCall<Docket[]> ((object)docketUIDs);
		}
	}
}
