/*
 * Common base for the app's view controllers; it passes the standard UIViewController constructors
 * through unchanged and logs a warning naming the concrete class when a memory warning arrives.
 */
using System;
using UIKit;
using Foundation;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
    public class BaseViewController : UIViewController
    {
        #region Constructors

        public BaseViewController(string nibName, NSBundle bundle)
            : base(nibName, bundle)
        {
        }

        public BaseViewController(NSObjectFlag t)
            : base(t)
        {
        }

        public BaseViewController(NSCoder coder)
            : base(coder)
        {
        }

        public BaseViewController()
            : base()
        {            
        }

        public BaseViewController(IntPtr handle)
            : base(handle)
        {            
        }

        #endregion

        #region Override methods

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();

            // GetType returns the runtime subclass, so the log names the actual screen, for
            // example RejectRunViewController.
            Log.LogWarn("***** Received Memory Warning. View Controller - " + this.GetType().Name);
        }
        #endregion
    }

}
