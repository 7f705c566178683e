/*
 * Runs the app against the fake BackEnd from log-on to log-off. It covers the tabs and set-up
 * downloaded on log-on, failed and offline log-ons, resuming after a restart and exit on a signal.
 * It also covers automatic log-off after inactivity, messages and pushes, the Settings tab's admin
 * tools, the server update queue and GPS reporting. Helpers at the top switch tabs, tap toolbar
 * items, enter the admin password, start loading a run, fake time spent in the background and feed
 * positions. Tests that change a static setting or NetworkReachability.Offline put it back in a
 * finally, so later tests start from the usual values. Server state is read under server.Gate.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using CoreLocation;
using Foundation;
using MessageUI;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Views;
using MonoTouch.Dialog;
using ObveTra.Sdk.iOS;
using SystemConfiguration;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Server;
using ZalraVan.Views;
using static ZalraVan.Tests.ServiceTests;
using AppSettings = ZalraVan.Settings.IOS.Settings;

namespace ZalraVan.Tests
{
	// Log on, log off and the tabs, each job from the program's start through its screens.
	public class LogOnJobTests
	{
		/// <summary>
		/// The text App.StartAgain returns when the restarted program shows the log-on dialog at
		/// the root.
		/// </summary>
		internal const string LogOnScreen = "screen: root ZalraVanNavigationController > LoginDialogController \"Log on to ZalraVan\"";

		/// <summary>
		/// Each server.Calls entry is a path, a space and the method name, so matching on the space
		/// and the name picks that method's calls. The copy is taken under Gate because the server
		/// may still be adding entries.
		/// </summary>
		static string[] Calls(BackEnd server, string method)
		{
			lock (server.Gate)
				return server.Calls.Where(c => c.EndsWith(" " + method)).ToArray();
		}

		static SettingsViewController SettingsTab()
		{
			// Tab 3 is Settings, the fourth of the tabs listed in the first test.
			App.OnMain(() => AppDelegate.tabBarController.TapTab(3));
			return App.Showing<SettingsViewController>();
		}

		static void ToolBar(SettingsViewController settings, string item)
		{
			App.Tap(App.OnMain(() => App.Outlet<UIToolbar>(settings, "ToolBar").Items.Single(i => i.Title == item)));
		}

		static int Rows(UITableView table)
		{
			// The row count of section 0 is asked of the table's source, the way UIKit itself
			// asks.
			return App.OnMain(() => (int)table.Source.RowsInSection(table, 0));
		}

		// The admin password typed into the field on the password alert, then Ok.
		static void AdminPassword(string password)
		{
			var alert = App.Alert("Please enter the admin password");
			App.OnMain(() => alert.GetTextField(0).TypeText(password));
			App.TapAlert("Please enter the admin password", "Ok");
		}

		static SettingsViewController AdminMode()
		{
			// The helper opens admin mode with the admin password. It waits for the controller to
			// switch, then returns it for the tool buttons.
			var settings = SettingsTab();
			ToolBar(settings, "Admin Mode");
			AdminPassword("device-secret");
			App.WaitFor(() => settings.AdministrationMode);
			return settings;
		}

		// Load on the Run tab: the run starts at the warehouse.
		static void StartLoading()
		{
			var runs = App.Showing<RunSheetViewController>();
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			// The start runs in the background and ends with the loading screen (pushed later, it would land on the next log-on's tabs).
			App.Showing<LoadDocketsViewController>();
			// The start's update now sits on run 1001's queue. Tests that hold that queue with a
			// long MessageQueueDelayDefaultSeconds can see it still pending.
			App.WaitFor(() => ServerUpdateQueue.GetQueueCount(Run1001, true) > 0);
		}

		// The app in the background past InactivePeriodMinutes (set to 0): the activity timer ticks (on a pool thread, as
		// System.Timers raises it); then the app comes back to the foreground.
		static void InactiveInTheBackground(Action meanwhile)
		{
			var app = UIApplication.SharedApplication;
			var appDelegate = (AppDelegate)app.Delegate;
			var inactive = AppSettings.InactivePeriodMinutes;
			// With 0 minutes, any time since entering the background counts as inactive.
			AppSettings.InactivePeriodMinutes = 0;
			try
			{
				App.OnMain(() =>
				{
					// Both the state and the delegate call are set on the main thread, as iOS
					// would do when the app leaves the foreground.
					app.ApplicationState = UIApplicationState.Background;
					appDelegate.DidEnterBackground(app);
				});
				// activityTimer_Elapsed is private, so it is invoked by reflection with a null
				// sender and fresh ElapsedEventArgs.
				var tick = typeof(AppDelegate).GetMethod("activityTimer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic);
				var ticked = new ManualResetEventSlim();
				ThreadPool.QueueUserWorkItem(_ =>
				{
					// The finally sets the event even when the handler throws, so the wait below
					// ends on time instead of hanging.
					try { tick.Invoke(appDelegate, new object[] { null, new ElapsedEventArgs(DateTime.Now) }); }
					finally { ticked.Set(); }
				});
				Assert.True(ticked.Wait(TimeSpan.FromSeconds(App.Limit)));
				// meanwhile runs while the app is still in the background, before the finally
				// restores the setting and brings the app back.
				meanwhile();
			}
			finally
			{
				AppSettings.InactivePeriodMinutes = inactive;
				App.OnMain(() =>
				{
					app.ApplicationState = UIApplicationState.Active;
					appDelegate.WillEnterForeground(app);
				});
			}
		}

		// The van on the road: a position every 10 seconds of device time from start, so one in three is GPSUpdatePeriod (30 s) after the last.
		static void Drive(DateTime start, int reported)
		{
			// For example, reported 10 gives 30 positions at 0, 10 … 290 s. Those at 0, 30 … 270 s
			// are the ten expected. The latitude steps 0.001 south each time, so no two positions
			// are the same.
			for (int i = 0; i < reported * 3; i++)
				CLLocationManager.DeliverLocation(new CLLocation(new CLLocationCoordinate2D(-37.8 - i / 1000.0, 144.9), 0, 10, 10, 90, 12, (NSDate)start.AddSeconds(10 * i)));
		}

		[Fact]
		public void LogOnDownloadsTheSetUpAndShowsTheTabs()
		{
			var server = App.Fresh();
			App.LogOn();

			App.Showing<RunSheetViewController>();
			Assert.Equal(new[] { "Run", "Run Schedule", "Messages", "Settings" },
				App.OnMain(() => AppDelegate.tabBarController.ViewControllers.Select(v => ((UINavigationController)v).TopViewController.Title).ToArray()));
			WaitFor(server, () => server.Calls.Contains("/mobile-codetable GetCodeTableByName"));
			// Log-on finishes in the background: the last user is saved, both run numbers arrive
			// and the System_Queue empties.
			App.WaitFor(() => ApplicationStateManager.Current.LastUser == "driver1" && RunSheetManager.RunSheetNumbers?.Count == 2 && ServerUpdateQueue.GetQueueCount("System_Queue") == 0);
			Assert.Equal("VAN-1", ApplicationStateManager.Current.LastVehicle);
			Assert.Equal((Driver1, true), (AuthenticationManager.Current.DriverGUID, AuthenticationManager.Current.IsAuthenticated));
			Assert.Equal(new[] { "1001", "1002" }, RunSheetManager.RunSheetNumbers);
			Assert.Equal(3, LocationManager.GetAllStoreLocations().Count);
			Assert.Equal((2, 5, 30), (AppSettings.GPSBatchSize, AppSettings.DepartUpdateDelay, AppSettings.GPSUpdatePeriod));
			lock (server.Gate)
			{
				Assert.Equal(Driver1, server.DeviceDrivers["ZV-DEVICE-01"]);
				// The check takes the calls from LoginAndRegister on and leaves out the repeated
				// DevicePing. Distinct and OrderBy make it independent of order and repeats.
				var calls = server.Calls.Select(c => c.Split(' ')[1]).SkipWhile(c => c != "LoginAndRegister").Where(c => c != "DevicePing");
				Assert.Equal(new[] { "GetAllStoreLocations", "GetAvailableRunIds", "GetCodeTableByName", "GetCodeTables", "LoginAndRegister" }, calls.Distinct().OrderBy(c => c));
			}
		}

		[Fact]
		public void AWrongOrEmptyPasswordShowsTheServersErrorAndStaysOnTheLogOnScreen()
		{
			var server = App.Fresh();
			// A wrong password and an empty one both reach the server, so two LoginAndRegister
			// calls are counted after the loop.
			foreach (var password in new[] { "wrong", "" })
			{
				App.EnterLogOn("driver1", password, "VAN-1");
				Assert.Equal("Invalid username or password", App.Alert("Failed to Logon").Message);
				App.TapAlert("Failed to Logon", "Ok");
				App.Showing<LoginDialogController>();
			}
			Assert.Null(AuthenticationManager.Current);
			Assert.Equal(2, Calls(server, "LoginAndRegister").Length);
			lock (server.Gate)
				Assert.Empty(server.DeviceDrivers);
		}

		[Fact]
		public void WithoutTheServerOnlyADriverWhoLoggedOnBeforeGetsIn()
		{
			var server = App.Fresh();
			App.LogOn();
			ToolBar(SettingsTab(), "Log Off");
			WaitFor(server, () => server.DeviceDrivers.Count == 0);
			// With the server disposed, a log-on can only be checked against what the device kept
			// from driver1's earlier log-on.
			server.Dispose();

			// driver2 never logged on here, so the unreachable server is reported.
			App.EnterLogOn("driver2", "pass2", "VAN-2");
			Assert.StartsWith("The server cannot be reached", App.Alert("Failed to Logon").Message);
			App.TapAlert("Failed to Logon", "Ok");
			// A known user with the wrong password is refused offline too.
			App.EnterLogOn("driver1", "pass2", "VAN-2");
			App.TapAlert("Failed to Logon", "Ok");
			// The right password gets in, even on another vehicle.
			App.LogOn("driver1", "pass1", "VAN-2");
			App.Showing<RunSheetViewController>();
			Assert.Equal((Driver1, "VAN-2", true), (AuthenticationManager.Current.DriverGUID, AuthenticationManager.Current.VehicleName, AuthenticationManager.Current.IsAuthenticated));
		}

		[Fact]
		public void StartedAgainSoonAfterALogOnItGoesStraightToTheTabs()
		{
			var server = App.Fresh();
			App.LogOn();
			App.WaitFor(() => ApplicationStateManager.Current.LastUser == "driver1");

			Assert.Equal("screen: root ZalraVanTabBarController > ZalraVanNavigationController > SlideMenuController > RunSheetViewController \"Run\"", App.StartAgain());
			// The restart resumes the session without a second LoginAndRegister.
			Assert.Single(Calls(server, "LoginAndRegister"));
		}

		/// <summary>
		/// libc's kill, used below to send signal 2, SIGINT, the signal Ctrl+C sends.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("libc", EntryPoint = "kill")]
		static extern int Signal(int pid, int signal);

		// App exit: stopped with Ctrl+C, the program is told it terminates: it disconnects the scanner, clears the log entries older
		// than 30 days from its database and logs its end.
		[Fact]
		public void StoppedWithCtrlCTheProgramDisconnectsTheScannerAndClearsOldLogEntries()
		{
			App.Start();
			// One entry older than 30 days and one newer, so the cleanup's cut is tested on both
			// sides.
			LogEntryRepository.Save(new LogEntryRecord { LogType = "Info", LogMessage = "last month", Created = DateTime.Now.AddDays(-31) });
			LogEntryRepository.Save(new LogEntryRecord { LogType = "Info", LogMessage = "yesterday", Created = DateTime.Now.AddDays(-1) });
			// The database path is made relative to TestHome, so it can be found again under the
			// restarted program's own HOME.
			var mivoza = System.IO.Path.GetRelativePath(TestHome.Path, ((AppDelegate)UIApplication.SharedApplication.Delegate).MivozaDatabasePath);
			var found = App.StartAgain((program, screen) =>
			{
				Signal(program.Id, 2);
				Assert.True(program.WaitForExit(TimeSpan.FromSeconds(App.Limit)));
				var home = program.StartInfo.Environment["HOME"];
				// The log is searched anywhere under that HOME by its name, which is built from
				// the device ID.
				var log = System.IO.Directory.EnumerateFiles(home, "ZalraVan-" + AppSettings.DeviceID + ".log", System.IO.SearchOption.AllDirectories).Single();
				// Pooling=False lets the connection release the database file when it is disposed.
				using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + System.IO.Path.Combine(home, mivoza) + ";Pooling=False"))
				{
					db.Open();
					var messages = db.CreateCommand();
					messages.CommandText = "SELECT LogMessage FROM LogEntryRecord WHERE LogMessage IN ('last month', 'yesterday')";
					var kept = new System.Collections.Generic.List<string>();
					using (var rows = messages.ExecuteReader())
						while (rows.Read())
							kept.Add(rows.GetString(0));
					// The kept messages, a newline and then the log text, so the asserts below
					// check both in one string.
					return string.Join(" ", kept) + "\n" + System.IO.File.ReadAllText(log);
				}
			});
			// Starting with "yesterday" and a newline shows that only the newer entry survived.
			Assert.StartsWith("yesterday\n", found);
			Assert.Contains("Disconnected the scanner", found);
			Assert.Contains("---------- Application Terminated ---------", found);
		}

		[Fact]
		public void ALogOnIsNotResumedAfterItsExpiryOrALogOff()
		{
			var server = App.Fresh();
			App.LogOn();
			WaitFor(server, () => server.Calls.Contains("/mobile-codetable GetCodeTableByName"));
			App.WaitFor(() => ApplicationStateManager.Current.LastUser == "driver1");
			var expiry = AppSettings.LoginExpiryMinutes;
			// With 0 minutes, the log-on has already expired when the program is restarted.
			AppSettings.LoginExpiryMinutes = 0;
			try
			{
				Assert.Equal(LogOnScreen, App.StartAgain());
			}
			finally
			{
				AppSettings.LoginExpiryMinutes = expiry;
			}
			ToolBar(SettingsTab(), "Log Off");
			WaitFor(server, () => server.DeviceDrivers.Count == 0);
			// After a log-off, the restart shows the log-on screen as well.
			Assert.Equal(LogOnScreen, App.StartAgain());
		}

		[Fact]
		public void LogOffFromSettingsSendsThePendingUpdatesFirst()
		{
			var server = App.Fresh();
			App.LogOn();
			App.DownloadRun();
			var delay = AppSettings.MessageQueueDelayDefaultSeconds;
			// A long queue delay keeps the run's start update pending when Log Off is tapped.
			AppSettings.MessageQueueDelayDefaultSeconds = 50;
			try
			{
				// While offline the update cannot go, so log-off waits behind the Sending updates
				// overlay without calling LogoffAndDeRegister.
				NetworkReachability.Offline = true;
				StartLoading();
				ToolBar(SettingsTab(), "Log Off");
				App.Showing<LoginDialogController>();
				App.WaitFor(() => AppDelegate.LoginNavigationController.View.Subviews.OfType<LoadingOverlay>().Any(o => o.loadingLabel.Text == "Please wait.\r\nSending updates... (0%)"));
				Assert.Empty(Calls(server, "LogoffAndDeRegister"));
				// Back online, the update goes first and the log-off after it, which the last-call
				// check confirms.
				NetworkReachability.Offline = false;
				WaitFor(server, () => server.DeviceDrivers.Count == 0);
			}
			finally
			{
				NetworkReachability.Offline = false;
				AppSettings.MessageQueueDelayDefaultSeconds = delay;
			}
			lock (server.Gate)
			{
				Assert.Equal("Started", server.RunStatuses.Single().Status);
				Assert.Equal("LogoffAndDeRegister", server.Calls.Last().Split(' ')[1]);
			}
			Assert.Equal(0, ServerUpdateQueue.GetQueueCount(Run1001, true));
			App.WaitFor(() => !AppDelegate.LoginNavigationController.View.Subviews.OfType<LoadingOverlay>().Any());
			Assert.False(AuthenticationManager.Current.IsAuthenticated);
			// Log-off clears LastUser to the empty string.
			Assert.Equal("", ApplicationStateManager.Current.LastUser);
		}

		[Fact]
		public void LogOffFromTheRunMenuWithoutARunIsConfirmedFirst()
		{
			var server = App.Fresh();
			App.LogOn();
			App.Menu("Log Off");
			// Remain Logged On keeps the Run tab, and the second try confirms.
			App.TapAlert("Log Off", "Remain Logged On");
			App.Showing<RunSheetViewController>();
			App.Menu("Log Off");
			App.TapAlert("Log Off", "Confirm and Log off");
			App.Showing<LoginDialogController>();
			WaitFor(server, () => server.DeviceDrivers.Count == 0);
			Assert.Single(Calls(server, "LogoffAndDeRegister"));
			Assert.False(AuthenticationManager.Current.IsAuthenticated);
		}

		[Fact]
		public void AfterTheInactivePeriodInTheBackgroundTheDriverIsLoggedOff()
		{
			var server = App.Fresh();
			App.LogOn();
			InactiveInTheBackground(() =>
			{
				WaitFor(server, () => server.DeviceDrivers.Count == 0);
				Assert.False(AuthenticationManager.Current.IsAuthenticated);
			});
			App.Showing<LoginDialogController>();
		}

		[Fact]
		public void TheAutomaticLogOffLeavesARunInProgressLoggedOn()
		{
			var server = App.Fresh();
			App.LogOn();
			App.DownloadRun();
			var delay = AppSettings.MessageQueueDelayDefaultSeconds;
			AppSettings.MessageQueueDelayDefaultSeconds = 50;
			try
			{
				// The run is started and its update held by the long delay when the inactivity
				// tick comes.
				StartLoading();
			}
			finally
			{
				AppSettings.MessageQueueDelayDefaultSeconds = delay;
			}
			InactiveInTheBackground(() => { });
			Assert.True(AuthenticationManager.Current.IsAuthenticated);
			// The tab bar stays the window's root, so the driver was not sent back to the log-on
			// screen.
			Assert.IsType<ZalraVanTabBarController>(App.OnMain(() => AppDelegate.window.RootViewController));
			WaitFor(server, () => ServerUpdateQueue.GetQueueCount(Run1001, true) == 0);
			Assert.Empty(Calls(server, "LogoffAndDeRegister"));
		}

		[Fact]
		public void TheDriversMessagesAreListedAndAPushedOneIsFetchedAcknowledgedThenOpenedAndDeleted()
		{
			var server = App.Fresh();
			App.LogOn();
			// The messages the server holds for the driver are listed on the Messages tab.
			App.OnMain(() => AppDelegate.tabBarController.TapTab(2));
			var messages = App.Showing<MessagesViewController>();
			App.WaitFor(() => Rows(messages.TableView) == 2);

			App.Push("Road works", "A message from dispatch", "Read", "MessageGUID", RoadWorks);
			App.TapAlert("Road works", "Read");
			App.Showing<MessagesViewController>();
			WaitFor(server, () => server.MessageAcks.Any(a => a.Uid == RoadWorks));
			// The pushed message is stored and marked responded to, while Welcome is not. Ordering
			// by MessageId descending puts the pushed one first.
			Assert.Equal(new[] { (RoadWorks, true), (Welcome, false) }, MessageManager.GetMessages().OrderByDescending(m => m.MessageId).Select(m => (m.MessageGUID, m.RespondedTo)));
			// Still two rows, because the pushed message was already one of the two listed.
			Assert.Equal(2, Rows(messages.TableView));
			App.TapRow(messages.TableView, 0);
			var details = App.Showing<MessageDetailsController>();
			Assert.Equal(("Road works", "Swan Street is closed from 10:00 to 12:00, use Bridge Road."),
				App.OnMain(() => (App.Outlet<UILabel>(details, "MessageSubject").Text, App.Outlet<UITextView>(details, "MessageBody").Text)));
			// The right bar button deletes the open message, leaving only Welcome.
			App.Tap(App.OnMain(() => details.NavigationItem.RightBarButtonItem));
			App.Showing<MessagesViewController>();
			Assert.Equal(Welcome, MessageManager.GetMessages().Single().MessageGUID);
			Assert.Equal(1, Rows(messages.TableView));
		}

		[Fact]
		public void AMessagePushedAfterLogOffIsOnlyAcknowledged()
		{
			var server = App.Fresh();
			App.LogOn();
			App.Menu("Log Off");
			App.TapAlert("Log Off", "Confirm and Log off");
			WaitFor(server, () => server.DeviceDrivers.Count == 0);
			App.Push("Welcome", "A message from dispatch", "Read", "MessageGUID", Welcome);
			// After log-off the alert offers only Ok, and the message is just acknowledged and
			// marked responded to.
			App.TapAlert("Welcome", "Ok");
			WaitFor(server, () => server.MessageAcks.Any(a => a.Uid == Welcome));
			Assert.True(MessageManager.GetMessages().Single().RespondedTo);
			App.Showing<LoginDialogController>();
		}

		[Fact]
		public void TheSettingsTabShowsTheDeviceAndOpensAdminModeOnlyWithTheAdminPassword()
		{
			var server = App.Fresh();
			App.LogOn();
			var settings = SettingsTab();
			Assert.Equal(("ZV-DEVICE-01", "driver1", server.Url, "Version " + CheckVersionStatus.GetCurrentVersion()), App.OnMain(() =>
				(App.Outlet<UITextField>(settings, "DeviceIDTF").Text, App.Outlet<UITextField>(settings, "UsernameTF").Text,
				App.Outlet<UITextField>(settings, "ServerTF").Text, App.Outlet<UILabel>(settings, "VersionLbl").Text)));
			// tools is true only when all four admin buttons are showing.
			Func<bool> tools = () => App.OnMain(() => new[] { "ViewLogsButton", "ViewQueueButton", "ScannerButton", "EmailLogsButton" }.All(b => !App.Outlet<UIButton>(settings, b).Hidden));

			ToolBar(settings, "Admin Mode");
			// The driver's password is not the admin password, so the admin buttons stay hidden.
			AdminPassword("pass1");
			App.TapAlert("Failed to Authenticate", "Ok");
			Assert.False(tools());
			AdminMode();
			// Admin mode also makes the server field editable.
			Assert.True(tools() && App.OnMain(() => App.Outlet<UITextField>(settings, "ServerTF").Enabled));
			ToolBar(settings, "User Mode");
			Assert.False(tools());
		}

		[Fact]
		public void TestConnectionSaysWhetherTheServerCanBeReached()
		{
			App.Fresh();
			App.LogOn();
			var settings = SettingsTab();
			ToolBar(settings, "Test Connection");
			Assert.StartsWith("Server is Available using ", App.Alert("Connection Test").Message);
			App.TapAlert("Connection Test", "OK");
			NetworkReachability.Offline = true;
			try
			{
				ToolBar(settings, "Test Connection");
				Assert.Equal("Server is NOT Available", App.Alert("Connection Test").Message);
			}
			finally
			{
				NetworkReachability.Offline = false;
			}
		}

		[Fact]
		public void ViewLogsShowsTheLogAndClearsIt()
		{
			App.Fresh();
			App.LogOn();
			App.Press(AdminMode(), "ViewLogsButton");
			var logs = App.Showing<LogViewerController>();
			Assert.Contains("Logged in user driver1 using device ZV-DEVICE-01 and vehicle VAN-1", App.OnMain(() => App.Outlet<UITextView>(logs, "LogFileTextView").Text));
			// The right bar button clears the log, so the log-on line is gone.
			App.Tap(App.OnMain(() => logs.NavigationItem.RightBarButtonItem));
			Assert.DoesNotContain("Logged in user", App.OnMain(() => App.Outlet<UITextView>(logs, "LogFileTextView").Text));
		}

		[Fact]
		public void EmailLogsFromSettingsPreparesTheMailForSupport()
		{
			App.Fresh();
			App.LogOn();
			App.Press(AdminMode(), "EmailLogsButton");
			var mail = App.Showing<MFMailComposeViewController>();
			Assert.Equal("ZalraVan iPhone Logs for ZV-DEVICE-01 from device", mail.Subject);
			// Cancelled still raises Failed to Send Email and returns to Settings.
			App.OnMain(() => mail.Finish(MFMailComposeResult.Cancelled));
			App.Alert("Failed to Send Email");
			App.Showing<SettingsViewController>();
		}

		[Fact]
		public void TheScannerScreenShowsTheSledAndSavesItsChargingSettings()
		{
			App.Fresh();
			App.LogOn();
			// The three charging settings are kept as a tuple and restored together in the
			// finally.
			var charging = (AppSettings.LineaPro.EnableCharging, AppSettings.LineaPro.AlwaysCharging, AppSettings.LineaPro.ChargingCurrentMilliamps);
			// Charging starts off, so that turning it on can be seen.
			AppSettings.LineaPro.EnableCharging = false;
			try
			{
				App.Press(AdminMode(), "ScannerButton");
				var scanner = App.Showing<ScannerController>();
				Assert.Equal("Linea connected!", App.OnMain(() => App.Outlet<UILabel>(scanner, "ConnectionLabel").Text));
				// Pressing this button turns charging on and opens its settings screen.
				App.Press(scanner, "EnableChargingButton");
				var settings = App.Showing<ScannerChargingSettingsViewController>();
				App.OnMain(() =>
				{
					var always = App.Outlet<UISwitch>(settings, "AlwaysChargingSwitch");
					always.On = true;
					// Setting On in code raises no event, so ValueChanged is sent by hand, as a
					// tap would send it.
					always.SendActionForControlEvents(UIControlEvent.ValueChanged);
					App.Outlet<UITextField>(settings, "ChargingCurrentTF").TypeText("500");
				});
				Assert.Equal((true, true, 500), (AppSettings.LineaPro.EnableCharging, AppSettings.LineaPro.AlwaysCharging, AppSettings.LineaPro.ChargingCurrentMilliamps));
				DTDevices.SharedDevice.GetCharging(out var on, out _);
				Assert.True(on);
			}
			finally
			{
				(AppSettings.LineaPro.EnableCharging, AppSettings.LineaPro.AlwaysCharging, AppSettings.LineaPro.ChargingCurrentMilliamps) = charging;
			}
		}

		[Fact]
		public void TheServerQueueListsThePendingUpdatesAndDeletesOne()
		{
			var server = App.Fresh();
			App.LogOn();
			// The log-on's own downloads are done (and their records gone) before the network goes.
			WaitFor(server, () => server.Calls.Contains("/mobile-codetable GetCodeTableByName") && server.Calls.Contains("/mobile-runsheets GetAvailableRunIds"));
			App.WaitFor(() => ServerUpdateQueue.GetQueueCount("System_Queue") == 0 && ServerUpdateQueue.GetQueueCount(ZalraVan.BusinessLayer.TaskQueueGetRunSheetNumbers.QUEUE_NAME) == 0);
			NetworkReachability.Offline = true;
			try
			{
				Drive(DateTime.Now, 10);
				var count = ServerUpdateQueueRepository.Find().Count;
				// The range 2 to 5 allows for how the ten positions are split into GPS records.
				Assert.InRange(ServerUpdateQueueRepository.Find().Count(r => r.TypeName.Contains("TaskQueueAddMobileWebPositions")), 2, 5);
				App.Press(AdminMode(), "ViewQueueButton");
				var queue = App.Showing<QueueTableViewController>();
				var table = App.OnMain(() => App.Outlet<UITableView>(queue, "QueueTableView"));
				Assert.Equal(count, Rows(table));
				// Tapping row 0 asks to delete, and OK removes that record from both the
				// repository and the table.
				App.TapRow(table, 0);
				App.TapAlert("Delete", "OK");
				Assert.Equal(count - 1, ServerUpdateQueueRepository.Find().Count);
				Assert.Equal(count - 1, Rows(table));
			}
			finally
			{
				NetworkReachability.Offline = false;
			}
			// The viewer deletes only the record: the update still queued goes once the network is back.
			WaitFor(server, () => ServerUpdateQueue.GetQueueCount("GPS") == 0);
		}

		[Fact]
		public void ThePushTokenAndPingsReachTheServerAndTheQueueWaitsForTheNetwork()
		{
			var server = App.Fresh();
			App.LogOn();
			var app = UIApplication.SharedApplication;
			Assert.True(app.IsRegisteredForRemoteNotifications);
			// 16 random bytes serve as the device token, which the server keeps as lowercase hex.
			var token = Guid.NewGuid().ToByteArray();
			App.OnMain(() => ((AppDelegate)app.Delegate).RegisteredForRemoteNotifications(app, NSData.FromArray(token)));
			WaitFor(server, () => server.PushTokens.Count == 1);
			lock (server.Gate)
				Assert.Equal(Convert.ToHexString(token).ToLowerInvariant(), server.PushTokens["ZV-DEVICE-01"]);

			NetworkReachability.Offline = true;
			try
			{
				// Going offline raises the Network is offline alert.
				App.Alert("Network is offline");
				Drive(DateTime.Now, 10);
				// A second's wait shows that positions are held while offline. Old pings are
				// cleared, so a new one must arrive afterwards.
				Thread.Sleep(1000);
				lock (server.Gate)
				{
					Assert.Empty(server.Positions);
					server.Pings.Clear();
				}
			}
			finally
			{
				NetworkReachability.Offline = false;
			}
			// Back online, all ten held positions are sent and a ping arrives.
			WaitFor(server, () => server.Positions.Count == 10 && server.Pings.ContainsKey("ZV-DEVICE-01"));
		}

		[Fact]
		public void PositionsOnTheRoadAreBatchedAndReportedForTheDriver()
		{
			var server = App.Fresh();
			App.LogOn();
			// start has no seconds or fractions, so the expected times 30 s apart compare equal to
			// the reported ones.
			var start = DateTime.Today.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes);
			Drive(start, 10);
			WaitFor(server, () => server.Positions.Count == 10);
			lock (server.Gate)
			{
				Assert.All(server.Positions, p => Assert.Equal(Driver1, p.DriverGUID));
				// Only every third position is reported, 30 s apart: start, start + 30 s … start +
				// 270 s.
				Assert.Equal(Enumerable.Range(0, 10).Select(i => start.AddSeconds(30 * i)), server.Positions.Select(p => p.Position.eventTime));
				// With GPSBatchSize 2, ten positions need five calls at most, and fewer when more
				// go at once.
				Assert.InRange(Calls(server, "ReportGeoPositions").Length, 2, 5);
			}
		}

		[Fact]
		public void TheAboutPageEmailsTheLogsAfterTheAdminPassword()
		{
			App.Fresh();
			App.Press(App.Showing<LoginDialogController>(), "AboutButton");
			var about = App.Showing<DialogViewController>();
			// Row 3 of the About dialog is the email-logs row.
			App.TapRow(about.TableView, 3);
			AdminPassword("device-secret");
			var mail = App.Showing<MFMailComposeViewController>();
			var app = (AppDelegate)UIApplication.SharedApplication.Delegate;
			Assert.Equal(new[] { AppSettings.SupportEmail }, mail.ToRecipients);
			// The old log is attached only when it exists, and null entries are dropped before the
			// names are compared.
			var files = new[] { Log.GetLogFileName(), Log.OldLogExists() ? Log.GetOldLogFileName() : null, app.ZalraVanDatabasePath, app.MivozaDatabasePath };
			Assert.Equal(files.Where(f => f != null).Select(System.IO.Path.GetFileName), mail.Attachments.Select(a => a.FileName));
			var log = mail.Attachments[0].Data.ToString();
			// The attachment is a non-empty prefix of the current log, which may have grown since
			// it was attached.
			Assert.True(log.Length > 0 && Log.GetLogFileText().StartsWith(log));
			App.OnMain(() => mail.Finish(MFMailComposeResult.Sent));
			App.Alert("Logs Sent to Support");
			Assert.Same(about, App.Showing<DialogViewController>());
		}
	}
}
