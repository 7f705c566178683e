/*
 * Shows a web page in the MapView web view. The constructor only stores the address, and loading
 * happens in ViewDidLoad. After that, assigning URL loads the new address at once.
 */
using System;

using Foundation;
using UIKit;
using ZalraVan.Views;

namespace ZalraVan
{
	[Register ("MapViewController")]
	public partial class MapViewController : BaseViewController
	{
		private string url;

		public string URL{
			get
			{
				return this.url;
			}
			set
			{
				this.url = value;
				// Navigates immediately, which needs the MapView outlet to be loaded.
				this.NavigateToUrl();
			}
		}

		public MapViewController (string url) : base ("MapViewController", null)
		{
			this.Title = "Map Navigation";

			this.url = url;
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

			this.NavigateToUrl();
		}
		
		[Obsolete]
		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}

		protected void NavigateToUrl()
		{
			this.RemoveNastyCharacters();

			if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				url = "http://" + url;

			this.MapView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
		}
		
		//remove unwanted characters from the url
		private void RemoveNastyCharacters() {
			while (url.Contains("#"))
			{
				int pos = url.IndexOf("#");
				url = url.Remove(pos, 1);
			}
		}
		
		[Obsolete]
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
			// Return true for supported orientations
			return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
		}
		#endregion
	}
}
