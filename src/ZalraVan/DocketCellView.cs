/*
 * Table cell that shows one docket through four label outlets connected from its layout: the
 * docket number, the name and address of the docket's non-warehouse end, and the item count.
 */
using System;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan
{
	[Register ("DocketCellView")]
	public class DocketCellView : UITableViewCell
	{
		public DocketCellView ()
		{
		}

		public DocketCellView (IntPtr handle) : base (handle)
		{
		}

		public void BindDataToCell (Docket docket)
		{
			// When the delivery end is the warehouse, the cell shows the pickup location instead.
			var location = docket.DeliveryLocation.IsWarehouse ? docket.PickupLocation : docket.DeliveryLocation;
			DocketNoLBL.Text = docket.DocketNumber;
			NameLBL.Text = location.Name;
			// Missing address parts become empty strings, so spaces can double inside the text;
			// Trim only removes them at the ends.
			AddressLBL.Text = string.Join (" ", new [] { location.Address1, location.Address2, location.Suburb }).Trim ();
			ItemsLBL.Text = docket.Items.Count + (docket.Items.Count == 1 ? " Item" : " Items");
		}

		[Outlet]
		UILabel DocketNoLBL { get; set; }

		[Outlet]
		UILabel NameLBL { get; set; }

		[Outlet]
		UILabel AddressLBL { get; set; }

		[Outlet]
		UILabel ItemsLBL { get; set; }
	}
}
