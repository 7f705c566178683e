/*
 * A serializable record of a driver's login state: numeric id, driver GUID, user name, password,
 * vehicle name, active and authenticated flags, last use time, an error string and a queue name,
 * each behind a plain get/set property. SecurityManagementService's login and logoff calls take
 * and return this type, and some RunSheetManagementService calls take it as a parameter.
 */
using System;

namespace au.com.pelreza.mobile.securitymanagement
{
	[Serializable]
	public class Authentication 
	{
		private int authenticationId; // int
		private String driverGUID; // java.lang.String
		private String username; // java.lang.String
		private String password; // java.lang.String
		private String vehicleName; // java.lang.String
		private bool isActive; // boolean
		/// <summary>
		/// Both flags default to false and are set independently; nothing in this class keeps them
		/// consistent with each other.
		/// </summary>
		private bool isAuthenticated; // boolean
		/// <summary>
		/// Unset, this reads as DateTime.MinValue.
		/// </summary>
		private DateTime lastTimeUsed; // java.util.Date
		private String error; // java.lang.String
		private String queue; // java.lang.String

		public int AuthenticationId
		{
			get { return authenticationId; }
			set { authenticationId = value; }
		}

		public String DriverGUID
		{
			get { return driverGUID; }
			set { driverGUID = value; }
		}

		public String Username
		{
			get { return username; }
			set { username = value; }
		}

		public String Password
		{
			get { return password; }
			set { password = value; }
		}

		public String VehicleName
		{
			get { return vehicleName; }
			set { vehicleName = value; }
		}

		public bool IsActive
		{
			get { return isActive; }
			set { isActive = value; }
		}

		public bool IsAuthenticated
		{
			get { return isAuthenticated; }
			set { isAuthenticated = value; }
		}

		public DateTime LastTimeUsed
		{
			get { return lastTimeUsed; }
			set { lastTimeUsed = value; }
		}

		public String Error
		{
			get { return error; }
			set { error = value; }
		}

		public String Queue
		{
			get { return queue; }
			set { queue = value; }
		}
	}
}
