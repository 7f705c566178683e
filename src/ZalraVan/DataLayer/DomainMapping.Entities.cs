/*
 * Declares the Catnap table and column mapping for each stored entity type. Every Map method names
 * a table, maps an integer id through its property, then maps value columns one by one. Parents
 * with child lists (CodeTables with Codes, RunSheet with Dockets) cascade saves and deletes to the
 * children and load them eagerly. Driver holds references to a Device and a Vehicle. Docket and
 * the last five types hand their mapping to other methods.
 */
using System;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.devicemanagement;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.messagemanagement;
using au.com.pelreza.mobile.geolocationmanagement;
using au.com.pelreza.mobile.vehiclemanagement;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using UICalendar.DataAccessLayer.Model;

namespace ZalraVan.DataLayer
{
    // The mappings Get() names, in the Catnap dialect of the kept files; taken from the DomainMapping files left out of the build.
    public static partial class DomainMapping
    {
        static void MapAuthentication(IEntityMappable<Authentication> e)
        {
            e.Table("Authentications");
            // Access.Property has Catnap reach the id through its property. Every id in this class
            // is mapped the same way.
            e.Map(new IdPropertyMap<Authentication, int>(x => x.AuthenticationId).Access(Access.Property));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.DriverGUID));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.Error));
            // IsActive and IsAuthenticated are two separate bool columns, so a row can be active
            // without being authenticated.
            e.Map(new ValuePropertyMap<Authentication, bool>(x => x.IsActive));
            e.Map(new ValuePropertyMap<Authentication, bool>(x => x.IsAuthenticated));
            // LastTimeUsed is a non-nullable DateTime, so every row carries a value.
            e.Map(new ValuePropertyMap<Authentication, DateTime>(x => x.LastTimeUsed));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.Password));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.Username));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.VehicleName));
            e.Map(new ValuePropertyMap<Authentication, string>(x => x.Queue));
        }

        static void MapCodeTables(IEntityMappable<CodeTables> e)
        {
            e.Table("CodeTables");
            e.Map(new IdPropertyMap<CodeTables, int>(x => x.CodeTablesId).Access(Access.Property));
            e.Map(new ValuePropertyMap<CodeTables, string>(x => x.Guid));
            e.Map(new ValuePropertyMap<CodeTables, string>(x => x.Name));
            // Codes are saved, deleted and loaded together with their table, and each Codes row
            // points back to it through CodeTables_Id.
            e.Map(new ListPropertyMap<CodeTables, Code>(x => x.Codes).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("CodeTables_Id"));
        }

        static void MapCode(IEntityMappable<Code> e)
        {
            e.Table("Codes");
            // Codes has no column naming its table; a code is tied to its table only through
            // CodeTables_Id, which the parent list sets.
            e.Map(new IdPropertyMap<Code, int>(x => x.CodeId).Access(Access.Property));
            e.Map(new ValuePropertyMap<Code, string>(x => x.Name));
            e.Map(new ValuePropertyMap<Code, string>(x => x.Value));
            e.Map(new ValuePropertyMap<Code, string>(x => x.DisplayLabel));
            e.Map(new ValuePropertyMap<Code, string>(x => x.Guid));
            e.Map(new ValuePropertyMap<Code, string>(x => x.Tag));
        }

        static void MapDevice(IEntityMappable<Device> e)
        {
            e.Table("Devices");
            e.Map(new IdPropertyMap<Device, int>(x => x.DeviceId).Access(Access.Property));
            e.Map(new ValuePropertyMap<Device, string>(x => x.Description));
            e.Map(new ValuePropertyMap<Device, string>(x => x.Guid));
            e.Map(new ValuePropertyMap<Device, string>(x => x.MivozaDeviceId));
            e.Map(new ValuePropertyMap<Device, string>(x => x.TimeZone));
            // DeviceType and DeviceStatus are plain strings, not links to the Codes table.
            e.Map(new ValuePropertyMap<Device, string>(x => x.DeviceType));
            e.Map(new ValuePropertyMap<Device, string>(x => x.DeviceStatus));
        }

        static void MapDriver(IEntityMappable<Driver> e)
        {
            e.Table("Drivers");
            // Driver keeps its own Username and Password columns, separate from those in
            // Authentications.
            e.Map(new IdPropertyMap<Driver, int>(x => x.DriverId).Access(Access.Property));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.DriverGUID));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.BusUnitGuid));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.Fname));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.Lname));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.DisplayName));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.EmailAddress));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.MobileNumber));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.Username));
            e.Map(new ValuePropertyMap<Driver, string>(x => x.Password));
            // BelongsTo maps store a reference to the Device and Vehicle rows rather than copying
            // their columns.
            e.Map(new BelongsToPropertyMap<Driver, Device>(x => x.MyDevice));
            e.Map(new BelongsToPropertyMap<Driver, Vehicle>(x => x.MyVehicle));
        }

        static void MapDocket(IEntityMappable<Docket> e)
        {
            // Docket's mapping is built by EntityMaps.MapDocket rather than listed here.
            new EntityMaps().MapDocket(e);
        }

        static void MapItem(IEntityMappable<Item> e)
        {
            e.Table("Items");
            e.Map(new IdPropertyMap<Item, int>(x => x.ItemId).Access(Access.Property));
            e.Map(new ValuePropertyMap<Item, string>(x => x.Barcode));
            e.Map(new ValuePropertyMap<Item, string>(x => x.Description));
            e.Map(new ValuePropertyMap<Item, int>(x => x.Quantity));
            // Status holds the item status string that LocationWithDockets compares with
            // ItemStateManagement values.
            e.Map(new ValuePropertyMap<Item, string>(x => x.Status));
            // UnableReasonGuid and ScanReasonGuid are plain strings holding GUIDs, not links to
            // the Codes table.
            e.Map(new ValuePropertyMap<Item, string>(x => x.UnableReasonGuid));
            // UnableToReturn is stored as a string, not a bool.
            e.Map(new ValuePropertyMap<Item, string>(x => x.UnableToReturn));
            e.Map(new ValuePropertyMap<Item, string>(x => x.ReasonPIN));
            e.Map(new ValuePropertyMap<Item, string>(x => x.CorrelationUID));
            e.Map(new ValuePropertyMap<Item, string>(x => x.ScanReasonGuid));
            e.Map(new ValuePropertyMap<Item, string>(x => x.Zone));
            e.Map(new ValuePropertyMap<Item, string>(x => x.PickupInstanceUID));
            e.Map(new ValuePropertyMap<Item, string>(x => x.DeliveryInstanceUID));
        }

        static void MapLocation(IEntityMappable<Location> e)
        {
            e.Table("Locations");
            // Location rows carry no latitude or longitude; LocationWithDockets geocodes the
            // address fields mapped here when it needs a position.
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
            // IsWarehouse and IsStore decide how LocationWithDockets describes a place.
            // IsWarehouse on a pickup location also marks the dockets that are loaded at the
            // warehouse.
            e.Map(new ValuePropertyMap<Location, bool>(x => x.IsWarehouse));
            e.Map(new ValuePropertyMap<Location, bool>(x => x.IsStore));
            e.Map(new ValuePropertyMap<Location, string>(x => x.TaskUID));
            e.Map(new ValuePropertyMap<Location, string>(x => x.SiteCode));
        }

        static void MapLocationIndex(IEntityMappable<LocationIndex> e)
        {
            // Each row pairs a SiteCode with an integer LocIndex.
            e.Table("LocationIndex");
            e.Map(new IdPropertyMap<LocationIndex, int>(x => x.LocationIndexId).Access(Access.Property));
            e.Map(new ValuePropertyMap<LocationIndex, int>(x => x.LocIndex));
            e.Map(new ValuePropertyMap<LocationIndex, string>(x => x.SiteCode));
        }

        static void MapPOP(IEntityMappable<POP> e)
        {
            e.Table("POPS");
            e.Map(new IdPropertyMap<POP, int>(x => x.PopId).Access(Access.Property));
            e.Map(new ValuePropertyMap<POP, string>(x => x.ReceiverName));
            e.Map(new ValuePropertyMap<POP, DateTime>(x => x.TimeStamp));
            // POPs store their uid in Poduid, as PODs do, and TaskQueueSendImage sends these uids
            // with the image.
            e.Map(new ValuePropertyMap<POP, string>(x => x.Poduid));
            e.Map(new ValuePropertyMap<POP, string>(x => x.Type));
            e.Map(new ValuePropertyMap<POP, string>(x => x.ImageType));
            // ImageId is stored in a column named Image_Id and holds the id of an Images row,
            // which several PODs and POPs can share.
            e.Map(new ValuePropertyMap<POP, int>(x => x.ImageId).Column("Image_Id"));
            // TaskQueueSendImage sets SavedOnServer once the shared image has been uploaded.
            e.Map(new ValuePropertyMap<POP, bool>(x => x.SavedOnServer));
        }

        static void MapBase64Image(IEntityMappable<Base64Image> e)
        {
            e.Table("Images");
            e.Map(new IdPropertyMap<Base64Image, int>(x => x.ImageId).Access(Access.Property));
            // The image text is stored in a column named Base64Image, not Image.
            e.Map(new ValuePropertyMap<Base64Image, string>(x => x.Image).Column("Base64Image"));
            e.Map(new ValuePropertyMap<Base64Image, bool>(x => x.SentToServer));
            e.Map(new ValuePropertyMap<Base64Image, string>(x => x.FilePath));
            e.Map(new ValuePropertyMap<Base64Image, string>(x => x.AlbumFilePath));
        }

        static void MapRunSheet(IEntityMappable<RunSheet> e)
        {
            e.Table("RunSheets");
            e.Map(new IdPropertyMap<RunSheet, int>(x => x.RunSheetId).Access(Access.Property));
            e.Map(new ValuePropertyMap<RunSheet, string>(x => x.RunNumber));
            // Guid identifies the run sheet as a string; TaskQueueSendImage names its image queue
            // after a run sheet guid.
            e.Map(new ValuePropertyMap<RunSheet, string>(x => x.Guid));
            e.Map(new ValuePropertyMap<RunSheet, string>(x => x.Status));
            e.Map(new ValuePropertyMap<RunSheet, DateTime>(x => x.LastModified));
            // Dockets are saved, deleted and loaded together with their run sheet, and each docket
            // row points back to it through RunSheet_Id.
            e.Map(new ListPropertyMap<RunSheet, Docket>(x => x.Dockets).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("RunSheet_Id"));
        }

        static void MapScheduledEvent(IEntityMappable<DALScheduledEvent> e)
        {
            e.Table("ScheduledEvents");
            e.Map(new IdPropertyMap<DALScheduledEvent, int>(x => x.ScheduledEventId).Access(Access.Property));
            // Nullable DateTime columns let an event have no start or no end date.
            e.Map(new ValuePropertyMap<DALScheduledEvent, DateTime?>(x => x.StartDate));
            e.Map(new ValuePropertyMap<DALScheduledEvent, DateTime?>(x => x.EndDate));
            e.Map(new ValuePropertyMap<DALScheduledEvent, bool>(x => x.AllDay));
            e.Map(new ValuePropertyMap<DALScheduledEvent, string>(x => x.Title));
            // Location here is a plain text column, not a link to the Locations table.
            e.Map(new ValuePropertyMap<DALScheduledEvent, string>(x => x.Location));
            e.Map(new ValuePropertyMap<DALScheduledEvent, string>(x => x.Description));
        }

        /// <summary>
        /// These five types take their mappings from the named map methods.
        /// </summary>
        static void MapMessage(IEntityMappable<Message> e) { MessageMap(e); }
        static void MapMobileWebPosition(IEntityMappable<MobileWebPosition> e) { MobileWebPositionMap(e); }
        static void MapNote(IEntityMappable<Note> e) { NoteMap(e); }
        static void MapPayment(IEntityMappable<Payment> e) { PaymentMap(e); }
        static void MapPOD(IEntityMappable<POD> e) { PODMap(e); }
    }
}
