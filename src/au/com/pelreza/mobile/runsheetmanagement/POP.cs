/*
 * A serializable record with a numeric id, receiver name, timestamp, a string id and two type
 * strings, plus an image id and a SavedOnServer flag; every member is a plain get/set with no
 * validation.
 */
using System;

namespace au.com.pelreza.mobile.runsheetmanagement
{
    [Serializable]
    public class POP
    {
        private int popId;
        private String receiverName;
        /// <summary>
        /// An unset timestamp reads as DateTime.MinValue, since DateTime cannot be null.
        /// </summary>
        private DateTime timeStamp;
        private String poduid;
        private String type;
        private String imageType;

        /// <summary>
        /// ImageId and SavedOnServer are auto-properties, so they read 0 and false until assigned.
        /// </summary>
        public int ImageId { get; set; }

        public bool SavedOnServer { get; set; }

        public int PopId
        {
            get { return popId; }
            set { popId = value; }
        }

        public String ReceiverName
        {
            get { return receiverName; }
            set { receiverName = value; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public String Poduid
        {
            get { return poduid; }
            set { poduid = value; }
        }

        public String Type
        {
            get { return type; }
            set { type = value; }
        }

        public String ImageType
        {
            get { return imageType; }
            set { imageType = value; }
        }
    }
}
