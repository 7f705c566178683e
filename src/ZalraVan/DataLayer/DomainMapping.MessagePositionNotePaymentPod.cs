/*
 * Configures how the Catnap mapper stores five domain types (messages, mobile web positions,
 * notes, payments and proofs of delivery), each in its own table. Every method takes the entity's
 * mappable model, names the table, maps an integer id accessed through its property, and then maps
 * one value column per listed property. Properties not listed here are not mapped by these
 * methods.
 */
using System;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.messagemanagement;

using au.com.pelreza.mobile.geolocationmanagement;

namespace ZalraVan.DataLayer
{
	public static partial class DomainMapping
	{
		#region Message

		/// <summary>
		/// Maps messages to the Messages table, keyed by MessageId, with the RespondedTo flag and
		/// the Created time as typed columns alongside the text fields.
		/// </summary>
		static void MessageMap(IEntityMappable<Message> model)
		{
			model.Table("Messages");

			model.Map(new IdPropertyMap<Message, int>(x => x.MessageId).Access(Access.Property));
			model.Map(new ValuePropertyMap<Message, string>(x => x.MessageBody));
			model.Map(new ValuePropertyMap<Message, string>(x => x.Subject));
			model.Map(new ValuePropertyMap<Message, string>(x => x.MessageGUID));
			model.Map(new ValuePropertyMap<Message, bool>(x => x.RespondedTo));
			model.Map(new ValuePropertyMap<Message, DateTime>(x => x.Created));
		}
		#endregion

		#region MobileWebPosition

		/// <summary>
		/// Latitude, longitude, speed, accuracy and heading are all mapped as strings, so each
		/// column holds whatever text the property holds. Only eventTime is typed.
		/// </summary>
		static void MobileWebPositionMap(IEntityMappable<MobileWebPosition> model)
		{
			model.Table("MobileWebPositions");

			model.Map(new IdPropertyMap<MobileWebPosition, int>(x => x.MobileWebPositionId).Access(Access.Property));
			model.Map(new ValuePropertyMap<MobileWebPosition, string>(x => x.latitude));
			model.Map(new ValuePropertyMap<MobileWebPosition, string>(x => x.longitude));
			model.Map(new ValuePropertyMap<MobileWebPosition, string>(x => x.speed));
			model.Map(new ValuePropertyMap<MobileWebPosition, string>(x => x.accuracy));
			model.Map(new ValuePropertyMap<MobileWebPosition, string>(x => x.heading));
			model.Map(new ValuePropertyMap<MobileWebPosition, DateTime>(x => x.eventTime));
		}
		#endregion

		#region Note
		/// <summary>
		/// Notes keep only their text and NoteUID beside the integer key.
		/// </summary>
		static void NoteMap(IEntityMappable<Note> model)
		{
			model.Table("Notes");

			model.Map(new IdPropertyMap<Note, int>(x => x.NoteId).Access(Access.Property));
			model.Map(new ValuePropertyMap<Note, string>(x => x.Text));
			model.Map(new ValuePropertyMap<Note, string>(x => x.NoteUID));
		}
		#endregion

		#region Payment

		/// <summary>
		/// Amount is mapped as a float column, and the payment type and transaction guid as
		/// strings.
		/// </summary>
		static void PaymentMap(IEntityMappable<Payment> model)
		{
			model.Table("Payments");

			model.Map(new IdPropertyMap<Payment, int>(x => x.PaymentId).Access(Access.Property));
			model.Map(new ValuePropertyMap<Payment, float>(x => x.Amount));
			model.Map(new ValuePropertyMap<Payment, string>(x => x.PaymentType));
			model.Map(new ValuePropertyMap<Payment, string>(x => x.TransactionGuid));
		}

		#endregion

		#region POD

		static void PODMap(IEntityMappable<POD> model)
		{
			model.Table("PODS");

			model.Map(new IdPropertyMap<POD, int>(x => x.PodId).Access(Access.Property));
			model.Map(new ValuePropertyMap<POD, string>(x => x.ReceiverName));
			model.Map(new ValuePropertyMap<POD, DateTime>(x => x.TimeStamp));
			model.Map(new ValuePropertyMap<POD, string>(x => x.Poduid));
			model.Map(new ValuePropertyMap<POD, string>(x => x.Type));
			model.Map(new ValuePropertyMap<POD, string>(x => x.ImageType));
			// ImageId is built as a separate map so that Column can rename its column to Image_Id
			// before it is registered. This is the only column in these methods with an explicit
			// name.
			var imageIdMap = new ValuePropertyMap<POD, int>(x => x.ImageId);
			imageIdMap.Column("Image_Id");
			model.Map(imageIdMap);
			model.Map(new ValuePropertyMap<POD, bool>(x => x.SavedOnServer));
		}

		#endregion
	}
}
