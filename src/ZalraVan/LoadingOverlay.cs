using UIKit;
using CoreGraphics;

namespace ZalraVan
{
	/// <summary>
	/// A dimmed view over the screen with a message, shown while work is in progress.
	/// </summary>
	public class LoadingOverlay : UIView
	{
		const float LINE_HEIGHT = 22f;

		public UILabel loadingLabel;

		public LoadingOverlay (CGRect frame, string text) : base (frame)
		{
			BackgroundColor = UIColor.Black;
			Alpha = 0.75f;
			loadingLabel = new UILabel {
				BackgroundColor = UIColor.Clear,
				TextColor = UIColor.White,
				TextAlignment = UITextAlignment.Center,
				Text = text
			};
			RefreshLoadingLabel ();
			AddSubview (loadingLabel);
		}

		/// <summary>
		/// Lays the label out again for its current text.
		/// </summary>
		public void RefreshLoadingLabel ()
		{
			// Line count is the number of newline-separated parts, so null or empty text still
			// gives one line. For example, "Saving\nPlease wait" gives 2 lines and a height of 44.
			loadingLabel.Lines = (loadingLabel.Text ?? "").Split ('\n').Length;
			var height = loadingLabel.Lines * LINE_HEIGHT;
			// Full width, centred vertically within the overlay's own frame height.
			loadingLabel.Frame = new CGRect (0, ((double)Frame.Height - height) / 2, (double)Frame.Width, height);
		}

		public void Hide ()
		{
			UIView.Animate (0.5, () => {
				// The overlay removes itself from its superview only after the fade finishes.
				Alpha = 0;
			}, RemoveFromSuperview);
		}
	}
}
