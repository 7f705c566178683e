// Stand-in for XamDialogs: modal picker dialogs. Show prints one line (`screen: dialog XamDatePickerDialog "Title"`) and makes the dialog
// the Visible one; a test's hand picks a value with Select and presses OK (Confirm). The changed event is raised on every
// Select when ConstantUpdates is set, otherwise once on OK.
using System;
using System.Collections.Generic;
using UIKit;

namespace XamDialogs
{
	public enum ButtonMode { Default, OkAndCancel, OkCancel, One }

	public abstract class XamDialogView : UIView
	{
		// Stand-in only: the dialog on screen, or null.
		public static XamDialogView Visible { get; private set; }

		public string Title { get; set; }
		public string Message { get; set; }
		public ButtonMode ButtonMode { get; set; }
		public string CancelButtonText { get; set; }
		public bool ConstantUpdates { get; set; }
		public UIBlurEffectStyle BlurEffectStyle { get; set; }

		public void Show()
		{
			Visible = this;
			Console.WriteLine("screen: dialog " + GetType().Name + " \"" + Title + "\"");
		}

		protected abstract void RaiseChanged();

		protected void Picked()
		{
			if (ConstantUpdates) RaiseChanged();
		}

		// Stand-in only: the user presses OK.
		public void Confirm()
		{
			Close();
			if (!ConstantUpdates) RaiseChanged();
		}


		void Close()
		{
			if (Visible != this) throw new InvalidOperationException(GetType().Name + " is not shown");
			Visible = null;
		}
	}

	public class XamDatePickerDialog : XamDialogView
	{
		public XamDatePickerDialog(UIDatePickerMode mode) { }

		public DateTime SelectedDate { get; set; }
		public event EventHandler<DateTime> OnSelectedDateChanged;

		// Stand-in only: the user turns the picker to `date`.
		public void Select(DateTime date)
		{
			SelectedDate = date;
			Picked();
		}

		protected override void RaiseChanged() => OnSelectedDateChanged?.Invoke(this, SelectedDate);
	}

	public class XamSimplePickerDialog : XamDialogView
	{
		readonly List<string> items;

		public XamSimplePickerDialog(List<string> items) { this.items = items; }

		public string SelectedItem { get; set; }
		public event EventHandler<string> OnSelectedItemChanged;

		// Stand-in only: the user turns the picker to `item`, one of the dialog's items.
		public void Select(string item)
		{
			if (!items.Contains(item)) throw new ArgumentException("not in the picker: " + item);
			SelectedItem = item;
			Picked();
		}

		protected override void RaiseChanged() => OnSelectedItemChanged?.Invoke(this, SelectedItem);
	}
}
