using Foundation;

namespace ZalraVan.Views
{
    [Register("UnableToLoadItemViewController")]
    partial class UnableToLoadItemViewController
    {
        [Outlet]
        UIKit.UISegmentedControl CompleteCancelButtons { get; set; }

        [Outlet]
        UIKit.UILabel InstructionsLBL { get; set; }

        [Outlet]
        UIKit.UILabel PinLabel { get; set; }

        [Outlet]
        UIKit.UITextField PinTF { get; set; }

        [Outlet]
        UIKit.UIPickerView ReasonSelector { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (CompleteCancelButtons != null)
            {
                CompleteCancelButtons.Dispose();
                CompleteCancelButtons = null;
            }

            if (InstructionsLBL != null)
            {
                InstructionsLBL.Dispose();
                InstructionsLBL = null;
            }

            if (PinLabel != null)
            {
                PinLabel.Dispose();
                PinLabel = null;
            }

            if (PinTF != null)
            {
                PinTF.Dispose();
                PinTF = null;
            }

            if (ReasonSelector != null)
            {
                ReasonSelector.Dispose();
                ReasonSelector = null;
            }
        }
    }
}
