/*
 * Shows a settings screen filled from the stored settings and from an optional authentication
 * object. The device, user, password, server and service fields stay read-only, and the log,
 * queue, scanner and email buttons stay hidden, unless AdministrationMode is on when
 * SetAdministrationView runs. Keyboard observers are registered in ViewWillAppear and removed in
 * ViewWillDisappear; while registered, they inset and scroll the enclosing scroll view so the
 * field being edited stays visible. Edited fields are written back to settings on disappearing in
 * administration mode, and always on unload. EmailLogs is static and can be called from any
 * controller to mail the log files and both databases to support.
 */
using System;
using CoreGraphics;
using Foundation;
using UIKit;
using MessageUI;
using Mivoza.Runtime.Logging;
using System.IO;
using ZalraVan.Settings.IOS;
using ZalraVan.Actions;
using Mivoza.Runtime.Views;
using ZalraVan.Core.MT;

namespace ZalraVan.Views
{
	
	///  <summary>
	///  This is Settings View Controller
	///  </summary>
	[Register("SettingsViewController")]
	public class SettingsViewController : BaseViewController
	{
        #region Variables

        /// <summary>
        /// A null value means no user is logged in: the username and password fields are blank, the
        /// bar button reads Exit, and LogOffAction dismisses this controller instead of logging
        /// off.
        /// </summary>
        au.com.pelreza.mobile.securitymanagement.Authentication auth = null;

        /// <summary>
        /// Tokens returned by AddObserver, kept so UnregisterKeyboardNotifications can remove
        /// exactly these observers. Each ViewWillAppear overwrites them, so the registration and
        /// removal only stay balanced if ViewWillDisappear runs between appearances.
        /// </summary>
        NSObject _keyboardObserverWillShow;
        NSObject _keyboardObserverWillHide;

        /// <summary>
        /// Static so that the static EmailLogs and HandleMailFinished share one composer; each
        /// EmailLogs call replaces the previous reference.
        /// </summary>
        static MFMailComposeViewController _mail;

        /// <summary>
        /// This class only ever sets it to false. Changing it has no visible effect until
        /// SetAdministrationView runs; ViewWillDisappear also reads it to decide whether to save.
        /// </summary>
        public bool AdministrationMode { get; set; }

        #endregion

        #region Outlets

        [Outlet]
        UITextField DeviceIDTF { get; set; }

        [Outlet]
        UIButton EmailLogsButton { get; set; }

        [Outlet]
        UIBarButtonItem LogOffButton { get; set; }

        [Outlet]
        UITextField PasswordTF { get; set; }

        [Outlet]
        UIButton ScannerButton { get; set; }

        [Outlet]
        UISwitch ScanToOrderSwitch { get; set; }

        [Outlet]
        UITextField ServerTF { get; set; }

        [Outlet]
        UITextField ServiceTF { get; set; }

        [Outlet]
        UIScrollView SettingsScrollView { get; set; }

        [Outlet]
        UIView SettingsView { get; set; }

        [Outlet]
        UIToolbar ToolBar { get; set; }

        [Outlet]
        UITextField UsernameTF { get; set; }

        [Outlet]
        UILabel VersionLbl { get; set; }

        [Outlet]
        UIButton ViewLogsButton { get; set; }

        [Outlet]
        UIButton ViewQueueButton { get; set; }

        #endregion

		/// <summary>
		/// Constructor for a logged in user
		/// </summary>
		/// <param name="auth">Auth wth mobile services</param>
		public SettingsViewController(au.com.pelreza.mobile.securitymanagement.Authentication auth) 
			: base("SettingsViewController", null)
		{
            this.auth = auth;
            // Starts in non-administration mode, so ViewDidLoad leaves the fields disabled and the
            // extra buttons hidden.
            AdministrationMode = false;

			this.Title = NSBundle.MainBundle.LocalizedString ("Settings", "Settings");
			this.TabBarItem.Image = UIImage.FromBundle ("settings");
		}

        /// <summary>
        /// Constructor used when not logged in
        /// </summary>
        public SettingsViewController()
            : base("SettingsViewController", null)
        {
            AdministrationMode = false;

            this.Title = NSBundle.MainBundle.LocalizedString("Settings", "Settings");
            this.TabBarItem.Image = UIImage.FromBundle("settings");
        }

