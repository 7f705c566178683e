/*
 * Passes item saves, lookups by id, the docket for an item and the list of not-delivered items
 * straight through to ItemRepository, adding no checks or logic of its own.
 */
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.DataAccessLayer;

namespace ZalraVan.BusinessLayer.Managers
{
    public class ItemManager
    {
        public ItemManager()
        {
        }

        public static void Save(Item item)
        {
            ItemRepository.Save(item);
        }

        public static Item GetItemById(int itemId)
        {
            return ItemRepository.FindById(itemId);
        }

        public static Docket GetDocketForItem(Item item)
        {
            return ItemRepository.GetDocketForItem(item);
        }

        public static List<Item> NotDeliveredItems()
        {
            return ItemRepository.NotDeliveredItems();
        }
    }
}
