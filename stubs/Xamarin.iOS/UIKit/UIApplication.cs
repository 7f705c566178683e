// Stand-in for Xamarin.iOS UIKit application, window, screen and device: UIApplication.Main creates the delegate registered under the given name,
// calls FinishedLaunching and runs the main loop on the calling thread. Push tokens, notifications and battery changes come only from a test's or run's call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public interface IUIApplicationDelegate { }

	public class UIApplicationDelegate : UIResponder, IUIApplicationDelegate
	{
		public UIApplicationDelegate() { }
		public UIApplicationDelegate(IntPtr handle) : base(handle) { }

		public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;
		public virtual void DidEnterBackground(UIApplication application) { }
		public virtual void WillEnterForeground(UIApplication application) { }
		public virtual void WillTerminate(UIApplication application) { }
		public virtual void ReceiveMemoryWarning(UIApplication application) { }
		public virtual void DidRegisterUserNotificationSettings(UIApplication application, UIUserNotificationSettings notificationSettings) { }
		public virtual void RegisteredForRemoteNotifications(UIApplication application, NSData deviceToken) { }
		public virtual void FailedToRegisterForRemoteNotifications(UIApplication application, NSError error) { }
		public virtual void ReceivedRemoteNotification(UIApplication application, NSDictionary userInfo) { }
		public virtual void ReceivedLocalNotification(UIApplication application, UILocalNotification notification) { }
		public virtual UIInterfaceOrientationMask GetSupportedInterfaceOrientations(UIApplication application, UIWindow forWindow) => UIInterfaceOrientationMask.AllButUpsideDown;
	}

	public class UIApplication : UIResponder
	{
		static UIApplication shared;
		readonly List<UILocalNotification> scheduled = new List<UILocalNotification>();

		public static UIApplication SharedApplication => shared ??= new UIApplication();

		public IUIApplicationDelegate Delegate { get; set; }
		public UIWindow KeyWindow { get; internal set; }
		// Settable by a test or run (stand-in only), as when the app goes to the background.
		public UIApplicationState ApplicationState { get; set; } = UIApplicationState.Active;
		public nint ApplicationIconBadgeNumber { get; set; }
		public bool IdleTimerDisabled { get; set; }
		public bool NetworkActivityIndicatorVisible { get; set; }

		// Stand-in only: the URLs the app asked iOS to open, oldest first.
		public List<NSUrl> OpenedUrls { get; } = new List<NSUrl>();

		public static void Main(string[] args, string principalClassName, string delegateClassName)
		{
			// The app's sandbox: its Documents folder is the Personal folder the databases and logs go to.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "Documents"));
			var app = shared = new UIApplication();
			var type = NibLoader.FindType(delegateClassName) ?? throw new InvalidOperationException("no class registered as " + delegateClassName);
			var del = (UIApplicationDelegate)Create(type);
			app.Delegate = del;
			// Stopped with Ctrl+C, the app is told it terminates, as iOS tells it before ending its process.
			Console.CancelKeyPress += (sender, e) => app.InvokeOnMainThread(() => del.WillTerminate(app));
			MainLoop.Run(() => del.FinishedLaunching(app, null));
		}

		// Objects made by iOS come through a public ctor(), else through ctor(IntPtr) with a new handle (or ctor(nint), nint being int here);
		// objects read from a nib prefer ctor(IntPtr).
		internal static object Create(Type type, bool viaHandle = false)
		{
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var handleCtor = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
			var defaultCtor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
			if (viaHandle && handleCtor != null) return handleCtor.Invoke(new object[] { IntPtr.Zero });
			if (defaultCtor != null && (defaultCtor.IsPublic || handleCtor == null)) return defaultCtor.Invoke(null);
			if (handleCtor != null) return handleCtor.Invoke(new object[] { IntPtr.Zero });
			var intCtor = type.GetConstructor(flags, null, new[] { typeof(int) }, null) ?? throw new MissingMethodException(type.Name + " has no constructor iOS can call");
			return intCtor.Invoke(new object[] { 0 });
		}

		/// <summary>
		/// Always true in this stub; iOS gives false when no app can open the URL.
		/// </summary>
		public bool OpenUrl(NSUrl url)
		{
			lock (OpenedUrls) OpenedUrls.Add(url);
			Console.WriteLine("screen: open \"" + url.AbsoluteString + "\"");
			return true;
		}

		// Set once the app has asked APNs for a token; the token comes from a test's or run's RegisteredForRemoteNotifications.
		public bool IsRegisteredForRemoteNotifications { get; private set; }
		public void RegisterForRemoteNotifications() => IsRegisteredForRemoteNotifications = true;
		public void RegisterForRemoteNotificationTypes(UIRemoteNotificationType types) => IsRegisteredForRemoteNotifications = true;

		// iOS answers on the main loop with the settings asked for.
		public void RegisterUserNotificationSettings(UIUserNotificationSettings notificationSettings) =>
			MainLoop.Post(() => (Delegate as UIApplicationDelegate)?.DidRegisterUserNotificationSettings(this, notificationSettings));

		public void ScheduleLocalNotification(UILocalNotification notification)
		{
			lock (scheduled) scheduled.Add(notification);
		}

		public void CancelLocalNotification(UILocalNotification notification)
		{
			lock (scheduled) scheduled.Remove(notification);
		}

		public void CancelAllLocalNotifications()
		{
			lock (scheduled) scheduled.Clear();
		}

		public UILocalNotification[] ScheduledLocalNotifications
		{
			get { lock (scheduled) return scheduled.ToArray(); }
		}
	}

	public class UIWindow : UIView
	{
		UIViewController root;
		bool visible;

		public UIWindow() { }
		public UIWindow(CGRect frame) : base(frame) { }
		public UIWindow(IntPtr handle) : base(handle) { }

		public virtual UIViewController RootViewController
		{
			get => root;
			set
			{
				if (value == root) return;
				if (root != null)
				{
					Screen.Hide(root, false);
					if (root.IsViewLoaded) root.View.RemoveFromSuperview();
				}
				root = value;
				if (visible && root != null) ShowRoot();
			}
		}

		void ShowRoot()
		{
			AddSubview(root.View);
			Screen.Show("root", root, false);
		}

		public virtual void MakeKeyAndVisible()
		{
			UIApplication.SharedApplication.KeyWindow = this;
			if (visible) return;
			visible = true;
			Hidden = false;
			if (root != null) ShowRoot();
		}
	}

	public class UIScreen : NSObject
	{
		public static UIScreen MainScreen { get; } = new UIScreen();
		/// <summary>
		/// Always 375 by 667 points in this stub; on iOS this is the device's own screen size.
		/// </summary>
		public CGRect Bounds => new CGRect(0, 0, 375, 667);
	}

	public class UIDevice : NSObject
	{
		public static readonly NSString BatteryLevelDidChangeNotification = new NSString("UIDeviceBatteryLevelDidChangeNotification");
		public static readonly NSString BatteryStateDidChangeNotification = new NSString("UIDeviceBatteryStateDidChangeNotification");

		float level = 1.0f;
		UIDeviceBatteryState state = UIDeviceBatteryState.Full;

		public static UIDevice CurrentDevice { get; } = new UIDevice();

		/// <summary>
		/// Fixed here, so CheckSystemVersion is true only up to 12.0; iOS reports the device's
		/// version.
		/// </summary>
		public string SystemVersion => "12.0";

		public bool CheckSystemVersion(int major, int minor) => new Version(SystemVersion) >= new Version(major, minor);

		public bool BatteryMonitoringEnabled { get; set; }
		public float BatteryLevel => BatteryMonitoringEnabled ? level : -1;
		public UIDeviceBatteryState BatteryState => BatteryMonitoringEnabled ? state : UIDeviceBatteryState.Unknown;

		// Stand-in only: the battery changes; with monitoring on, the change notifications are posted on the main loop.
		public void SetBattery(float level, UIDeviceBatteryState state)
		{
			var levelChanged = level != this.level;
			var stateChanged = state != this.state;
			this.level = level;
			this.state = state;
			if (!BatteryMonitoringEnabled) return;
			MainLoop.Send(() =>
			{
				if (levelChanged) NSNotificationCenter.DefaultCenter.PostNotificationName(BatteryLevelDidChangeNotification, this);
				if (stateChanged) NSNotificationCenter.DefaultCenter.PostNotificationName(BatteryStateDidChangeNotification, this);
			});
		}
	}

	public class UILocalNotification : NSObject
	{
		public string AlertBody { get; set; }
		public NSDate FireDate { get; set; }
		public NSTimeZone TimeZone { get; set; }
		public NSCalendarUnit RepeatInterval { get; set; }
	}

	public class UIUserNotificationSettings : NSObject
	{
		/// <summary>
		/// Types and categories are dropped in this stub; on iOS the settings hold them.
		/// </summary>
		public static UIUserNotificationSettings GetSettingsForTypes(UIUserNotificationType types, NSSet categories) => new UIUserNotificationSettings();
	}

	public class UIPasteboard : NSObject
	{
		readonly Dictionary<string, NSObject> items = new Dictionary<string, NSObject>();

		public static UIPasteboard General { get; } = new UIPasteboard();
		public bool Persistent { get; set; }
		public void SetValue(NSObject value, string pasteboardType) => items[pasteboardType] = value;
	}
}
