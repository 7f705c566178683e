using System;

using Foundation;
using UIKit;

using au.com.pelreza.mobile.runsheetmanagement;
using System.Text;

namespace ZalraVan
{
	[Register ("DocketLoadingTableViewCell")]
	public class DocketLoadingTableViewCell : UITableViewCell
	{
		public static readonly NSString Key = new NSString ("DocketLoadingTableViewCell");
		public static readonly UINib Nib;

		static DocketLoadingTableViewCell ()
		{
			Nib = UINib.FromName ("DocketLoadingTableViewCell", NSBundle.MainBundle);
		}

		public DocketLoadingTableViewCell ()
		{
		}

		protected DocketLoadingTableViewCell (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
		}

		/// <summary>
		/// Binds the data to cell.
		/// </summary>
		/// <param name="data">Data. Is a Docket</param>
		public void  BindDataToCell(Docket data)
		{            
			JobIdentifier.Text = data.DocketNumber;
			ItemCount.Text = data.Items.Count.ToString();
			LocationName.Text = data.DeliveryLocation.Name;
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(data.DeliveryLocation.Suburb)) {
				sb.Append(data.DeliveryLocation.Suburb).Append(", ");
			}
			if (!string.IsNullOrWhiteSpace(data.DeliveryLocation.Address1)) {
				sb.Append(data.DeliveryLocation.Address1).Append(" ");
			}
			if (!string.IsNullOrWhiteSpace(data.DeliveryLocation.Address2)) {
				sb.Append(data.DeliveryLocation.Address2);
			}
			Address.Text = sb.ToString();
		}

		[Outlet]
		[System.CodeDom.Compiler.GeneratedCode ("iOS Designer", "1.0")]
		UILabel Address { get; set; }

		[Outlet]
		[System.CodeDom.Compiler.GeneratedCode ("iOS Designer", "1.0")]
		UILabel ItemCount { get; set; }

		[Outlet]
		[System.CodeDom.Compiler.GeneratedCode ("iOS Designer", "1.0")]
		UILabel JobIdentifier { get; set; }

		[Outlet]
		[System.CodeDom.Compiler.GeneratedCode ("iOS Designer", "1.0")]
		UILabel LocationName { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (Address != null) {
				Address.Dispose ();
				Address = null;
			}
			if (ItemCount != null) {
				ItemCount.Dispose ();
				ItemCount = null;
			}
			if (JobIdentifier != null) {
				JobIdentifier.Dispose ();
				JobIdentifier = null;
			}
			if (LocationName != null) {
				LocationName.Dispose ();
				LocationName = null;
			}
		}
	}
}
