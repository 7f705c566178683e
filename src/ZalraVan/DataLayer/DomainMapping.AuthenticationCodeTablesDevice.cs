/*
 * Registers Catnap table mappings for authentication records, code tables with their codes, and
 * devices, binding each entity to a named table and its persisted properties. Each mapping goes
 * through the partial class's MapTable helper; in this method the only relationship between
 * entities is the CodeTables-to-Codes collection.
 */
using System;
using Catnap.Mapping;
using Catnap.Mapping.Impl;

using au.com.pelreza.mobile.locationmanagement;
using au.com.pelreza.mobile.locationmanagement.DataObjects;
using au.com.pelreza.mobile.jobmanagement.DataObjects;
using au.com.pelreza.mobile.securitymanagement;

using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.devicemanagement;

using au.com.pelreza.mobile.usermanagement;

using au.com.pelreza.mobile.assettrackingmanagement;

using au.com.pelreza.mobile.productmanagement;
using au.com.pelreza.mobile.productmanagement.DataObjects;

using au.com.pelreza.mobile.facemanagement;

using au.com.pelreza.mobile.framework.DataObjects;
using au.com.pelreza.mobile.messagemanagement.DataObjects;
using au.com.pelreza.mobile.airlinemanagement.DataObjects;

namespace ZalraVan.DataLayer
{
	public static partial class DomainMapping
	{
		public static void Map ()
		{
			MapTable<Authentication> ((t) => {
				t.Table ("Authentications");
				// The key is mapped with property access, so Catnap reads and writes it through
				// the property itself.
				t.Map (x => x.AuthenticationId).Access (Access.Property);
				t.Map (x => x.DriverGUID);
				t.Map (x => x.Error);
				t.Map (x => x.IsActive);
				t.Map (x => x.IsAuthenticated);
				t.Map (x => x.LastTimeUsed);
				t.Map (x => x.Password);
				t.Map (x => x.Username);
				t.Map (x => x.Queue);

			});

			MapTable<CodeTables> ((t) => {
				t.Table ("CodeTables");
				t.Map (x => x.CodeTablesId).Access (Access.Property);
				t.Map (x => x.Guid);
				t.Map (x => x.Name);
				// Codes are saved and deleted together with their parent, and are loaded along
				// with it rather than on demand.
				t.Map (x => x.Codes).CascadeDeletes().CascadeSaves().Lazy(false).ParentIdColumn("CodeTables_Id");
			});

			// Code maps no parent property; its CodeTables_Id link column comes only from the
			// parent's collection mapping.
			MapTable<Code> ((t) => {
				t.Table ("Codes");
				t.Map (x => x.CodeId).Access (Access.Property);
				t.Map (x => x.Name);
				t.Map (x => x.Value);
				t.Map (x => x.DisplayLabel);
				t.Map (x => x.Guid);
				t.Map (x => x.Tag);

			});

			MapTable<Device> ((t) => {
				t.Table ("Devices");
				t.Map (x => x.DeviceId).Access (Access.Property);
				t.Map (x => x.Description);
				t.Map (x => x.Guid);
				t.Map (x => x.MivozaDeviceId);
				t.Map (x => x.TimeZone);
				t.Map (x => x.DeviceType);
				t.Map (x => x.DeviceStatus);

			});
		}	   
	}
}
