/*
 * Gives a UITextField the chosen keyboard type and a black, translucent toolbar above the
 * keyboard, whose single button dismisses the keyboard.
 */
using UIKit;
using Foundation;

namespace ZalraVan.Views
{
    public static class UITextViewExtension
    {
        public static void SetKeyboardEditorWithCloseButton(this UITextField txt, UIKeyboardType keyboardType, string closeButtonText = "Done")
        {

            UIToolbar numberToolbar = new UIToolbar();

            txt.KeyboardType = keyboardType;
            numberToolbar.BarStyle = UIBarStyle.Black;
            numberToolbar.Translucent = true;

            // Sizes the toolbar to a standard height before it becomes the input accessory view.
            numberToolbar.SizeToFit();

            var closeButton = new UIBarButtonItem(closeButtonText, UIBarButtonItemStyle.Done, (s, e) => { txt.ResignFirstResponder(); });
            numberToolbar.SetItems(new UIBarButtonItem[] { closeButton }, true);

            txt.InputAccessoryView = numberToolbar;
        }
    }
}
