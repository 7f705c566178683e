using System;
using System.IO;
using System.Threading.Tasks;

using Foundation;
using CoreGraphics;
using UIKit;
using ImageIO;

using Plugin.Media;
using Plugin.Media.Abstractions;

using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Dialogs;
using Mivoza.Runtime.Logging;
using ZalraVan.Views;

namespace ZalraVan {
	/// <summary>
	/// An Utility Class containing helper for iOS related stuff.
	/// </summary>
	public static class Utils {

		/// <summary>
		/// Shows a UIAlert with the specified text and buttons and waits for a result. Call
		/// is performed asynchronously and awaits answer. You must call it from a background
		/// thread to not block the UI.
		/// </summary>		
		/// <param name="title">Title of the UIAlert.</param>
		/// <param name="message">Message of the UIAlert.</param>
		/// <param name="cancelButtonIndex">Cancel button index.</param>
		/// <param name="buttons">List of buttons.</param>
		public static Task<int> ShowAlert(string title, string message, int cancelButtonIndex, params string[] buttons) {
			// Create a new TaskCompletionSource
			var tcs = new TaskCompletionSource<int>();

			// Invoke on the main UI thread
			UIApplication.SharedApplication.InvokeOnMainThread(() => {
				var alert = new ZalraVanUIAlertView() {
					Title = title,
					Message = message
				};
				foreach (var button in buttons) {
					alert.AddButton(button);
				}
				// A negative index, as the overload below passes, leaves the cancel button index
				// unset.
				if (cancelButtonIndex >= 0) {
					alert.CancelButtonIndex = cancelButtonIndex;
				}
				alert.Clicked += (s, e) => {
					// TrySetResult keeps the first click as the result; later clicks do nothing
					// instead of throwing.
					tcs.TrySetResult((int) e.ButtonIndex);
				};
				alert.Show();
			});

			// Returned before the alert is shown; the task completes only when a button is
			// clicked.
			return tcs.Task;
		}

		/// <summary>
		/// Shows a UIAlert with the specified text and buttons and waits for a result. Call
		/// is performed asynchronously and awaits answer. You must call it from a background
		/// thread to not block the UI.
		/// </summary>		
		/// <param name="title">Title of the UIAlert.</param>
		/// <param name="message">Message of the UIAlert.</param>
		/// <param name="buttons">List of buttons.</param>
		public static Task<int> ShowAlert(string title, string message, params string[] buttons) {
			return ShowAlert(title, message, -1, buttons);
		}

		/// <summary>
		/// Only the latest overlay is tracked, so HideLoadingOverlay acts on that one alone.
		/// </summary>
		private static LoadingOverlay loadPop;

		public static void ShowLoadingOverlay(string message) {
			UIApplication.SharedApplication.InvokeOnMainThread (() => {

				// Sized to the tab bar controller's view, so the overlay also covers the tab bar.
				var view = AppDelegate.tabBarController.View;
				loadPop = new LoadingOverlay (view.Bounds, message);
				view.Add (loadPop);
			});
		}

		/// <summary>
		/// Hides thge loading overlay if present.
		/// </summary>
		public static void HideLoadingOverlay() {
			// Checked on the calling thread; nothing is queued when no overlay has been stored
			// yet.
			if (loadPop != null) {
				UIApplication.SharedApplication.InvokeOnMainThread (() => {
					loadPop.Hide ();
					loadPop.RemoveFromSuperview ();
				});
			}
		}

		/// <summary>
		/// Adds a keyboard toolbar to a UITextView
		/// </summary>
		/// <param name="textView">Text view.</param>
		public static void AddKeyboardToolbar (UITextView textView, EventHandler handler, UIBarStyle barStyle = UIBarStyle.Default)
		{
			AddKeyboardToolbarToControl (textView, handler, barStyle);
		}

		/// <summary>
		/// Adds a keyboard toolbar to a UITextField
		/// </summary>
		/// <param name="textField">Text field.</param>
		public static void AddKeyboardToolbar (UITextField textField, EventHandler handler, UIBarStyle barStyle = UIBarStyle.Default)
		{
			AddKeyboardToolbarToControl (textField, handler, barStyle);
		}

		private static void AddKeyboardToolbarToControl (UIView control, EventHandler handler, UIBarStyle barStyle)
		{
			// Starts with an empty frame; SizeToFit below gives it the toolbar's fitting size.
			UIToolbar toolbar = new UIToolbar(System.Drawing.RectangleF.Empty) {
				BarStyle = barStyle,
				Translucent = true,
				UserInteractionEnabled = true,
				TintColor = null
			};
			toolbar.SizeToFit ();
			UIBarButtonItem doneBarButton = new UIBarButtonItem(UIBarButtonSystemItem.Done, handler);
			// The flexible spaces take up the free width ahead of the Done item.
			toolbar.SetItems(new UIBarButtonItem[] {
				new UIBarButtonItem(UIBarButtonSystemItem.FlexibleSpace, null), //DummyItem left
				new UIBarButtonItem(UIBarButtonSystemItem.FlexibleSpace, null), //DummyItem in middle to center the Done
				doneBarButton
			}, true);

			// Only text views and text fields take the toolbar; any other view is left unchanged.
			if (control is UITextView) {
				(control as UITextView).InputAccessoryView = toolbar;
			} else if (control is UITextField) {
				(control as UITextField).InputAccessoryView = toolbar;
			}
		}

