/*
 * Defines the saved working state of a run sheet and two small records that go with it.
 * ApplicationState keeps the current and next site codes, the position reached and the ordered
 * stops as LocationIndex entries. Its list of scheduled depart updates is packed into one
 * comma-separated string so that it fits a single column. StoreLocation copies address fields to
 * and from the service-side Location type, and LocationIndex pairs a position with a site code.
 */
using System;
using Catnap;
using System.Collections.Generic;
using ZalraVan.Core.MT;
namespace ZalraVan.Core.MT.BusinessLayer
{

    [Serializable]
	public class ApplicationState
	{
        public int ApplicationStateId { get; set; }

        public string Status { get; set; }
        public DateTime LastTimeUpdated { get; set; }
        public string RunSheetGuid { get; set; }
        public string CurrentLocationSiteCode { get; set; }
        public string NextLocationSiteCode { get; set; }
        public int CurrentLocationIndex { get; set; }
        /// <summary>
        /// Holds the depart-update list joined with commas; go through the Get/Save methods below
        /// so that an empty list is always stored as null.
        /// </summary>
        public string ScheduledDepartUpdatesString { get; set; }
        /// <summary>
        /// Has no column of its own; its entries are rows of the LocationIndex table, each tied
        /// back to this state by ApplicationState_Id.
        /// </summary>
        public List<LocationIndex> LocationOrder { get; set; }
        public string LastUser { get; set; }
        public string LastVehicle { get; set; }


        /// <summary>
        /// Starts LocationOrder empty so callers can add stops without a null check.
        /// </summary>
        public ApplicationState() {
            LocationOrder = new List<LocationIndex>();
        }

        /// <summary>
        /// Splits the stored string back into entries, and a null string gives an empty list.
        /// Entries must not contain commas, because Split would cut them apart: an entry "A,B"
        /// comes back as two entries.
        /// </summary>
        public List<string> GetScheduledDepartUpdatesList()
        {
            if (ScheduledDepartUpdatesString != null)
            {
                return new List<string>(this.ScheduledDepartUpdatesString.Split(','));
            }

            return new List<string>();
        }

        /// <summary>
        /// Joins the entries with commas and no trailing separator, storing null rather than "" for
        /// a null or empty list. For example ["A","B","C"] becomes "A,B,C", which
        /// GetScheduledDepartUpdatesList turns back into the same three entries.
        /// </summary>
        public void SaveScheduledDepartUpdatesList(List<string> value)
        {
            if (value == null || value.Count == 0)
            {
                ScheduledDepartUpdatesString = null;
            }
            else
            {
                ScheduledDepartUpdatesString = "";
                for (var i = 0; i < value.Count; i++)
                {
                    ScheduledDepartUpdatesString += value[i];
                    if(i < (value.Count-1))
                    {
                        ScheduledDepartUpdatesString += ",";
                    }
                }
            }
        }
    }




    /// <summary>
    /// Local copy of a store address that converts to and from the service Location type.
    /// </summary>
    public class StoreLocation
    {
        public int StoreLocationId { get; set; }


		public string Name { get; set; }
		public string Address1{ get; set; }
		public string Address2{ get; set; }
		public string Suburb{ get; set; }
		public string State { get; set; }
		public string Postcode{ get; set; }
		public string Contact{ get; set; }
		public string Phone{ get; set; }
		public string SiteCode{ get; set; }

        public StoreLocation() { }

        /// <summary>
        /// Copies only the address fields; the store/warehouse flags and TaskUID of the source are
        /// not kept.
        /// </summary>
        public StoreLocation(au.com.pelreza.mobile.runsheetmanagement.Location location) {
            this.Address1 = location.Address1;
            this.Address2 = location.Address2;
            this.Contact = location.Contact;
            this.Name = location.Name;
            this.Phone = location.Phone;
            this.Postcode = location.Postcode;
            this.SiteCode = location.SiteCode;
            this.State = location.State;
            this.Suburb = location.Suburb;
        }

        /// <summary>
        /// Always marks the result as a store and never as a warehouse, and gives it a fresh
        /// upper-case GUID as TaskUID, so two calls on the same object yield different TaskUIDs.
        /// </summary>
        public au.com.pelreza.mobile.runsheetmanagement.Location toLocation()
        {
            return new au.com.pelreza.mobile.runsheetmanagement.Location
            {
                Address1 = this.Address1,
                Address2 = this.Address2,
                Contact = this.Contact,
                Name = this.Name,
                Phone = this.Phone,
                Postcode = this.Postcode,
                SiteCode = this.SiteCode,
                State = this.State,
                Suburb = this.Suburb,
                IsStore = true,
                IsWarehouse = false,
                TaskUID = Guid.NewGuid().ToString().ToUpper()
            };
        }


    }


    /// <summary>
    /// One stop in the run order: LocIndex is its position and SiteCode is the site.
    /// </summary>
    public class LocationIndex
    {
        public int LocationIndexId { get; set; }

        public int LocIndex { get; set; }
        public string SiteCode { get; set; }
    }

}
