using System;
using System.Linq;
using System.Threading;
using Foundation;
using UIKit;
using Mivoza.Runtime.QueueManagement;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.BusinessLayer.Managers.IOS;
using ZalraVan.Core.MT;
using ZalraVan.Server;
using AppSettings = ZalraVan.Settings.IOS.Settings;

namespace ZalraVan.Tests
{
	// The program, started once per test process as the host starts it: settings written for a server stand-in, then
	// UIApplication.Main on a thread of its own, which becomes the main thread. Job tests drive its screens through these helpers.
	static class App
	{
		static readonly object gate = new object();
		static BackEnd server;
		static object[] shownBefore = new object[0];

		// The window's root as the start left it (later tests may move the app on).
		public static UIViewController StartRoot { get; private set; }

		// Starts the program on the first call; returns its server stand-in, with the settings and services pointed back at it
		// (other tests point them at their own).
		public static BackEnd Start()
		{
			lock (gate)
			{
				if (server != null)
					return TestServer.PointAt(server);
				server = TestServer.Start();
				AppSettings.ClearDB = true; // a fresh install: the app wipes both databases as it starts
				AppSettings.Write();
				new Thread(() => UIApplication.Main(new string[0], null, "AppDelegate")) { IsBackground = true, Name = "Main" }.Start();
				// Until the main loop runs, every thread counts as the main thread.
				WaitUntil(() => !NSThread.Current.IsMainThread, 30);
				WaitFor(() => UIApplication.SharedApplication.KeyWindow?.RootViewController != null, 30);
				StartRoot = OnMain(() => UIApplication.SharedApplication.KeyWindow.RootViewController);
				return server;
			}
		}

		public static void OnMain(Action action)
		{
			UIApplication.SharedApplication.InvokeOnMainThread(action);
		}

		public static T OnMain<T>(Func<T> func)
		{
			T result = default(T);
			OnMain(() => { result = func(); });
			return result;
		}

		// Polls the condition (on the main thread) until it holds; fails after the timeout.
		public static void WaitFor(Func<bool> condition, int seconds = 20)
		{
			WaitUntil(() => OnMain(condition), seconds);
		}

		static void WaitUntil(Func<bool> condition, int seconds)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				Assert.True(DateTime.Now < until, "timed out waiting");
				Thread.Sleep(50);
			}
		}

		// The controller on top: through presented controllers, the selected tab, the navigation top and slide menu content.
		public static UIViewController Visible
		{
			get { return OnMain(() => Top(UIApplication.SharedApplication.KeyWindow.RootViewController)); }
		}

		static UIViewController Top(UIViewController vc)
		{
			while (true)
			{
				if (vc.PresentedViewController != null)
					vc = vc.PresentedViewController;
				else if (vc is UITabBarController tab && tab.SelectedViewController != null)
					vc = tab.SelectedViewController;
				else if (vc is UINavigationController nav && nav.TopViewController != null)
					vc = nav.TopViewController;
				else if (vc is SlideMenuController slide)
					vc = slide.GetContentViewController();
				else
					return vc;
			}
		}

		// Waits for the visible controller to be a T.
		public static T Showing<T>(int seconds = 20) where T : UIViewController
		{
			WaitFor(() => Top(UIApplication.SharedApplication.KeyWindow.RootViewController) is T, seconds);
			return (T)Visible;
		}

		// Waits for an alert with this title on screen (shown since the last Fresh).
		public static UIAlertView Alert(string title, int seconds = 20)
		{
			WaitFor(() => UIAlertView.Visible.Any(a => a.Title == title && !shownBefore.Contains(a)), seconds);
			return UIAlertView.Visible.Last(a => a.Title == title && !shownBefore.Contains(a));
		}

		// The state of a fresh install for the next job: a new server stand-in, empty databases and queues, nobody logged on,
		// the log-on screen shown. What earlier tests left on screen is ignored.
		public static BackEnd Fresh()
		{
			Start();
			BackEnd backEnd = null;
			OnMain(() =>
			{
				shownBefore = UIAlertView.Visible.Cast<object>().Concat(UIActionSheet.Visible).ToArray();
				GPSLocationManager.getInstance().StopUpdatingLocations();
				RunStatusManager.ClearDepartTimers();
				backEnd = TestServer.Start();
				new Mivoza.Runtime.DataLayer.DatabaseHelper("Mivoza", true);
				ServerUpdateQueue.RecoverTasks();
				new ZalraVan.DataLayer.DatabaseHelper("ZalraVanMobile", true);
				AuthenticationManager.CreateAdminUser();
				AuthenticationManager.Current = null;
				AppDelegate.WorkFlow = new WorkFlow();
				AppDelegate.LoginNavigationController = new UINavigationController(ViewsFactory.GetLoginViewController());
				AppDelegate.window.RootViewController = AppDelegate.LoginNavigationController;
			});
			Showing<LoginDialogController>();
			return backEnd;
		}

		// The driver logs on through the log-on screen; waits for the tab bar.
		public static void LogOn(string driver = "driver1", string password = "pass1", string vehicle = "VAN-1")
		{
			var login = Showing<LoginDialogController>();
			OnMain(() =>
			{
				Outlet<UITextField>(login, "UsernameTF").TypeText(driver);
				Outlet<UITextField>(login, "PasswordTF").TypeText(password);
				Outlet<UITextField>(login, "VehicleTF").TypeText(vehicle);
				login.NavigationItem.RightBarButtonItem.Tap();
			});
			WaitFor(() => AppDelegate.window.RootViewController is ZalraVanTabBarController, 30);
		}

		// A view the user sees on a screen (an outlet of the controller).
		public static T Outlet<T>(object owner, string name)
		{
			var property = owner.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			return (T)property.GetValue(owner);
		}

		// The user's tap on the alert's button with this title.
		public static void TapAlert(string title, string button)
		{
			var alert = Alert(title);
			var index = Enumerable.Range(0, 20).FirstOrDefault(i => alert.ButtonTitle(i) == button, -1);
			Assert.True(index >= 0, "no button " + button + " on alert " + title);
			OnMain(() => alert.DismissWithClickedButtonIndex(index, true));
		}

		public static void Tap(UIBarButtonItem item)
		{
			OnMain(item.Tap);
		}
	}
}
