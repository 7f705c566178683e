/*
 * Converts docket type text to DOCKET_TYPE and back. Matching is exact and case-sensitive, so
 * "store-pickup" or any other unlisted text becomes UNKNOWN. Both parsing overloads carry the same
 * table and must be edited together. CONDEV has no text of its own, so formatting it gives
 * "Unknown", and a round trip turns it into UNKNOWN.
 */
using System;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Core.MT
{
	public static class DocketTypeManagement
	{
		public enum DOCKET_TYPE
		{
			STORE_TO_STORE, 		//Store-To-Store
			STORE_DELIVERY, 		//Store-Delivery
			STORE_PICKUP, 			//Store-Pickup
			CUSTOMER_PICKUP, 		//Customer-Pickup
			CUSTOMER_DELIVERY, 		//Customer-Delivery
			STORE_PICKUP_AT_WAREHOUSE, //Store-Pickup-WH
			CONDEV,					//Consignment delivery (no type string of its own)
			UNKNOWN					//Unknown
		}
		
		/// <summary>
		/// A null docket throws when Type is read. A null Type matches no case and returns UNKNOWN.
		/// </summary>
		public static DOCKET_TYPE GetDocketType(Docket docket)
		{
            switch( docket.Type )
            {
				case "Store-To-Store": //STORE_TO_STORE
					return DOCKET_TYPE.STORE_TO_STORE; 
				case "Store-Pickup": //STORE_PICKUP
					return DOCKET_TYPE.STORE_PICKUP;
				case "Store-Delivery": //STORE_DELIVERY
					return DOCKET_TYPE.STORE_DELIVERY;
				case "Customer-Pickup": //CUSTOMER_PICKUP
					return DOCKET_TYPE.CUSTOMER_PICKUP;
				case "Customer-Delivery": //CUSTOMER_DELIVERY
					return DOCKET_TYPE.CUSTOMER_DELIVERY;
				case "Store-Pickup-WH": //STORE_PICKUP_AT_WAREHOUSE
					return DOCKET_TYPE.STORE_PICKUP_AT_WAREHOUSE;
			}
			return DOCKET_TYPE.UNKNOWN;
		}
		
		
		/// <summary>
		/// Same table as the Docket overload, for type text that is already in hand.
		/// </summary>
		public static DOCKET_TYPE GetDocketType(string DocketType)
		{
            switch( DocketType )
            {
				case "Store-To-Store": //STORE_TO_STORE
					return DOCKET_TYPE.STORE_TO_STORE; 
				case "Store-Pickup": //STORE_PICKUP
					return DOCKET_TYPE.STORE_PICKUP;
				case "Store-Delivery": //STORE_DELIVERY
					return DOCKET_TYPE.STORE_DELIVERY;
				case "Customer-Pickup": //CUSTOMER_PICKUP
					return DOCKET_TYPE.CUSTOMER_PICKUP;
				case "Customer-Delivery": //CUSTOMER_DELIVERY
					return DOCKET_TYPE.CUSTOMER_DELIVERY;
				case "Store-Pickup-WH": //STORE_PICKUP_AT_WAREHOUSE
					return DOCKET_TYPE.STORE_PICKUP_AT_WAREHOUSE;
			}
			return DOCKET_TYPE.UNKNOWN;
		}
		
		public static string GetDocketType(DOCKET_TYPE type)
		{
			// This starting value covers any member without a case, which here is only CONDEV.
			string str = "Unknown";
            switch( type )
            {
				case DOCKET_TYPE.STORE_TO_STORE:
					str = "Store-To-Store"; 
					break;
				case DOCKET_TYPE.STORE_PICKUP:
					str = "Store-Pickup";
					break;
				case DOCKET_TYPE.STORE_DELIVERY:
					str = "Store-Delivery";
					break;
				case DOCKET_TYPE.CUSTOMER_PICKUP:
					str = "Customer-Pickup";
					break;
				case DOCKET_TYPE.CUSTOMER_DELIVERY:
					str = "Customer-Delivery";
					break;
				case DOCKET_TYPE.STORE_PICKUP_AT_WAREHOUSE:
					str = "Store-Pickup-WH";
					break;
				// UNKNOWN formats as "Unknown", and that text matches no case when parsed, so it
				// comes back as UNKNOWN.
				case DOCKET_TYPE.UNKNOWN:
					str = "Unknown";
					break;
			}
			return str;
		}
	}
}
