/*
 * Serializable record for one driver: ids and Guids, names, contact details, login fields, and
 * links to a Device and a Vehicle. Every property is a plain pass-through to its private field,
 * with no checks and no derived values.
 */
using System;
using au.com.pelreza.mobile.devicemanagement;
using au.com.pelreza.mobile.vehiclemanagement;

namespace au.com.pelreza.mobile.drivermanagement
{
	[Serializable]
	public class Driver 
	{
		private int driverId; // int
		private String driverGUID; // java.lang.String
		private String busUnitGuid; // java.lang.String
		private String fname; // java.lang.String
		private String lname; // java.lang.String
		/// <summary>
		/// DisplayName is a field of its own and is not built from Fname and Lname.
		/// </summary>
		private String displayName; // java.lang.String
		private String emailAddress; // java.lang.String
		private String mobileNumber; // java.lang.String
		private String username; // java.lang.String
		private String password; // java.lang.String
		/// <summary>
		/// Binary serialization of a Driver follows MyDevice and MyVehicle, so both of those types
		/// must be serializable too; Device is marked so.
		/// </summary>
		private Device myDevice; // au.com.pelreza.mobile.devicemanagement.Device
		private Vehicle myVehicle; // au.com.pelreza.mobile.vehiclemanagement.Vehicle

		public int DriverId
		{
			get { return driverId; }
			set { driverId = value; }
		}

		public String DriverGUID
		{
			get { return driverGUID; }
			set { driverGUID = value; }
		}

		public String BusUnitGuid
		{
			get { return busUnitGuid; }
			set { busUnitGuid = value; }
		}

		public String Fname
		{
			get { return fname; }
			set { fname = value; }
		}

		public String Lname
		{
			get { return lname; }
			set { lname = value; }
		}

		public String DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		public String EmailAddress
		{
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		public String MobileNumber
		{
			get { return mobileNumber; }
			set { mobileNumber = value; }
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

		public Device MyDevice
		{
			get { return myDevice; }
			set { myDevice = value; }
		}

		public Vehicle MyVehicle
		{
			get { return myVehicle; }
			set { myVehicle = value; }
		}
	}
}
