// Stand-in for Xamarin.iOS UIKit view controllers: the lifecycle as iOS drives it (View loads the nib or LoadView, then ViewDidLoad;
// showing calls ViewWillAppear/ViewDidAppear, hiding the Disappear pair), navigation, tab and modal presentation.
// Each screen shown prints one line to standard output, e.g. `screen: push LoginDialogController "Title"`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;

namespace UIKit
{
	public class UIViewController : UIResponder
	{
		readonly List<UIViewController> children = new List<UIViewController>();
		UIView view;
		UINavigationItem navigationItem;
		UITabBarItem tabBarItem;
		string title;
		internal bool Appeared;

		public UIViewController() { }
		public UIViewController(IntPtr handle) : base(handle) { }
		/// <summary>
		/// The coder is ignored: nothing is decoded from it, unlike UIKit.
		/// </summary>
		public UIViewController(NSCoder coder) { }
		protected UIViewController(NSObjectFlag t) : base(t) { }
		public UIViewController(string nibName, NSBundle bundle)
		{
			NibName = nibName;
			NibBundle = bundle ?? NSBundle.MainBundle;
		}

		public string NibName { get; }
		public NSBundle NibBundle { get; }

		public virtual UIView View
		{
			get
			{
				if (view == null)
				{
					LoadView();
					if (view == null) throw new InvalidOperationException(GetType().Name + ": LoadView did not set View");
					ViewDidLoad();
				}
				return view;
			}
			set
			{
				view = value;
				if (value != null) value.Owner = this;
			}
		}

		public virtual bool IsViewLoaded => view != null;

		// A nib-made controller reads <NibName>.xib from its bundle; its View is the owner's `view` outlet (or the first top-level view).
		public virtual void LoadView()
		{
			if (NibName == null)
			{
				View = new UIView(UIScreen.MainScreen.Bounds);
				return;
			}
			var top = NibLoader.Load(NibName, NibBundle, this);
			if (view == null) View = top.OfType<UIView>().FirstOrDefault();
		}

		public virtual void ViewDidLoad() { }
		public virtual void ViewWillAppear(bool animated) { }
		public virtual void ViewDidAppear(bool animated) { }
		public virtual void ViewWillDisappear(bool animated) { }
		public virtual void ViewDidDisappear(bool animated) { }
		public virtual void ViewDidUnload() { }
		public virtual void DidReceiveMemoryWarning() { }
		public virtual bool ShouldAutorotateToInterfaceOrientation(UIInterfaceOrientation toInterfaceOrientation) => toInterfaceOrientation == UIInterfaceOrientation.Portrait;
		public virtual UIInterfaceOrientationMask GetSupportedInterfaceOrientations() => UIInterfaceOrientationMask.AllButUpsideDown;

		public virtual string Title
		{
			get => title;
			set
			{
				title = value;
				NavigationItem.Title = value;
				if (tabBarItem != null) tabBarItem.Title = value;
			}
		}

		public virtual UINavigationItem NavigationItem => navigationItem ??= new UINavigationItem(title);
		public virtual UITabBarItem TabBarItem { get => tabBarItem ??= new UITabBarItem { Title = title }; set => tabBarItem = value; }
		public virtual UIRectEdge EdgesForExtendedLayout { get; set; } = UIRectEdge.All;
		public virtual UIModalPresentationStyle ModalPresentationStyle { get; set; }
		public virtual IUIViewControllerTransitioningDelegate TransitioningDelegate { get; set; }

		public UIViewController ParentViewController { get; internal set; }
		public UINavigationController NavigationController => Ancestor<UINavigationController>();
		public UITabBarController TabBarController => Ancestor<UITabBarController>();
		public UIViewController PresentedViewController { get; private set; }
		UIViewController presenting;
		// For a child of a presented controller, the controller presenting its nearest presented ancestor.
		public UIViewController PresentingViewController => presenting ?? ParentViewController?.PresentingViewController;

		T Ancestor<T>() where T : UIViewController
		{
			for (var p = ParentViewController; p != null; p = p.ParentViewController)
				if (p is T t) return t;
			return null;
		}

		public void Add(UIView view) => View.AddSubview(view);

		public virtual void AddChildViewController(UIViewController childController)
		{
			childController.RemoveFromParentViewController();
			children.Add(childController);
			childController.ParentViewController = this;
		}

		public virtual void RemoveFromParentViewController()
		{
			ParentViewController?.children.Remove(this);
			ParentViewController = null;
		}

		internal virtual IEnumerable<UIViewController> VisibleChildren => children;
		internal virtual string ScreenTitle => Title ?? navigationItem?.Title;

