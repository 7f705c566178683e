using UIKit;

namespace ZalraVan.Views.Components
{
	/// <summary>
	/// A date picker in an action sheet with a Done button that closes it.
	/// The caller follows the picker's ValueChanged.
	/// </summary>
	public class ActionSheetDatePicker
	{
		readonly UIView owner;
		readonly UIActionSheet actionSheet;

		public ActionSheetDatePicker (UIView owner)
		{
			this.owner = owner;
			actionSheet = new UIActionSheet (string.Empty);
			DatePicker = new UIDatePicker ();
			var doneButton = new UIButton (UIButtonType.System);
			doneButton.SetTitle ("Done", UIControlState.Normal);
			// Done only dismisses the sheet. The chosen date is read from DatePicker or its
			// ValueChanged.
			doneButton.TouchUpInside += (sender, e) => actionSheet.DismissWithClickedButtonIndex (0, true);
			actionSheet.AddSubview (DatePicker);
			actionSheet.AddSubview (doneButton);
		}

		/// <summary>
		/// Added to the action sheet in the constructor; replacing the picker is possible only from
		/// inside this class.
		/// </summary>
		public UIDatePicker DatePicker { get; private set; }

		public string Title {
			get { return actionSheet.Title; }
			set { actionSheet.Title = value; }
		}

		public void Show ()
		{
			actionSheet.ShowInView (owner);
		}
	}
}
