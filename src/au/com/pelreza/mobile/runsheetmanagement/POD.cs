/*
 * Holds one proof of delivery: the receiver's name, a timestamp, an identifier, a type, and an
 * image carried as Base64 text together with its image type.
 */
using System;

namespace au.com.pelreza.mobile.runsheetmanagement
{
    [Serializable]
    public class POD
    {
        private int podId;
        private String receiverName;
        /// <summary>
        /// This field is not nullable, so an unset timestamp reads as DateTime.MinValue.
        /// </summary>
        private DateTime timeStamp;
        private String poduid;
        private String type;
        private String imageType;
        private String base64Image;

        /// <summary>
        /// ImageId and SavedOnServer are auto-properties outside the explicit field list;
        /// SavedOnServer starts false.
        /// </summary>
        public int ImageId { get; set; }

        public bool SavedOnServer { get; set; }

        public int PodId
        {
            get { return podId; }
            set { podId = value; }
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

        public String Base64Image
        {
            get { return base64Image; }
            set { base64Image = value; }
        }
    }
}
