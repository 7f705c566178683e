/*
 * Persists StoreLocation records, with each static method opening its own unit of work. Lookups by
 * site code or name go through StoreLocationCriteria and return the first match or null. Count
 * runs a raw SQL count against the StoreLocations table instead of loading the rows.
 */
using ZalraVan.Core.MT.BusinessLayer;
using Catnap;
using System;
using System.Collections.Generic;

namespace ZalraVan.DataAccessLayer
{
	public class StoreLocationRepository
	{
		public static void Save (StoreLocation location)
		{
			using (var uow = UnitOfWork.Start()) {
				uow.Session.SaveOrUpdate (location);
			}
		}

		/// <summary>
		/// Only StoreLocationId is used, so the passed object needs a valid id but nothing else.
		/// </summary>
		public static void Delete(StoreLocation location)
		{
			using (var uow = UnitOfWork.Start()) {
				uow.Session.Delete<StoreLocation> (location.StoreLocationId);
			}
		}

		/// <summary>
		/// Loads every row and deletes them one by one by id, all inside a single unit of work; an
		/// empty table does nothing.
		/// </summary>
		public static void DeleteAll()
		{
			using (var uow = UnitOfWork.Start()) {
				foreach (var sl in uow.Session.List<StoreLocation> ()) 
				{
					uow.Session.Delete<StoreLocation> (sl.StoreLocationId);
				}
			}
		}

		public static int Count()
		{
			var result = 0;
			using (var uow = UnitOfWork.Start()) {
				var command = new Catnap.DbCommandSpec ().
					SetCommandText ("select count(*) from StoreLocations s");
				// The scalar comes back as a boxed database integer; Convert.ToInt32 turns it into
				// an int, giving 0 on an empty table.
				result = Convert.ToInt32 (uow.Session.ExecuteScalar (command));
			}
			return result;
		}

		public static List<StoreLocation> GetAll()
		{
			using (var uow = UnitOfWork.Start()) {
				// Copies the session's results into a new List, so callers get a List without
				// depending on the concrete type the session returns.
				return new List<StoreLocation>(uow.Session.List<StoreLocation>());
			}
		} 

		public static StoreLocation GetStoreLocationBySiteCode(string siteCode)
		{
			using (var uow = UnitOfWork.Start()) {
				var criteria = new StoreLocationCriteria ().BySiteCode (siteCode);
				var list = (List<StoreLocation>) uow.Session.List<StoreLocation>(criteria);
				if (list != null && list.Count > 0) {
					// When several locations share a site code, only the first one listed is
					// returned.
					return list [0];
				}
				return null;
			}
		}

		public static StoreLocation GetStoreLocationByName(string name)
		{
			using (var uow = UnitOfWork.Start()) {
				var criteria = new StoreLocationCriteria ().ByName (name);
				var list = (List<StoreLocation>) uow.Session.List<StoreLocation>(criteria);
				// Name matching is exact equality, and when names repeat only the first match is
				// returned.
				if (list != null && list.Count > 0) {
					return list [0];
				}
				return null;
			}
		}
	}
}
