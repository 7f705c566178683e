// Stand-in for Xamarin.iOS UIKit alerts and action sheets: Show prints one line and records the alert in Visible;
// DismissWithClickedButtonIndex (the user's tap, or the app's own call) raises Clicked and takes it off Visible.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace UIKit
{
	public class UIButtonEventArgs : EventArgs
	{
		public UIButtonEventArgs(nint buttonIndex) { ButtonIndex = buttonIndex; }
		public nint ButtonIndex { get; set; }
	}

	public interface IUIAlertViewDelegate { }

	public class UIAlertViewDelegate : NSObject, IUIAlertViewDelegate { }

	public class UIAlertView : UIView
	{
		static readonly List<UIAlertView> visible = new List<UIAlertView>();
		readonly List<string> buttons = new List<string>();

		// Stand-in only: the alerts on screen, most recent last.
		public static UIAlertView[] Visible
		{
			get { lock (visible) return visible.ToArray(); }
		}

		public UIAlertView() { }
		public UIAlertView(IntPtr handle) : base(handle) { }

		public UIAlertView(string title, string message, IUIAlertViewDelegate del, string cancelButtonTitle, params string[] otherButtons)
		{
			Title = title;
			Message = message;
			// The delegate is only stored and nothing is ever sent to it, whereas UIKit sends an
			// alert's delegate its button and dismiss messages.
			Delegate = del;
			if (cancelButtonTitle != null) CancelButtonIndex = AddButton(cancelButtonTitle);
			foreach (var b in otherButtons ?? new string[0]) if (b != null) AddButton(b);
		}

		public virtual string Title { get; set; }
		public virtual string Message { get; set; }
		public virtual IUIAlertViewDelegate Delegate { get; set; }
		public virtual nint CancelButtonIndex { get; set; } = -1;
		public virtual UIAlertViewStyle AlertViewStyle { get; set; }
		UITextField textField;

		public event EventHandler<UIButtonEventArgs> Clicked;

		public virtual nint AddButton(string title)
		{
			buttons.Add(title);
			return buttons.Count - 1;
		}

		public virtual string ButtonTitle(nint index) => index >= 0 && index < buttons.Count ? buttons[index] : null;

		// The field a text input style shows (subviews added to an alert are not shown).
		public virtual UITextField GetTextField(nint textFieldIndex) =>
			AlertViewStyle == UIAlertViewStyle.SecureTextInput && textFieldIndex == 0 ? textField ??= new UITextField { SecureTextEntry = true } : null;

		public virtual void Show()
		{
			lock (visible) visible.Add(this);
			Console.WriteLine("screen: alert \"" + Screen.Line(Title) + "\" \"" + Screen.Line(Message) + "\" [" + string.Join("|", buttons) + "]");
		}

		/// <summary>
		/// Clicked fires here even when the app dismisses the alert itself, whereas UIKit's
		/// programmatic dismiss sends only the dismiss messages and no clicked-button one.
		/// </summary>
		public virtual void DismissWithClickedButtonIndex(nint index, bool animated)
		{
			lock (visible) visible.Remove(this);
			Clicked?.Invoke(this, new UIButtonEventArgs(index));
		}
	}

	public class UIActionSheet : UIView
	{
		static readonly List<UIActionSheet> visible = new List<UIActionSheet>();
		readonly List<string> buttons = new List<string>();

		// Stand-in only: the action sheets on screen, most recent last.
		public static UIActionSheet[] Visible
		{
			get { lock (visible) return visible.ToArray(); }
		}

		public UIActionSheet() { }
		public UIActionSheet(string title) { Title = title; }
		public UIActionSheet(IntPtr handle) : base(handle) { }

		public virtual string Title { get; set; }
		public virtual nint CancelButtonIndex { get; set; } = -1;
		public virtual nint DestructiveButtonIndex { get; set; } = -1;

		public event EventHandler<UIButtonEventArgs> Clicked;

		public virtual nint AddButton(string title)
		{
			buttons.Add(title);
			return buttons.Count - 1;
		}

		public void Add(string name) => AddButton(name);
		public virtual string ButtonTitle(nint index) => index >= 0 && index < buttons.Count ? buttons[index] : null;

		public virtual void ShowInView(UIView view)
		{
			lock (visible) visible.Add(this);
			Console.WriteLine("screen: sheet \"" + Screen.Line(Title) + "\" [" + string.Join("|", buttons) + "]");
		}

		/// <summary>
		/// As with UIAlertView here, Clicked fires on the app's own call too, unlike UIKit.
		/// </summary>
		public virtual void DismissWithClickedButtonIndex(nint buttonIndex, bool animated)
		{
			lock (visible) visible.Remove(this);
			Clicked?.Invoke(this, new UIButtonEventArgs(buttonIndex));
		}
	}
}
