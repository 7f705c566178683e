/*
 * Saves, deletes and queries locations. Each public method starts and disposes its own unit of
 * work, except the FindBySiteCode overload that runs inside one the caller supplies. Queries are
 * built with LocationCriteria, whose methods add equality or inequality conditions and return the
 * same instance for chaining. The warehouse, store and customer lists keep one location per group
 * that LocationComparer judges equal. For stores, the copy that is kept is chosen by status, so an
 * arrived or departed duplicate wins over an unactioned or given-up one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Catnap.Citeria.Conditions;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.DataAccessLayer
{
	public class LocationRepository
	{
		public static void Save (Location location)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.SaveOrUpdate<Location> (location);
			}
		}

		public static void Delete (Location location)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.Delete<Location> (location.LocationId);
			}
		}

		public static Location FindBySiteCode (string siteCode)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				LocationCriteria criteria = new LocationCriteria ().BySiteCode (siteCode);

				List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

				if (locations != null && locations.Count > 0) {
					return locations [0];
				}

				return null;
			}
		}

		/// <summary>
		/// Same lookup as the overload above, but inside the caller's unit of work, which this
		/// method neither starts nor disposes.
		/// </summary>
		public static Location FindBySiteCode (string siteCode, IUnitOfWork uow)
		{
			LocationCriteria criteria = new LocationCriteria ().BySiteCode (siteCode);

			List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

			if (locations != null && locations.Count > 0) {
				return locations [0];
			}

			return null;
		}

		public static Location FindByName (string name)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				LocationCriteria criteria = new LocationCriteria ().ByName (name);

				List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

				if (locations != null && locations.Count > 0) {
					return locations [0];
				}

				return null;
			}
		}

		/// <summary>
		/// An empty result returns null here and in FindCustomers, whereas FindStores returns an
		/// empty list, so callers of these two must check for null.
		/// </summary>
		public static List<Location> FindWareHouses ()
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				LocationCriteria criteria = new LocationCriteria ().WareHouses ();

				List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

				if (locations != null && locations.Count > 0) {
					return locations.Distinct (new LocationComparer()).ToList();
				}

				return null;
			}
		}

		/// <summary>
		/// Walks the matches in order and keeps the first of each comparer-equal group, unless a
		/// later member has a preferred status by the rule below.
		/// </summary>
		public static List<Location> FindStores ()
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				LocationCriteria criteria = new LocationCriteria ().Stores ();

				List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

				if (locations != null && locations.Count > 0) {
					var uniqueLocations = new List<Location>();
					foreach(Location location in locations)
					{
						if (uniqueLocations.Contains(location, new LocationComparer()))
						{
							// Replace object is unique list with current object if it in a "give up" state
							Location distinctCopy = uniqueLocations.Find(candidate => new LocationComparer().Equals(candidate,location));

							// A later duplicate replaces the kept one in three cases. First, the
							// kept status is null and the new one is set and is not
							// UNABLE_TO_COMPLETE. Second, the kept status is UNABLE_TO_COMPLETE
							// and the new one is null or anything else. Third, the kept status is
							// UNACTIONED, UNKNOWN or UNABLE_TO_COMPLETE and the new one is
							// ARRIVED, DEPARTED or ARRIVED_BUT_UNABLE_TO_COMPLETE. For example,
							// kept UNACTIONED with new ARRIVED is replaced, while kept ARRIVED
							// with new UNACTIONED stays.
							if (distinctCopy.Status == null && location.Status != null && location.Status != LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE)
							|| (distinctCopy.Status != null && distinctCopy.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE) && (location.Status == null ||
							location.Status != LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE)))
							|| (distinctCopy.Status != null && (distinctCopy.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNACTIONED)
							|| distinctCopy.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNKNOWN)
							|| distinctCopy.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE)) 
							&& location.Status != null && (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED)
							|| location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.DEPARTED)
							|| location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE) )) )
							{
								// if its a give up or not actioned state replace current object in unique list withe new object != give up
								uniqueLocations.Remove(distinctCopy);
								// The replacement is appended, so it moves to the end of the
								// result instead of taking the kept copy's position.
								uniqueLocations.Add(location);
							}
						}
						else
						{
							uniqueLocations.Add(location);
						} 
					}
					return uniqueLocations;
				}
				return new List<Location> ();
			}
		}

		public static List<Location> FindCustomers ()
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				LocationCriteria criteria = new LocationCriteria ().Customers ();

				List<Location> locations = (List<Location>)uow.Session.List<Location> (criteria);

				if (locations != null && locations.Count > 0) {
					return locations.Distinct (new LocationComparer()).ToList ();
				}

				return null;
			}
		}
	}

	public class LocationCriteria : Criteria<Location>
	{
		public LocationCriteria ByName (string name)
		{
			this.Equal ("Name", name);
			return this;
		}

		public LocationCriteria BySiteCode (string siteCode)
		{
			this.Equal ("SiteCode", siteCode);
			return this;
		}

		public LocationCriteria ByTaskUid (string taskUID)
		{
			this.Equal ("TaskUID", taskUID);
			return this;
		}

		public LocationCriteria WareHouses ()
		{
			this.Equal ("IsWarehouse", true);
			return this;
		}

		public LocationCriteria Stores ()
		{
			this.Equal ("IsStore", true);
			return this;
		}

		/// <summary>
		/// Matches locations where neither IsStore nor IsWarehouse equals true, with both
		/// inequality conditions grouped in one And.
		/// </summary>
		public LocationCriteria Customers ()
		{
			this.And(and => {
				and.NotEqual ("IsStore", true);
				and.NotEqual ("IsWarehouse", true);
			});
			return this;
		}
	}
}