		/// <summary>
		/// Did receive memory warning
		/// </summary>
		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();	
		}

	    /// <summary>
		/// The view did load.
		/// </summary>
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
          
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				// On iOS 7 and later, keeps the content from extending under the bars.
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}

            // A fixed content size of 300 by 500 points gives the scroll view an area that the
            // keyboard handlers can inset and scroll.
            SettingsScrollView.ContentSize = new CGSize(300, 500);

            // DeviceID Field
            DeviceIDTF.Enabled = false;
            DeviceIDTF.Text = Settings.IOS.Settings.DeviceID;
            DeviceIDTF.Placeholder = "DeviceID";
            // Each field's return handler only dismisses the keyboard; no value is saved here.
            DeviceIDTF.ShouldReturn += (UITextField a) =>
            {
                DeviceIDTF.ResignFirstResponder();
                return (true);
            };

            // UserName Field
            UsernameTF.Enabled = false;
            // The username and password come from auth, not from stored settings. Without auth
            // they are blank, and a later save writes those blanks back.
            UsernameTF.Text = (auth != null)? auth.Username : string.Empty;
            UsernameTF.Placeholder = "Username";
            UsernameTF.ShouldReturn += (UITextField a) =>
            {
                UsernameTF.ResignFirstResponder();
                return (true);
            };

            // Password Field
            PasswordTF.Enabled = false;
            PasswordTF.Text = (auth != null)? auth.Password : string.Empty;
            PasswordTF.Placeholder = "";
            PasswordTF.ShouldReturn += (UITextField a) =>
            {
                PasswordTF.ResignFirstResponder();
                return (true);
            };

            // Server Address Field
            ServerTF.Enabled = false;
            ServerTF.Text = Settings.IOS.Settings.Server;
            ServerTF.Placeholder = "Server Details";
            ServerTF.Hidden = false;
            ServerTF.ShouldReturn += (UITextField a) =>
            {
                ServerTF.ResignFirstResponder();
                return (true);
            };

            // Service Name Field
            ServiceTF.Enabled = false;
            ServiceTF.Text = Settings.IOS.Settings.DefaultService;
            ServiceTF.Placeholder = "Service Details";
            ServiceTF.ShouldReturn += (UITextField a) =>
            {
                ServiceTF.ResignFirstResponder();
                return (true);
            };

            // Scan To Order Switch
            ScanToOrderSwitch.On = !(Settings.IOS.Settings.DriverPreferences.DriverDisabledScanToOrder);
            ScanToOrderSwitch.TouchUpInside += (sender, e) =>
            {
                Settings.IOS.Settings.DriverPreferences.DriverDisabledScanToOrder = !ScanToOrderSwitch.On;
            };

            var versionString = CheckVersionStatus.GetCurrentVersion();
            VersionLbl.Text = "Version " + versionString;

            // Runs after all fields are set up, so in administration mode it overrides the Enabled
            // = false lines above.
            SetAdministrationView();
            LogOffButton.Title = (auth != null)? "Log Off" : "Exit";
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            // Paired with UnregisterKeyboardNotifications in ViewWillDisappear, so keyboard
            // handling is active only while this view is on screen.
            RegisterForKeyboardNotifications();
        }

        /// <summary>
        /// Sets every editable field and every extra button from the one flag in a single pass. It
        /// is called from ViewDidLoad and when administration mode is switched off.
        /// </summary>
        public void SetAdministrationView()
        {
            if (AdministrationMode)
            {
                DeviceIDTF.Enabled = true;
                UsernameTF.Enabled = true;
                PasswordTF.Enabled = true;
                ServerTF.Enabled = true;
                ServiceTF.Enabled = true;

                ViewLogsButton.Hidden = false;
                ViewQueueButton.Hidden = false;
                ScannerButton.Hidden = false;
                EmailLogsButton.Hidden = false;
            }
            else
            {
                DeviceIDTF.Enabled = false;
                UsernameTF.Enabled = false;
                PasswordTF.Enabled = false;
                ServerTF.Enabled = false;
                ServiceTF.Enabled = false;

                ViewLogsButton.Hidden = true;
                ViewQueueButton.Hidden = true;
                ScannerButton.Hidden = true;
                EmailLogsButton.Hidden = true;
            }
        }

        #region Keyboard

        protected virtual void RegisterForKeyboardNotifications()
        {
            _keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
            _keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification); 
        }

        protected virtual void UnregisterKeyboardNotifications()
        {
            if (_keyboardObserverWillShow != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);

            if (_keyboardObserverWillHide != null)
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
        }

        protected virtual UIView KeyboardGetActiveView()
        {
            // The handlers below return early when this yields null, meaning no view is editing.
            return View.FindFirstResponder();
        }

        /// <summary>
        /// Pushes the bottom inset up by the keyboard height, then scrolls only if the active field
        /// is not fully inside the area left above the keyboard. For example, with a view height of
        /// 568, a keyboard height of 216, a field at Y 400 and 30 high, and a current offset of 0:
        /// the visible height is 352, so the offset becomes 400 + 30 + 0 - 352 = 78, which puts the
        /// field's bottom edge at the keyboard's top.
        /// </summary>
        protected virtual void KeyboardWillShowNotification (NSNotification notification)
        {
            UIView activeview = KeyboardGetActiveView();

            if (activeview == null)
            {
                return;
            }

            // Without an enclosing UIScrollView there is nothing to inset or scroll, so the
            // handler stops.
            var scrollView = activeview.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;

            if (scrollView == null)
            {
                return;
            }

            var keyboardframe = UIKeyboard.BoundsFromNotification(notification);

            UIEdgeInsets edgeInsetWithKeyboard = new UIEdgeInsets(0.0f, 0.0f, keyboardframe.Size.Height, 0.0f);
            scrollView.ContentInset = edgeInsetWithKeyboard;
            scrollView.ScrollIndicatorInsets = edgeInsetWithKeyboard;

            var viewFrame = new CGRect(View.Frame.Location, new CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardframe.Size.Height));
            // Converted into View coordinates so it can be compared with viewFrame. That frame
            // already reflects the current scroll, which is why ContentOffset.Y is added back
            // below.
            var activeFrame = activeview.Superview.ConvertRectToView(activeview.Frame, View);

            if (viewFrame.Contains(activeFrame))
            {
                return;
            }

            CGPoint scrollPoint = new CGPoint(0.0f, activeFrame.Location.Y
                + activeFrame.Height +
                scrollView.ContentOffset.Y
                - viewFrame.Height);

            scrollView.SetContentOffset(scrollPoint, true);

        }

        /// <summary>
        /// Removes the insets over the keyboard's own animation duration. The content offset set on
        /// show is not restored here.
        /// </summary>
        protected virtual void KeyboardWillHideNotification (NSNotification notification)
        {
            UIView activeview = KeyboardGetActiveView();
            if (activeview == null)
            {
                return;
            }

            var scrollView = activeview.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
            if (scrollView == null)
            {
                return;
            }

            var duration = UIKeyboard.AnimationDurationFromNotification(notification);

            var contentInsets = new UIEdgeInsets(0.0f, 0.0f, 0.0f, 0.0f);

            UIView.Animate(duration, () =>
            {
                scrollView.ContentInset = contentInsets;
                scrollView.ScrollIndicatorInsets = contentInsets;
            });
        }

        #endregion

		/// <summary>
		/// Did unload.
		/// </summary>
		public override void ViewDidUnload ()
		{
			// Saves the four fields whether or not administration mode is on, then releases the
			// outlets. This order matters: after ReleaseDesignerOutlets the fields are null and
			// their text can no longer be read.
			base.ViewDidUnload ();

            Settings.IOS.Settings.UserName = UsernameTF.Text;
            Settings.IOS.Settings.Password = PasswordTF.Text;
            Settings.IOS.Settings.Server = ServerTF.Text;
            Settings.IOS.Settings.DefaultService = ServiceTF.Text;
            Settings.IOS.Settings.Write();

            this.ReleaseDesignerOutlets();
		}

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            UnregisterKeyboardNotifications();

            // Outside administration mode the fields are disabled, so nothing is written back.
            if (!AdministrationMode)
                return;
            Settings.IOS.Settings.UserName = UsernameTF.Text;
            Settings.IOS.Settings.Password = PasswordTF.Text;
            Settings.IOS.Settings.Server = ServerTF.Text;
            Settings.IOS.Settings.DefaultService = ServiceTF.Text;
            Settings.IOS.Settings.Write();
        }

		/// <summary>
		/// Should we autorotate to interface orientation?
		/// </summary>
		/// <param name="toInterfaceOrientation">To interface orientation.</param>
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
            // Allows landscape orientations only.
            return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
		}

        /// <summary>
        /// Emails the logs.
        /// </summary>
        /// <param name="viewController">The view controller.</param>
        public static void EmailLogs(UIViewController viewController)
        {
            // When the device cannot send mail, no composer is created and an alert is shown
            // instead.
            if (MFMailComposeViewController.CanSendMail)
            {
                // create Support recipient
                _mail = new MFMailComposeViewController();
                string[] toRecipients = { Settings.IOS.Settings.SupportEmail };
                _mail.SetToRecipients(toRecipients);
                _mail.SetSubject("ZalraVan iPhone Logs for " + Settings.IOS.Settings.DeviceID + " from " + Settings.IOS.Settings.UserName);

                // create a log message body
                var logMessage = " >>> ZalraVan iPhone Logs " + Settings.IOS.Settings.DeviceID + " sent " + DateTime.Now + " Version = " + CheckVersionStatus.GetCurrentVersion() + " <<<<<<\n";
                // The current log is sent as a plain text attachment named after the log file; the
                // mail body holds only the one-line header.
                var messageBody = Log.GetLogFileText();

                _mail.SetMessageBody(logMessage, false);
                _mail.AddAttachmentData(NSData.FromString(messageBody), "text/plain", Path.GetFileName(Log.GetLogFileName()));

                //If an old log file exists, then assume this is the first time running after a crash.  Attach the old log file.
                if (Log.OldLogExists())
                {
                    _mail.AddAttachmentData(NSData.FromString(Log.GetOldLogFileText()), "text/plain", Path.GetFileName(Log.GetOldLogFileName()));
                }

                var delegateObj = (AppDelegate)UIApplication.SharedApplication.Delegate;
                // Both database files are attached only when the application delegate can be read
                // as an AppDelegate.
                if (delegateObj != null)
                {
                    //Send the BL db
                    var BLDb = delegateObj.ZalraVanDatabasePath;
                    _mail.AddAttachmentData(NSData.FromFile(BLDb), "application/x-sqlite", Path.GetFileName(BLDb));

                    //Send the XM db
                    var XMDb = delegateObj.MivozaDatabasePath;
                    _mail.AddAttachmentData(NSData.FromFile(XMDb), "application/x-sqlite", Path.GetFileName(XMDb));

                }

                // Subscribed before presenting; HandleMailFinished unsubscribes from the shared
                // _mail.
                _mail.Finished += HandleMailFinished;
                viewController.PresentViewController(_mail, true, null);
            }
            else
            {
                new UIAlertView("Failed to Send Email", "The Email has NOT been sent to PelreZa Support. The iPhone has not been configured to send Email.", null, "Ok").Show();
            }
        }

        #region Events Handlers

        /// <summary>
        /// Any result other than Sent, including Cancelled or Saved, shows the failure alert. The
        /// composer is dismissed in every case, through the controller carried in the event
        /// arguments.
        /// </summary>
        private static void HandleMailFinished(object sender, MFComposeResultEventArgs e)
        {
            if (_mail != null)
            {
                _mail.Finished -= HandleMailFinished;
            }

            if (e.Result == MFMailComposeResult.Sent)
            {
                new UIAlertView("Logs Sent to Support", "The Email has been successfully sent to PelreZa Support.", null, "Ok").Show();

            }
            else
            {
                new UIAlertView("Failed to Send Email", "The Email has NOT been sent to PelreZa Support. Please try again.", null, "Ok").Show();
            }

            e.Controller.DismissModalViewController(true);
        }

        #endregion

        #region Methods

        [Action ("AdministrationModeAction:")]
        private void AdministrationModeAction(UIBarButtonItem button)
        {
            if (AdministrationMode == false)
            {
                var viewAction = new Actions.AdministrationModeAction(button, this);
                viewAction.action();
            }
            else
            {
                button.Title = "Admin Mode";
                AdministrationMode = false;
                SetAdministrationView();
            }
        }

        [Action("EmailLogsAction:")]
        private void EmailLogsAction(NSObject sender)
        {
            EmailLogs(this);
        }

        [Action("LogOffAction:")]
        private void LogOffAction(UIBarButtonItem sender)
        {
            if (auth != null)
            {
                var viewAction = new LogOffAction(sender);
                viewAction.action(false);
            }
            else
            {
                //Only used if not logged in, and we pressed exit
                DismissViewController(true, null);
            }
        }

        [Action("TestConnectionAction:")]
        private void TestConnectionAction(UIBarButtonItem sender)
        {
            var viewAction = new TestConnectionAction(sender);
            viewAction.action();
        }

        [Action("ViewLogsAction:")]
        private void ViewLogsAction(NSObject sender)
        {
            if (AppDelegate.SettingsNavigationController != null)
            {
                AppDelegate.SettingsNavigationController.PushViewController(new LogViewerController(), true);
            }
            else
            {
                PresentViewController(new LogViewerController(), true, null);
            }
            
        }

        [Action("ViewScannerAction:")]
        private void ViewScannerAction(NSObject sender)
        {
            if (AppDelegate.SettingsNavigationController != null)
            {
                AppDelegate.SettingsNavigationController.PushViewController(new ScannerController(), true);
            }
            else
            {
                PresentViewController(new ScannerController(), true, null);
            }
        }
        
        [Action("ViewServerQueue:")]
        private void ViewServerQueue(NSObject sender)
        {
            if (AppDelegate.SettingsNavigationController != null)
            {
                AppDelegate.SettingsNavigationController.PushViewController(new QueueTableViewController(), true);
            }
            else
            {
                PresentViewController(new QueueTableViewController(), true, null);
            }
        }

        /// <summary>
        /// Disposes each outlet and sets it to null. Any later code that touches an outlet, such as
        /// a keyboard or save handler, sees null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (DeviceIDTF != null)
            {
                DeviceIDTF.Dispose();
                DeviceIDTF = null;
            }

            if (EmailLogsButton != null)
            {
                EmailLogsButton.Dispose();
                EmailLogsButton = null;
            }

            if (LogOffButton != null)
            {
                LogOffButton.Dispose();
                LogOffButton = null;
            }

            if (PasswordTF != null)
            {
                PasswordTF.Dispose();
                PasswordTF = null;
            }

            if (ScannerButton != null)
            {
                ScannerButton.Dispose();
                ScannerButton = null;
            }

            if (ScanToOrderSwitch != null)
            {
                ScanToOrderSwitch.Dispose();
                ScanToOrderSwitch = null;
            }

            if (ServerTF != null)
            {
                ServerTF.Dispose();
                ServerTF = null;
            }

            if (ServiceTF != null)
            {
                ServiceTF.Dispose();
                ServiceTF = null;
            }

            if (SettingsScrollView != null)
            {
                SettingsScrollView.Dispose();
                SettingsScrollView = null;
            }

            if (SettingsView != null)
            {
                SettingsView.Dispose();
                SettingsView = null;
            }

            if (ToolBar != null)
            {
                ToolBar.Dispose();
                ToolBar = null;
            }

            if (UsernameTF != null)
            {
                UsernameTF.Dispose();
                UsernameTF = null;
            }

            if (VersionLbl != null)
            {
                VersionLbl.Dispose();
                VersionLbl = null;
            }

            if (ViewLogsButton != null)
            {
                ViewLogsButton.Dispose();
                ViewLogsButton = null;
            }

            if (ViewQueueButton != null)
            {
                ViewQueueButton.Dispose();
                ViewQueueButton = null;
            }
        }

		#endregion
	}
}
