using Foundation;
using UIKit;

namespace ZalraVan.Views
{
    [Register("DepartLocationController")]
    partial class DepartLocationController
    {
        [Outlet]
        UITableView ItemsTable { get; set; }

        [Outlet]
        UIScrollView ScrollView { get; set; }

        [Outlet]
        UIButton SignatureBTN { get; set; }

        void ReleaseDesignerOutlets()
        {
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

            if (SignatureBTN != null)
            {
                SignatureBTN.Dispose();
                SignatureBTN = null;
            }
        }
    }
}
