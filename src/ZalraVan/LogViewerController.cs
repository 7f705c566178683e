/*
 * Shows the application log file in a text view and lets the user clear it with a trash button in
 * the navigation bar. ViewDidLoad creates the button and its handler once. ViewWillAppear reloads
 * the log text and attaches the handler, and ViewWillDisappear detaches it, so each appearance
 * holds one subscription.
 */
using System;

using Foundation;
using UIKit;
using ZalraVan.Views;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	[Register ("LogViewerController")]
	public partial class LogViewerController : BaseViewController
	{	
		private UIKit.UIBarButtonItem ClearButton; 
		private EventHandler ClearButtonClicked;

		public LogViewerController () : base ("LogViewerController", null)
		{
			this.Title = "Application Log Viewer";
		}
		
		public override void DidReceiveMemoryWarning ()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear (animated);
			LogFileTextView.Text = Log.GetLogFileText();
			// Relies on ViewDidLoad having already created ClearButton and ClearButtonClicked.
			// Pairing this with the removal in ViewWillDisappear stops the handler from stacking
			// up across repeated appearances.
			ClearButton.Clicked += ClearButtonClicked;
		}
			
		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear (animated);
			if (ClearButton != null)
				ClearButton.Clicked -= ClearButtonClicked;
		}
		
		#region View lifecycle
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			ClearButton = new UIBarButtonItem(UIBarButtonSystemItem.Trash);
			ClearButton.Title = "Clear";
			ClearButtonClicked = delegate(object sender, EventArgs e) {
		
				// The text is read again after deletion, so the view shows what the log holds once
				// the file is gone.
				Log.DeleteLogFile();
				LogFileTextView.Text = Log.GetLogFileText();
			};

			NavigationItem.RightBarButtonItem = ClearButton;
		}
		
		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}
		
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
			// Return true for supported orientations
			return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
		}
		#endregion
	}
}
