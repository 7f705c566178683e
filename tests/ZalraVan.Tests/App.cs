using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Foundation;
using UIKit;
using Microsoft.Data.Sqlite;
using Xunit;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.BusinessLayer.Managers.IOS;
using ZalraVan.Core.MT;
using ZalraVan.Server;
using au.com.pelreza.mobile.runsheetmanagement;
using AppSettings = ZalraVan.Settings.IOS.Settings;

namespace ZalraVan.Tests
{
	// The program, started once per test process as the host starts it: settings written for a server stand-in, then
	// UIApplication.Main on a thread of its own, which becomes the main thread. Job tests drive its screens through these helpers.
	static class App
	{
		// How long a helper waits for the app or the server stand-in before the test fails: only a failing test waits it out, so it
		// is generous enough for a busy machine.
		public const int Limit = 180;

		/// <summary>
		/// Serializes Start, so concurrent first calls cannot start UIApplication.Main twice.
		/// </summary>
		static readonly object gate = new object();
		static BackEnd server;
		/// <summary>
		/// Alerts and action sheets that were on screen at the last Fresh. The helpers skip them,
		/// so an alert an earlier test left up is not taken for this test's.
		/// </summary>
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
				// Written before Main, so the app reads them as it starts.
				AppSettings.Write();
				// A background thread does not keep the test process alive once the tests end.
				new Thread(() => UIApplication.Main(new string[0], null, "AppDelegate")) { IsBackground = true, Name = "Main" }.Start();
				// Until the main loop runs, every thread counts as the main thread.
				WaitUntil(() => !NSThread.Current.IsMainThread, Limit);
				WaitFor(() => UIApplication.SharedApplication.KeyWindow?.RootViewController != null, Limit);
				// Read on the main thread, as all UIKit state is here.
				StartRoot = OnMain(() => UIApplication.SharedApplication.KeyWindow.RootViewController);
				// The start's background work (queue recovery, then the first ping) is done before a test goes on.
				WaitUntil(() => { lock (server.Gate) return server.Pings.Count > 0; }, Limit);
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
			// InvokeOnMainThread waits for the action to finish, so result is set before it is
			// returned.
			OnMain(() => { result = func(); });
			return result;
		}

		// Polls the condition (on the main thread) until it holds; fails after the timeout.
		public static void WaitFor(Func<bool> condition, int seconds = Limit)
		{
			// Only the condition runs on the main thread. The sleeps between polls stay on the
			// test thread, so the main loop keeps running.
			WaitUntil(() => OnMain(condition), seconds);
		}

