/*
 * Builds a clear view the size of the parent's bounds, with a header label and a Done button above
 * a picker pinned to the bottom edge. Header colours must be set before the view loads, because
 * LoadView reads them only once. Done dismisses the controller and then notifies listeners.
 */
using System;
using CoreGraphics;
using UIKit;

namespace ZalraVan.Mono.Views.Components.ModalPicker
{
	/// <summary>
	/// A picker presented over its parent under a header with a Done button;
	/// Done dismisses it and raises OnModalPickerDismissed.
	/// </summary>
	public class ModalPickerViewController : UIViewController
	{
		const float HEADER_HEIGHT = 44f;
		const float PICKER_HEIGHT = 216f;

		readonly UIViewController parent;

		public ModalPickerViewController (ModalPickerType pickerType, string headerText, UIViewController parent)
		{
			// The parent is kept only for its view bounds, which are read when this view loads.
			this.parent = parent;
			Title = headerText;
			HeaderBackgroundColor = UIColor.White;
			HeaderTextColor = UIColor.Black;
			PickerView = new UIPickerView ();
		}

		public UIColor HeaderBackgroundColor { get; set; }

		public UIColor HeaderTextColor { get; set; }

		/// <summary>
		/// Callers assign the picker's model and delegate; this controller sets only its frame and
		/// background.
		/// </summary>
		public UIPickerView PickerView { get; private set; }

		public event EventHandler OnModalPickerDismissed;

		public override void LoadView ()
		{
			var bounds = parent.View.Bounds;
			// For example, a parent 568 points tall puts the header at 568 - 44 - 216 = 308 and
			// the picker at 352, ending at the bottom.
			var top = (double)bounds.Height - HEADER_HEIGHT - PICKER_HEIGHT;
			View = new UIView (bounds) { BackgroundColor = UIColor.Clear };

			var headerLabel = new UILabel (new CGRect (0, top, (double)bounds.Width, HEADER_HEIGHT)) {
				BackgroundColor = HeaderBackgroundColor,
				TextColor = HeaderTextColor,
				TextAlignment = UITextAlignment.Center,
				Text = Title
			};
			// Done sits at the right end of the header row, 80 points wide, on top of the label.
			var doneButton = new UIButton (new CGRect ((double)bounds.Width - 80, top, 80, HEADER_HEIGHT));
			doneButton.SetTitle ("Done", UIControlState.Normal);
			doneButton.SetTitleColor (HeaderTextColor, UIControlState.Normal);
			doneButton.TouchUpInside += DoneButtonTapped;
			PickerView.Frame = new CGRect (0, top + HEADER_HEIGHT, (double)bounds.Width, PICKER_HEIGHT);
			PickerView.BackgroundColor = UIColor.White;

			View.AddSubview (headerLabel);
			View.AddSubview (doneButton);
			View.AddSubview (PickerView);
		}

		void DoneButtonTapped (object sender, EventArgs e)
		{
			// The event fires as soon as the animated dismissal starts, not when it finishes.
			DismissViewController (true, null);
			if (OnModalPickerDismissed != null)
				OnModalPickerDismissed (this, EventArgs.Empty);
		}
	}
}