		/// <summary>
		/// Sets the NavigationItem title to a maximum of 2 lines
		/// </summary>
		/// <param name="navigationItem">Navigation item.</param>
		/// <param name="text">Text.</param>
		public static void SetNavigationMultilineTitle(UINavigationItem navigationItem, string text, nint numberOfLines){
			UILabel titleView = new UILabel();
			titleView.BackgroundColor = UIColor.Clear;
			// A numberOfLines of 0 lets the label use as many lines as the text needs.
			titleView.Lines = numberOfLines;
			titleView.Font= UIFont.BoldSystemFontOfSize(14);
			titleView.TextAlignment = UITextAlignment.Center;
			titleView.TextColor = UIColor.Black;
			titleView.Text = text;
			navigationItem.TitleView = titleView;
			// Sized after text and font are set, so the label fits the final text.
			titleView.SizeToFit();
		}

		public static void DelayPushViewController(UIViewController vc, UINavigationController nc){
			DelayPushViewController(vc, nc, 500);
		}

		public static void DelayPushViewController(UIViewController vc, UINavigationController nc, int delayMs){
			// Runs on a pool thread so the sleep does not block the caller; the push itself is
			// made on the main thread.
			Task.Factory.StartNew(() => DelayPushViewControllerAction(vc, nc, delayMs));
		}
			
		static void DelayPushViewControllerAction(UIViewController vc, UINavigationController nc, int delayMs)
		{
			try
			{
				// The two-argument overload waits 500 ms here.
				System.Threading.Thread.Sleep(delayMs);
				UIApplication.SharedApplication.InvokeOnMainThread (() => {
					nc.PushViewController(vc,true);
				});                
			}
			catch (Exception ex){
				Log.LogErrorStr ("Error showing DelayPushViewController", ex);
			}
		}

		/// <summary>
		/// Opens the camera if one is available and creates a temp photo reference to save to
		/// </summary>
		public static async Task<string> TakePhotoReturnFilePath (RunSheet run) {
			try {
				// Only the path leaves this method; the MediaFile is disposed before returning,
				// and a null file gives a null path.
				using (var photo = await Utils.TakePhotoReturnMediaFile(run)) {
					return photo?.Path;
				}
			} catch (Exception ex){
				// Any failure ends in an alert and a null path, so callers only need a null check.
				Log.LogError (ex);
				new UIAlertView ("Camera Problem", 
					"A problem has occurred trying to take the photo. Please try again.", 
					null, "OK", null).Show ();
				return null;
			}

		}

		/// <summary>
		/// Opens the camera if one is available and creates a temp photo reference to save to
		/// </summary>
		private static async Task<MediaFile> TakePhotoReturnMediaFile(RunSheet run) {
			// Initialize must finish before the capability properties below are read.
			var isInitialized = await CrossMedia.Current.Initialize();

			// Each failed check shows its own alert and falls through to return null.
			if(!isInitialized) {
				new UIAlertView("Camera Initialisation Failed", "There was a problem accessing the Camera.", null, "OK", null).Show();
			} else if(!CrossMedia.Current.IsCameraAvailable) {
				new UIAlertView("No Camera Available", "This Device does not have a suitable Camera.", null, "OK", null).Show();
			} else if(!CrossMedia.Current.IsTakePhotoSupported) {
				new UIAlertView("Taking Photos Not Support", "You need to allow the app to take photos.", null, "OK", null).Show();
			} else {
				// Photos are kept per run sheet, e.g. a RunSheetId of 42 saves under
				// ZalraVanPhotos/42.
				return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions {
					Directory = System.IO.Path.Combine("ZalraVanPhotos", run.RunSheetId.ToString()),
					PhotoSize = PhotoSize.Small,
					SaveToAlbum = false,
					CompressionQuality =92
				});
			}

			return null;
		}

		/// <summary>
		/// Opens the photo picker if available and returns the path of the picked photo
		/// </summary>
		public static async Task<string> PickPhotoReturnFilePath(RunSheet run) {
			// No try here: exceptions inside PickPhotoReturnMediaFile are caught there and turned
			// into null.
			using (var photo = await Utils.PickPhotoReturnMediaFile (run)) {
				return photo?.Path;
			}
		}


		/// <summary>
		/// Opens the photo picker if available and returns the picked photo
		/// </summary>
		public static async Task<MediaFile> PickPhotoReturnMediaFile(RunSheet run) {
			try {
				var isInitialized = await CrossMedia.Current.Initialize();
				if(!isInitialized) {
					new UIAlertView("Media Initialisation Failed", "There was a problem accessing the your photos.", null, "OK", null).Show();
				} else if(!CrossMedia.Current.IsPickPhotoSupported) {
					new UIAlertView("Photo Pick Not Supported", "This Device does not have the option to pick photos.", null, "OK", null).Show();
				} else {
					// Unlike the camera options, picking keeps the photo's metadata.
					return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {
						SaveMetaData = true,
						PhotoSize = PhotoSize.Small,
						CompressionQuality =92
					});
				}
			}catch (Exception ex){
				Log.LogError (ex);
				new UIAlertView ("Photo Picker Problem", 
					"A problem has occurred trying to pick the photo. Please try again.", 
					null, "OK", null).Show ();
			}
			return null;
		}

		public static NSDictionary GetPhotoDetails(string filePath){
			// filePath must be a local file path; the false flag marks it as a file, not a
			// directory.
			var source = CGImageSource.FromUrl (new NSUrl (filePath, false), null);
			NSDictionary d = new NSDictionary ();
			// Index 0 reads the properties of the first image in the file.
			return source.CopyProperties (d, 0);
		}
	}
}
