// Stand-in for Xamarin.iOS UIKit controls and bar items: values are stored, events are raised by SendActionForControlEvents
// (and by UIBarButtonItem.Tap, the user's tap); nib-wired actions run with them.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIControl : UIView
	{
		readonly List<(UIControlEvent Events, Action<NSObject> Action)> targets = new List<(UIControlEvent, Action<NSObject>)>();

		public UIControl() { }
		public UIControl(CGRect frame) : base(frame) { }
		public UIControl(IntPtr handle) : base(handle) { }

		public virtual bool Enabled { get; set; } = true;
		public virtual bool Selected { get; set; }
		public virtual bool Highlighted { get; set; }
		public virtual UIControlContentHorizontalAlignment HorizontalAlignment { get; set; }

		public event EventHandler TouchDown;
		public event EventHandler TouchUpInside;
		public event EventHandler ValueChanged;

		internal void AddTarget(Action<NSObject> action, UIControlEvent events) => targets.Add((events, action));

		public void SendActionForControlEvents(UIControlEvent events)
		{
			void Raise(UIControlEvent e, EventHandler h)
			{
				if ((events & e) != 0) h?.Invoke(this, EventArgs.Empty);
			}
			Raise(UIControlEvent.TouchDown, TouchDown);
			Raise(UIControlEvent.TouchUpInside, TouchUpInside);
			Raise(UIControlEvent.ValueChanged, ValueChanged);
			foreach (var t in targets.ToArray())
				if ((t.Events & events) != 0) t.Action(this);
		}
	}

	public class UIButton : UIControl
	{
		readonly Dictionary<UIControlState, string> titles = new Dictionary<UIControlState, string>();
		readonly Dictionary<UIControlState, UIImage> images = new Dictionary<UIControlState, UIImage>();

		public UIButton() { }
		public UIButton(CGRect frame) : base(frame) { }
		/// <summary>
		/// The button type is ignored in this stub, whereas UIKit builds a button of that type and
		/// reports it through ButtonType.
		/// </summary>
		public UIButton(UIButtonType type) { }
		public UIButton(IntPtr handle) : base(handle) { }

		public virtual UIFont Font { get; set; }

		/// <summary>
		/// Only one state is reported here, with Disabled first, then Highlighted, then Selected;
		/// UIKit's state is a bitmask that can hold Highlighted and Selected together.
		/// </summary>
		UIControlState State => !Enabled ? UIControlState.Disabled : Highlighted ? UIControlState.Highlighted : Selected ? UIControlState.Selected : UIControlState.Normal;
		static T ForState<T>(Dictionary<UIControlState, T> map, UIControlState state) where T : class =>
			map.TryGetValue(state, out var v) ? v : map.TryGetValue(UIControlState.Normal, out var n) ? n : null;

		public virtual void SetTitle(string title, UIControlState forState) => titles[forState] = title;

		public virtual string Title(UIControlState state) => ForState(titles, state);
		public virtual void SetImage(UIImage image, UIControlState forState) => images[forState] = image;
		public virtual UIImage CurrentImage => ForState(images, State);
		/// <summary>
		/// Empty body in this stub: no colour is stored, whereas UIKit keeps a title colour for
		/// each state.
		/// </summary>
		public virtual void SetTitleColor(UIColor color, UIControlState forState) { }
	}

	public class UILabel : UIView
	{
		public UILabel() { }
		public UILabel(CGRect frame) : base(frame) { }
		public UILabel(IntPtr handle) : base(handle) { }

		public virtual string Text { get; set; }
		public virtual UIFont Font { get; set; }
		public virtual UIColor TextColor { get; set; }
		public virtual UITextAlignment TextAlignment { get; set; }
		public virtual nint Lines { get; set; } = 1;
		public virtual bool AdjustsFontSizeToFitWidth { get; set; }
	}

	public delegate bool UITextFieldCondition(UITextField textField);
	public delegate bool UITextFieldChange(UITextField textField, NSRange range, string replacementString);

	public class UITextField : UIControl
	{
		public static readonly NSString TextFieldTextDidChangeNotification = new NSString("UITextFieldTextDidChangeNotification");

		public UITextField() { }
		public UITextField(CGRect frame) : base(frame) { }
		public UITextField(IntPtr handle) : base(handle) { }

		string text = "";
		public virtual string Text { get => text; set => text = value ?? ""; } // as UIKit: never nil
		public virtual string Placeholder { get; set; }
		public virtual UIFont Font { get; set; }
		public virtual UIColor TextColor { get; set; }
		public virtual UITextAlignment TextAlignment { get; set; }
		public virtual bool SecureTextEntry { get; set; }
		public virtual UIKeyboardType KeyboardType { get; set; }
		public virtual UIReturnKeyType ReturnKeyType { get; set; }
		public virtual UITextAutocorrectionType AutocorrectionType { get; set; }
		public virtual UITextAutocapitalizationType AutocapitalizationType { get; set; }
		public virtual UIView InputAccessoryView { get; set; }

		public UITextFieldCondition ShouldReturn { get; set; }
		public UITextFieldChange ShouldChangeCharacters { get; set; }

		// Stand-in only: the user types `text` over what the field holds; ShouldChangeCharacters is asked, then the field sends
		// EditingChanged and TextFieldTextDidChangeNotification is posted, as for an edit on iOS.
		public void TypeText(string text)
		{
			if (ShouldChangeCharacters != null && !ShouldChangeCharacters(this, new NSRange(0, (Text ?? "").Length), text)) return;
			Text = text;
			SendActionForControlEvents(UIControlEvent.EditingChanged);
			NSNotificationCenter.DefaultCenter.PostNotificationName(TextFieldTextDidChangeNotification, this);
		}

		public override bool CanBecomeFirstResponder => Enabled;

		public override bool BecomeFirstResponder()
		{
			if (IsFirstResponder) return true;
			if (!base.BecomeFirstResponder()) return false;
			SendActionForControlEvents(UIControlEvent.EditingDidBegin);
			return true;
		}

		public override bool ResignFirstResponder()
		{
			if (!IsFirstResponder) return true;
			base.ResignFirstResponder();
			SendActionForControlEvents(UIControlEvent.EditingDidEnd);
			return true;
		}
	}

	public class UITextView : UIScrollView
	{
		public UITextView() { }
		public UITextView(CGRect frame) : base(frame) { }
		public UITextView(IntPtr handle) : base(handle) { }

		string text = "";
		public virtual string Text { get => text; set => text = value ?? ""; } // as UIKit: never nil
		public virtual UIFont Font { get; set; }
		public virtual UIColor TextColor { get; set; }
		public virtual UITextAlignment TextAlignment { get; set; }
		public virtual bool Selectable { get; set; } = true;
		public virtual UIDataDetectorType DataDetectorTypes { get; set; }
		public virtual UIKeyboardType KeyboardType { get; set; }
		public virtual UIReturnKeyType ReturnKeyType { get; set; }
		public virtual UIView InputAccessoryView { get; set; }

		public override bool CanBecomeFirstResponder => true;
	}

	public class UISwitch : UIControl
	{
		public UISwitch() { }
		public UISwitch(CGRect frame) : base(frame) { }
		public UISwitch(IntPtr handle) : base(handle) { }

		public virtual bool On { get; set; }
	}

	public class UISegmentedControl : UIControl
	{
		public UISegmentedControl() { }
		public UISegmentedControl(IntPtr handle) : base(handle) { }

		public virtual nint SelectedSegment { get; set; } = -1;
	}

	public class UIPickerViewModel : NSObject
	{
		public UIPickerViewModel() { }
		public UIPickerViewModel(IntPtr handle) : base(handle) { }

		public virtual nint GetComponentCount(UIPickerView pickerView) => 1;
		public virtual nint GetRowsInComponent(UIPickerView pickerView, nint component) => 0;
		public virtual string GetTitle(UIPickerView pickerView, nint row, nint component) => null;
		public virtual nfloat GetRowHeight(UIPickerView pickerView, nint component) => 44;
		public virtual void Selected(UIPickerView pickerView, nint row, nint component) { }
	}

	public class UIPickerView : UIView
	{
		readonly Dictionary<nint, nint> selected = new Dictionary<nint, nint>();
		UIPickerViewModel model;

		public UIPickerView() { }
		public UIPickerView(CGRect frame) : base(frame) { }
		public UIPickerView(IntPtr handle) : base(handle) { }

		public virtual UIPickerViewModel Model
		{
			get => model;
			set
			{
				model = value;
				selected.Clear();
			}
		}

		nint Rows(nint component) => model?.GetRowsInComponent(this, component) ?? 0;

		// A wheel keeps its row while it still exists, else shows the first row (or none).
		public virtual void ReloadAllComponents()
		{
			for (nint c = 0; c < (model?.GetComponentCount(this) ?? 0); c++)
			{
				var rows = Rows(c);
				var row = SelectedRowInComponent(c);
				selected[c] = rows == 0 ? -1 : row < 0 || row >= rows ? 0 : row;
			}
		}

		public virtual nint SelectedRowInComponent(nint component) => selected.TryGetValue(component, out var r) ? r : (Rows(component) > 0 ? 0 : -1);

		// The row is selected and the model told of it, as when the user spins the wheel.
		public virtual void Select(nint row, nint component, bool animated)
		{
			// Unlike this stub, UIKit does not call the picker's delegate or model when a row is
			// selected in code; only the user's spin of the wheel does.
			selected[component] = row;
			model?.Selected(this, row, component);
		}
	}

	public class UIDatePicker : UIControl
	{
		public UIDatePicker() { }
		public UIDatePicker(CGRect frame) : base(frame) { }
		public UIDatePicker(IntPtr handle) : base(handle) { }

		public virtual NSDate Date { get; set; } = NSDate.Now;
		public virtual UIDatePickerMode Mode { get; set; } = UIDatePickerMode.DateAndTime;
	}

	public class UIToolbar : UIView
	{
		public UIToolbar() { }
		public UIToolbar(CGRect frame) : base(frame) { }
		public UIToolbar(IntPtr handle) : base(handle) { }

		public virtual UIBarButtonItem[] Items { get; set; }
		public virtual UIBarStyle BarStyle { get; set; }
		public virtual bool Translucent { get; set; }
		public virtual void SetItems(UIBarButtonItem[] items, bool animated) => Items = items;
	}

	public class UIBarItem : NSObject
	{
		public virtual string Title { get; set; }
		public virtual UIImage Image { get; set; }
		public virtual bool Enabled { get; set; } = true;
	}

	public class UIBarButtonItem : UIBarItem
	{
		internal readonly List<Action<NSObject>> Actions = new List<Action<NSObject>>();

		public UIBarButtonItem() { }
		/// <summary>
		/// The system item is ignored in this stub, so no title or image is set, whereas UIKit
		/// gives the item that system item's standard look.
		/// </summary>
		public UIBarButtonItem(UIBarButtonSystemItem systemItem) { }
		public UIBarButtonItem(UIBarButtonSystemItem systemItem, EventHandler handler) : this(systemItem) { Clicked += handler; }
		public UIBarButtonItem(string title, UIBarButtonItemStyle style, EventHandler handler) { Title = title; Style = style; Clicked += handler; }

		public virtual UIBarButtonItemStyle Style { get; set; }

		public event EventHandler Clicked;

		// Stand-in only: the user's tap on the item; raises Clicked and runs the nib-wired action.
		public void Tap()
		{
			if (!Enabled) return;
			Clicked?.Invoke(this, EventArgs.Empty);
			foreach (var a in Actions.ToArray()) a(this);
		}
	}

	public class UITabBarItem : UIBarItem
	{
		public virtual string BadgeValue { get; set; }
	}

	public class UINavigationItem : NSObject
	{
		public UINavigationItem() { }
		public UINavigationItem(string title) { Title = title; }

		public virtual string Title { get; set; }
		public virtual UIView TitleView { get; set; }
		public virtual UIBarButtonItem LeftBarButtonItem { get; set; }
		public virtual UIBarButtonItem RightBarButtonItem { get; set; }
		public virtual bool HidesBackButton { get; set; }

		public virtual void SetHidesBackButton(bool hides, bool animated) => HidesBackButton = hides;
		public virtual void SetRightBarButtonItem(UIBarButtonItem item, bool animated) => RightBarButtonItem = item;
	}
}
