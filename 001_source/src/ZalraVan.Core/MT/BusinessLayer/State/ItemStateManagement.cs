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
            UNABLE_TO_UNLOAD = 6
        }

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
