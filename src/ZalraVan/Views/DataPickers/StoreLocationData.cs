/*
 * Picker model with one component that lists store locations by name. The first location is
 * preselected, so SelectedLocation is set even before the user picks a row.
 */
using System.Collections.Generic;
using UIKit;
using ZalraVan.Core.MT.BusinessLayer;

namespace ZalraVan.Views.DataPickers
{
	public class StoreLocationData : UIPickerViewModel
	{
		public StoreLocation SelectedLocation { get; set; }
		public List<StoreLocation> Locations { get; set; }

		public StoreLocationData (List<StoreLocation> locations)
		{
			Locations = locations;
			if (Locations != null && Locations.Count > 0) {
				SelectedLocation = Locations [0];
			}
		}

		public override nint GetComponentCount (UIPickerView uipv)
		{
			return 1;
		}

		public override nint GetRowsInComponent (UIPickerView uipv, nint comp)
		{
			return Locations == null ? 0 : Locations.Count;
		}

		public override string GetTitle (UIPickerView uipv, nint row, nint comp)
		{
			return Locations [(int)row].Name;
		}

		public override void Selected (UIPickerView uipv, nint row, nint comp)
		{
			// A row outside the list is ignored, and the previous selection stays.
			if (Locations != null && row < Locations.Count) {
				SelectedLocation = Locations [(int)row];
			}
		}
	}
}
