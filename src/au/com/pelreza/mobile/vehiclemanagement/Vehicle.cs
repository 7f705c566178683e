/*
 * A serializable vehicle record with a numeric id, description, GUID, name, make, model, year,
 * type and status, each stored in a private field behind a get/set property that does no checks.
 */
using System;

namespace au.com.pelreza.mobile.vehiclemanagement
{
	[Serializable]
	public class Vehicle 
	{
		private int vehicleId; // int
		private String description; // java.lang.String
		private String guid; // java.lang.String
		private String name; // java.lang.String
		private String make; // java.lang.String
		private String model; // java.lang.String
		/// <summary>
		/// Year is a string, so values are kept exactly as given and compare as text, not as
		/// numbers.
		/// </summary>
		private String year; // java.lang.String
		/// <summary>
		/// Type and status are free strings; no enum or check limits their values here.
		/// </summary>
		private String vehicleType; // java.lang.String
		private String vehicleStatus; // java.lang.String

		public int VehicleId
		{
			get { return vehicleId; }
			set { vehicleId = value; }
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

		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		public String Make
		{
			get { return make; }
			set { make = value; }
		}

		public String Model
		{
			get { return model; }
			set { model = value; }
		}

		public String Year
		{
			get { return year; }
			set { year = value; }
		}

		public String VehicleType
		{
			get { return vehicleType; }
			set { vehicleType = value; }
		}

		public String VehicleStatus
		{
			get { return vehicleStatus; }
			set { vehicleStatus = value; }
		}
	}
}
