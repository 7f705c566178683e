using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class ItemStateManagement
    {
        public enum ITEM_STATUS
        {
            UNACTIONED = 0, 
            PICKEDUP = 1, 
            DELIVERED = 2, 
            RETURNED_TO_WAREHOUSE = 3, 
            UNABLE_TO_PICKUP = 4, 
            UNABLE_TO_DELIVER = 5,
            UNABLE_TO_UNLOAD = 6,
            PENDING = 7,
            SEGREGATED = 8,
            RECEIVED = 9,
            ItemToBePickedUp = 10,
            NOT_LOADED = 11,
            NOT_SCANNED = 12,
            WAITING = 13,
            UNKNOWN = 14,
            LOADED = 15,
            Loaded = 16,
            ItemPickedUp = 17,
            OFFLOADED = 18,
            IN_CARTAGE = 19,
            SCANNED = 20,
            ITEM_STATUS_AVAILABLE_TO_RETURN = 21,
            ITEM_STATUS_CARRIER_SCANNED = 22,
            PICKUP_COMPLETE = 23,
            Delivered = 24,
            DELIVER_COMPLETE = 25,
            UNLOAD = 26,
            UNLOADED = 27,
            CUSTOMERCOLLECTED = 28,
            ITEM_STATUS_DELIVERY_SCANNED = 29,
            UnloadedWarehouse = 30,
            AT_WAREHOUSE = 31,
            ITEM_STATUS_LOADED = 32,
            ARRIVE_COMPLETE = 33,
            UNABLE = 34,
            UNABLE_TO_LOAD = 35,
            MISSING = 36,
            UNABLE_TO_SCAN = 37,
            UnableToDeliver = 38,
            UNDELIVERED = 39,
            TO_BE_REDELIVERED = 40,
            Transferred = 41,
            UnableToUnload = 42,
            UNABLETOUNLOAD = 43,
            NEAR_WAREHOUSE = 44,
            ITEM_STATUS_UNABLE_TO_RETURN = 45,
            CONVERT_DELIVERY = 46
        }

        public static string GetItemStatus(int status)
        { 
        string st = "Unknown";
            switch (status)
            {
                case (int)ITEM_STATUS.Delivered:
                case (int)ITEM_STATUS.DELIVER_COMPLETE:
                case (int)ITEM_STATUS.UNLOAD:
                case (int)ITEM_STATUS.UNLOADED:
                case (int)ITEM_STATUS.CUSTOMERCOLLECTED:
                case (int)ITEM_STATUS.ITEM_STATUS_DELIVERY_SCANNED:
                case (int)ITEM_STATUS.ITEM_STATUS_UNABLE_TO_RETURN:
                case (int)ITEM_STATUS.DELIVERED:
                    st = "Delivered";
                    break;
                case (int)ITEM_STATUS.LOADED:
                case (int)ITEM_STATUS.Loaded:
                case (int)ITEM_STATUS.ItemPickedUp:
                case (int)ITEM_STATUS.OFFLOADED:
                case (int)ITEM_STATUS.IN_CARTAGE:
                case (int)ITEM_STATUS.SCANNED:
                case (int)ITEM_STATUS.ITEM_STATUS_AVAILABLE_TO_RETURN:
                case (int)ITEM_STATUS.ITEM_STATUS_CARRIER_SCANNED:
                case (int)ITEM_STATUS.PICKUP_COMPLETE:
                case (int)ITEM_STATUS.PICKEDUP:
                    st = "PickedUp";
                    break;
                case (int)ITEM_STATUS.UnloadedWarehouse:
                case (int)ITEM_STATUS.AT_WAREHOUSE:
                case (int)ITEM_STATUS.ITEM_STATUS_LOADED:
                case (int)ITEM_STATUS.ARRIVE_COMPLETE:
                case (int)ITEM_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case (int)ITEM_STATUS.UnableToDeliver:
                case (int)ITEM_STATUS.UNDELIVERED:
                case (int)ITEM_STATUS.TO_BE_REDELIVERED:
                case (int)ITEM_STATUS.Transferred:
                case (int)ITEM_STATUS.UNABLE_TO_DELIVER:
                    st = "UnableToDeliver";
                    break;
                case (int)ITEM_STATUS.UNABLE:
                case (int)ITEM_STATUS.UNABLE_TO_LOAD:
                case (int)ITEM_STATUS.MISSING:
                case (int)ITEM_STATUS.UNABLE_TO_SCAN:
                case (int)ITEM_STATUS.UNABLE_TO_PICKUP:
                    st = "UnableToPickup";
                    break;
                case (int)ITEM_STATUS.PENDING:
                case (int)ITEM_STATUS.SEGREGATED:
                case (int)ITEM_STATUS.RECEIVED:
                case (int)ITEM_STATUS.ItemToBePickedUp:
                case (int)ITEM_STATUS.NOT_LOADED:
                case (int)ITEM_STATUS.NOT_SCANNED:
                case (int)ITEM_STATUS.WAITING:
                case (int)ITEM_STATUS.UNKNOWN:
                case (int)ITEM_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
                case (int)ITEM_STATUS.UnableToUnload:
                case (int)ITEM_STATUS.UNABLETOUNLOAD:
                case (int)ITEM_STATUS.NEAR_WAREHOUSE:
                case (int)ITEM_STATUS.CONVERT_DELIVERY:
                case (int)ITEM_STATUS.UNABLE_TO_UNLOAD:
                    st = "UnableToUnload";
                    break;
            }
            return st;
        }

        public static string GetItemStatus(ITEM_STATUS status)
        {
             string st = "Unknown";
            switch (status)
            {
                case ITEM_STATUS.Delivered:
                case ITEM_STATUS.DELIVER_COMPLETE:
                case ITEM_STATUS.UNLOAD:
                case ITEM_STATUS.UNLOADED:
                case ITEM_STATUS.CUSTOMERCOLLECTED:
                case ITEM_STATUS.ITEM_STATUS_DELIVERY_SCANNED:
                case ITEM_STATUS.ITEM_STATUS_UNABLE_TO_RETURN:
                case ITEM_STATUS.DELIVERED:
                    st = "Delivered";
                    break;
                case ITEM_STATUS.LOADED:
                case ITEM_STATUS.Loaded:
                case ITEM_STATUS.ItemPickedUp:
                case ITEM_STATUS.OFFLOADED:
                case ITEM_STATUS.IN_CARTAGE:
                case ITEM_STATUS.SCANNED:
                case ITEM_STATUS.ITEM_STATUS_AVAILABLE_TO_RETURN:
                case ITEM_STATUS.ITEM_STATUS_CARRIER_SCANNED:
                case ITEM_STATUS.PICKUP_COMPLETE:
                case ITEM_STATUS.PICKEDUP:
                    st = "PickedUp";
                    break;
                case ITEM_STATUS.UnloadedWarehouse:
                case ITEM_STATUS.AT_WAREHOUSE:
                case ITEM_STATUS.ITEM_STATUS_LOADED:
                case ITEM_STATUS.ARRIVE_COMPLETE:
                case ITEM_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case ITEM_STATUS.UnableToDeliver:
                case ITEM_STATUS.UNDELIVERED:
                case ITEM_STATUS.TO_BE_REDELIVERED:
                case ITEM_STATUS.Transferred:
                case ITEM_STATUS.UNABLE_TO_DELIVER:
                    st = "UnableToDeliver";
                    break;
                case ITEM_STATUS.UNABLE:
                case ITEM_STATUS.UNABLE_TO_LOAD:
                case ITEM_STATUS.MISSING:
                case ITEM_STATUS.UNABLE_TO_SCAN:
                case ITEM_STATUS.UNABLE_TO_PICKUP:
                    st = "UnableToPickup";
                    break;
                case ITEM_STATUS.PENDING:
                case ITEM_STATUS.SEGREGATED:
                case ITEM_STATUS.RECEIVED:
                case ITEM_STATUS.ItemToBePickedUp:
                case ITEM_STATUS.NOT_LOADED:
                case ITEM_STATUS.NOT_SCANNED:
                case ITEM_STATUS.WAITING:
                case ITEM_STATUS.UNKNOWN:
                case ITEM_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
                case ITEM_STATUS.UnableToUnload:
                case ITEM_STATUS.UNABLETOUNLOAD:
                case ITEM_STATUS.NEAR_WAREHOUSE:
                case ITEM_STATUS.CONVERT_DELIVERY:
                case ITEM_STATUS.UNABLE_TO_UNLOAD:
                    st = "UnableToUnload";
                    break;
            }
            return st;
        }
        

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
