using System;
using System.Linq;
using System.Threading;
using Foundation;
using UIKit;
using Xunit;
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

		// Waits for an alert with this title on screen.
		public static UIAlertView Alert(string title, int seconds = 20)
		{
			WaitFor(() => UIAlertView.Visible.Any(a => a.Title == title), seconds);
			return UIAlertView.Visible.Last(a => a.Title == title);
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
