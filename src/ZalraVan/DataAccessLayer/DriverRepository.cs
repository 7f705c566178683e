/*
 * Static data access for Driver records, with each method opening its own Catnap unit of work.
 * Lookups by name or GUID run a private DriverCriteria query and return the first match or null.
 * Save writes the driver's device and vehicle before the driver itself in one scope.
 */
using au.com.pelreza.mobile.securitymanagement;
using Catnap;
using System.Collections.Generic;
using Catnap.Citeria.Operations;
using Catnap.Citeria;
using Catnap.Citeria.Conditions;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.devicemanagement;
using au.com.pelreza.mobile.vehiclemanagement;

namespace ZalraVan.DataAccessLayer
{
    public class DriverRepository
    {
        public static IList<Driver> Find ()
        {
            IList<Driver> driverList = null;
            using (var scope = UnitOfWork.Start()) {
				driverList = scope.Session.List <Driver>();
            }
            return driverList;
        }

		public static Driver GetDriver(int driverId) 
        {
			Driver driver = null;

			using (var scope = UnitOfWork.Start()) {
				driver = scope.Session.Get<Driver>( driverId);
			}
			return driver;
		}

		public static Driver GetDriverByName(string name) 
		{
			List<Driver> driverList = null;
			using (var scope = UnitOfWork.Start()) {
				var criteria = new DriverCriteria ().ByName(name);
				// The result is cast to List<Driver> so Count and indexing can be used after the
				// scope has closed.
				driverList = (List<Driver>)scope.Session.List <Driver>(criteria);
			}

			// Several drivers may match, and only the first one returned is used; no match gives
			// null.
			if (driverList.Count > 0)
				return driverList [0];

			return null;
		}

		public static Driver GetDriverByGuid(string guid) 
		{
			List<Driver> driverList = null;
			using (var scope = UnitOfWork.Start()) {
				var criteria = new DriverCriteria ().ByGuid(guid);
				driverList = (List<Driver>)scope.Session.List <Driver>(criteria);
			}

			if (driverList.Count > 0)
				return driverList [0];

			return null;
		}

		public static void Save(Driver driver) {
			using (var scope = UnitOfWork.Start()) {
				// Device and vehicle are saved first, in the same unit of work, so the driver is
				// written after the records it holds as MyDevice and MyVehicle.
				scope.Session.SaveOrUpdate(driver.MyDevice);
				scope.Session.SaveOrUpdate(driver.MyVehicle);
				scope.Session.SaveOrUpdate(driver);
			}
		}

        public static void Delete(int driverId)
        {
			using (var scope = UnitOfWork.Start())
			{
				scope.Session.Delete<Driver>(driverId);
			}
		}

		private class DriverCriteria : Criteria<Driver> {  

			public DriverCriteria ByName(string name)
			{
				// A lookup by name compares against the username column.
				Equal ("username", name);
				return this;
			}

			public DriverCriteria ByGuid(string guid)
			{
				Equal ("driverGUID", guid);
				return this;
			}
		}
    }
}
