using Foundation;

namespace ZalraVan.Views
{
    [Register("ManualRecordLoadItemViewController")]
    partial class ManualRecordLoadItemViewController
    {
        [Outlet]
        UIKit.UILabel DescriptionLBL { get; set; }

        [Outlet]
        UIKit.UISegmentedControl LoadCancelBTN { get; set; }

        [Outlet]
        UIKit.UITextField PasswordTF { get; set; }

        [Outlet]
        UIKit.UIPickerView ReasonSelector { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (DescriptionLBL != null)
            {
                DescriptionLBL.Dispose();
                DescriptionLBL = null;
            }

            if (LoadCancelBTN != null)
            {
                LoadCancelBTN.Dispose();
                LoadCancelBTN = null;
            }

            if (PasswordTF != null)
            {
                PasswordTF.Dispose();
                PasswordTF = null;
            }

            if (ReasonSelector != null)
            {
                ReasonSelector.Dispose();
                ReasonSelector = null;
            }
        }
    }
}
