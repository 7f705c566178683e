using System;
using ZalraVan.BusinessLayer.Managers;

namespace au.com.pelreza.mobile.runsheetmanagement
{
	public static class Extensions
	{
		// A customer's home: neither a store nor a warehouse (as LocationRepository.FindCustomers).
		public static bool IsHome(this Location location)
		{
			return !location.IsStore && !location.IsWarehouse;
		}

		public static float ToCollectAsFloat(this Docket docket)
		{
			float toCollect;
			// The result of TryParse is ignored, so null or unparsable text gives 0. Parsing
			// follows the current culture, so "1,5" may read differently from "1.5".
			Single.TryParse(docket.ToCollect, out toCollect);
			return toCollect;
		}

		public static string NotesString(this Docket docket)
		{
			if (docket.Notes == null)
				return String.Empty;
			// Notes with null, empty or whitespace-only text are dropped. For example, "a", " "
			// and "b" give "a\nb".
			return String.Join("\n", docket.Notes.FindAll(n => !String.IsNullOrWhiteSpace(n.Text)).ConvertAll(n => n.Text));
		}

		// Nothing left to do for the item: delivered, back at the warehouse, or never picked up.
		public static bool IsComplete(this Item item)
		{
			return item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED) ||
				item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.RETURNED_TO_WAREHOUSE) ||
				item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLE_TO_PICKUP);
		}
	}
}
