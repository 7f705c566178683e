/*
 * Holds one item on a docket, identified by barcode, with a quantity, a status string, reason
 * fields, a zone and three identifiers that PickupItemManager sets to fresh GUIDs when the item is
 * picked up. Every property passes its value straight through except Status.
 */
using System;
using ZalraVan.BusinessLayer.Managers;

namespace au.com.pelreza.mobile.runsheetmanagement
{
	[Serializable]
	public class Item 
	{
		private int itemId; 
		private String barcode; 
		private String description; 
		private int quantity; 
		private String status; 
		private String unableReasonGuid; 
		private String unableToReturn; 
		private String reasonPIN; 
		private String correlationUID; 
		private String scanReasonGuid; 
		private String zone; 
		private String pickupInstanceUID; 
		private String deliveryInstanceUID;

		public int ItemId
		{
			get { return itemId; }
			set { itemId = value; }
		}

		public String Barcode
		{
			get { return barcode; }
			set { barcode = value; }
		}

		public String Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Set to 1 for each newly picked-up item.
		/// </summary>
		public int Quantity
		{
			get { return quantity; }
			set { quantity = value; }
		}

		public String Status
		{
			get { return status; }
			// Assigning null stores the unactioned status instead, so null appears only on an item
			// whose Status was never set, which is the case PickupItemManager checks for.
			set { if (value == null) status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNACTIONED); else status = value; }
		}

		public String UnableReasonGuid
		{
			get { return unableReasonGuid; }
			set { unableReasonGuid = value; }
		}

		public String UnableToReturn
		{
			get { return unableToReturn; }
			set { unableToReturn = value; }
		}

		public String ReasonPIN
		{
			get { return reasonPIN; }
			set { reasonPIN = value; }
		}

		public String CorrelationUID
		{
			get { return correlationUID; }
			set { correlationUID = value; }
		}

		public String ScanReasonGuid
		{
			get { return scanReasonGuid; }
			set { scanReasonGuid = value; }
		}

		public String Zone
		{
			get { return zone; }
			set { zone = value; }
		}

		public String PickupInstanceUID
		{
			get { return pickupInstanceUID; }
			set { pickupInstanceUID = value; }
		}

		public String DeliveryInstanceUID
		{
			get { return deliveryInstanceUID; }
			set { deliveryInstanceUID = value; }
		}
	}
}
