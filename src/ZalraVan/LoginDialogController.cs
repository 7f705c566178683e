/*
 * Collects a driver name, password and vehicle for logging on, and offers an About screen reached
 * from a button. Each time the view appears, it registers keyboard observers, rebuilds the screen
 * through ShowView, and only then attaches the Log On and About handlers. That order matters
 * because ShowView is what creates the Log On button and its handler. ViewWillDisappear removes
 * the observers and both subscriptions. Keyboard notifications shift the enclosing scroll view so
 * the focused field stays above the keyboard.
 */
using System;
using System.Drawing;
using System.Net;
using System.Linq;

using Foundation;
using UIKit;
using CoreGraphics;
using ZalraVan.Views;
using ObjCRuntime;
using au.com.pelreza.mobile.securitymanagement;
using ZalraVan.Settings.IOS;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Actions;
using ZalraVan.Dialogs;
using MonoTouch.Dialog;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	[Register ("LoginDialogController")]
	public partial class LoginDialogController : BaseViewController
	{
		UIBarButtonItem LogonButton;
		EventHandler LogonButtonClicked;
		LoginHandler loginHandler;

		/// <summary>
		/// The three public properties read and write the designer text fields directly, so they
		/// only work once the view and its outlets are loaded.
		/// </summary>
		public string  DriverName {
			get {
				return UsernameTF.Text;
			}
			set {
				UsernameTF.Text = value;
			}

		}

		public string  Password {
			get {
				return PasswordTF.Text;
			}
			set {
				PasswordTF.Text = value;
			}

		}

		public string  Vehicle {
			get {
				return VehicleTF.Text;
			}
			set {
				VehicleTF.Text = value;
			}
		}

		public LoginDialogController () : base ("LoginDialogController", null)
		{
			this.Title = "Log on to ZalraVan";
		}
		
		public override void DidReceiveMemoryWarning ()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning ();
		}
		
		#region View lifecycle
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;
		}
		
		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			UnregisterKeyboardNotifications();

			if (LogonButton != null)
				LogonButton.Clicked -= LogonButtonClicked;

			if (AboutButton != null)
				AboutButton.TouchUpInside -= AboutButton_TouchUpInside;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
			
			RegisterForKeyboardNotifications();
			ShowView();
			// Must follow ShowView, which assigns a new LogonButton and LogonButtonClicked on
			// every appearance.
			LogonButton.Clicked += LogonButtonClicked;
			AboutButton.TouchUpInside += AboutButton_TouchUpInside;
				
		}

		private DialogViewController aboutDialog;

		void AboutButton_TouchUpInside (object sender, EventArgs e)
		{
			// The Email Logs element reads the aboutDialog field when tapped, and by then it holds
			// the dialog built just below. The action asks for the admin password before emailing
			// the logs.
			var aboutRoot = new RootElement("About") {
				new Section () { 
					new StringElement("Version", CheckVersionStatus.GetCurrentVersion()),
					new StringElement("Developer", "PelreZa Australia"),
					new HtmlElement("Icons8", "https://icons8.com"),
					new StringElement("Email Logs", () => { new AdminUserPasswordAction(aboutDialog, () => { ZalraVan.Views.SettingsViewController.EmailLogs(aboutDialog); }).action(); }){ Value="Tap to email logs" }
				}
			};

			aboutDialog = new DialogViewController( aboutRoot, true ) ;
			AppDelegate.LoginNavigationController.PushViewController (aboutDialog, true);
		}

		void ShowView()
		{
			Authentication authentication = BusinessLayer.Managers.AuthenticationManager.Current;

			UIImage image = UIImage.FromBundle("Zalravan-logo.png");
			UIImageView imgView = new UIImageView(image);
			// Centres the logo horizontally, 8 points from the top. A 320-wide view and a 200-wide
			// image give x = 60.
			imgView.Frame = new CGRect( (View.Frame.Width - imgView.Frame.Width)/2 , 8, imgView.Frame.Width, imgView.Frame.Height);
			imgView.UserInteractionEnabled = true;
			// Index 0 places the logo beneath the designer's subviews. Because ShowView runs on
			// each appearance, another logo view is inserted each time.
			View.InsertSubview(imgView, 0);

			InitializeControls();
			// When there is a current authentication, its username and vehicle fill the fields;
			// otherwise the saved settings are used. The password field is cleared in both cases.
			if (authentication != null)
			{
				UsernameTF.Text = authentication.Username;
				PasswordTF.Text = "";
				VehicleTF.Text = authentication.VehicleName;
			}
			else
			{
				UsernameTF.Text = ZalraVan.Settings.IOS.Settings.DriverLogin;
				PasswordTF.Text = "";
				VehicleTF.Text = ZalraVan.Settings.IOS.Settings.Vehicle;
			}

			loginHandler = new LoginHandler(1);

			LogonButton = new UIBarButtonItem();
			LogonButton.Title = "Log On";
			LogonButtonClicked = delegate(object sender, EventArgs e) {
				loginHandler.Clicked(this);
			};

			NavigationItem.RightBarButtonItem = LogonButton;	
						
		}

		private void InitializeControls()
		{
			// The return key moves focus from name to password to vehicle, and on the vehicle
			// field it only dismisses the keyboard.
			UsernameTF.ReturnKeyType = UIReturnKeyType.Next;
			UsernameTF.ShouldReturn = delegate(UITextField a) {
				UsernameTF.ResignFirstResponder();
				PasswordTF.BecomeFirstResponder();
				return true;
			};

			PasswordTF.ReturnKeyType = UIReturnKeyType.Next;
			PasswordTF.ShouldReturn = delegate(UITextField a) {
				PasswordTF.ResignFirstResponder();
				VehicleTF.BecomeFirstResponder();
				return true;
			};

			VehicleTF.ReturnKeyType = UIReturnKeyType.Done;
			VehicleTF.ShouldReturn = delegate(UITextField a) {
				VehicleTF.ResignFirstResponder();
				return true;
			};
			
		}

		#region Keyboard Management
		/// <summary>
		/// Tokens returned by AddObserver, kept so that UnregisterKeyboardNotifications can remove
		/// exactly these observers.
		/// </summary>
		NSObject _keyboardObserverWillShow;
		NSObject _keyboardObserverWillHide;
		
		protected virtual void RegisterForKeyboardNotifications () {
			_keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver (UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
			_keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver (UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
			
		}
		
		protected virtual void UnregisterKeyboardNotifications () {
			if (_keyboardObserverWillShow != null){
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillShow);
			}
			if (_keyboardObserverWillHide != null){
				NSNotificationCenter.DefaultCenter.RemoveObserver (_keyboardObserverWillHide);
			}
		}
		
		protected virtual UIView KeyboardGetActiveView () {
			return View.FindFirstResponder ();
		}
		
		protected virtual void KeyboardWillShowNotification (NSNotification notification) {
			var activeView = KeyboardGetActiveView ();
			if (activeView == null)
				return;
			
			// Find the enclosing scroll view.
			var scrollView = activeView.FindSuperviewOfType (View, typeof (UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			
			// Adjust the scrollview's insets,.
			var keyboardBounds = UIKeyboard.BoundsFromNotification (notification);
			// A bottom inset equal to the keyboard height lets the content scroll clear of the
			// keyboard.
			var contentInsets = new UIEdgeInsets (0, 0, keyboardBounds.Size.Height, 0);
			scrollView.ContentInset = scrollView.ScrollIndicatorInsets = contentInsets;
			
			// Determine whether the active view is hidden behind the keyboard
			var viewRectAboveKeyboard = new CGRect (View.Frame.Location, new CGSize (View.Frame.Width, View.Frame.Size.Height - keyboardBounds.Size.Height));
			var convertedActiveViewFrame = activeView.Superview.ConvertRectToView (activeView.Frame, View);
			if (!viewRectAboveKeyboard.Contains (convertedActiveViewFrame)) {
				// Scrolls just far enough that the field's bottom meets the keyboard's top. With a
				// 568-high view and a 216-high keyboard, the visible height is 352. A field at y =
				// 400 with height 30 and offset 0 then gives 400 + 30 + 0 − 352 = 78.
				var scrollPoint = new CGPoint (0, convertedActiveViewFrame.Location.Y + convertedActiveViewFrame.Height + scrollView.ContentOffset.Y - viewRectAboveKeyboard.Height);
				scrollView.SetContentOffset (scrollPoint, true);
			}
		}
		
		protected virtual void KeyboardWillHideNotification (NSNotification notification) {
			var activeView = KeyboardGetActiveView ();
			if (activeView == null)
				return;
			UIScrollView scrollView = activeView.FindSuperviewOfType (View, typeof (UIScrollView)) as UIScrollView;
			if (scrollView == null)
				return;
			// Only the insets are reset, animated over the keyboard's own hide duration; the
			// content offset is left as it was.
			var duration = UIKeyboard.AnimationDurationFromNotification (notification);
			var contentInsets = new UIEdgeInsets (0, 0, 0, 0);
			UIView.Animate (duration, () => {
				scrollView.ContentInset = scrollView.ScrollIndicatorInsets = contentInsets;
			});
		}
		
		#endregion

		public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations ()
		{
			return UIInterfaceOrientationMask.Portrait;
		}
		#endregion
	}
}
