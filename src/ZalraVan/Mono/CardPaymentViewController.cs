/*
 * Exposes this class to the Objective-C runtime by name; its outlet-release method is empty.
 */
using UIKit;
using Foundation;

namespace ZalraVan.Mono
{
    [Register("CardPaymentViewController")]
    class CardPaymentViewController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
