/*
 * Builds the ORM mapping for the app's local store. Get returns a delegate that, when run against
 * a Catnap IDomainMappable, registers each persisted entity type with its table, id, columns and
 * relations. ApplicationState and Assignee are configured inline. Every other entity is registered
 * by passing a Map method as its configuration callback. Nothing is registered until the caller
 * invokes the returned delegate.
 */
using System;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using au.com.pelreza.mobile.container;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.devicemanagement;
using au.com.pelreza.mobile.messagemanagement;
using Code = au.com.pelreza.mobile.codetablemanagement.Code;
using CodeTables = au.com.pelreza.mobile.codetablemanagement.CodeTables;
using Device = au.com.pelreza.mobile.devicemanagement.Device;
using au.com.pelreza.mobile.geolocationmanagement;
using Driver = au.com.pelreza.mobile.drivermanagement.Driver;
using Message = au.com.pelreza.mobile.messagemanagement.Message;
using au.com.pelreza.mobile.vehiclemanagement;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using UICalendar.DataAccessLayer.Model;

namespace ZalraVan.DataLayer
{
    public static partial class DomainMapping
    {
        //NOTICE: Any entities that are part 
        //of your domain back-end should be mapped here.
        public static Action<IDomainMappable> Get()
        {
            // Returning a delegate instead of mapping directly lets the caller choose which
            // IDomainMappable receives these registrations and when they run.
            return d => 
            {
                //Map the business layer objects
                //Application State
                d.Entity<ApplicationState>(e =>
                {
                    e.Table("ApplicationState");
                    // The integer id is read and written through the property itself, as
                    // Access.Property selects, rather than through a backing field.
                    e.Map(new IdPropertyMap<ApplicationState, int>(x => x.ApplicationStateId).Access(Access.Property));
                    e.Map(new ValuePropertyMap<ApplicationState, DateTime>(x => x.LastTimeUpdated));
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.Status)); 
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.RunSheetGuid));
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.CurrentLocationSiteCode));
                   	e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.NextLocationSiteCode));
                   	e.Map(new ValuePropertyMap<ApplicationState, int>(x => x.CurrentLocationIndex));
                    // LocationOrder is persisted as LocationIndex rows whose ApplicationState_Id
                    // column points back to the owning state. Saving or deleting the state
                    // cascades to those rows, and Lazy(false) loads the list together with the
                    // state. LocationIndex must be registered as an entity too, which
                    // MapLocationIndex does below.
                    e.Map(new ListPropertyMap<ApplicationState, LocationIndex>(x => x.LocationOrder).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("ApplicationState_Id"));
                    // This property is stored as a single string column, so any structure inside
                    // the string is not visible to the mapping.
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.ScheduledDepartUpdatesString));
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.LastUser));
                    e.Map(new ValuePropertyMap<ApplicationState, string>(x => x.LastVehicle));
                });
                
                //Assignee
                d.Entity<Assignee>(e =>
                {
                    e.Table("Assignees");
                    e.Map(new IdPropertyMap<Assignee, int>(x => x.AssigneeId).Access(Access.Property));
                    e.Map(new ValuePropertyMap<Assignee, string>(x => x.AssingeeGuid));
                    e.Map(new ValuePropertyMap<Assignee, string>(x => x.AssigneeName));
                    e.Map(new ValuePropertyMap<Assignee, string>(x => x.AssigneeDescription));
                    // BelongsTo stores a reference from each assignee to one Driver. Driver is
                    // registered separately below through MapDriver.
                    e.Map(new BelongsToPropertyMap<Assignee, Driver>(x => x.MyDriver));
                });

                // Each remaining entity is configured by a method group taking the same entity
                // configuration argument as the inline lambdas above, which keeps this list to one
                // line per type.
                d.Entity<Authentication>(MapAuthentication);
                d.Entity<CodeTables>(MapCodeTables);
                d.Entity<Code>(MapCode);
                d.Entity<Device>(MapDevice);
                d.Entity<Driver>(MapDriver);
                d.Entity<Docket>(MapDocket);
                d.Entity<Item>(MapItem);
                d.Entity<Location>(MapLocation);
                d.Entity<LocationIndex>(MapLocationIndex);
                d.Entity<Message>(MapMessage);
                d.Entity<MobileWebPosition>(MapMobileWebPosition);
                d.Entity<Note>(MapNote);
                d.Entity<Payment>(MapPayment);
                d.Entity<POD>(MapPOD);
                d.Entity<POP>(MapPOP);
                d.Entity<Base64Image>(MapBase64Image);
                d.Entity<RunSheet>(MapRunSheet);
                d.Entity<DALScheduledEvent>(MapScheduledEvent);
                d.Entity<StoreLocation>(MapStoreLocation);
                d.Entity<Vehicle>(MapVehicle);
                d.Entity<SettingsEntry>(MapSettingsEntry);
            };
        }
    } 
}
