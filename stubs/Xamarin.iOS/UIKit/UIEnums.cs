// Stand-in for Xamarin.iOS UIKit enumerations (values as in iOS).
using System;

namespace UIKit
{
	[Flags]
	public enum UIControlEvent : ulong
	{
		TouchDown = 1 << 0, TouchDownRepeat = 1 << 1, TouchDragInside = 1 << 2, TouchDragOutside = 1 << 3, TouchDragEnter = 1 << 4,
		TouchDragExit = 1 << 5, TouchUpInside = 1 << 6, TouchUpOutside = 1 << 7, TouchCancel = 1 << 8, ValueChanged = 1 << 12,
		PrimaryActionTriggered = 1 << 13, EditingDidBegin = 1 << 16, EditingChanged = 1 << 17, EditingDidEnd = 1 << 18,
		EditingDidEndOnExit = 1 << 19, AllTouchEvents = 0x0FFF, AllEditingEvents = 0xF0000, AllEvents = 0xFFFFFFFF,
	}

	[Flags] public enum UIControlState : ulong { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4, Focused = 8 }
	public enum UIControlContentHorizontalAlignment : long { Center, Left, Right, Fill }
	public enum UIButtonType : long { Custom, RoundedRect, DetailDisclosure, InfoLight, InfoDark, ContactAdd, System = RoundedRect }
	public enum UITextAlignment : long { Left, Center, Right, Justified, Natural }
	public enum UIKeyboardType : long { Default, ASCIICapable, NumbersAndPunctuation, Url, NumberPad, PhonePad, NamePhonePad, EmailAddress, DecimalPad }
	public enum UIReturnKeyType : long { Default, Go, Google, Join, Next, Route, Search, Send, Yahoo, Done, EmergencyCall }
	public enum UITextAutocorrectionType : long { Default, No, Yes }
	public enum UITextAutocapitalizationType : long { None, Words, Sentences, AllCharacters }
	[Flags] public enum UIDataDetectorType : ulong { None = 0, PhoneNumber = 1, Link = 2, Address = 4, CalendarEvent = 8, All = ulong.MaxValue }
	public enum UIDatePickerMode : long { Time, Date, DateAndTime, CountDownTimer }
	public enum UIBarStyle : long { Default, Black, BlackOpaque = 1, BlackTranslucent = 2 }
	public enum UIBarButtonItemStyle : long { Plain, Bordered, Done }
	public enum UIBarButtonSystemItem : long
	{
		Done, Cancel, Edit, Save, Add, FlexibleSpace, FixedSpace, Compose, Reply, Action, Organize, Bookmarks, Search, Refresh, Stop,
		Camera, Trash, Play, Pause, Rewind, FastForward, Undo, Redo, PageCurl
	}
	/// <summary>
	/// iOS also has PlainTextInput (2) and LoginAndPasswordInput (3), which this stub lacks.
	/// </summary>
	public enum UIAlertViewStyle : long { Default, SecureTextInput }
	[Flags] public enum UIRectEdge : ulong { None = 0, Top = 1, Left = 2, Bottom = 4, Right = 8, All = 15 }
	/// <summary>
	/// iOS also has Automatic (-2), which is missing here, so that value casts to an unnamed
	/// member.
	/// </summary>
	public enum UIModalPresentationStyle : long { FullScreen, PageSheet, FormSheet, CurrentContext, Custom, OverFullScreen, OverCurrentContext, Popover, None = -1 }
	public enum UIInterfaceOrientation : long { Unknown, Portrait, PortraitUpsideDown, LandscapeRight, LandscapeLeft }
	[Flags] public enum UIInterfaceOrientationMask : ulong { Portrait = 2, LandscapeLeft = 16, LandscapeRight = 8, PortraitUpsideDown = 4, Landscape = 24, All = 30, AllButUpsideDown = 26 }
	public enum UITableViewStyle : long { Plain, Grouped }
	public enum UITableViewCellStyle : long { Default, Value1, Value2, Subtitle }
	public enum UITableViewCellAccessory : long { None, DisclosureIndicator, DetailDisclosureButton, Checkmark, DetailButton }
	public enum UITableViewCellEditingStyle : long { None, Delete, Insert }
	public enum UITableViewRowAnimation : long { Fade, Right, Left, Top, Bottom, None, Middle, Automatic = 100 }
	public enum UITableViewScrollPosition : long { None, Top, Middle, Bottom }
	/// <summary>
	/// The margin flags of iOS (1, 4, 8 and 32) are missing, so only width and height can be named.
	/// </summary>
	[Flags] public enum UIViewAutoresizing : ulong { None = 0, FlexibleWidth = 2, FlexibleHeight = 16, FlexibleDimensions = FlexibleWidth | FlexibleHeight }
	[Flags] public enum UIViewAnimationOptions : ulong { LayoutSubviews = 1, AllowUserInteraction = 2, BeginFromCurrentState = 4, CurveEaseInOut = 0, CurveEaseIn = 1 << 16, CurveEaseOut = 2 << 16, CurveLinear = 3 << 16, TransitionNone = 0, TransitionFlipFromLeft = 1 << 20, TransitionFlipFromRight = 2 << 20, TransitionCrossDissolve = 5 << 20 }
	public enum UILayoutConstraintAxis : long { Horizontal, Vertical }
	public enum UIStackViewAlignment : long { Fill, Leading, Top = Leading, FirstBaseline, Center, Trailing, Bottom = Trailing, LastBaseline }
	public enum UIStackViewDistribution : long { Fill, FillEqually, FillProportionally, EqualSpacing, EqualCentering }
	public enum UIGestureRecognizerState : long { Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = Ended }
	/// <summary>
	/// The remote-control subtypes of iOS, from 100 up, are missing.
	/// </summary>
	public enum UIEventSubtype : long { None = 0, MotionShake = 1 }
	public enum UIImageRenderingMode : long { Automatic, AlwaysOriginal, AlwaysTemplate }
	public enum UIApplicationState : long { Active, Inactive, Background }
	[Flags] public enum UIRemoteNotificationType : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4, NewsstandContentAvailability = 8 }
	[Flags] public enum UIUserNotificationType : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4 }
	public enum UIDeviceBatteryState : long { Unknown, Unplugged, Charging, Full }
	public enum UIBlurEffectStyle : long { ExtraLight, Light, Dark }
}
