using System;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
    public static class LocationStateManagement
    {
        public enum LOCATION_STATUS
        {
            UNKNOWN = 0,
            UNACTIONED = 1, 
            ARRIVED = 2,
            DEPARTED = 3,
            UNABLE_TO_COMPLETE = 4,
            ARRIVED_BUT_UNABLE_TO_COMPLETE = 5,
            NOT_DONE = 6,
            NEW = 7,
            PENDING = 8,
            ENROUTE = 9,
            IN_TRANSIT = 10,
            UNFINISHED = 11,
            TASK_READY = 12,
            TASK_WARNING = 13,
            STARTED = 14,
            UNLOADING = 15,
            COMPLETED = 16,
            LOADING = 17,
            READY_TO_DISPATCH = 18,
            REJECTED = 19,
            DELIVERED = 20,
            PARTIAL_REJECTED = 21,
            PICKINGUP = 22,
            TASK_ARRIVED = 23
        }

        public static string GetLocationStatus(int status)
        {
            string st = "Unknown";
            switch (status)
            {
                case (int)LOCATION_STATUS.STARTED:
                case (int)LOCATION_STATUS.UNLOADING:
                case (int)LOCATION_STATUS.ARRIVED:
                    st = "Arrived";
                    break;
                case (int)LOCATION_STATUS.COMPLETED:
                case (int)LOCATION_STATUS.LOADING:
                case (int)LOCATION_STATUS.READY_TO_DISPATCH:
                case (int)LOCATION_STATUS.DEPARTED:
                    st = "Departed";
                    break;
                case (int)LOCATION_STATUS.REJECTED:
                case (int)LOCATION_STATUS.DELIVERED:
                case (int)LOCATION_STATUS.UNABLE_TO_COMPLETE:
                    st = "UnableToComplete";
                    break;
                case (int)LOCATION_STATUS.PARTIAL_REJECTED:
                case (int)LOCATION_STATUS.PICKINGUP:
                case (int)LOCATION_STATUS.TASK_ARRIVED:
                case (int)LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE:
                    st = "ArrivedButUnableToComplete";
                    break;
                case (int)LOCATION_STATUS.NOT_DONE:
                case (int)LOCATION_STATUS.NEW:
                case (int)LOCATION_STATUS.PENDING:
                case (int)LOCATION_STATUS.ENROUTE:
                case (int)LOCATION_STATUS.IN_TRANSIT:
                case (int)LOCATION_STATUS.UNFINISHED:
                case (int)LOCATION_STATUS.TASK_READY:
                case (int)LOCATION_STATUS.TASK_WARNING:
                case (int)LOCATION_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
            }
            return st;
        }

        public static string GetLocationStatus(LOCATION_STATUS status)
        {
            String st = "Unknown";
            switch (status)
            {
                case LOCATION_STATUS.STARTED:
                case LOCATION_STATUS.UNLOADING:
                case LOCATION_STATUS.ARRIVED:
                    st = "Arrived";
                    break;
                case LOCATION_STATUS.COMPLETED:
                case LOCATION_STATUS.LOADING:
                case LOCATION_STATUS.READY_TO_DISPATCH:
                case LOCATION_STATUS.DEPARTED:
                    st = "Departed";
                    break;
                case LOCATION_STATUS.REJECTED:
                case LOCATION_STATUS.DELIVERED:
                case LOCATION_STATUS.UNABLE_TO_COMPLETE:
                    st = "UnableToComplete";
                    break;
                case LOCATION_STATUS.PARTIAL_REJECTED:
                case LOCATION_STATUS.PICKINGUP:
                case LOCATION_STATUS.TASK_ARRIVED:
                case LOCATION_STATUS.ARRIVED_BUT_UNABLE_TO_COMPLETE:
                    st = "ArrivedButUnableToComplete";
                    break;
                case LOCATION_STATUS.NOT_DONE:
                case LOCATION_STATUS.NEW:
                case LOCATION_STATUS.PENDING:
                case LOCATION_STATUS.ENROUTE:
                case LOCATION_STATUS.IN_TRANSIT:
                case LOCATION_STATUS.UNFINISHED:
                case LOCATION_STATUS.TASK_READY:
                case LOCATION_STATUS.TASK_WARNING:
                case LOCATION_STATUS.UNACTIONED:
                    st = "Unactioned";
                    break;
            }
            return st;
        }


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