		static void WaitUntil(Func<bool> condition, int seconds)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			// The condition is checked at least once, even with zero seconds. A false result then
			// fails at once.
			while (!condition())
			{
				// Fails with Xunit.Sdk.TrueException, which Showing catches to say what is on
				// screen instead.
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
				// Presented controllers come first, since they cover everything below them.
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
		public static T Showing<T>(int seconds = Limit) where T : UIViewController
		{
			// Calls Top directly, because WaitFor already runs the condition on the main thread.
			try { WaitFor(() => Top(UIApplication.SharedApplication.KeyWindow.RootViewController) is T, seconds); }
			catch (Xunit.Sdk.TrueException)
			{
				throw new Xunit.Sdk.XunitException("waited for " + typeof(T).Name + ", showing " + Visible.GetType().Name + " under alerts: "
					+ string.Join(", ", OnMain(() => UIAlertView.Visible.Where(a => !shownBefore.Contains(a)).Select(a => a.Title).ToArray())));
			}
			return (T)Visible;
		}

		// Waits for an alert with this title on screen (shown since the last Fresh).
		public static UIAlertView Alert(string title, int seconds = Limit)
		{
			WaitFor(() => UIAlertView.Visible.Any(a => a.Title == title && !shownBefore.Contains(a)), seconds);
			// The newest alert with the title, when more than one matches.
			return UIAlertView.Visible.Last(a => a.Title == title && !shownBefore.Contains(a));
		}

		// The state of a fresh install for the next job: a new server stand-in, empty databases and queues, nobody logged on,
		// the log-on screen shown. What earlier tests left on screen is ignored.
		public static BackEnd Fresh()
		{
			// What the last test left on its way to its server (departures waiting DepartUpdateDelay are sent now) gets there before
			// the next server is up: sent later, it would change the next test's run, or write the last run's state into the new
			// database. An image may wait for a docket the run never sends again: it is dropped with the queue.
			RunStatusManager.InvokeDepartUpdatesNow();
			WaitUntil(() =>
			{
				// The queues are woken on every poll, so what is queued is tried now and not at a
				// later interval.
				ServerUpdateQueue.WakeUpQueues(false);
				return ServerUpdateQueue.GetTotalQueueCount() == ServerUpdateQueue.GetQueueCount("-images", true);
			}, Limit);
			// Makes sure the program runs before its state is reset.
			Start();
			BackEnd backEnd = null;
			OnMain(() =>
			{
				// Taken on the main thread before anything new appears. Everything shown later
				// counts as this test's.
				shownBefore = UIAlertView.Visible.Cast<object>().Concat(UIActionSheet.Visible).ToArray();
				GPSLocationManager.getInstance().StopUpdatingLocations();
				// Unload screens earlier tests left stay subscribed to the static drop zone event; a new process has none.
				typeof(ZalraVan.Notifications.NotificationManager).GetField("DropZonesReceivedHandler", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
				backEnd = TestServer.Start();
				new ZalraVan.DataLayer.DatabaseHelper("ZalraVanMobile", true);
				AuthenticationManager.CreateAdminUser();
				// The admin user exists, but nobody is logged on, as after a first start.
				AuthenticationManager.Current = null;
				AppDelegate.WorkFlow = new WorkFlow();
				AppDelegate.LoginNavigationController = new UINavigationController(ViewsFactory.GetLoginViewController());
				AppDelegate.window.RootViewController = AppDelegate.LoginNavigationController;
			});
			// The reset counts as done only once the log-on screen is on top.
			Showing<LoginDialogController>();
			return backEnd;
		}

		// The driver logs on through the log-on screen; waits for the tab bar.
		public static void LogOn(string driver = "driver1", string password = "pass1", string vehicle = "VAN-1")
		{
			EnterLogOn(driver, password, vehicle);
			// The tab bar as the window's root means the log-on went through.
			WaitFor(() => AppDelegate.window.RootViewController is ZalraVanTabBarController, Limit);
		}

		// The driver types name, password and vehicle into the log-on screen and taps Log On.
		public static void EnterLogOn(string driver, string password, string vehicle)
		{
			var login = Showing<LoginDialogController>();
			OnMain(() =>
			{
				Outlet<UITextField>(login, "UsernameTF").TypeText(driver);
				Outlet<UITextField>(login, "PasswordTF").TypeText(password);
				Outlet<UITextField>(login, "VehicleTF").TypeText(vehicle);
				login.NavigationItem.RightBarButtonItem.Tap();
			});
		}

		// A view the user sees on a screen (an outlet of the controller).
		public static T Outlet<T>(object owner, string name)
		{
			// A wrong name gives a null property, which fails with a NullReferenceException here
			// and not with a message.
			var property = owner.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			return (T)property.GetValue(owner);
		}

		// The user's tap on the alert's button with this title.
		public static void TapAlert(string title, string button)
		{
			var alert = Alert(title);
			// Only buttons 0 to 19 are probed. When none matches, FirstOrDefault gives -1.
			var index = Enumerable.Range(0, 20).FirstOrDefault(i => alert.ButtonTitle(i) == button, -1);
			Assert.True(index >= 0, "no button " + button + " on alert " + title);
			OnMain(() => alert.DismissWithClickedButtonIndex(index, true));
		}

		public static void Tap(UIBarButtonItem item)
		{
			OnMain(item.Tap);
		}

		// The user's tap on a button of the screen (an outlet of the controller).
		public static void Press(object controller, string button)
		{
			// TouchUpInside is the event a tap on the button fires.
			OnMain(() => Outlet<UIButton>(controller, button).SendActionForControlEvents(UIControlEvent.TouchUpInside));
		}

		// The host hands the app a push as APNs delivers it: aps (alert body and action button) with the subject and the app's keys
		// (key, value, key, value ...).
		public static void Push(string subject, string body, string action, params string[] keysAndValues)
		{
			var alert = new NSMutableDictionary();
			alert.SetValueForKey(new NSString(body), new NSString("body"));
			alert.SetValueForKey(new NSString(action), new NSString("action-loc-key"));
			var aps = new NSMutableDictionary();
			aps.SetValueForKey(alert, new NSString("alert"));
			var payload = new NSMutableDictionary();
			payload.SetValueForKey(aps, new NSString("aps"));
			payload.SetValueForKey(new NSString(subject), new NSString("Subject"));
			// Pairs are read as key, then value. An odd count throws IndexOutOfRangeException at
			// the last key. For example, ("RunId", "1001") gives payload["RunId"] = "1001" next to
			// aps and Subject.
			for (int i = 0; i < keysAndValues.Length; i += 2)
				payload.SetValueForKey(new NSString(keysAndValues[i + 1]), new NSString(keysAndValues[i]));
			((AppDelegate)UIApplication.SharedApplication.Delegate).ReceivedRemoteNotification(UIApplication.SharedApplication, payload);
		}

		// The program started again, as a new process on the state this one has left (its home folder): the first screen it shows, or
		// what `running` finds in it.
		public static string StartAgain(Func<Process, string, string> running = null)
		{
			// A new folder on each call, so repeated launches never share state.
			var home = TestHome.Path + "-again-" + Guid.NewGuid().ToString("N");
			var app = (AppDelegate)UIApplication.SharedApplication.Delegate;
			var databases = new[] { app.ZalraVanDatabasePath, app.MivozaDatabasePath };
			// StartsWith leaves out the databases and any side files that share their path as a
			// prefix. The databases are appended last and copied through SQLite's backup, so each
			// copy is consistent.
			foreach (var file in Directory.EnumerateFiles(TestHome.Path, "*", SearchOption.AllDirectories).Where(f => !databases.Any(f.StartsWith)).Concat(databases))
			{
				var to = Path.Combine(home, Path.GetRelativePath(TestHome.Path, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				if (databases.Contains(file))
					using (var from = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
					using (var copy = new SqliteConnection("Data Source=" + to + ";Pooling=False"))
					{
						from.Open();
						// The app's own connections may hold the database busy for a moment (a backup does not wait as a command does).
						WaitUntil(() => { try { from.BackupDatabase(copy); return true; } catch (SqliteException e) when (e.SqliteErrorCode == SQLitePCL.raw.SQLITE_BUSY) { return false; } }, Limit);
					}
				else
					File.Copy(file, to);
			}
			try
			{
				// By default, the answer is the first screen line.
				return Launch(AppContext.BaseDirectory, home, running ?? ((program, screen) => screen));
			}
			finally
			{
				// The copy is removed even when the launch or `running` throws.
				Directory.Delete(home, true);
			}
		}

		// The program of `bin` started as a new process in the home folder `home`: `running` gets it, with the first screen it shows, and
		// says what it found; then the process is ended.
		public static string Launch(string bin, string home, Func<Process, string, string> running)
		{
			// Uses the dotnet host the test process runs under when it is set, else the one on
			// PATH.
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + Path.Combine(bin, "ZalraVan.dll") + "\"")
			{
				RedirectStandardOutput = true,
				UseShellExecute = false,
				WorkingDirectory = home
			};
			// HOME points the app at the copied state, so it reads and writes there and not in
			// this process's home.
			start.Environment["HOME"] = home;
			using (var program = Process.Start(start))
			{
				try
				{
					var line = program.StandardOutput.ReadLine();
					// Output before the "screen: " line is skipped. If the process ends first,
					// `running` gets a null line.
					while (line != null && !line.StartsWith("screen: "))
						line = program.StandardOutput.ReadLine();
					return running(program, line);
				}
				finally
				{
					// Kills the process tree and waits for it, so the home folder is free to
					// delete.
					program.Kill(true);
					program.WaitForExit();
				}
			}
		}

		// The user opens the slide menu of the screen shown and taps the row with this title.
		public static void Menu(string row)
		{
			OnMain(() =>
			{
				var slide = Visible.ParentViewController as SlideMenuController;
				Assert.True(slide != null, "no slide menu on " + Visible);
				// Opens the menu first, as the user would, before the row is selected.
				slide.ToggleMenuAnimated();
				var table = ((UITableViewController)slide.GetMenuViewController()).TableView;
				// Only section 0 is searched. Cells come from the source, as the table would build
				// them.
				var index = Enumerable.Range(0, (int)table.Source.RowsInSection(table, 0)).Select(i => NSIndexPath.FromRowSection(i, 0))
					.FirstOrDefault(i => table.Source.GetCell(table, i).TextLabel.Text == row);
				// When no row matches, FirstOrDefault gives a null index path.
				Assert.True(index != null, "no menu row " + row);
				table.Source.RowSelected(table, index);
			});
		}

		// The user's tap on this button of the action sheet on screen.
		public static void TapSheet(string button)
		{
			WaitFor(() => UIActionSheet.Visible.Any(s => !shownBefore.Contains(s)));
			OnMain(() =>
			{
				// The newest sheet shown since the last Fresh.
				var sheet = UIActionSheet.Visible.Last(s => !shownBefore.Contains(s));
				var index = Enumerable.Range(0, 20).FirstOrDefault(i => sheet.ButtonTitle(i) == button, -1);
				Assert.True(index >= 0, "no button " + button + " on sheet " + sheet.Title);
				sheet.DismissWithClickedButtonIndex(index, true);
			});
		}

		// The user's tap on a row of a table.
		public static void TapRow(UITableView table, int row, int section = 0)
		{
			OnMain(() => table.Source.RowSelected(table, NSIndexPath.FromRowSection(row, section)));
		}

		// The first view of type T in the view's tree (the view itself included).
		public static T Find<T>(UIView view) where T : UIView
		{
			// Depth first: a view comes before its subviews, and earlier subviews before later
			// ones.
			return view as T ?? view.Subviews.Select(Find<T>).FirstOrDefault(v => v != null);
		}

		// On the signature screen shown: the name typed, a stroke signed on the pad, Done tapped.
		public static void Sign(string name)
		{
			var signature = Showing<ZalraVan.Views.SignatureViewController>();
			OnMain(() =>
			{
				Outlet<UITextField>(signature, "NameTF").TypeText(name);
				// One stroke from (10, 10) to (60, 40) is enough for the pad to hold a signature.
				Find<Xamarin.Controls.SignaturePadView>(signature.View).Sign(new CoreGraphics.CGPoint(10, 10), new CoreGraphics.CGPoint(60, 40));
				signature.Done.Tap();
			});
		}

		// Logged on, Run tab shown: "Download Run" from the Run menu, the dispatch asked for and the run acknowledged. Leaves the Run
		// tab listing the run's locations (seed: run 1001 with S1, S2, C1), workflow AWAITING_RUN, the dispatch acknowledged.
		public static RunSheetViewController DownloadRun()
		{
			var runs = Showing<RunSheetViewController>();
			Menu("Download Run");
			TapAlert("Download Run", "Yes");
			TapAlert("Run Downloaded", "Acknowledge Run");
			// The run counts as downloaded once its locations fill the list.
			WaitFor(() => runs.Locations.Count > 0);
				return runs;
		}

		// Run downloaded, Run tab shown: Load tapped and every docket loaded (LOAD, Loaded) on the docket loading screen, then
		// "Loading Completed" answered Continue. Leaves the depart-warehouse screen shown, workflow DEPARTED, the run Started
		// (sent to the server with its dockets), every delivery item picked up.
		public static ZalraVan.Views.DepartWarehouseViewController LoadAtWarehouse()
		{
			var runs = Showing<RunSheetViewController>();
			Tap(OnMain(() => runs.NavigationItem.RightBarButtonItem));
			var load = Showing<ZalraVan.Views.LoadDocketsViewController>();
			var table = OnMain(() => Find<UITableView>(load.View));
			// Relies on each loaded docket leaving the list, so row 0 is always the next one to
			// load.
			while (OnMain(() => ((DocketLoadingTableDataSource)table.Source).Dockets.Count) > 0)
			{
				// Read before the tap, because the alert's title names the docket.
				var number = OnMain(() => ((DocketLoadingTableDataSource)table.Source).Dockets[0].DocketNumber);
				TapRow(table, 0);
				TapSheet("LOAD");
				TapAlert("Load Docket " + number, "Loaded");
			}
			TapAlert("Loading Completed", "Continue");
			return Showing<ZalraVan.Views.DepartWarehouseViewController>();
		}

		// On the depart-warehouse screen: signed for the load, then Next and Depart on the delivery window list (or Depart when the
		// run has no home deliveries). Leaves the Run tab shown, workflow DEPARTED, the run DepartedWarehouse (queued for the server).
		public static RunSheetViewController DepartWarehouse(string name = "Wendy Warehouse")
		{
			var depart = Showing<ZalraVan.Views.DepartWarehouseViewController>();
			OnMain(() => Outlet<UIButton>(depart, "SignatureBTN").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			Sign(name);
			// Back on the depart screen once the signature is done.
			Showing<ZalraVan.Views.DepartWarehouseViewController>();
			Tap(OnMain(() => depart.NavigationItem.RightBarButtonItem));
			// The delivery window list appears only for runs with home deliveries. There, its
			// right button departs.
			if (OnMain(() => Visible is ZalraVan.Views.DeliveryWindowListViewController))
				Tap(OnMain(() => Visible.NavigationItem.RightBarButtonItem));
			return Showing<RunSheetViewController>();
		}

		// From a fresh install's log-on screen: logged on, run 1001 downloaded, loaded and the warehouse departed. Leaves the Run
		// tab listing S1, S2, C1 with "Next>>", workflow DEPARTED, the run DepartedWarehouse (its update to the server pending
		// DepartUpdateDelay seconds).
		public static RunSheetViewController StartRun()
		{
			LogOn();
			DownloadRun();
			LoadAtWarehouse();
			return DepartWarehouse();
		}

		// The docket as the server stand-in holds it now (the last UpdateDocket/AddDocket it received).
		public static Docket OnServer(BackEnd server, string docketUID)
		{
			// Read under server.Gate, as Start reads the pings. Single throws when the docket is
			// missing or held twice.
			lock (server.Gate)
				return server.Runs.SelectMany(r => r.Dockets).Single(d => d.DocketUID == docketUID);
		}

		// The user's choice of a segment of a segmented control (an outlet of the screen).
		public static void Segment(UIViewController screen, string outlet, int segment)
		{
			OnMain(() =>
			{
				var buttons = Outlet<UISegmentedControl>(screen, outlet);
				buttons.SelectedSegment = segment;
				// Setting SelectedSegment in code fires no ValueChanged in UIKit, so the event is
				// sent by hand.
				buttons.SendActionForControlEvents(UIControlEvent.ValueChanged);
			});
		}

		// A photo for the camera stand-in to hand over when the user next takes one: a tiny JPEG-like byte run, unique per call.
		public static byte[] Photo()
		{
			// Four header bytes plus a 16-byte Guid: 20 bytes, different on every call.
			var photo = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }.Concat(Guid.NewGuid().ToByteArray()).ToArray();
			Plugin.Media.CrossMedia.QueuePhoto(photo);
			return photo;
		}

		// The run departed from the warehouse: the site's details opened as the user would, from the Run tab (its row, "Start"
		// on the row's sheet), or kept when they are on screen (the SMS screen over them closed with Back). Leaves the details of
		// the site shown, nothing recorded.
		public static ZalraVan.Views.LocationDetailsViewController Details(string site)
		{
			if (OnMain(() => Visible is ZalraVan.Views.NextCustomerSmsViewController))
				OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));
			if (OnMain(() => (Visible as ZalraVan.Views.LocationDetailsViewController)?.Location.SiteCode == site))
				return (ZalraVan.Views.LocationDetailsViewController)Visible;
			var runs = Showing<RunSheetViewController>();
			// A site not on the run gives row -1.
			TapRow(Outlet<UITableView>(runs, "LocationTableView"), OnMain(() => runs.Locations.FindIndex(l => l.Location.SiteCode == site)));
			TapSheet("Start");
			return Showing<ZalraVan.Views.LocationDetailsViewController>();
		}

		// The site's details, then Arrive. Leaves the arrived screen of the site, the location Arrived (its dockets queued for the
		// server, UpdateDocket), workflow ARRIVED_STORE_WAITING_TO_UNLOAD, the current location the site.
		public static ZalraVan.Views.ArriveLocationWithDocketsViewController Arrive(string site)
		{
			var details = Details(site);
			Tap(OnMain(() => details.NavigationItem.RightBarButtonItem));
			return Showing<ZalraVan.Views.ArriveLocationWithDocketsViewController>();
		}

		// Arrived at the site, Unload tapped and every item unloaded: scanned at a store, the row's Unload at a home (scanning is off
		// there); "Delivery completed" answered Next. Leaves the items Delivered, at a store the "Proof of Delivery Required" alert
		// shown, at a home the payment screen.
		public static void UnloadAll(string site)
		{
			Tap(OnMain(() => Arrive(site).NavigationItem.RightBarButtonItem));
			var unload = Showing<ZalraVan.Views.ArriveLocationController>();
			var table = Outlet<UITableView>(unload, "ItemsTable");
			// Decides between scanning and the row's Unload, as scanning is off at a home.
			var home = OnMain(() => unload.LocationWithDockets.Location.IsHome());
			foreach (var barcode in OnMain(() => unload.LocationWithDockets.DeliveryItems.Select(i => i.Barcode).ToList()))
			{
				if (!home)
				{
					ObveTra.Sdk.iOS.DTDevices.SharedDevice.Scan(barcode, 0);
					continue;
				}
				// The row is looked up again for each item, by its barcode.
				TapRow(table, OnMain(() => ((ItemTableDataSource)table.Source).Items.FindIndex(i => i.Barcode == barcode)));
				TapSheet("Unload");
			}
			TapAlert("Delivery completed", "Next");
		}

		// On the payment screen: Add Payment, Cash for the total to collect, Collect; the receipt number typed; Done. Leaves the
		// payment on the dockets (sent with their next UpdateDocket) and the "Proof of Delivery Required" alert shown.
		public static void PayCash(string receipt)
		{
			var confirm = Showing<ZalraVan.Views.ConfirmPaymentViewController>();
			Press(confirm, "AddPaymentButton");
			var collect = Showing<ZalraVan.Views.CollectPaymentViewController>();
			OnMain(() =>
			{
				// Row 0 of the picker is taken as Cash.
				Outlet<UIPickerView>(collect, "PaymentTypeSelector").Select(0, 0, true);
				// The total to collect is typed with two decimals in the current culture. For
				// example, 12.5 becomes "12.50".
				Outlet<UITextField>(collect, "AmountTF").TypeText(collect.Dockets.Sum(d => d.ToCollectAsFloat()).ToString("0.00"));
			});
			// Segment 0 is Collect, which returns to the confirm screen.
			Segment(collect, "CollectCancelBTNS", 0);
			Showing<ZalraVan.Views.ConfirmPaymentViewController>();
			OnMain(() => Outlet<UITextField>(confirm, "ReceiptNumberTF").TypeText(receipt));
			Tap(OnMain(() => confirm.NavigationItem.RightBarButtonItem));
		}

		// "Proof of Delivery Required" answered Ok; the receiver's name typed, a signature signed, a photo taken; Done. Leaves the
		// PODs on the delivered dockets (name, signature, photo), then at a store the depart screen, at a home with nothing to pick
		// up the location departed (what follows Depart shown). Returns the photo.
		public static byte[] ProofOfDelivery(string receiver)
		{
			TapAlert("Proof of Delivery Required", "Ok");
			var pod = Showing<ZalraVan.Views.ProofOfDeliveryViewController>();
			OnMain(() =>
			{
				Outlet<UITextField>(pod, "NameTF").TypeText(receiver);
				Find<Xamarin.Controls.SignaturePadView>(pod.View).Sign(new CoreGraphics.CGPoint(10, 10), new CoreGraphics.CGPoint(60, 40));
			});
			var photo = Photo();
			Press(pod, "TakePhotoBTN");
			// Done is tapped only after the photo has reached the screen.
			WaitFor(() => pod.Photos.Count == 1);
			Tap(pod.Done);
			return photo;
		}

		// Run tab (or the site's details) shown: every item at the site delivered with its proof (and, at a home, paid in cash with
		// this receipt number). Leaves at a store the depart screen ("Location Complete" answered No), at a home the location
		// departed (what follows Depart shown).
		public static void Deliver(string site, string receiver = "Sam Store", string receipt = "R-1001")
		{
			UnloadAll(site);
			// Only a home leads to the payment screen after unloading.
			var home = OnMain(() => Visible is ZalraVan.Views.ConfirmPaymentViewController);
			if (home)
				PayCash(receipt);
			ProofOfDelivery(receiver);
			if (!home)
				TapAlert("Location Complete", "No");
		}

		// Run tab (or the site's details) shown: arrived, Load tapped, every scheduled item scanned, Done; on the depart screen
		// the collection signed for. Leaves the depart screen, the items PickedUp, the signature ready to go with Depart.
		public static ZalraVan.Views.DepartLocationController PickUp(string site, string receiver = "Sam Store")
		{
			Tap(OnMain(() => Arrive(site).NavigationItem.RightBarButtonItem));
			var pickups = Showing<ZalraVan.Views.PickupItemsViewController>();
			foreach (var barcode in OnMain(() => pickups.Location.PickupItems.Select(i => i.Barcode).ToList()))
				ObveTra.Sdk.iOS.DTDevices.SharedDevice.Scan(barcode, 0);
			// Done is tapped only after every pickup docket counts as completed.
			WaitFor(() => pickups.Location.PickupDocketsCompleted);
			Tap(pickups.Done);
			var depart = Showing<ZalraVan.Views.DepartLocationController>();
			Press(depart, "SignatureBTN");
			Sign(receiver);
			return Showing<ZalraVan.Views.DepartLocationController>();
		}

		// On the depart screen: Depart tapped. Leaves the location Departed, its update to the server waiting DepartUpdateDelay
		// seconds (a "Return" from the Run tab can still take it back), and what follows shown: the Run tab, the next home's
		// details with its SMS screen, or the "Run Completed?" alert.
		public static void Depart()
		{
			var depart = Showing<ZalraVan.Views.DepartLocationController>();
			Tap(OnMain(() => depart.NavigationItem.RightBarButtonItem));
			// "Run Completed?" shows over the depart screen, so the screen alone cannot tell the
			// departure has happened.
			WaitFor(() => !(Visible is ZalraVan.Views.DepartLocationController) || UIAlertView.Visible.Any(a => a.Title == "Run Completed?" && !shownBefore.Contains(a)));
		}
	}
}
