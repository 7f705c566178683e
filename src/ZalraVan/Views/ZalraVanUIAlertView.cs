/*
 * UIAlertView subclass that records in one static flag, shared by all instances, whether an alert
 * is on screen: Show sets it, and DismissWithClickedButtonIndex or Dispose clears it.
 */
using System;
using UIKit;

namespace ZalraVan.Views
{
    public class ZalraVanUIAlertView : UIAlertView
    {
        #region Computed Properties

        public static bool IsAlertViewShowing { get; set; }

        #endregion

        #region Constructors

        public ZalraVanUIAlertView()
            : base()
        {
        }

        public ZalraVanUIAlertView(string title, string message, IUIAlertViewDelegate del, string cancelButtonTitle)
            : base(title, message, del, cancelButtonTitle)
        {
        }

        #endregion

        #region Override Methods

        public override void Show()
        {
            IsAlertViewShowing = true;
            base.Show();
        }

        public override void DismissWithClickedButtonIndex(nint index, bool animated)
        {
            IsAlertViewShowing = false;
            base.DismissWithClickedButtonIndex(index, animated);
        }

        /// <summary>
        /// The flag is cleared after base disposal, so an alert disposed without a button press
        /// does not leave it set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            IsAlertViewShowing = false;
        }

        #endregion
    }
}
