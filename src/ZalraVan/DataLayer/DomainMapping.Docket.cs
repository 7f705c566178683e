/*
 * Describes to the Catnap mapping builder how a Docket is stored in the "Dockets" table: an
 * integer key, three links to Location rows, scalar columns, and five child lists. The method only
 * adds maps to the builder it is given, so the caller controls when mapping is registered and
 * used.
 */
using System;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using au.com.pelreza.mobile.runsheetmanagement;
namespace ZalraVan.DataLayer
{
	public static partial class DomainMapping
	{
		private sealed partial class EntityMaps
		{
			internal void MapDocket(IEntityMappable<au.com.pelreza.mobile.runsheetmanagement.Docket> e)
			{

				e.Table("Dockets");

				// DocketId is the integer identity key. Access.Property makes the mapper read and
				// write it through the property.
				e.Map(new IdPropertyMap<Docket, int>(x => x.DocketId).Access(Access.Property));

				// Each BelongsTo map stores a reference to a separate Location row, so delivery,
				// pickup and return can point to different locations.
				e.Map(new BelongsToPropertyMap<Docket, Location>(x => x.DeliveryLocation));
				e.Map(new BelongsToPropertyMap<Docket, Location>(x => x.PickupLocation));
				e.Map(new BelongsToPropertyMap<Docket, Location>(x => x.ReturnLocation));

				// Nullable DateTime lets these columns hold null while the event has not happened
				// yet.
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.ActualDateCompleted));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.ActualStartDate));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.LoadDepartTime));

				e.Map(new ValuePropertyMap<Docket, string>(x => x.DocketUID));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.RunNumber));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.DocketNumber));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.DocketDate));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.ToCollect));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.RebookDate));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.ReasonPIN));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.ReasonUID));
				// This is a plain bool, so the column always holds true or false rather than null.
				e.Map(new ValuePropertyMap<Docket, bool>(x => x.PayedInStore));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.ReceiptNumber));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.Comments));

				e.Map(new ValuePropertyMap<Docket, string>(x => x.Status));
				e.Map(new ValuePropertyMap<Docket, int>(x => x.Ordinal));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.FinalDestination));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.CollectReasonUID));
				e.Map(new ValuePropertyMap<Docket, string>(x => x.Type));

				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.WindowStart));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.WindowEnd));
				e.Map(new ValuePropertyMap<Docket, DateTime?>(x => x.ArrivedDeliveryDate));

				// Each child list is saved and deleted along with its docket, and is loaded
				// eagerly with it. Each child row links back to its docket through its Docket_Id
				// column. Turning a cascade off means those children must be saved or removed
				// separately.
				e.Map(new ListPropertyMap<Docket, Note>(x => x.Notes).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("Docket_Id"));
				e.Map(new ListPropertyMap<Docket, Payment>(x => x.Payments).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("Docket_Id"));
				e.Map(new ListPropertyMap<Docket, POP>(x => x.Pops).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("Docket_Id"));
				e.Map(new ListPropertyMap<Docket, POD>(x => x.Pods).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("Docket_Id"));
				e.Map(new ListPropertyMap<Docket, Item>(x => x.Items).CascadeDeletes(true).CascadeSaves(true).Lazy(false).ParentIdColumn("Docket_Id"));
			}
		}
	}
}
