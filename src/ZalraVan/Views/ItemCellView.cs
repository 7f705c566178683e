/*
 * Table cell that shows one Item's barcode text, its description and a fixed barcode icon, and
 * tints its background by the item's status. BindDataToCell is the entry point; it fills the
 * labels and then calls SetBackground.
 */
using System;

using Foundation;
using UIKit;
using System.Drawing;

using au.com.pelreza.mobile.runsheetmanagement;

using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
	[Register ("ItemCellView")]
	public class ItemCellView : UITableViewCell{
		public ItemCellView (){
		}

		public ItemCellView (IntPtr handle) : base (handle){
		}

		private void setFont(UILabel label){
			label.Font = UIFont.FromName ("Helvetica", 12f);
		}

		// Get background colour
		private void SetBackground (Item data){
			// Each branch compares Status with ItemStateManagement.GetItemStatus for a state:
			// WAITING gives translucent white, and loaded, customer-collected and delivered give
			// faint green. A status matching no branch leaves BackgroundColor as it was, which for
			// a reused cell is the previous item's colour.
			if (data.Status == ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.WAITING)) {
				BackgroundColor = UIColor.White.ColorWithAlpha(0.6f);
			} else if (data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED) || 
					data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.CUSTOMERCOLLECTED) ||
					data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.DELIVERED)) {
				BackgroundColor = UIColor.Green.ColorWithAlpha (0.1f);
			} else if (data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED) 
					|| data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.RETURNED_TO_WAREHOUSE)
					|| data.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.TO_BE_REDELIVERED)) {
				// Among the unloaded, returned and redeliver states, red means no UnableReasonGuid
				// is recorded and orange means one is.
				if (data.UnableReasonGuid == null) {
					BackgroundColor = UIColor.Red.ColorWithAlpha (0.1f);
				} else {
					BackgroundColor = UIColor.Orange.ColorWithAlpha (0.1f);
				}
			}
		}

		public void BindDataToCell (Item data){
			BarcodeLBL.Text = data.Barcode;
			DescriptionLBL.Text = data.Description;

			// Status
			SetBackground (data);

			// Every item gets the same bundled barcode.png, whatever its data.
			ItemImageView.Image = UIImage.FromBundle("barcode.png");
		}

		[Outlet]
		private UILabel BarcodeLBL { get; set; }

		[Outlet]
		private UILabel DescriptionLBL { get; set; }

		[Outlet]
		private UIImageView ItemImageView { get; set; }

		/// <summary>
		/// Disposes each outlet and nulls it, so a repeat call skips it.
		/// </summary>
		private void ReleaseDesignerOutlets (){
			if (BarcodeLBL != null) {
				BarcodeLBL.Dispose ();
				BarcodeLBL = null;
			}

			if (DescriptionLBL != null) {
				DescriptionLBL.Dispose ();
				DescriptionLBL = null;
			}

			if (ItemImageView != null) {
				ItemImageView.Dispose ();
				ItemImageView = null;
			}
		}
	}
}
