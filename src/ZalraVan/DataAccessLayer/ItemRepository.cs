/*
 * Saves, deletes and looks up single items, each call in its own unit of work, and finds an item's
 * docket through a raw SQL read of its Docket_Id column.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Mivoza.Runtime.Logging;

namespace ZalraVan.DataAccessLayer
{
	public class ItemRepository
	{
		public static void Save (Item item)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.SaveOrUpdate (item);
			}
		}

		public static void Delete (Item item)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.Delete<Item> (item.ItemId);
			}
		}

		public static Item FindById (int itemId)
		{
			Item item = null;
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				item = uow.Session.Get<Item> (itemId);
			}
			return item;
		}

		/// <summary>
		/// Never returns null: a failed query is logged and gives an empty list, and a successful
		/// one is copied into a fresh list.
		/// </summary>
		public static List<Item> NotDeliveredItems ()
		{
			List<Item> items = new List<Item> ();

			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				ItemCriteria criteria = new ItemCriteria ().NotDelivered ();
				try {
					var itemList = (List<Item>)uow.Session.List<Item> (criteria);

					if (itemList != null) {
						items.AddRange (itemList);
					}
				} catch (Exception e) {
					Log.LogErrorStr ("Failed to determine not delivered items", e);
				}
			}
			return items;
		}

		public static Docket GetDocketForItem (Item item)
		{
			Docket docket = null;
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				var cmd = new DbCommandSpec()
						.SetCommandText("select i.Docket_Id from Items i " + 
									    " where i.ItemId = @itemIdParam")
						.AddParameter(itemIdParam => item.ItemId);

				// Convert.ToInt32 turns a null scalar, as when no item row matches, into 0, so Get
				// is then asked for docket id 0.
				int docketId = Convert.ToInt32( uow.Session.ExecuteScalar(cmd) );
				docket = uow.Session.Get<Docket>( docketId );
			}
			return docket;
		}
	}
}
