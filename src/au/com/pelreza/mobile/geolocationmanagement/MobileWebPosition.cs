/*
 * Serializable record of one reported position, with coordinates, speed, accuracy and heading kept
 * as strings.
 */
using System;

namespace au.com.pelreza.mobile.geolocationmanagement
{
	[Serializable]
	public class MobileWebPosition 
	{
		private int mobileWebPositionId; // int

		public int MobileWebPositionId
		{
			get { return mobileWebPositionId; }
			set { mobileWebPositionId = value; }
		}

		public String latitude { get; set; } // java.lang.String
		public String longitude { get; set; } // java.lang.String
		public String speed { get; set; } // java.lang.String
		public String accuracy { get; set; } // java.lang.String
		public String heading { get; set; } // java.lang.String
		/// <summary>
		/// A DateTime, so an unset eventTime is DateTime.MinValue rather than null.
		/// </summary>
		public DateTime eventTime { get; set; } // java.util.Date
	}
}
