using Foundation;

namespace ZalraVan.Views
{
	[Register("ArriveLocationController")]
	partial class ArriveLocationController
	{
		[Outlet]
		UIKit.UILabel AddressLBL { get; set; }

		[Outlet]
		UIKit.UITableView ItemsTable { get; set; }

		[Outlet]
		UIKit.UIScrollView ScrollView { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (AddressLBL != null)
			{
				AddressLBL.Dispose();
				AddressLBL = null;
			}

			if (ItemsTable != null)
			{
				ItemsTable.Dispose();
				ItemsTable = null;
			}

			if (ScrollView != null)
			{
				ScrollView.Dispose();
				ScrollView = null;
			}
		}
	}
}
