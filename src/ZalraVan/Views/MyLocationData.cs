/*
 * Supplies a single-column UIPickerView with a list of locations and tracks the picked one in
 * SelectedLocation, copying its Name into an optional text field. Both constructors preselect the
 * first location; after that, the picker's Selected callback replaces the selection each time the
 * user picks a row.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

using CoreGraphics;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	class MyLocationData : UIPickerViewModel
	{
		public Location SelectedLocation { get; set; }
		public List<Location> Locations;

		private UITextField associated;
		public UITextField Associated {
			get {
				return associated;
			}
			// Assigning a field writes the current selection's name into it straight away, so a
			// field attached after a selection already shows it.
			set {
				associated = value;
				if(SelectedLocation != null) {
					associated.Text = SelectedLocation.Name;	
				}	
			}
		}

		public MyLocationData(List<Location> Locations, UITextField associated) {
			this.Locations = Locations;
			this.associated = associated;

			if (Locations != null && Locations.Count > 0) {
				
				SelectedLocation = Locations[0];
				if(associated != null) {
					associated.Text = SelectedLocation.Name;
				}
			}
		}

		/// <summary>
		/// No text field is attached, so picks only update SelectedLocation.
		/// </summary>
		public MyLocationData(List<Location> Locations) {
			this.Locations = Locations;
			this.associated = null;
		
			if (Locations != null && Locations.Count > 0) {
				
				SelectedLocation = Locations [0];
				
			}
		}

		public override nint GetComponentCount (UIPickerView uipv)
		{
			return 1;
		}

		/// <summary>
		/// A null list reports zero rows.
		/// </summary>
		public override nint GetRowsInComponent (UIPickerView uipv, nint comp)
		{
			int size = 0; 
			if (Locations != null) {
				size = Locations.Count;
			}
			return size;
		}

		public override string GetTitle (UIPickerView uipv, nint row, nint comp)
		{
			return Locations [(int)row].Name;
		}

		/// <summary>
		/// The row index maps straight into Locations; picking row 2 selects Locations[2].
		/// </summary>
		public override void Selected (UIPickerView uipv, nint row, nint comp)
		{
			if (Locations != null && Locations.Count > 0) {
				SelectedLocation = Locations [(int)row];

				if(associated != null) {
					associated.Text = SelectedLocation.Name;
				}
			}
		}

		public override nfloat GetRowHeight(UIPickerView uipv, nint comp) {
			return new nfloat(40f);
		}

	}
}
