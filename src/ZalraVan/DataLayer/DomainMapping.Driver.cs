/*
 * Registers how Driver objects map to the Drivers table in Catnap's global data mapper, with
 * values, an identity key and two references to other entities.
 */
namespace ZalraVan.DataLayer {
	using System.Linq.Expressions;
	using Catnap.Mapping;
	using Catnap.Mapping.Impl;
	using Driver = au.com.pelreza.mobile.drivermanagement.Driver;

	public static partial class DomainMapping {
		/// <summary>
		/// The static constructor runs once, before the class is first used, so the mapping must be
		/// registered before any Driver is loaded or saved.
		/// </summary>
		static DomainMapping() {
			DataMapper.Global.Entity<Driver>(e => {
				e.Table("Drivers");
				// DriverId is the identity key, read and written through its property.
				e.Map(new IdPropertyMap<Driver, int>(x => x.DriverId)).Access(Access.Property);
				e.Map(new ValuePropertyMap<Driver, string>(x => x.DriverGUID));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.BusUnitGuid));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.Fname));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.Lname));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.DisplayName));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.EmailAddress));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.MobileNumber));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.Username));
				e.Map(new ValuePropertyMap<Driver, string>(x => x.Password));
				// Device and Vehicle are mapped as references to other entities rather than as
				// plain column values.
				e.Map(new BelongsToPropertyMap<Driver, au.com.pelreza.mobile.devicemanagement.Device>(x => x.MyDevice));
				e.Map(new BelongsToPropertyMap<Driver, au.com.pelreza.mobile.vehiclemanagement.Vehicle>(x => x.MyVehicle));
			});
		}
	}
}
