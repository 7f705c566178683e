/*
 * Serializable record describing one device. It holds a numeric id and a Guid, a description and
 * the MivozaDeviceId, plus time zone, type and status, all as plain strings.
 */
using System;

namespace au.com.pelreza.mobile.devicemanagement
{
	[Serializable]
	public class Device 
	{
		private int deviceId; // int
		private String description; // java.lang.String
		private String guid; // java.lang.String
		private String mivozaDeviceId; // java.lang.String
		/// <summary>
		/// Stored as given; nothing here parses or checks the time zone.
		/// </summary>
		private String timeZone; // java.lang.String
		/// <summary>
		/// Type and status are free strings with no set of allowed values here.
		/// </summary>
		private String deviceType; // java.lang.String
		private String deviceStatus; // java.lang.String

		public int DeviceId
		{
			get { return deviceId; }
			set { deviceId = value; }
		}

		public String Description
		{
			get { return description; }
			set { description = value; }
		}

		public String Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public String MivozaDeviceId
		{
			get { return mivozaDeviceId; }
			set { mivozaDeviceId = value; }
		}

		public String TimeZone
		{
			get { return timeZone; }
			set { timeZone = value; }
		}

		public String DeviceType
		{
			get { return deviceType; }
			set { deviceType = value; }
		}

		public String DeviceStatus
		{
			get { return deviceStatus; }
			set { deviceStatus = value; }
		}
	}
}
