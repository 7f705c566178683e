// Stand-in for Xamarin.iOS UIKit views: UIResponder, UIView and plain views (scroll, image, stack, web), gestures, layout anchors as inert objects.
// No geometry or layout is computed; frames are stored as given and animations run their actions at once.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIResponder : NSObject
	{
		static UIResponder first;

		public UIResponder() { }
		public UIResponder(IntPtr handle) : base(handle) { }
		protected UIResponder(NSObjectFlag t) : base(t) { }

		public virtual bool CanBecomeFirstResponder => false;
		public virtual bool IsFirstResponder => first == this;
		internal static UIResponder FirstResponder => first;

		/// <summary>
		/// Unlike UIKit, which refuses a view that is not in a window, this stub accepts any
		/// responder whose CanBecomeFirstResponder is true, in a window or not.
		/// </summary>
		public virtual bool BecomeFirstResponder()
		{
			if (!CanBecomeFirstResponder) return false;
			if (first != null && first != this && !first.ResignFirstResponder()) return false;
			first = this;
			return true;
		}

		public virtual bool ResignFirstResponder()
		{
			if (first == this) first = null;
			return true;
		}

		public virtual void TouchesBegan(NSSet touches, UIEvent evt) { }
		public virtual void TouchesEnded(NSSet touches, UIEvent evt) { }
		public virtual void MotionEnded(UIEventSubtype motion, UIEvent evt) { }
	}

	public class UIView : UIResponder
	{
		readonly List<UIView> subviews = new List<UIView>();
		List<UIGestureRecognizer> gestures;
		CALayer layer;

		public UIView() { }
		public UIView(CGRect frame) { Frame = frame; }
		public UIView(IntPtr handle) : base(handle) { }

		public virtual CGRect Frame { get; set; }
		/// <summary>
		/// The Bounds origin here is always zero, and setting Bounds keeps the frame's origin,
		/// whereas UIKit keeps the center fixed and lets a scroll view's bounds origin follow its
		/// content offset.
		/// </summary>
		public virtual CGRect Bounds { get => new CGRect(0, 0, Frame.Width, Frame.Height); set => Frame = new CGRect(Frame.Location, value.Size); }
		public virtual CGPoint Center
		{
			get => new CGPoint(Frame.X + Frame.Width / 2, Frame.Y + Frame.Height / 2);
			set => Frame = new CGRect(value.X - Frame.Width / 2, value.Y - Frame.Height / 2, Frame.Width, Frame.Height);
		}
		public virtual bool Hidden { get; set; }
		public virtual nfloat Alpha { get; set; } = 1;
		public virtual UIColor BackgroundColor { get; set; }
		public virtual UIColor TintColor { get; set; }
		public virtual bool Opaque { get; set; } = true;
		public virtual bool UserInteractionEnabled { get; set; } = true;
		public virtual nint Tag { get; set; }
		public virtual CGAffineTransform Transform { get; set; } = CGAffineTransform.MakeIdentity();
		public virtual UIEdgeInsets LayoutMargins { get; set; }
		public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
		public virtual UIViewAutoresizing AutoresizingMask { get; set; }
		public virtual CALayer Layer => layer ??= new CALayer();

		public UIView Superview { get; private set; }
		internal UIViewController Owner;

		// The window the view is in: its topmost superview when that is a window, or the key window while the
		// controller whose view is topmost is shown (shown controllers' views are not put under the window here).
		public virtual UIWindow Window
		{
			get
			{
				var top = this;
				while (top.Superview != null) top = top.Superview;
				if (top is UIWindow window) return window;
				return top.Owner != null && top.Owner.Appeared ? UIApplication.SharedApplication.KeyWindow : null;
			}
		}
		public virtual UIView[] Subviews => subviews.ToArray();

		public virtual void AddSubview(UIView view)
		{
			if (view == null) return;
			view.RemoveFromSuperview();
			subviews.Add(view);
			view.Superview = this;
		}

		public void Add(UIView view) => AddSubview(view);

		public virtual void InsertSubview(UIView view, nint atIndex)
		{
			view.RemoveFromSuperview();
			subviews.Insert(Math.Min(Math.Max(0, atIndex), subviews.Count), view);
			view.Superview = this;
		}

		public virtual void RemoveFromSuperview()
		{
			Superview?.subviews.Remove(this);
			Superview = null;
		}

		internal IEnumerable<UIView> Descendants() => subviews.SelectMany(v => new[] { v }.Concat(v.Descendants()));

		public virtual UIGestureRecognizer[] GestureRecognizers
		{
			get => gestures?.ToArray();
			set => gestures = value?.ToList();
		}

		public virtual void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
		{
			(gestures ??= new List<UIGestureRecognizer>()).Add(gestureRecognizer);
			gestureRecognizer.View = this;
		}

		/// <summary>
		/// The force argument is ignored: the first responder, when it is inside this view, is
		/// always asked to resign.
		/// </summary>
		public virtual bool EndEditing(bool force)
		{
			var first = FirstResponder as UIView;
			for (var v = first; v != null; v = v.Superview)
				if (v == this) return first.ResignFirstResponder();
			return true;
		}

		public virtual void LayoutSubviews() { }
		public virtual void SetNeedsLayout() { }
		public virtual void LayoutIfNeeded() { }
		public virtual void SetNeedsDisplay() { }
		public virtual void SizeToFit() { }
		/// <summary>
		/// Unlike UIKit, no Auto Layout pass runs: the current frame size comes back whatever size
		/// is asked for.
		/// </summary>
		public virtual CGSize SystemLayoutSizeFittingSize(CGSize size) => Frame.Size;
		/// <summary>
		/// The rect comes back unchanged, unlike UIKit, which converts it between the two views'
		/// coordinate spaces.
		/// </summary>
		public virtual CGRect ConvertRectToView(CGRect rect, UIView view) => rect;

		public static readonly CGSize UILayoutFittingCompressedSize = CGSize.Empty;

		public NSLayoutYAxisAnchor TopAnchor => new NSLayoutYAxisAnchor();
		public NSLayoutYAxisAnchor BottomAnchor => new NSLayoutYAxisAnchor();
		public NSLayoutXAxisAnchor LeadingAnchor => new NSLayoutXAxisAnchor();
		public NSLayoutXAxisAnchor TrailingAnchor => new NSLayoutXAxisAnchor();

		public static void Animate(double duration, Action animation) => Animate(duration, animation, null);

		public static void Animate(double duration, Action animation, Action completion)
		{
			animation?.Invoke();
			completion?.Invoke();
		}

		public static void Animate(double duration, double delay, UIViewAnimationOptions options, Action animation, Action completion) => Animate(duration, animation, completion);

		public static void Transition(UIView withView, double duration, UIViewAnimationOptions options, Action animation, Action completion) => Animate(duration, animation, completion);
	}

	public class UIScrollView : UIView
	{
		public UIScrollView() { }
		public UIScrollView(CGRect frame) : base(frame) { }
		public UIScrollView(IntPtr handle) : base(handle) { }

		public virtual UIEdgeInsets ContentInset { get; set; }
		public virtual UIEdgeInsets ScrollIndicatorInsets { get; set; }
		public virtual CGPoint ContentOffset { get; set; }
		public virtual CGSize ContentSize { get; set; }
		public virtual bool ScrollEnabled { get; set; } = true;
		public virtual void SetContentOffset(CGPoint contentOffset, bool animated) => ContentOffset = contentOffset;
	}

	public class UIImageView : UIView
	{
		public UIImageView() { }
		public UIImageView(CGRect frame) : base(frame) { }
		public UIImageView(UIImage image) { Image = image; }
		public UIImageView(IntPtr handle) : base(handle) { }

		public virtual UIImage Image { get; set; }
	}

	public class UIStackView : UIView
	{
		public UIStackView() { }

		public virtual UILayoutConstraintAxis Axis { get; set; }
		public virtual UIStackViewAlignment Alignment { get; set; }
		public virtual UIStackViewDistribution Distribution { get; set; }
		public virtual bool LayoutMarginsRelativeArrangement { get; set; }

		public virtual void AddArrangedSubview(UIView view) => AddSubview(view);
	}

	public class UIWebView : UIView
	{
		public UIWebView() { }
		public UIWebView(CGRect frame) : base(frame) { }
		public UIWebView(IntPtr handle) : base(handle) { }

		public NSUrlRequest Request { get; private set; }
		/// <summary>
		/// Nothing is fetched or rendered; the request is only stored for Request to return.
		/// </summary>
		public virtual void LoadRequest(NSUrlRequest r) => Request = r;
	}

	public struct UIEdgeInsets
	{
		public nfloat Top, Left, Bottom, Right;
		public UIEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right) { Top = top; Left = left; Bottom = bottom; Right = right; }
	}

	public class UIColor : NSObject
	{
		public UIColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { R = red; G = green; B = blue; A = alpha; }

		internal nfloat R, G, B, A;

		public static UIColor Black => new UIColor(0, 0, 0, 1);
		public static UIColor Blue => new UIColor(0, 0, 1, 1);
		public static UIColor Clear => new UIColor(0, 0, 0, 0);
		public static UIColor DarkGray => new UIColor(1f / 3, 1f / 3, 1f / 3, 1);
		public static UIColor Green => new UIColor(0, 1, 0, 1);
		public static UIColor LightGray => new UIColor(2f / 3, 2f / 3, 2f / 3, 1);
		public static UIColor Orange => new UIColor(1, 0.5f, 0, 1);
		public static UIColor Red => new UIColor(1, 0, 0, 1);
		public static UIColor White => new UIColor(1, 1, 1, 1);
		public static UIColor Yellow => new UIColor(1, 1, 0, 1);

		public static UIColor FromRGB(int red, int green, int blue) => FromRGBA(red, green, blue, 255);
		public static UIColor FromRGB(nfloat red, nfloat green, nfloat blue) => new UIColor(red, green, blue, 1);
		public static UIColor FromRGBA(int red, int green, int blue, int alpha) => new UIColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);

		public UIColor ColorWithAlpha(nfloat alpha) => new UIColor(R, G, B, alpha);
		/// <summary>
		/// Each call gives a new CGColor that carries none of this color's components, unlike
		/// UIKit.
		/// </summary>
		public CGColor CGColor => new CGColor();
		public override string Description => "UIExtendedSRGBColorSpace " + R + " " + G + " " + B + " " + A;
	}

	public class UIFont : NSObject
	{
		UIFont(string name, nfloat size) { Name = name; PointSize = size; }

		public string Name { get; }
		public nfloat PointSize { get; }

		public static UIFont FromName(string name, nfloat size) => new UIFont(name, size);
		public static UIFont BoldSystemFontOfSize(nfloat size) => new UIFont(".SFUIText-Semibold", size);
	}

	// UIEvent and UITouch are made by a test (stand-in only constructors) to drive touch overrides.
	public class UIEvent : NSObject
	{
		readonly UITouch[] touches;
		public UIEvent(params UITouch[] touches) { this.touches = touches; }
		public NSSet TouchesForView(UIView view) => new NSSet(touches.Where(t => t.View == view).ToArray());
	}

	public class UITouch : NSObject
	{
		public UITouch(UIView view, nint tapCount) { View = view; TapCount = tapCount; }
		public UIView View { get; }
		public nint TapCount { get; }
	}

	public class UIGestureRecognizer : NSObject
	{
		readonly Action action;
		CGPoint location;

		public UIGestureRecognizer() { }
		public UIGestureRecognizer(Action action) { this.action = action; }
		protected Action<UIGestureRecognizer> TypedAction;

		public UIView View { get; internal set; }
		public virtual UIGestureRecognizerState State { get; set; }
		public virtual bool Enabled { get; set; } = true;
		/// <summary>
		/// The view argument is ignored, unlike UIKit, which converts the location into that view's
		/// coordinates.
		/// </summary>
		public virtual CGPoint LocationInView(UIView view) => location;

		// Stand-in only: the user's gesture reaching `state` at `location` (in the coordinates the app asks for).
		public void Fire(UIGestureRecognizerState state, CGPoint location)
		{
			State = state;
			this.location = location;
			if (!Enabled) return;
			action?.Invoke();
			TypedAction?.Invoke(this);
		}
	}

	public class UILongPressGestureRecognizer : UIGestureRecognizer
	{
		public UILongPressGestureRecognizer() { }
		public UILongPressGestureRecognizer(Action action) : base(action) { }
		public UILongPressGestureRecognizer(Action<UILongPressGestureRecognizer> action) { TypedAction = g => action((UILongPressGestureRecognizer)g); }
	}

	public class NSLayoutConstraint : NSObject
	{
		public bool Active { get; set; }
		public static void ActivateConstraints(NSLayoutConstraint[] constraints)
		{
			// Only the Active flag is set; no layout follows from it.
			foreach (var c in constraints) c.Active = true;
		}
	}

	public class NSLayoutAnchor<AnchorType> : NSObject where AnchorType : NSObject
	{
		public NSLayoutConstraint ConstraintEqualTo(NSLayoutAnchor<AnchorType> anchor) => new NSLayoutConstraint();
	}

	public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor> { }
	public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor> { }

	// No keyboard ever shows: its notifications are posted only by a test, with the frame as "{{x, y}, {w, h}}" and the duration as a number in UserInfo.
	public static class UIKeyboard
	{
		public static readonly NSString WillShowNotification = new NSString("UIKeyboardWillShowNotification");
		public static readonly NSString WillHideNotification = new NSString("UIKeyboardWillHideNotification");

		public static CGRect BoundsFromNotification(NSNotification n)
		{
			var s = n?.UserInfo?["UIKeyboardFrameEndUserInfoKey"]?.ToString();
			var parts = (s ?? "").Split(new[] { '{', '}', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			return parts.Length == 4 ? new CGRect(0, 0, parts[2], parts[3]) : CGRect.Empty;
		}

		public static double AnimationDurationFromNotification(NSNotification n) =>
			n?.UserInfo?["UIKeyboardAnimationDurationUserInfoKey"] is NSNumber d ? d.DoubleValue : 0.25;
	}
}
