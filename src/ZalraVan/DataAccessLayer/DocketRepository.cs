/*
 * Loads, saves, adds, deletes and looks up Docket records through Catnap units of work. Each
 * public method opens its own UnitOfWork, except the Save and Delete overloads that take an
 * IUnitOfWork, which let callers group several operations in one unit. Saving writes the pickup,
 * delivery and optional return locations before the docket, and gives any location without a
 * status the UNACTIONED status. Deleting removes the locations, items, proof records with their
 * images, payments and notes, then the docket itself. Lookups build a DocketCriteria of equality
 * conditions and return the first match or null.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Catnap.Citeria.Conditions;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;

namespace ZalraVan.DataAccessLayer
{
	public class DocketRepository
	{
		public static Docket Find (int docketId)
		{
			Docket docket = null;
			// The unit of work is disposed before the docket is returned, so callers use the
			// object after its session has closed.
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				docket = uow.Session.Get<Docket> (docketId);
			}
			return docket;
		}

		public static void Save (Docket docket)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				Save(docket, uow);
			}
		}	

		/// <summary>
		/// PickupLocation and DeliveryLocation must be non-null, or the Status checks throw
		/// NullReferenceException. ReturnLocation may be null and is then skipped. The locations
		/// are written before the docket that refers to them.
		/// </summary>
		public static void Save (Docket docket, IUnitOfWork uow)
		{
			if (docket.PickupLocation.Status == null) {
				docket.PickupLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
			}

			uow.Session.SaveOrUpdate (docket.PickupLocation);

			if (docket.DeliveryLocation.Status == null) {
				docket.DeliveryLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
			}

			uow.Session.SaveOrUpdate (docket.DeliveryLocation);

			if (docket.ReturnLocation != null) {
				if (docket.ReturnLocation.Status == null) {
					docket.ReturnLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
				}

				uow.Session.SaveOrUpdate (docket.ReturnLocation);
			}

			uow.Session.SaveOrUpdate<Docket> (docket);
		}

		/// <summary>
		/// Applies the same location defaults and saves as Save, but writes the docket with the
		/// extra column RunSheet_Id set to runsheetId. The docket is linked to that run sheet, and
		/// everything happens in one new unit of work.
		/// </summary>
		public static void Add (Docket docket, int runsheetId)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				if (docket.PickupLocation.Status == null) {
					docket.PickupLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
				}

				uow.Session.SaveOrUpdate (docket.PickupLocation);

				if (docket.DeliveryLocation.Status == null) {
					docket.DeliveryLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
				}

				uow.Session.SaveOrUpdate (docket.DeliveryLocation);

				if (docket.ReturnLocation != null) {
					if (docket.ReturnLocation.Status == null) {
						docket.ReturnLocation.Status = LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNACTIONED);
					}

					uow.Session.SaveOrUpdate (docket.ReturnLocation);
				}

				uow.Session.SaveOrUpdate (docket, "RunSheet_Id", runsheetId);
			}
		}

		public static void Delete (Docket docket)
		{
			using ( IUnitOfWork uow = UnitOfWork.Start () ) {
				Delete(docket, uow);
			}
		}	

		/// <summary>
		/// Unlike Save, each location is null-checked here. Items, Pods, Pops, Payments and Notes
		/// are iterated without checks, so each collection must be non-null, though it may be
		/// empty.
		/// </summary>
		public static void Delete (Docket docket, IUnitOfWork uow)
		{
			if (docket.PickupLocation != null) {
				uow.Session.Delete<Location> (docket.PickupLocation.LocationId);
			}

			if (docket.DeliveryLocation != null) {
				uow.Session.Delete<Location> (docket.DeliveryLocation.LocationId);
			}

			if (docket.ReturnLocation != null) {
				uow.Session.Delete<Location> (docket.ReturnLocation.LocationId);
			}

			foreach (Item item in docket.Items) {
				uow.Session.Delete<Item>(item.ItemId);
			}

			foreach (POD pod in docket.Pods) {
				// The POD's image is deleted through ImageRepository in the same unit of work
				// before the POD row itself.
				ImageRepository.Delete (pod.ImageId, uow);
				uow.Session.Delete<POD>(pod.PodId);
			}

			foreach (POP pop in docket.Pops) {
				ImageRepository.Delete (pop.ImageId, uow);
				uow.Session.Delete<POP>(pop.PopId);
			}

			foreach (Payment payment in docket.Payments) {
				uow.Session.Delete<Payment> (payment.PaymentId);
			}

			foreach (Note note in docket.Notes) {
				uow.Session.Delete<Note> (note.NoteId);
			}

			// The docket row is removed last, after every dependent record above.
			uow.Session.Delete<Docket> (docket.DocketId);
		}

		/// <summary>
		/// The completed dockets
		/// </summary>
		public static List<Docket> GetCompletedDockets ()
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				// The cast assumes Session.List returns a List<Docket> instance; any other IList
				// implementation would throw InvalidCastException here.
				return (List<Docket>)uow.Session.List<Docket> (new DocketCriteria ().ByStatus (DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.COMPLETED)));
			}
		}

		/// <summary>
		/// The rejected dockets
		/// </summary>
		public static List<Docket> GetRejectedDockets ()
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				return (List<Docket>)uow.Session.List<Docket> (new DocketCriteria ().ByStatus (DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED)));
			}
		}

		/// <summary>
		/// If several dockets share the number, only the first in list order is returned; no match
		/// gives null. The three lookups below follow the same pattern.
		/// </summary>
		public static Docket FindByDocketNumber (string docketNumber)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				DocketCriteria criteria = new DocketCriteria ().ByDocketNumber (docketNumber);

				List<Docket> dockets = (List<Docket>)uow.Session.List<Docket> (criteria);

				if (dockets != null && dockets.Count > 0) {
					return dockets [0];
				}

				return null;
			}
		}

		public static Docket FindByRunNumber (string runNumber)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				DocketCriteria criteria = new DocketCriteria ().ByRunNumber (runNumber);

				List<Docket> dockets = (List<Docket>)uow.Session.List<Docket> (criteria);

				if (dockets != null && dockets.Count > 0) {
					return dockets [0];
				}

				return null;
			}
		}

		public static Docket FindByGUID (string docketGUID)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				DocketCriteria criteria = new DocketCriteria ().ByGUID (docketGUID);

				List<Docket> dockets = (List<Docket>)uow.Session.List<Docket> (criteria);

				if (dockets != null && dockets.Count > 0) {
					return dockets [0];
				}

				return null;
			}
		}

		public static Docket FindByReceiptNumber (string receiptNumber)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				DocketCriteria criteria = new DocketCriteria ().ByReceiptNumber (receiptNumber);

				List<Docket> dockets = (List<Docket>)uow.Session.List<Docket> (criteria);

				if (dockets != null && dockets.Count > 0) {
					return dockets [0];
				}

				return null;
			}
		}

		public static string GetRunSheetGuid(int docketId)
		{
			using( IUnitOfWork uow = UnitOfWork.Start())
			{
				// Joins RunSheets to Dockets on RunSheet_Id to fetch the GUID of the run sheet
				// that owns the given docket.
				var cmd = new DbCommandSpec()
						.SetCommandText("SELECT r.Guid FROM RunSheets as r inner join Dockets as d on d.RunSheet_Id = r.RunSheetId AND DocketId = @DocketId")
						.AddParameter(DocketId => docketId);

				var rv = UnitOfWork.Current.Session.ExecuteScalar(cmd);

				// When no row matches, the scalar is null and the method returns string.Empty
				// instead of null.
				if (rv != null)
					return ((string)rv);

				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Each By method adds one Equal condition on the named Docket property and returns this, so
	/// calls can be chained.
	/// </summary>
	public class DocketCriteria : Criteria<Docket>
	{
		public DocketCriteria ByRunNumber (string runNumber)
		{
			this.Equal ("RunNumber", runNumber);
			return this;
		}

		public DocketCriteria ByDocketNumber (string docketNumber)
		{
			this.Equal ("DocketNumber", docketNumber);
			return this;
		}

		public DocketCriteria ByReceiptNumber (string receiptNumber)
		{
			this.Equal ("ReceiptNumber", receiptNumber);
			return this;
		}

		public DocketCriteria ByGUID (string docketGUID)
		{
			// Matches the property named DocketUID, not DocketGUID.
			this.Equal ("DocketUID", docketGUID);
			return this;
		}

		public DocketCriteria ByStatus (string status)
		{
			this.Equal ("Status", status);
			return this;
		}
	}
}
