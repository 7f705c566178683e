/*
 * Registers Catnap persistence mappings for three entity types, Item, Location and LocationIndex,
 * each tied to a table by name. Each registration passes MapEntity a lambda that sets the table,
 * one integer identity property and a list of scalar value properties. All three registrations
 * happen in the single Create call.
 */
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT.BusinessLayer;

namespace ZalraVan.DataLayer
{
	public static partial class DomainMapping
	{
		public static void Create()
		{
			// Item mapping
			MapEntity<Item>(e=>{
				e.Table("Items");
				// The integer key is mapped with Access.Property, so it goes through the property
				// accessor; the other members use the default access.
				e.Map(new IdPropertyMap<Item, int>(x => x.ItemId).Access(Access.Property));
				e.Map(new ValuePropertyMap<Item, string>(x => x.Barcode));
				e.Map(new ValuePropertyMap<Item, string>(x => x.Description));
				e.Map(new ValuePropertyMap<Item, int>(x => x.Quantity));
				e.Map(new ValuePropertyMap<Item, string>(x => x.Status));
				// The GUID, UID, PIN and flag-like values are all mapped as strings, so any
				// conversion to other types happens outside this mapping.
				e.Map(new ValuePropertyMap<Item, string>(x => x.UnableReasonGuid));
				e.Map(new ValuePropertyMap<Item, string>(x => x.UnableToReturn));
				e.Map(new ValuePropertyMap<Item, string>(x => x.ReasonPIN));
				e.Map(new ValuePropertyMap<Item, string>(x => x.CorrelationUID));
				e.Map(new ValuePropertyMap<Item, string>(x => x.ScanReasonGuid));
				e.Map(new ValuePropertyMap<Item, string>(x => x.Zone));
				e.Map(new ValuePropertyMap<Item, string>(x => x.PickupInstanceUID));
				e.Map(new ValuePropertyMap<Item, string>(x => x.DeliveryInstanceUID));
			});

			// Location mapping
			MapEntity<Location>(e=>{
				e.Table("Locations");
				e.Map(new IdPropertyMap<Location, int>(x => x.LocationId).Access(Access.Property));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Name));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Address1));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Address2));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Suburb));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Postcode));
				e.Map(new ValuePropertyMap<Location, string>(x => x.State));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Status));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Contact));
				e.Map(new ValuePropertyMap<Location, string>(x => x.Phone));
				// Apart from the integer key, these two booleans are the only non-string values
				// mapped for Location.
				e.Map(new ValuePropertyMap<Location, bool>(x => x.IsWarehouse));
				e.Map(new ValuePropertyMap<Location, bool>(x => x.IsStore));
				e.Map(new ValuePropertyMap<Location, string>(x => x.TaskUID)); 
				e.Map(new ValuePropertyMap<Location, string>(x => x.SiteCode)); 
			});

			// LocationIndex has a SiteCode string like Location's, and an integer LocIndex that is
			// separate from its own LocationIndexId key.
			MapEntity<LocationIndex>
				(e =>
					{
				 		e.Table("LocationIndex");
						e.Map(new IdPropertyMap<LocationIndex, int>(x => x.LocationIndexId).Access(Access.Property));
						e.Map(new ValuePropertyMap<LocationIndex, int>(x => x.LocIndex));
						e.Map(new ValuePropertyMap<LocationIndex, string>(x => x.SiteCode)); 
					});
		}
	}
}
