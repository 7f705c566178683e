/*
 * A serializable run sheet holding an id, run number, GUID, status string, last-modified time and
 * its list of Docket objects. IsHomeRun scans the dockets with the IsHome extension, which treats
 * a location as a home when it is neither a store nor a warehouse. InProgress and InEndState each
 * ask RunSheetStateManagement.GetRunSheetStatus for this sheet's status and match it against a
 * fixed set of states.
 */
using System;
using System.Collections.Generic;
using ZalraVan.BusinessLayer.Managers;

namespace au.com.pelreza.mobile.runsheetmanagement
{
	[Serializable]
	public class RunSheet 
	{
		private int runSheetId; // int
		private String runNumber; // java.lang.String
		private String guid; // java.lang.String
		private String status; // java.lang.String
		private DateTime lastModified; // java.util.Date
		/// <summary>
		/// May be null; IsHomeRun checks for that before scanning.
		/// </summary>
		private List<Docket> dockets; // java.util.List

		public int RunSheetId
		{
			get { return runSheetId; }
			set { runSheetId = value; }
		}

		public String RunNumber
		{
			get { return runNumber; }
			set { runNumber = value; }
		}

		public String Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public String Status
		{
			get { return status; }
			set { status = value; }
		}

		public DateTime LastModified
		{
			get { return lastModified; }
			set { lastModified = value; }
		}

		public List<Docket> Dockets
		{
			get { return dockets; }
			set { dockets = value; }
		}

		// A run that picks up from or delivers to customers' homes.
		public bool IsHomeRun
		{
			// A null or empty docket list gives false. Because || short-circuits, the delivery
			// location is only tested when the pickup location is not a home.
			get { return dockets != null && dockets.Exists(d => d.PickupLocation.IsHome() || d.DeliveryLocation.IsHome()); }
		}

		// Started and not yet completed (the states RunSheetCriteria.Started finds).
		public bool InProgress()
		{
			// The status is looked up on every call, not cached. Any status outside the four
			// listed, COMPLETED and REJECTED included, falls through to false.
			switch (RunSheetStateManagement.GetRunSheetStatus(this))
			{
				case RunSheetStateManagement.RUN_SHEET_STATUS.STARTED:
				case RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE:
				case RunSheetStateManagement.RUN_SHEET_STATUS.END_OF_DAY:
				case RunSheetStateManagement.RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE:
					return true;
			}
			return false;
		}

		// Completed or rejected (the states RunSheetCriteria.CanBeCleared finds).
		public bool InEndState()
		{
			// This set shares no state with InProgress's, so the two never both return true; a
			// sheet in neither set makes both return false.
			switch (RunSheetStateManagement.GetRunSheetStatus(this))
			{
				case RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED:
				case RunSheetStateManagement.RUN_SHEET_STATUS.REJECTED:
					return true;
			}
			return false;
		}
	}
}
