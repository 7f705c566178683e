using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class RunSheetStateManagement
    {
        #region enums
        public enum RUN_SHEET_STATUS
        {
            RECEIVED = 0, 
            ACCEPTED = 1, 
            STARTED = 2, 
            DEPARTED_WAREHOUSE = 3, 
            END_OF_DAY = 4, 
            RETURNED_TO_WAREHOUSE = 5, 
            COMPLETED = 6, 
            REJECTED = 7, 
            ACKNOWLEDGED = 8,
            UNKNOWN = 9,
            LOADING = 10,
            IN_PROGRESS = 11,
            DEPARTED = 12,
            Departed = 13,
            EN_ROUTE = 14,
            ON_HOLD = 15,
            OFFLOADING = 16,
            AWAITING_UNLOAD_AT_WAREHOUSE = 17,
            RUNNING_LOW = 18,
            COMPLETE = 19,
            COMPLIANCED = 20
        }
        #endregion
        
        #region methods
        public static RUN_SHEET_STATUS GetRunSheetStatus(RunSheet runSheet)
        {
            string status = runSheet.Status;
            switch (status)
            {
                case "Received":
                    return RUN_SHEET_STATUS.RECEIVED;
                case "Accepted":
                    return RUN_SHEET_STATUS.ACCEPTED;
                case "Started":
                    return RUN_SHEET_STATUS.STARTED;
                case "DepartedWarehouse":
                    return RUN_SHEET_STATUS.DEPARTED_WAREHOUSE;
                case "EndOfDay":
                    return RUN_SHEET_STATUS.END_OF_DAY;
                case "ReturnedToWarehouse":
                    return RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE;
                case "Completed":
                    return RUN_SHEET_STATUS.COMPLETED;
                case "Rejected":
                    return RUN_SHEET_STATUS.REJECTED;
                case "Acknowledged":
                    return RUN_SHEET_STATUS.ACKNOWLEDGED;
            }
            return RUN_SHEET_STATUS.UNKNOWN;
        }

        public static string GetRunSheetStatus(int status)
        {
            string st = "Unknown";
            switch (status)
            {
                case (int)RUN_SHEET_STATUS.RECEIVED:
                    st = "Received";
                    break;
                case (int)RUN_SHEET_STATUS.ACKNOWLEDGED:
                    st = "Acknowledged";
                    break;
                case (int)RUN_SHEET_STATUS.ACCEPTED:
                    st = "Accepted";
                    break;
                case (int)RUN_SHEET_STATUS.LOADING:
                case (int)RUN_SHEET_STATUS.IN_PROGRESS:
                case (int)RUN_SHEET_STATUS.STARTED:
                    st = "Started";
                    break;
                case (int)RUN_SHEET_STATUS.DEPARTED:
                case (int)RUN_SHEET_STATUS.Departed:
                case (int)RUN_SHEET_STATUS.EN_ROUTE:
                case (int)RUN_SHEET_STATUS.ON_HOLD:
                case (int)RUN_SHEET_STATUS.DEPARTED_WAREHOUSE:
                    st = "DepartedWarehouse";
                    break;
                case (int)RUN_SHEET_STATUS.END_OF_DAY:
                    st = "EndOfDay";
                    break;
                case (int)RUN_SHEET_STATUS.OFFLOADING:
                case (int)RUN_SHEET_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE:
                case (int)RUN_SHEET_STATUS.RUNNING_LOW:
                case (int)RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case (int)RUN_SHEET_STATUS.COMPLETE:
                case (int)RUN_SHEET_STATUS.COMPLETED:
                    st = "Completed";
                    break;
                case (int)RUN_SHEET_STATUS.COMPLIANCED:
                case (int)RUN_SHEET_STATUS.REJECTED:
                    st = "Rejected";
                    break;
                case (int)RUN_SHEET_STATUS.UNKNOWN:
                    st = "Unknown";
                    break;
            }
            return st;
        }


        public static string GetRunSheetStatus(RUN_SHEET_STATUS status)
        {
            string st = "Unknown";
            switch (status)
            {
                case RUN_SHEET_STATUS.RECEIVED:
                    st = "Received";
                    break;
                case RUN_SHEET_STATUS.ACKNOWLEDGED:
                    st = "Acknowledged";
                    break;
                case RUN_SHEET_STATUS.ACCEPTED:
                    st = "Accepted";
                    break;
                case RUN_SHEET_STATUS.LOADING:
                case RUN_SHEET_STATUS.IN_PROGRESS:
                case RUN_SHEET_STATUS.STARTED:
                    st = "Started";
                    break;
                case RUN_SHEET_STATUS.DEPARTED:
                case RUN_SHEET_STATUS.Departed:
                case RUN_SHEET_STATUS.EN_ROUTE:
                case RUN_SHEET_STATUS.ON_HOLD:
                case RUN_SHEET_STATUS.DEPARTED_WAREHOUSE:
                    st = "DepartedWarehouse";
                    break;
                case RUN_SHEET_STATUS.END_OF_DAY:
                    st = "EndOfDay";
                    break;
                case RUN_SHEET_STATUS.OFFLOADING:
                case RUN_SHEET_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE:
                case RUN_SHEET_STATUS.RUNNING_LOW:
                case RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case RUN_SHEET_STATUS.COMPLETE:
                case RUN_SHEET_STATUS.COMPLETED:
                    st = "Completed";
                    break;
                case RUN_SHEET_STATUS.COMPLIANCED:
                case RUN_SHEET_STATUS.REJECTED:
                    st = "Rejected";
                    break;
                case RUN_SHEET_STATUS.UNKNOWN:
                    st = "Unknown";
                    break;
            }
            return st;
        }
        #endregion
    }
}
