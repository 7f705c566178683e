/*
 * Wraps an item with the docket details needed when it is picked up and decides whether it is
 * headed to the warehouse. The item constructor fetches the item's docket and the warehouse
 * location, then compares the delivery site code and the final destination against the warehouse.
 * An item with no docket is marked unscheduled and keeps null docket fields.
 */
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Core.MT
{
	public class PickupItem
	{
	    public au.com.pelreza.mobile.runsheetmanagement.Item Item { get; set; }
	    public string DocketNumber { get; set; }
	    public string FinalDestination { get; set; }
	    public au.com.pelreza.mobile.runsheetmanagement.Location DeliveryLocation { get; set; }
	    public bool DeliverToWarehouse { get; set; }
	    public bool isScheduled { get; set; }
	    
	    private au.com.pelreza.mobile.runsheetmanagement.Docket docket;
	
		public PickupItem(au.com.pelreza.mobile.runsheetmanagement.Item item)
		{
			this.Item = item;
			this.docket = ItemManager.GetDocketForItem(item);
			if (docket != null)
			{
			    this.DocketNumber = docket.DocketNumber;
			    this.FinalDestination = docket.FinalDestination;
	            this.DeliveryLocation = docket.DeliveryLocation;
	            isScheduled = true;
			}
			else 
			{
			    isScheduled = false;
			}
			
			au.com.pelreza.mobile.runsheetmanagement.Location warehouse = LocationManager.GetWarehouseLocation();
			// && binds tighter than ||, so the site code test applies only when a delivery
			// location exists, while either FinalDestination match is enough on its own. When none
			// match, DeliverToWarehouse keeps its default of false.
			if (DeliveryLocation != null && warehouse.SiteCode == DeliveryLocation.SiteCode ||
			        FinalDestination == warehouse.Name || FinalDestination == warehouse.SiteCode )
	        {
	            DeliverToWarehouse = true;
	        }
			
		}
		
		/// <summary>
		/// Creates an empty item with no docket lookup, so isScheduled and DeliverToWarehouse stay
		/// false.
		/// </summary>
		public PickupItem()
		{
			Item = new au.com.pelreza.mobile.runsheetmanagement.Item();
		}
	}
	
}
