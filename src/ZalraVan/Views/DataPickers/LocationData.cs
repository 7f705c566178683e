using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views.DataPickers
{
	// The location picker model of MyLocationData under the name ConfirmPaymentViewController uses.
	class LocationData : MyLocationData
	{
		/// <summary>
		/// Passes the list unchanged to MyLocationData and adds no behaviour.
		/// </summary>
		public LocationData (List<Location> locations) : base (locations)
		{
		}
	}
}