		public virtual void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
		{
			if (PresentedViewController != null)
			{
				Console.Error.WriteLine("Warning: Attempt to present " + viewControllerToPresent.GetType().Name + " on " + GetType().Name + " which is already presenting " + PresentedViewController.GetType().Name);
				return;
			}
			// A custom or "over" presentation leaves the presenter on screen: it gets no Disappear/Appear calls.
			if (!(viewControllerToPresent.ModalPresentationStyle is UIModalPresentationStyle.Custom or UIModalPresentationStyle.OverFullScreen or UIModalPresentationStyle.OverCurrentContext))
				Screen.Hide(this, animated);
			PresentedViewController = viewControllerToPresent;
			viewControllerToPresent.presenting = this;
			Screen.Show("present", viewControllerToPresent, animated);
			// The completion runs at once, before this method returns, whereas UIKit calls it
			// after the transition ends; the Async form likewise returns an already completed
			// task.
			completionHandler?.Invoke();
		}

		public virtual Task PresentViewControllerAsync(UIViewController viewControllerToPresent, bool animated)
		{
			PresentViewController(viewControllerToPresent, animated, null);
			return Task.CompletedTask;
		}

		// Called on the presenting controller it dismisses what it presents; called on the presented one, its presenter dismisses it.
		public virtual void DismissViewController(bool animated, Action completionHandler)
		{
			var presenter = PresentedViewController != null ? this : PresentingViewController;
			if (presenter != null)
			{
				var presented = presenter.PresentedViewController;
				var wasShown = Screen.Shown(presented).Any();
				Screen.Hide(presented, animated);
				presented.presenting = null;
				presenter.PresentedViewController = null;
				if (wasShown) Screen.Show("back", presenter, animated);
			}
			// As with presenting, the completion runs at once rather than after a transition.
			completionHandler?.Invoke();
		}

		public virtual Task DismissViewControllerAsync(bool animated)
		{
			DismissViewController(animated, null);
			return Task.CompletedTask;
		}

		public virtual void DismissModalViewController(bool animated) => DismissViewController(animated, null);
	}

	public interface IUIViewControllerTransitioningDelegate { }

	public class UINavigationController : UIViewController
	{
		readonly List<UIViewController> stack = new List<UIViewController>();

		public UINavigationController() { }
		public UINavigationController(IntPtr handle) : base(handle) { }
		public UINavigationController(UIViewController rootViewController) { Attach(rootViewController); }

		void Attach(UIViewController vc)
		{
			if (stack.Contains(vc)) throw new InvalidOperationException("Pushing the same view controller instance more than once is not supported (" + vc.GetType().Name + ")");
			vc.RemoveFromParentViewController();
			stack.Add(vc);
			vc.ParentViewController = this;
		}

		internal override IEnumerable<UIViewController> VisibleChildren => stack.Count > 0 ? new[] { stack[stack.Count - 1] } : new UIViewController[0];

		public virtual UIViewController[] ViewControllers { get => stack.ToArray(); set => SetViewControllers(value, false); }
		public virtual UIViewController TopViewController => stack.LastOrDefault();

		void SetViewControllers(UIViewController[] controllers, bool animated)
		{
			var shown = Appeared;
			if (TopViewController != null) Screen.Hide(TopViewController, animated);
			foreach (var vc in stack) vc.ParentViewController = null;
			stack.Clear();
			foreach (var vc in controllers) Attach(vc);
			if (shown && TopViewController != null) Screen.Show("push", TopViewController, animated);
		}

		public virtual void PushViewController(UIViewController viewController, bool animated)
		{
			var top = TopViewController;
			Attach(viewController);
			if (Appeared)
			{
				// The old top controller's ViewWillDisappear and ViewDidDisappear both run before
				// the new one's ViewWillAppear, whereas UIKit interleaves them as will-disappear,
				// will-appear, did-disappear, did-appear.
				if (top != null) Screen.Hide(top, animated);
				Screen.Show("push", viewController, animated);
			}
		}

		public virtual UIViewController PopViewController(bool animated)
		{
			if (stack.Count <= 1) return null;
			return PopToViewController(stack[stack.Count - 2], animated).FirstOrDefault();
		}

		public virtual UIViewController[] PopToRootViewController(bool animated) => stack.Count == 0 ? null : PopToViewController(stack[0], animated);

		public virtual UIViewController[] PopToViewController(UIViewController viewController, bool animated)
		{
			var at = stack.IndexOf(viewController);
			if (at < 0 || at == stack.Count - 1) return new UIViewController[0];
			var popped = stack.Skip(at + 1).ToArray();
			var shown = Appeared;
			Screen.Hide(popped[popped.Length - 1], animated);
			stack.RemoveRange(at + 1, popped.Length);
			foreach (var vc in popped) vc.ParentViewController = null;
			if (shown) Screen.Show("back", viewController, animated);
			return popped;
		}
	}

