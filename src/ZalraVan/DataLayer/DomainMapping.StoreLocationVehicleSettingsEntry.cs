/*
 * Registers Catnap table mappings for store locations, vehicles and settings entries. Each method
 * names a table, maps one int id property and then maps string value properties. The methods only
 * configure the IEntityMappable they are handed and share no state.
 */
using System; 
using System.Linq.Expressions;
using System.ComponentModel;

using au.com.pelreza.mobile.vehiclemanagement;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using Catnap.Patterns.Specification;


namespace ZalraVan.DataLayer
{
    public static partial class DomainMapping 
    {
        /// <summary>
        /// StoreLocations rows are keyed by StoreLocationId, read and written through the property.
        /// The remaining nine columns (name, address parts, contact, phone and SiteCode) all map as
        /// strings.
        /// </summary>
        private static void MapStoreLocation(IEntityMappable<StoreLocation> e)
        {
            e.Table("StoreLocations");
            e.Map(new IdPropertyMap<StoreLocation, int>(x => x.StoreLocationId).Access(Catnap.Mapping.Access.Property));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Name));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Address1));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Address2));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Suburb));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Postcode));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.State));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Contact));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.Phone));
            e.Map(new ValuePropertyMap<StoreLocation, string>(x => x.SiteCode));
        }
        
        /// <summary>
        /// Vehicle is written with its full namespace throughout, so the mapping binds to that type
        /// whatever else the imported namespaces contain. Year maps as a string, not a number, as
        /// do every other non-id column.
        /// </summary>
        private static void MapVehicle(IEntityMappable<au.com.pelreza.mobile.vehiclemanagement.Vehicle> e)
        {
            e.Table("Vehicles");
            e.Map(new IdPropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, int>(x => x.VehicleId).Access(Catnap.Mapping.Access.Property));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Description));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Guid));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Name));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Make));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Model));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.Year));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.VehicleType));
            e.Map(new ValuePropertyMap<au.com.pelreza.mobile.vehiclemanagement.Vehicle, string>(x => x.VehicleStatus));
        }
        
        /// <summary>
        /// The Settings table is a plain key/value store keyed by SettingsId. Key and Value are
        /// both strings, so any typed setting has to be parsed by whoever reads it.
        /// </summary>
        private static void MapSettingsEntry(IEntityMappable<SettingsEntry> e)
        {
            e.Table("Settings");
            e.Map(new IdPropertyMap<SettingsEntry, int>(x => x.SettingsId).Access(Catnap.Mapping.Access.Property));
            e.Map(new ValuePropertyMap<SettingsEntry, string>(X => X.Key));
            e.Map(new ValuePropertyMap<SettingsEntry, string>(x => x.Value));
        }
	}
}
