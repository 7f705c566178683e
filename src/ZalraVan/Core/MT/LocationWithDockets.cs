/*
 * Groups a run sheet's dockets by the location they concern. Add sorts each docket into the pickup
 * list, the delivery list or both by comparing its pickup and delivery locations with this one,
 * and for home locations it widens a delivery window across the dockets. The properties and
 * queries then derive counts and load, pickup and payment progress from item status strings, which
 * ItemStatus maps from the status enum. GeoCode fills latitude and longitude asynchronously from
 * the address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLocation;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Core.MT
{
	// The dockets of a run (and their items) at one physical location, matched by SiteCode.
	public class LocationWithDockets
	{
		/// <summary>
		/// Shared by every instance. Add compares locations with it rather than by reference.
		/// </summary>
		private static readonly LocationComparer comparer = new LocationComparer();

		private Location location;
		private readonly RunSheet runSheet;
		private readonly bool unloadingAtWarehouse;
		/// <summary>
		/// dockets holds every docket added. pickupDockets and deliveryDockets are subsets of it,
		/// and one docket can be in both.
		/// </summary>
		private readonly List<Docket> dockets = new List<Docket>();
		private readonly List<Docket> pickupDockets = new List<Docket>();
		private readonly List<Docket> deliveryDockets = new List<Docket>();
		private readonly List<Docket> rejectedDockets = new List<Docket>();
		private DateTime? windowStart;
		private DateTime? windowEnd;
		private double latitude;
		private double longitude;

		public LocationWithDockets(Location location, RunSheet runSheet) : this(location, runSheet, false)
		{
		}

		// unloadingAtWarehouse: every docket added is unloaded here, wherever it was to be delivered.
		public LocationWithDockets(Location location, RunSheet runSheet, bool unloadingAtWarehouse)
		{
			this.location = location;
			this.runSheet = runSheet;
			this.unloadingAtWarehouse = unloadingAtWarehouse;
		}

		public Location Location
		{
			get { return location; }
			set { location = value; }
		}

		public RunSheet RunSheet
		{
			get { return runSheet; }
		}

		public bool UnloadingAtWarehouse
		{
			get { return unloadingAtWarehouse; }
		}

		public List<Docket> Dockets
		{
			get { return dockets; }
		}

		public List<Docket> PickupDockets
		{
			get { return pickupDockets; }
		}

		public List<Docket> DeliveryDockets
		{
			get { return deliveryDockets; }
		}

		public List<Docket> RejectedDockets
		{
			get { return rejectedDockets; }
		}

		public List<Item> Items
		{
			// Each item property builds a fresh list on every read, so adding to that list changes
			// no docket.
			get { return ItemsOf(dockets); }
		}

		public List<Item> PickupItems
		{
			get { return ItemsOf(pickupDockets); }
		}

		public List<Item> DeliveryItems
		{
			get { return ItemsOf(deliveryDockets); }
		}

		public DateTime? WindowStart
		{
			get { return windowStart; }
			set { windowStart = value; }
		}

		public DateTime? WindowEnd
		{
			get { return windowEnd; }
			set { windowEnd = value; }
		}

		public bool HasDeliveryWindows
		{
			get { return windowStart.HasValue && windowEnd.HasValue; }
		}

		public double Latitude
		{
			get { return latitude; }
		}

		public double Longitude
		{
			get { return longitude; }
		}

		// Set once unloading at this location has been completed.
		public bool ItemsDelivered { get; set; }

		// Every scheduled collection here has been picked up or marked unable to pick up.
		public bool PickupDocketsCompleted
		{
			// Also true when there are no pickup items. A null status counts as unactioned.
			get { return !PickupItems.Exists(IsUnactioned); }
		}

		public bool HasPickedUpSomething
		{
			// An item counts once its status is set and is not UNABLE_TO_PICKUP.
			get { return PickupItems.Exists(i => !IsUnactioned(i) && i.Status != ItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP)); }
		}

		public bool HasDeliveredSomething
		{
			get { return DeliveryItems.Exists(i => i.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED)); }
		}

		public int NumberOfItemsToDeliver
		{
			get { return DeliveryItems.Count; }
		}

		public int NumberOfItemsToLoadAtWarehouse
		{
			// Only delivery dockets whose pickup location is a warehouse count here.
			get { return ItemsOf(DocketsFromWarehouse()).Count; }
		}

		// All items coming to this location from the warehouse have been loaded.
		public bool ItemsLoaded
		{
			get { return !ItemsOf(DocketsFromWarehouse()).Exists(IsUnactioned); }
		}

		public int DeliveryDocketPaymentsRemaining
		{
			get { return GetNextDocketsToPay().Count; }
		}

		public string LocationType
		{
			get
			{
				// A location with both kinds gives "Pickup/Delivery"; one with neither gives an
				// empty string.
				if (pickupDockets.Count > 0 && deliveryDockets.Count > 0)
					return "Pickup/Delivery";
				if (pickupDockets.Count > 0)
					return "Pickup";
				if (deliveryDockets.Count > 0)
					return "Delivery";
				return String.Empty;
			}
		}

		public string GetLocationTypeDescription()
		{
			// IsWarehouse is checked before IsStore. Trim drops the trailing space when
			// LocationType is empty, giving just "Customer".
			string place = location.IsWarehouse ? "Warehouse" : (location.IsStore ? "Store" : "Customer");
			return (place + " " + LocationType).Trim();
		}

		public void Add(Docket docket)
		{
			// The Contains checks keep a docket that is added twice from appearing twice in any
			// list.
			if (!dockets.Contains(docket))
				dockets.Add(docket);
			if (comparer.Equals(docket.PickupLocation, location) && !pickupDockets.Contains(docket))
				pickupDockets.Add(docket);
			if ((unloadingAtWarehouse || comparer.Equals(docket.DeliveryLocation, location)) && !deliveryDockets.Contains(docket))
				deliveryDockets.Add(docket);

			// Delivery windows are the customer's
			if (location.IsHome())
			{
				// The window is the union of the dockets' windows: 9:00–11:00 and 10:00–13:00 give
				// 9:00–13:00. A docket with no start or no end leaves that bound as it is.
				if (docket.WindowStart.HasValue && (!windowStart.HasValue || docket.WindowStart < windowStart))
					windowStart = docket.WindowStart;
				if (docket.WindowEnd.HasValue && (!windowEnd.HasValue || docket.WindowEnd > windowEnd))
					windowEnd = docket.WindowEnd;
			}
		}

		/// <summary>
		/// Removing a docket does not narrow the window or touch rejectedDockets.
		/// </summary>
		public void Remove(Docket docket)
		{
			dockets.Remove(docket);
			pickupDockets.Remove(docket);
			deliveryDockets.Remove(docket);
		}

		public void Remove(List<Docket> docketList)
		{
			foreach (var docket in docketList)
				Remove(docket);
		}

		// Items still on the van (as ItemCriteria.NotDelivered); with includeUnloaded also those already unloaded here.
		public List<Item> GetItemsToUnloadAtWarehouse(bool includeUnloaded)
		{
			var items = new List<Item>();
			foreach (var docket in deliveryDockets)
			{
				if (docket.Items == null)
					continue;
				foreach (var item in docket.Items)
				{
					// PICKEDUP, UNABLE_TO_DELIVER and UNABLE_TO_UNLOAD items are still on the van.
					// RETURNED_TO_WAREHOUSE items, and DELIVERED items whose docket delivers to
					// this very location, count as already unloaded here.
					bool onVan = item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.PICKEDUP) ||
						item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_DELIVER) ||
						item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_UNLOAD);
					bool unloaded = item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.RETURNED_TO_WAREHOUSE) ||
						(item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED) && comparer.Equals(docket.DeliveryLocation, location));
					if (onVan || (includeUnloaded && unloaded))
						items.Add(item);
				}
			}
			return items;
		}

		// Delivered dockets with an amount to collect and no payment confirmed yet.
		public List<Docket> GetNextDocketsToPay()
		{
			// A docket is due when it was not paid in store, has no receipt number, has more than
			// zero to collect and has at least one DELIVERED item.
			return deliveryDockets.FindAll(d => !d.PayedInStore && String.IsNullOrEmpty(d.ReceiptNumber) && d.ToCollectAsFloat() > 0 &&
				d.Items != null && d.Items.Exists(i => i.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED)));
		}

		// Looks up the position of the address; calls back only when one is found.
		public void GeoCode(Action callback)
		{
			// Blank address parts are skipped, so parts A, blank and C give "A, C".
			var address = String.Join(", ", new[] { location.Address1, location.Address2, location.Suburb, location.State, location.Postcode }
				.Where(s => !String.IsNullOrWhiteSpace(s)));

			new CLGeocoder().GeocodeAddress(address, (placemarks, error) => {
				if (placemarks == null || placemarks.Length == 0)
				{
					Log.LogWarn("LocationWithDockets::GeoCode - no position found for " + location.Name + " (" + address + ")");
					return;
				}
				// Only the first placemark is used. Until a lookup succeeds, latitude and
				// longitude stay at 0.
				latitude = placemarks[0].Location.Coordinate.Latitude;
				longitude = placemarks[0].Location.Coordinate.Longitude;
				callback();
			});
		}

		public override string ToString()
		{
			return location.Name;
		}

		private List<Docket> DocketsFromWarehouse()
		{
			// A docket whose PickupLocation is null is left out.
			return deliveryDockets.FindAll(d => d.PickupLocation != null && d.PickupLocation.IsWarehouse);
		}

		private static List<Item> ItemsOf(List<Docket> docketList)
		{
			var items = new List<Item>();
			foreach (var docket in docketList)
			{
				if (docket.Items != null)
					items.AddRange(docket.Items);
			}
			return items;
		}

		private static bool IsUnactioned(Item item)
		{
			return item.Status == null || item.Status == ItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED);
		}

		/// <summary>
		/// Item.Status holds strings, so each enum value is turned into the string it is compared
		/// against.
		/// </summary>
		private static string ItemStatus(ItemStateManagement.ITEM_STATUS status)
		{
			return ItemStateManagement.GetItemStatus(status);
		}
	}
}