	public delegate bool UITabBarSelection(UITabBarController tabBarController, UIViewController viewController);

	public class UITabBarController : UIViewController
	{
		UIViewController[] controllers = new UIViewController[0];
		UIViewController selected;

		public UITabBarController() { }
		public UITabBarController(IntPtr handle) : base(handle) { }

		internal override IEnumerable<UIViewController> VisibleChildren => selected != null ? new[] { selected } : new UIViewController[0];

		public UITabBarSelection ShouldSelectViewController { get; set; }

		public virtual UIViewController[] ViewControllers { get => controllers; set => SetViewControllers(value, false); }

		void SetViewControllers(UIViewController[] viewControllers, bool animated)
		{
			var shown = Appeared;
			if (selected != null) Screen.Hide(selected, animated);
			foreach (var vc in controllers) vc.ParentViewController = null;
			controllers = viewControllers ?? new UIViewController[0];
			foreach (var vc in controllers)
			{
				vc.RemoveFromParentViewController();
				vc.ParentViewController = this;
			}
			selected = controllers.FirstOrDefault();
			if (shown && selected != null) Screen.Show("tab", selected, animated);
		}

		public virtual UIViewController SelectedViewController
		{
			get => selected;
			set
			{
				if (value == selected || !controllers.Contains(value)) return;
				var shown = Appeared;
				if (selected != null) Screen.Hide(selected, false);
				selected = value;
				if (shown) Screen.Show("tab", selected, false);
			}
		}

		// Stand-in only: the user's tap on tab `index`; ShouldSelectViewController is asked first, as iOS does for taps.
		public void TapTab(nint index)
		{
			var vc = controllers[index];
			if (ShouldSelectViewController == null || ShouldSelectViewController(this, vc))
				SelectedViewController = vc;
		}
	}

	public class UITableViewController : UIViewController
	{
		readonly UITableViewStyle style;

		public UITableViewController() { }
		public UITableViewController(UITableViewStyle withStyle) { style = withStyle; }
		public UITableViewController(IntPtr handle) : base(handle) { }
		public UITableViewController(string nibName, NSBundle bundle) : base(nibName, bundle) { }

		public UITableView TableView { get => View as UITableView; set => View = value; }

		public override void LoadView()
		{
			if (NibName != null) base.LoadView();
			else View = new UITableView(UIScreen.MainScreen.Bounds, style);
		}
	}

	// Appearance bookkeeping and the one line per screen shown.
	internal static class Screen
	{
		internal static IEnumerable<UIViewController> Shown(UIViewController vc)
		{
			if (vc == null) yield break;
			if (vc.Appeared) yield return vc;
			foreach (var c in vc.VisibleChildren.SelectMany(Shown)) yield return c;
			foreach (var p in Shown(vc.PresentedViewController)) yield return p;
		}

		static void Collect(UIViewController vc, List<UIViewController> list)
		{
			if (vc.Appeared) return;
			vc.Appeared = true;
			list.Add(vc);
			var view = vc.View;
			if (!vc.Appeared) return; // replaced while its view loaded (e.g. a new window root set in ViewDidLoad)
			// ViewWillAppear always gets false here, even for an animated show, while
			// ViewDidAppear later gets the real flag; UIKit passes the same flag to both.
			vc.ViewWillAppear(false);
			foreach (var t in new[] { view }.Concat(view.Descendants()).OfType<UITableView>())
				t.LoadIfNeeded();
			foreach (var c in vc.VisibleChildren.ToArray()) Collect(c, list);
		}

		internal static void Show(string how, UIViewController vc, bool animated)
		{
			var list = new List<UIViewController>();
			Collect(vc, list);
			if (!vc.Appeared) return;
			var chain = new List<UIViewController> { vc };
			for (var leaf = vc.VisibleChildren.LastOrDefault(); leaf != null; leaf = leaf.VisibleChildren.LastOrDefault())
				chain.Add(leaf);
			Console.WriteLine("screen: " + how + " " + string.Join(" > ", chain.Select(c => c.GetType().Name)) + " \"" + Line(chain.Last().ScreenTitle) + "\"");
			foreach (var c in list) c.ViewDidAppear(animated);
		}

		internal static void Hide(UIViewController vc, bool animated)
		{
			var list = Shown(vc).ToList();
			foreach (var c in list) c.ViewWillDisappear(animated);
			foreach (var c in list)
			{
				c.Appeared = false;
				c.ViewDidDisappear(animated);
			}
		}

		internal static string Line(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");
	}
}
