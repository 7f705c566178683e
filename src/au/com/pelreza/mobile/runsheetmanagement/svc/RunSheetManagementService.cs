/*
 * Declares the remote operations on run sheets and dockets: fetching a sheet by GUID or device id,
 * reporting status changes for sheets, dockets and locations, acknowledging dispatches, adding,
 * unallocating and transferring dockets, uploading an image, and requesting drop zones and store
 * locations. Most bool-returning calls take the DateTime of the change, and four calls also take
 * an Authentication.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.securitymanagement;

namespace au.com.pelreza.mobile.runsheetmanagement.svc
{
	public interface RunSheetManagementService
	{
		bool RequestRunSheetDispatchForLoggedInDriver (Authentication auth);
		RunSheet GetRunSheet (string guid);
		RunSheet GetRunSheetForDevice (string deviceId);
		bool EndOfDay (string runId, Authentication auth, DateTime date);
		bool UpdateRunSheetStatus (string runSheetGUID, string status, string reason, DateTime date);
		Docket GetDocket (string docketUID);
		bool UpdateDocket (Docket docket, DateTime date);
		bool AddDocket (Docket docket, string runSheetGuid, DateTime date);
		bool UpdateDockets (Docket[] dockets, DateTime date);
		/// <summary>
		/// One status and reason are passed with the whole array of docket UIDs, as
		/// UpdateLocationsStatus does for task UIDs.
		/// </summary>
		bool UpdateDocketsStatus (string[] docketUIDs, string docketStatus, string reason, DateTime date);
		bool AcknowledgeRunSheetDispatch (string runsheetUID, string deviceID, DateTime date);
		bool AcknowledgeDocketDispatch (string docketUID, string deviceID, DateTime date);
		bool UpdateLocationStatus (string taskUID, string locationStatus, string reason, DateTime date);
		bool UpdateLocationsStatus (string[] taskUIDs, string locationStatus, string reason, DateTime date);
		bool UnallocateDocket (string docketUID, DateTime date);
		bool TransferDocket (string docketUID, string runID, DateTime date);
		string[] GetAvailableRunIds ();
		bool UpdateImage (string[] UIDs, string base64Image, DateTime date);
		bool RequestDropZonesForItems (string runID, Authentication auth);
		List<Item> GetDropZonesForItems (string runGUID, Authentication auth);
		List<Location> GetAllStoreLocations ();
		bool TransferDockets (string[] docketUIDs, string runID, DateTime date);
		Docket[] GetDockets (string[] docketUIDs);
	}
}
