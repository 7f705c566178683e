/*
 * Converts item statuses between the ITEM_STATUS enum, its integer values and display strings such
 * as "PickedUp". The enum has seven base values, 0 to 6, and many alias names that share those
 * values, so every alias converts to its base member's string. The int and enum overloads map a
 * value to a string and default to "Unknown". The string overload maps back and defaults to
 * UNACTIONED, so each of the seven base strings round-trips to its value.
 */
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class ItemStateManagement
    {
        /// <summary>
        /// Aliases have no value of their own: for example LOADED, SCANNED and PICKUP_COMPLETE all
        /// equal 1 (PICKEDUP), so no switch or comparison can tell an alias from its base member.
        /// </summary>
        public enum ITEM_STATUS
        {
            UNACTIONED = 0, 
            PICKEDUP = 1, 
            DELIVERED = 2, 
            RETURNED_TO_WAREHOUSE = 3, 
            UNABLE_TO_PICKUP = 4, 
            UNABLE_TO_DELIVER = 5,
            UNABLE_TO_UNLOAD = 6,
            Delivered = DELIVERED, DELIVER_COMPLETE = DELIVERED, UNLOAD = DELIVERED, UNLOADED = DELIVERED, CUSTOMERCOLLECTED = DELIVERED, ITEM_STATUS_DELIVERY_SCANNED = DELIVERED, ITEM_STATUS_UNABLE_TO_RETURN = DELIVERED,
            LOADED = PICKEDUP, Loaded = PICKEDUP, ItemPickedUp = PICKEDUP, OFFLOADED = PICKEDUP, IN_CARTAGE = PICKEDUP, SCANNED = PICKEDUP, ITEM_STATUS_AVAILABLE_TO_RETURN = PICKEDUP, ITEM_STATUS_CARRIER_SCANNED = PICKEDUP, PICKUP_COMPLETE = PICKEDUP,
            UnloadedWarehouse = RETURNED_TO_WAREHOUSE, AT_WAREHOUSE = RETURNED_TO_WAREHOUSE, ITEM_STATUS_LOADED = RETURNED_TO_WAREHOUSE, ARRIVE_COMPLETE = RETURNED_TO_WAREHOUSE,
            UnableToDeliver = UNABLE_TO_DELIVER, UNDELIVERED = UNABLE_TO_DELIVER, TO_BE_REDELIVERED = UNABLE_TO_DELIVER, Transferred = UNABLE_TO_DELIVER,
            UNABLE = UNABLE_TO_PICKUP, UNABLE_TO_LOAD = UNABLE_TO_PICKUP, MISSING = UNABLE_TO_PICKUP, UNABLE_TO_SCAN = UNABLE_TO_PICKUP,
            /// <summary>
            /// UNKNOWN is an alias of UNACTIONED (0) here, so GetItemStatus(ITEM_STATUS.UNKNOWN)
            /// returns "Unactioned", not "Unknown".
            /// </summary>
            PENDING = UNACTIONED, SEGREGATED = UNACTIONED, RECEIVED = UNACTIONED, ItemToBePickedUp = UNACTIONED, NOT_LOADED = UNACTIONED, NOT_SCANNED = UNACTIONED, WAITING = UNACTIONED, UNKNOWN = UNACTIONED,
            UnableToUnload = UNABLE_TO_UNLOAD, UNABLETOUNLOAD = UNABLE_TO_UNLOAD, NEAR_WAREHOUSE = UNABLE_TO_UNLOAD, CONVERT_DELIVERY = UNABLE_TO_UNLOAD,
        }

        /// <summary>
        /// Any integer outside 0–6, such as -1 or 7, matches no case and returns "Unknown"; inside
        /// the range each value gives its base member's name, e.g. 3 → "ReturnedToWarehouse".
        /// </summary>
        public static string GetItemStatus(int status)
        { 
        string st = "Unknown";
            switch (status)
            {
                case (int)ITEM_STATUS.DELIVERED:
                    st = "Delivered";
                    break;
                case (int)ITEM_STATUS.PICKEDUP:
                    st = "PickedUp";
                    break;
                case (int)ITEM_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case (int)ITEM_STATUS.UNABLE_TO_DELIVER:
                    st = "UnableToDeliver";
                    break;
                case (int)ITEM_STATUS.UNABLE_TO_PICKUP:
                    st = "UnableToPickup";
                    break;
                case (int)ITEM_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
                case (int)ITEM_STATUS.UNABLE_TO_UNLOAD:
                    st = "UnableToUnload";
                    break;
            }
            return st;
        }

        /// <summary>
        /// Same mapping as the int overload. Because aliases share values, ITEM_STATUS.IN_CARTAGE
        /// (1) returns "PickedUp", and an enum cast from an out-of-range integer returns "Unknown".
        /// </summary>
        public static string GetItemStatus(ITEM_STATUS status)
        {
             string st = "Unknown";
            switch (status)
            {
                case ITEM_STATUS.DELIVERED:
                    st = "Delivered";
                    break;
                case ITEM_STATUS.PICKEDUP:
                    st = "PickedUp";
                    break;
                case ITEM_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case ITEM_STATUS.UNABLE_TO_DELIVER:
                    st = "UnableToDeliver";
                    break;
                case ITEM_STATUS.UNABLE_TO_PICKUP:
                    st = "UnableToPickup";
                    break;
                case ITEM_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
                case ITEM_STATUS.UNABLE_TO_UNLOAD:
                    st = "UnableToUnload";
                    break;
            }
            return st;
        }
        

        /// <summary>
        /// Matching is exact and case-sensitive. "Unactioned", "Unknown", "pickedup", null or any
        /// other text all fall through to UNACTIONED, so an unrecognised string gives the same
        /// result as an unactioned item.
        /// </summary>
        public static ITEM_STATUS GetItemStatus(string status)
        {
            if (status == "Delivered")
                return ITEM_STATUS.DELIVERED;
            else if (status == "PickedUp")
                return ITEM_STATUS.PICKEDUP;
            else if (status == "ReturnedToWarehouse")
                return ITEM_STATUS.RETURNED_TO_WAREHOUSE;
            else if (status == "UnableToDeliver")
                return ITEM_STATUS.UNABLE_TO_DELIVER;
            else if (status == "UnableToPickup")
                return ITEM_STATUS.UNABLE_TO_PICKUP;
            else if (status == "UnableToUnload")
                return ITEM_STATUS.UNABLE_TO_UNLOAD;
            return ITEM_STATUS.UNACTIONED;
        }
    }
}
