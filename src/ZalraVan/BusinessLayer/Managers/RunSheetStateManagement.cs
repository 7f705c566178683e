/*
 * Converts run-sheet statuses between the RUN_SHEET_STATUS enum, its integers and the status
 * strings stored on RunSheet. Eleven base values, 0 to 10, are joined by aliases that reuse them.
 * The enum and int overloads produce the string, and the RunSheet overload reads runSheet.Status
 * back into the enum, defaulting to UNKNOWN. OFFLOADING has no string of its own and is written as
 * "ReturnedToWarehouse", so it reads back as RETURNED_TO_WAREHOUSE rather than OFFLOADING.
 */
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class RunSheetStateManagement
    {
        #region enums
        /// <summary>
        /// Aliases share a base value: LOADING and IN_PROGRESS are 2, EN_ROUTE and ON_HOLD are 3,
        /// RUNNING_LOW is 5 and COMPLIANCED is 7, so each converts to its base member's string.
        /// </summary>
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
            OFFLOADING = 10,
            LOADING = STARTED, IN_PROGRESS = STARTED,
            DEPARTED = DEPARTED_WAREHOUSE, Departed = DEPARTED_WAREHOUSE, EN_ROUTE = DEPARTED_WAREHOUSE, ON_HOLD = DEPARTED_WAREHOUSE,
            AWAITING_UNLOAD_AT_WAREHOUSE = RETURNED_TO_WAREHOUSE, RUNNING_LOW = RETURNED_TO_WAREHOUSE,
            COMPLETE = COMPLETED,
            COMPLIANCED = REJECTED,
        }
        #endregion
        
        #region methods
        /// <summary>
        /// runSheet must not be null. The match is exact and case-sensitive, so a null Status,
        /// "Unknown" or any unlisted text returns UNKNOWN; e.g. "Started" → STARTED (2), but
        /// "started" → UNKNOWN (9).
        /// </summary>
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

        /// <summary>
        /// Integers outside 0–10 return "Unknown". 10 (OFFLOADING) shares the case for 5 and also
        /// yields "ReturnedToWarehouse".
        /// </summary>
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
                case (int)RUN_SHEET_STATUS.STARTED:
                    st = "Started";
                    break;
                case (int)RUN_SHEET_STATUS.DEPARTED_WAREHOUSE:
                    st = "DepartedWarehouse";
                    break;
                case (int)RUN_SHEET_STATUS.END_OF_DAY:
                    st = "EndOfDay";
                    break;
                case (int)RUN_SHEET_STATUS.OFFLOADING:
                case (int)RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case (int)RUN_SHEET_STATUS.COMPLETED:
                    st = "Completed";
                    break;
                case (int)RUN_SHEET_STATUS.REJECTED:
                    st = "Rejected";
                    break;
                case (int)RUN_SHEET_STATUS.UNKNOWN:
                    st = "Unknown";
                    break;
            }
            return st;
        }


        /// <summary>
        /// Same mapping as the int overload, taking the enum directly; aliases resolve through
        /// their shared value, so EN_ROUTE gives "DepartedWarehouse" and COMPLETE gives
        /// "Completed".
        /// </summary>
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
                case RUN_SHEET_STATUS.STARTED:
                    st = "Started";
                    break;
                case RUN_SHEET_STATUS.DEPARTED_WAREHOUSE:
                    st = "DepartedWarehouse";
                    break;
                case RUN_SHEET_STATUS.END_OF_DAY:
                    st = "EndOfDay";
                    break;
                case RUN_SHEET_STATUS.OFFLOADING:
                case RUN_SHEET_STATUS.RETURNED_TO_WAREHOUSE:
                    st = "ReturnedToWarehouse";
                    break;
                case RUN_SHEET_STATUS.COMPLETED:
                    st = "Completed";
                    break;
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
