using Foundation;
using UIKit;

namespace ZalraVan.Views
{
    [Register("LocationCellView")]
    partial class LocationCellView
    {
        [Outlet]
        UILabel AddressLBL { get; set; }

        [Outlet]
        UIImageView CellImage { get; set; }

        [Outlet]
        UILabel DocketNoLBL { get; set; }

        [Outlet]
        UIImageView LoadedCB { get; set; }

        [Outlet]
        UILabel LocationTypeLBL { get; set; }

        [Outlet]
        UILabel NameLBL { get; set; }

        [Outlet]
        UIImageView WindowCB { get; set; }

        [Outlet]
        UILabel WindowLBL { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AddressLBL != null)
            {
                AddressLBL.Dispose();
                AddressLBL = null;
            }

            if (CellImage != null)
            {
                CellImage.Dispose();
                CellImage = null;
            }

            if (DocketNoLBL != null)
            {
                DocketNoLBL.Dispose();
                DocketNoLBL = null;
            }

            if (LoadedCB != null)
            {
                LoadedCB.Dispose();
                LoadedCB = null;
            }

            if (LocationTypeLBL != null)
            {
                LocationTypeLBL.Dispose();
                LocationTypeLBL = null;
            }

            if (NameLBL != null)
            {
                NameLBL.Dispose();
                NameLBL = null;
            }

            if (WindowCB != null)
            {
                WindowCB.Dispose();
                WindowCB = null;
            }

            if (WindowLBL != null)
            {
                WindowLBL.Dispose();
                WindowLBL = null;
            }
        }
    }
}
