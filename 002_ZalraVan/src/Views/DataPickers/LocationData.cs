using System.Collections.Generic;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views.DataPickers
{
	public class LocationData : UIPickerViewModel
	{
		public Location SelectedLocation { get; set; }
		public List<Location> Locations { get; set; }

		public LocationData (List<Location> locations)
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
			if (Locations != null && row < Locations.Count) {
				SelectedLocation = Locations [(int)row];
			}
		}
	}
}
