/*
 * Persists run sheets with their dockets and locations, picks the current sheet, and clears old
 * finished ones. GetCurrent prefers a sheet in an in-progress status and otherwise falls back to
 * GetNext, which picks the earliest not-started sheet by its first docket's date. Save stamps
 * LastModified. ClearRunSheets checks that time and the server-saved state of every POP and POD
 * before calling Delete, which removes the dockets, the photo folder and the sheet row.
 */
using System;
using Catnap;
using System.Collections.Generic;
using Catnap.Citeria.Operations;
using Catnap.Citeria;
using Catnap.Citeria.Conditions;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Settings.IOS;
using System.IO;
using Mivoza.Runtime.Logging;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.DataAccessLayer
{
    public class RunSheetRepository
    {

        /// <summary>
        /// Returns the first sheet in any Started status. The scope is closed before falling back
        /// to GetNext, which opens its own.
        /// </summary>
        public static RunSheet GetCurrent()
        {
            using (var scope = UnitOfWork.Start()) {
                var criteria = new RunSheetCriteria().Started();
				List<RunSheet> runSheets = (List<RunSheet>)scope.Session.List<RunSheet>(criteria);

                if (runSheets != null && runSheets.Count > 0)
                    return runSheets[0];
            }

            return GetNext();
        }

		public static RunSheet GetNext()
		{
			using (var scope = UnitOfWork.Start()) {
				var criteria = new RunSheetCriteria().NotStarted();
				List<RunSheet> runSheets = (List<RunSheet>)scope.Session.List<RunSheet>(criteria);

				if (runSheets != null && runSheets.Count > 0) {
					
					// Orders by the first docket's DocketDate, earliest first, with undated sheets
					// ahead of dated ones. For example, dates of 10:00, none and 09:00 sort to
					// none, 09:00, 10:00, so the undated sheet is returned. Every sheet must have
					// at least one docket, because Dockets[0] is read unconditionally.
					runSheets.Sort (delegate(RunSheet x, RunSheet y) {

						if (x.Dockets [0].DocketDate.HasValue) {
							if (y.Dockets [0].DocketDate.HasValue) {
								return DateTime.Compare (x.Dockets [0].DocketDate.Value, y.Dockets [0].DocketDate.Value);
							}
						}

						// This is reached only when at most one of the two dates is present; two
						// undated sheets compare as equal.
						if ((!x.Dockets [0].DocketDate.HasValue) && (!y.Dockets [0].DocketDate.HasValue)) {
							return 0;
						}


						// If x is undated and y is dated, x goes first; if x is dated and y is
						// undated, y goes first.
						if (!x.Dockets [0].DocketDate.HasValue)
							return -1;
									 
						else
							return 1;

					});
					return runSheets [0];
				}
					
				return null;
			}

		}


		public static void ClearRunSheets()
		{
			List<RunSheet> runSheets = null;
			using (var scope = UnitOfWork.Start()) {
				var criteria = new RunSheetCriteria().CanBeCleared();

				runSheets = (List<RunSheet>)scope.Session.List<RunSheet>(criteria);

			}

			foreach (RunSheet runSheet in runSheets) {

				bool canSheetBeDeleted = false;
				// A sheet is considered only when its LastModified is older than the
				// DeleteRunAfterXMinutes setting. For example, with a setting of 60, a sheet saved
				// 90 minutes ago is checked and one saved 30 minutes ago is kept.
				if (DateTime.Now.Subtract (runSheet.LastModified).TotalMinutes > Settings.IOS.Settings.DeleteRunAfterXMinutes) {

					canSheetBeDeleted = true;
					foreach (Docket docket in runSheet.Dockets) {
						// for all pops and pods for this docket 
						// ensure that we have dealt with all images
						if (docket.Pops != null) {
							// A proof record blocks deletion if it is not saved on the server, or
							// if it has an image (ImageId above zero) that ImageRepository reports
							// as unsaved. An ImageId of zero skips the image check.
							foreach (POP pop in docket.Pops) {
								// if any images are unsaved - cann't delete all
								if ((!pop.SavedOnServer) || ((pop.ImageId > 0) && (!ImageRepository.ImageSavedOnServer (pop.ImageId)))) {
									canSheetBeDeleted = false;
									break;
								}
							}
							// This break also leaves the docket loop, so a single unsaved POP or
							// POD keeps the whole sheet.
							if (!canSheetBeDeleted)
								break;
						}
						// A null Pods list, like a null Pops list, is treated as nothing to check
						// rather than as unsaved.
						if (docket.Pods != null) {
							foreach (POD pod in docket.Pods) {
								if ((!pod.SavedOnServer) || ((pod.ImageId > 0) && (!ImageRepository.ImageSavedOnServer (pod.ImageId)))) {
									// if any images are unsaved - can't delete all
									canSheetBeDeleted = false;
									break;
								}
							}
							if (!canSheetBeDeleted)
								break;
						}

					}

				} 
				// Each Delete call opens its own unit of work, after the query scope has already
				// closed.
				if (canSheetBeDeleted)
					Delete (runSheet);
			}

		}

		public static RunSheet Find(int runSheetID)
        {
			RunSheet runSheet = null;
			using (var scope = UnitOfWork.Start()) {
				runSheet = scope.Session.Get<RunSheet>(runSheetID);
            }
			return runSheet;
        }

		public static RunSheet FindByRunSheetNumber(string runSheetNumber)
		{
			using (var scope = UnitOfWork.Start()) {
				var criteria = new RunSheetCriteria().ByRunNumber(runSheetNumber);
				List<RunSheet> runSheets = (List<RunSheet>)scope.Session.List<RunSheet>(criteria);

				if (runSheets != null && runSheets.Count > 0)
					return runSheets[0];
			}
			return null;
		}

		public static RunSheet FindByGUID(string runSheetGUID)
		{
			using (var scope = UnitOfWork.Start()) {
				var criteria = new RunSheetCriteria().ByGUID(runSheetGUID);
				List<RunSheet> runSheets = (List<RunSheet>)scope.Session.List<RunSheet>(criteria);

				if (runSheets != null && runSheets.Count > 0)
					return runSheets [0];
			}
			return null;
		}

		public static void Save(RunSheet runSheet)
        {
			using (var scope = UnitOfWork.Start())
			{
				// Every non-null pickup, delivery and return location gets UNACTIONED status if it
				// has none. Each one is saved before the sheet itself, all in one unit of work.
				foreach (Docket docket in runSheet.Dockets) {
					if (docket.PickupLocation != null && docket.PickupLocation.Status == null) {
						docket.PickupLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
					}

					if (docket.PickupLocation != null) {
						scope.Session.SaveOrUpdate<Location>(docket.PickupLocation);
					}

					if (docket.DeliveryLocation != null) {
						if (docket.DeliveryLocation.Status == null) {
							docket.DeliveryLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
						}
					}

					if (docket.DeliveryLocation != null) {
						scope.Session.SaveOrUpdate<Location>(docket.DeliveryLocation);
					}


					if (docket.ReturnLocation != null) {
						if (docket.ReturnLocation.Status == null) {
							docket.ReturnLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
						}
					}

					if (docket.ReturnLocation != null) {
						scope.Session.SaveOrUpdate<Location>(docket.ReturnLocation);
					}

				}
				// LastModified is stamped on every save, and ClearRunSheets measures a sheet's age
				// from it.
				runSheet.LastModified = DateTime.Now;
				scope.Session.SaveOrUpdate(runSheet);
			}
        }

		public static void SaveStatus(int runId, string status)
		{
			using (UnitOfWork.Start()) {
				// Updates the row directly with SQL instead of loading the sheet. Each lambda's
				// parameter name matches a placeholder in the statement, and LastModified is
				// written as DateTime ticks.
				var command = new DbCommandSpec ().SetCommandText ("UPDATE RunSheets SET Status = @Status, LastModified = @LastModified WHERE RunSheetId = @RunSheetId")
					.AddParameter (RunSheetId => runId)
					.AddParameter (Status => status)
					.AddParameter(LastModified => DateTime.Now.Ticks);
				UnitOfWork.Current.Session.ExecuteNonQuery (command);
			}
		}

		public static void Delete(string runSheetGuid) {

			// Does nothing when no sheet has that GUID.
			RunSheet runSheet = RunSheetRepository.FindByGUID (runSheetGuid);
			if (runSheet != null)
				RunSheetRepository.Delete (runSheet);
		}

        public static void Delete(RunSheet runSheet)
        {
			using (var scope = UnitOfWork.Start())
			{
				foreach (Docket docket in runSheet.Dockets) {
					// Dockets are deleted through the same scope, before the sheet row.
					DocketRepository.Delete (docket, scope);
				}
				// A failure while deleting photos is logged and swallowed, so the sheet row is
				// still deleted.
				try {
					// Photos are stored under MyDocuments/ZalraVanPhotos/<RunSheetId>, and the
					// folder is removed together with everything in it.
					string pictureFolder = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments), "ZalraVanPhotos", runSheet.RunSheetId.ToString ());
					if (Directory.Exists (pictureFolder)) {
						Directory.Delete (pictureFolder, true);

					}
				} catch (Exception e) {
					Log.LogErrorStr("Error deleting orphaned photos", e);
				}


				scope.Session.Delete<RunSheet>(runSheet.RunSheetId);

			}
        }

    }

    public class RunSheetCriteria : Criteria<RunSheet>
    {

		public RunSheetCriteria ByRunNumber(string runNumber)
		{
			Equal ("RunNumber", runNumber);
			return this;
		}

		public RunSheetCriteria ByGUID(string runSheetGUID)
		{
			Equal ("Guid", runSheetGUID);
			return this;
		}

		/// <summary>
		/// Matches any of STARTED, DEPARTED_WAREHOUSE, END_OF_DAY or RETURNED_TO_WAREHOUSE, which
		/// GetCurrent treats as a sheet already under way.
		/// </summary>
		public RunSheetCriteria Started()
		{
			Or (or => {
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.STARTED));
                or.Equal("Status", RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE));
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.END_OF_DAY));
                or.Equal("Status", RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE));

			});
			return this;
		}

		/// <summary>
		/// Matches ACCEPTED, ACKNOWLEDGED or RECEIVED; GetNext chooses among these.
		/// </summary>
		public RunSheetCriteria NotStarted()
		{
			Or (or => {
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.ACCEPTED));
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.ACKNOWLEDGED));
				or.Equal("Status", RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.RECEIVED));

			});
			return this;
		}

		public RunSheetCriteria Completed()
		{
			Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED));
			return this;
		}

		/// <summary>
		/// Matches COMPLETED or REJECTED; ClearRunSheets still applies its age and saved-proof
		/// checks to these sheets.
		/// </summary>
		public RunSheetCriteria CanBeCleared()
		{
			Or (or => {
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED));
				or.Equal ("Status", RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.REJECTED));

			});
			return this;
		}
	}
}
