/*
 * Keeps the placeholder as real text. It stays in Text while the view is empty, is cleared when
 * editing begins, and is put back when editing ends with nothing typed.
 */
using System;
using Foundation;
using UIKit;

namespace ZalraVan.Views.Components
{
	/// <summary>
	/// A text view showing its placeholder as its text while it is empty and not being edited.
	/// </summary>
	[Register ("PlaceholderTextView")]
	public class PlaceholderTextView : UITextView
	{
		string placeholder;

		public PlaceholderTextView (IntPtr handle) : base (handle)
		{
		}

		public string Placeholder {
			get { return placeholder; }
			set {
				// The visible text is replaced only if it is empty or still shows the old
				// placeholder, so typed text survives a placeholder change.
				if (string.IsNullOrEmpty (Text) || Text == placeholder)
					Text = value;
				placeholder = value;
			}
		}

		public override bool BecomeFirstResponder ()
		{
			if (!base.BecomeFirstResponder ())
				return false;
			if (Text == Placeholder)
				Text = string.Empty;
			return true;
		}

		public override bool ResignFirstResponder ()
		{
			if (IsFirstResponder && string.IsNullOrEmpty (Text))
				Text = Placeholder;
			return base.ResignFirstResponder ();
		}

		public void AddKeyboardToolbar (EventHandler handler, UIBarStyle barStyle)
		{
			Utils.AddKeyboardToolbar (this, handler, barStyle);
		}
	}
}
