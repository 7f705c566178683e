/*
 * Holds one run-sheet docket: its pickup, delivery and return locations, items, proofs of pickup
 * and delivery, notes, payments, timing and status data. The properties pass values straight
 * through, except Payments, which creates its list on first read. PickupItemManager fills these
 * when it builds a docket: a fresh GUID DocketUID, the run's RunNumber, a type constant, a status
 * string and an Ordinal for the docket's place in the location's list. Because the class is marked
 * Serializable, runtime serialization copies the private fields, including any lists that are
 * still null.
 */
using System;
using System.Collections.Generic;

namespace au.com.pelreza.mobile.runsheetmanagement
{
	[Serializable]
	public class Docket 
	{
		private int docketId; // int
		private Location deliveryLocation; // au.com.pelreza.mobile.Location
		private Location pickupLocation; // au.com.pelreza.mobile.Location
		private Location returnLocation; // au.com.pelreza.mobile.Location
		/// <summary>
		/// Items, Pops, Pods and Notes stay null until assigned, so callers must check or assign
		/// them first, as PickupItemManager does by giving Items a new list.
		/// </summary>
		private List<Item> items; // java.util.List
		private List<POP> pops; // java.util.List
		private List<POD> pods; // java.util.List
		private List<Note> notes; // java.util.List
		private List<Payment> payments; // java.util.List
		/// <summary>
		/// These dates are nullable; PickupItemManager sets the start and load-departure times,
		/// together with the docket date, to one shared moment.
		/// </summary>
		private DateTime? actualDateCompleted; // java.util.Date
		private DateTime? actualStartDate; // java.util.Date
		private DateTime? loadDepartTime; // java.util.Date

		private String docketUID; // java.lang.String
		private String runNumber; // java.lang.String
		private String docketNumber; // java.lang.String
		private DateTime? docketDate; // org.joda.time.LocalDate

		private String toCollect; // java.lang.String
		private DateTime? rebookDate; // java.util.Date
		private String reasonPIN; // java.lang.String
		private String reasonUID; // java.lang.String

		private bool payedInStore; // boolean
		private String receiptNumber; // java.lang.String
		private String comments; // java.lang.String
		/// <summary>
		/// Status and Type hold strings from DocketStateManagement and DocketManager constants and
		/// are compared by string equality.
		/// </summary>
		private String status; // java.lang.String
		/// <summary>
		/// Position of the docket within its location; new dockets get values after the last
		/// existing one.
		/// </summary>
		private int ordinal; // long
		private String finalDestination; // java.lang.String
		private String collectReasonUID; // java.lang.String
		private String type; // java.lang.String
		
		/// <summary>
		/// Optional delivery time window, left null unless assigned.
		/// </summary>
		private DateTime? windowStart; // java.util.Date
		private DateTime? windowEnd; // java.util.Date

		private DateTime? arrivedDeliveryDate;

		public int DocketId
		{
			get { return docketId; }
			set { docketId = value; }
		}

		public Location DeliveryLocation
		{
			get { return deliveryLocation; }
			set { deliveryLocation = value; }
		}

		public Location PickupLocation
		{
			get { return pickupLocation; }
			set { pickupLocation = value; }
		}


		public Location ReturnLocation
		{
			get { return returnLocation; }
			set { returnLocation = value; }
		}

		public List<Item> Items
		{
			get { return items; }
			set { items = value; }
		}

		public List<POP> Pops
		{
			get { return pops; }
			set { pops = value; }
		}

		public List<POD> Pods
		{
			get { return pods; }
			set { pods = value; }
		}

		public List<Note> Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		public List<Payment> Payments
		{
			// Never returns null, because an unset list is replaced by an empty one on read;
			// serializing before any read still writes a null field.
			get { if (payments == null) payments = new List<Payment>(); return payments; }
			set { payments = value; }
		}

		public DateTime? ActualDateCompleted
		{
			get { return actualDateCompleted; }
			set { actualDateCompleted = value; }
		}

		public DateTime? ActualStartDate
		{
			get { return actualStartDate; }
			set { actualStartDate = value; }
		}

		public DateTime? LoadDepartTime
		{
			get { return loadDepartTime; }
			set { loadDepartTime = value; }
		}

		public String DocketUID
		{
			get { return docketUID; }
			set { docketUID = value; }
		}

		public String RunNumber
		{
			get { return runNumber; }
			set { runNumber = value; }
		}

		public String DocketNumber
		{
			get { return docketNumber; }
			set { docketNumber = value; }
		}

		public DateTime? DocketDate
		{
			get { return docketDate; }
			set { docketDate = value; }
		}

		public String ToCollect
		{
			get { return toCollect; }
			set { toCollect = value; }
		}

		public DateTime? RebookDate
		{
			get { return rebookDate; }
			set { rebookDate = value; }
		}

		public String ReasonPIN
		{
			get { return reasonPIN; }
			set { reasonPIN = value; }
		}

		public String ReasonUID
		{
			get { return reasonUID; }
			set { reasonUID = value; }
		}

		public bool PayedInStore
		{
			get { return payedInStore; }
			set { payedInStore = value; }
		}

		public String ReceiptNumber
		{
			get { return receiptNumber; }
			set { receiptNumber = value; }
		}

		public String Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		public String Status
		{
			get { return status; }
			set { status = value; }
		}

		public int Ordinal
		{
			get { return ordinal; }
			set { ordinal = value; }
		}

		public String FinalDestination
		{
			get { return finalDestination; }
			set { finalDestination = value; }
		}

		public String CollectReasonUID
		{
			get { return collectReasonUID; }
			set { collectReasonUID = value; }
		}

		public String Type
		{
			get { return type; }
			set { type = value; }
		}

        public DateTime? WindowStart{
            get { return windowStart;}
            set { windowStart = value;}
        }

        public DateTime? WindowEnd{
            get { return windowEnd;}
            set { windowEnd = value;}
        }

        public DateTime? ArrivedDeliveryDate
        {
			get { return arrivedDeliveryDate; }
			set { arrivedDeliveryDate = value; }
        }
	}
}
