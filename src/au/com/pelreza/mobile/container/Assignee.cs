/*
 * Serializable record for an assignee: an id, a Guid, a name, a description and a link to a
 * Driver, all as plain get/set properties.
 */
using System;
using au.com.pelreza.mobile.drivermanagement;

namespace au.com.pelreza.mobile.container
{
	[Serializable]
	public class Assignee 
	{
		private int assigneeId; // int
		private String assingeeGuid; // java.lang.String
		private String assigneeName; // java.lang.String
		private String assigneeDescription; // java.lang.String
		private Driver myDriver; // au.com.pelreza.mobile.drivermanagement.Driver

		public int AssigneeId
		{
			get { return assigneeId; }
			set { assigneeId = value; }
		}

		public String AssingeeGuid
		{
			get { return assingeeGuid; }
			set { assingeeGuid = value; }
		}

		public String AssigneeName
		{
			get { return assigneeName; }
			set { assigneeName = value; }
		}

		public String AssigneeDescription
		{
			get { return assigneeDescription; }
			set { assigneeDescription = value; }
		}

		/// <summary>
		/// Holds a whole Driver, so binary serialization of an Assignee also serializes that driver
		/// together with its device and vehicle.
		/// </summary>
		public Driver MyDriver
		{
			get { return myDriver; }
			set { myDriver = value; }
		}
	}
}
