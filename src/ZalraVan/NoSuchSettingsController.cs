using UIKit;
using CoreGraphics;

namespace ZalraVan
{
	/// <summary>
	/// Shown instead of the app when the server, user name or password is not set.
	/// </summary>
	public class NoSuchSettingsController : UIViewController
	{
		public NoSuchSettingsController ()
		{
			Title = "Settings Required";
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			View.BackgroundColor = UIColor.White;
			// The label is inset 20 points on each side, and Lines = 0 lets the text wrap over as
			// many lines as it needs.
			View.AddSubview (new UILabel (new CGRect (20, 20, View.Bounds.Width - 40, View.Bounds.Height - 40)) {
				Lines = 0,
				TextAlignment = UITextAlignment.Center,
				Text = "ZalraVan has not been set up.\n\nOpen the iOS Settings app, select ZalraVan and enter the Server, User Name and Password. Then restart ZalraVan."
			});
		}
	}
}
