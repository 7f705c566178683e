/*
 * Converts location statuses between the LOCATION_STATUS enum, its integers and display strings
 * such as "Arrived". Six base values, 0 to 5, carry the meaning, and each alias name reuses one of
 * them. The int and enum overloads return "Unknown" for anything unmatched, while the string
 * overload returns UNACTIONED. As a result, the string "Unknown" does not round-trip back to
 * UNKNOWN.
 */
using System;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class LocationStateManagement
    {
        /// <summary>
        /// Aliases carry no value of their own: STARTED and UNLOADING equal 2, COMPLETED and
        /// READY_TO_DISPATCH equal 3, and DELIVERED equals 4, so DELIVERED converts to
        /// "UnableToComplete".
        /// </summary>
        public enum LOCATION_STATUS
        {
            UNKNOWN = 0,
            UNACTIONED = 1, 
            ARRIVED = 2,
            DEPARTED = 3,
            UNABLE_TO_COMPLETE = 4,
            ARRIVED_BUT_UNABLE_TO_COMPLETE = 5,
            STARTED = ARRIVED, UNLOADING = ARRIVED,
            COMPLETED = DEPARTED, LOADING = DEPARTED, READY_TO_DISPATCH = DEPARTED,
            REJECTED = UNABLE_TO_COMPLETE, DELIVERED = UNABLE_TO_COMPLETE,
            PARTIAL_REJECTED = ARRIVED_BUT_UNABLE_TO_COMPLETE, PICKINGUP = ARRIVED_BUT_UNABLE_TO_COMPLETE, TASK_ARRIVED = ARRIVED_BUT_UNABLE_TO_COMPLETE,
            NOT_DONE = UNACTIONED, NEW = UNACTIONED, PENDING = UNACTIONED, ENROUTE = UNACTIONED, IN_TRANSIT = UNACTIONED, UNFINISHED = UNACTIONED, TASK_READY = UNACTIONED, TASK_WARNING = UNACTIONED,
        }

        /// <summary>
        /// UNKNOWN (0) has no case and, like any value outside 1–5, takes the "Unknown" default;
        /// e.g. 5 → "ArrivedButUnableToComplete".
        /// </summary>
        public static string GetLocationStatus(int status)
        {
            string st = "Unknown";
            switch (status)
            {
                case (int)LOCATION_STATUS.ARRIVED:
                    st = "Arrived";
                    break;
                case (int)LOCATION_STATUS.DEPARTED:
                    st = "Departed";
                    break;
                case (int)LOCATION_STATUS.UNABLE_TO_COMPLETE:
                    st = "UnableToComplete";
                    break;
                case (int)LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE:
                    st = "ArrivedButUnableToComplete";
                    break;
                case (int)LOCATION_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
            }
            return st;
        }

        /// <summary>
        /// Same mapping as the int overload; an alias such as PICKINGUP resolves through its shared
        /// value 5 to "ArrivedButUnableToComplete".
        /// </summary>
        public static string GetLocationStatus(LOCATION_STATUS status)
        {
            String st = "Unknown";
            switch (status)
            {
                case LOCATION_STATUS.ARRIVED:
                    st = "Arrived";
                    break;
                case LOCATION_STATUS.DEPARTED:
                    st = "Departed";
                    break;
                case LOCATION_STATUS.UNABLE_TO_COMPLETE:
                    st = "UnableToComplete";
                    break;
                case LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE:
                    st = "ArrivedButUnableToComplete";
                    break;
                case LOCATION_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
            }
            return st;
        }


        /// <summary>
        /// Exact, case-sensitive match. "Unactioned", "Unknown", null and any other text all return
        /// UNACTIONED (1), never UNKNOWN (0).
        /// </summary>
        public static LOCATION_STATUS GetLocationStatus(string status)
        {
            if (status == "Arrived")
                return LOCATION_STATUS.ARRIVED;
            else if (status == "Departed")
                return LOCATION_STATUS.DEPARTED;
            else if (status == "UnableToComplete")
                return LOCATION_STATUS.UNABLE_TO_COMPLETE;
            else if (status == "ArrivedButUnableToComplete")
                return LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE;
            return LOCATION_STATUS.UNACTIONED;
        }
    } 
}
