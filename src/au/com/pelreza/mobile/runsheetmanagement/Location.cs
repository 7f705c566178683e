/*
 * Holds one address point on a run, with contact details, a site code, warehouse and store flags,
 * and a per-task identifier and status. PickupItemManager clones a location for each new docket
 * end and then gives the clone its own TaskUID and status.
 */
using System;

namespace au.com.pelreza.mobile.runsheetmanagement
{
	[Serializable]
	public class Location 
	{
		private int locationId; 
		private string name; 
		private string address1; 
		private string address2; 
		private String suburb; 
		private String state; 
		private String postcode; 
		private String contact; 
		private String phone;  
		private bool isWarehouse; 
		private bool isStore; 
		private String taskUID; 
		private String status; 
		private String siteCode;

		public int LocationId
		{
			get { return locationId; }
			set { locationId = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Address1
		{
			get { return address1; }
			set { address1 = value; }
		}

		public string Address2
		{
			get { return address2; }
			set { address2 = value; }
		}

		public String Suburb
		{
			get { return suburb; }
			set { suburb = value; }
		}

		public String State
		{
			get { return state; }
			set { state = value; }
		}

		public String Postcode
		{
			get { return postcode; }
			set { postcode = value; }
		}

		public String Contact
		{
			get { return contact; }
			set { contact = value; }
		}

		public String Phone
		{
			get { return phone; }
			set { phone = value; }
		}

		/// <summary>
		/// Decides the docket type when items picked up here are not bound for the warehouse.
		/// </summary>
		public bool IsWarehouse
		{
			get { return isWarehouse; }
			set { isWarehouse = value; }
		}

		public bool IsStore
		{
			get { return isStore; }
			set { isStore = value; }
		}

		public String TaskUID
		{
			get { return taskUID; }
			set { taskUID = value; }
		}

		/// <summary>
		/// Status string from LocationStateManagement, such as the arrived or unactioned status.
		/// </summary>
		public String Status
		{
			get { return status; }
			set { status = value; }
		}

		public String SiteCode
		{
			get { return siteCode; }
			set { siteCode = value; }
		}
	}
}
