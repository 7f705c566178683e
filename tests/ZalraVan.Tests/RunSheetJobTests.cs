/*
 * Drives the app end to end through its screens against a fake server, then checks the screens,
 * the stored run and dockets, and what the server recorded. Every test here begins with App.Fresh
 * and App.LogOn, and most then call App.DownloadRun, because run-only menus such as Reject Run and
 * Order Run exist only once a run is on the device. Reads and taps on views go through App.OnMain
 * so they run on the main thread. Server collections are read under server.Gate, and uploads that
 * happen in the background are awaited with ServiceTests.WaitFor before anything is asserted.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;
using Mivoza.Runtime.iOS;
using UICalendar;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.DataAccessLayer;
using ZalraVan.Views;

namespace ZalraVan.Tests
{
	// The run sheet and the warehouse, each job from the program's start through its screens.
	public class RunSheetJobTests
	{
		/// <summary>
		/// Guids of the runs held by the fake server. RunSheetRuleTests reaches them, and the
		/// helpers below, through a static import.
		/// </summary>
		internal const string Run1001 = "a1000000-0000-4000-8000-000000001001";
		internal const string Run1002 = "a1000000-0000-4000-8000-000000001002";

		/// <summary>
		/// Returns the site codes in the controller's current Locations order, so order checks can
		/// compare one array.
		/// </summary>
		internal static string[] Sites(RunSheetViewController runs)
		{
			return App.OnMain(() => runs.Locations.Select(l => l.Location.SiteCode).ToArray());
		}

		/// <summary>
		/// Asks the slide menu's table source for the cell in section 0 and returns its text. The
		/// first row follows the workflow: Download Run with no run, Reject Run after a download,
		/// and Next Location once loading starts.
		/// </summary>
		internal static string MenuRow(RunSheetViewController runs, int row)
		{
			return App.OnMain(() =>
			{
				// The cast throws InvalidCastException if the menu controller is not a
				// UITableViewController.
				var table = ((UITableViewController)runs.SlideMenuController().GetMenuViewController()).TableView;
				return table.Source.GetCell(table, NSIndexPath.FromRowSection(row, 0)).TextLabel.Text;
			});
		}

		[Fact]
		public void DownloadRunFromTheRunMenuAcknowledgesItAndListsItsLocations()
		{
			var server = App.Fresh();
			App.LogOn();
			Assert.Equal("Download Run", MenuRow(App.Showing<RunSheetViewController>(), 0));

			var runs = App.DownloadRun();

			Assert.Equal(new[] { "S1", "S2", "C1" }, Sites(runs));
			var table = App.Outlet<UITableView>(runs, "LocationTableView");
			Assert.Equal(3, App.OnMain(() => table.VisibleCells.Length));
			// The expected header has two spaces before "Run". The assertion compares the exact
			// text the screen builds.
			Assert.Equal("Locations for  Run 1001", App.OnMain(() => table.GetHeaderView(0).TextLabel.Text));
			Assert.Equal("Reject Run", MenuRow(runs, 0));
			Assert.Equal(Run1001, ApplicationStateManager.Current.RunSheetGuid);
			Assert.Equal("Acknowledged", RunSheetManager.FindByGUID(Run1001).Status);
			// The acknowledgement is sent in the background, so the test polls the server instead
			// of asserting at once.
			ServiceTests.WaitFor(server, () => server.RunAcks.Any(a => a.Uid == Run1001 && a.DeviceId == "ZV-DEVICE-01"));
			// Calls are recorded off the test thread; Gate must be held while the list is read.
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetRunSheetForDevice", server.Calls);
		}

		[Fact]
		public void RunOfferedByPushIsDownloadedAndAcknowledged()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.Showing<RunSheetViewController>();

			// The push carries the run guid under the key GUID. Accepting it downloads that run by
			// guid, which is why GetRunSheet is expected here and not GetRunSheetForDevice.
			App.Push("New Run", "Run 1002 has been dispatched to you.", "Accept", "GUID", Run1002);
			App.TapAlert("New Run", "Accept");

			// The download started by the alert finishes in the background, so the test waits for
			// both the run and its three locations.
			App.WaitFor(() => runs.RunSheet != null && runs.Locations.Count == 3);
			Assert.Equal(new[] { "S1", "S3", "C2" }, Sites(runs));
			Assert.Same(runs, App.Visible);
			// The slide menu controller's title shows the run number of the run now on screen.
			Assert.Equal("1002", App.OnMain(() => runs.SlideMenuController().Title));
			Assert.Equal(Run1002, ApplicationStateManager.Current.RunSheetGuid);
			Assert.Equal("Acknowledged", RunSheetManager.FindByGUID(Run1002).Status);
			ServiceTests.WaitFor(server, () => server.RunAcks.Any(a => a.Uid == Run1002));
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetRunSheet", server.Calls);
		}

		[Fact]
		public void RejectRunWithTheReasonPinSendsRejectedAndTakesTheRunOffTheDevice()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			App.Menu("Reject Run");
			var reject = App.Showing<RejectRunViewController>();
			// This reason PIN is accepted; RunSheetRuleTests shows 9999 being refused with Invalid
			// PIN.
			App.OnMain(() => App.Outlet<UITextField>(reject, "PinTF").TypeText("1234"));
			// Segment 0 is the Reject side of the two buttons.
			App.Segment(reject, "RejectCancelBTNS", 0);
			App.TapAlert("Reject Run", "Yes");

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// The run is cleared in the background, so the test polls until the sheet and its list
			// are empty.
			App.WaitFor(() => runs.RunSheet == null && runs.Locations.Count == 0);
			Assert.Equal("Download Run", MenuRow(runs, 0));
			Assert.Null(RunSheetManager.FindByGUID(Run1001));
			Assert.Equal(ApplicationStateManager.APPLICATION_STATUS.NO_RUN, AppDelegate.WorkFlow.CurrentState);
			ServiceTests.WaitFor(server, () => server.RunStatuses.Any(s => s.Uid == Run1001 && s.Status == "Rejected"));
			// After the rejection the server no longer holds a driver for the run.
			lock (server.Gate)
				Assert.False(server.RunDrivers.ContainsKey(Run1001));
		}

		[Fact]
		public void OrderTheRunByMovingDraggingAndOrderRunThenAddALocation()
		{
			App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			var table = App.Outlet<UITableView>(runs, "LocationTableView");

			// Move Up on the second row.
			App.TapRow(table, 1);
			App.TapSheet("Move Up");
			// Move Up swaps rows 1 and 0, so S1,S2,C1 becomes S2,S1,C1.
			Assert.Equal(new[] { "S2", "S1", "C1" }, Sites(runs));

			// Long press on the first row, dragged to the third.
			var press = App.OnMain(() => table.GestureRecognizers.OfType<UILongPressGestureRecognizer>().Single());
			// The three states are fired in the order a real press goes through, at points on the
			// table.
			App.OnMain(() => press.Fire(UIGestureRecognizerState.Began, new CGPoint(100, 45)));
			App.OnMain(() => press.Fire(UIGestureRecognizerState.Changed, new CGPoint(100, 225)));
			App.OnMain(() => press.Fire(UIGestureRecognizerState.Ended, new CGPoint(100, 225)));
			Assert.Equal(new[] { "C1", "S1", "S2" }, Sites(runs));

			// Order Run: the third row dragged by its reorder control to the top, then Done.
			App.Menu("Order Run");
			App.TapAlert("Starting Run Ordering", "OK");
			Assert.Equal("Done", App.OnMain(() => runs.NavigationItem.RightBarButtonItem.Title));
			// Dragging row 2 to row 0 turns C1,S1,S2 into S2,C1,S1.
			App.OnMain(() => table.Source.MoveRow(table, NSIndexPath.FromRowSection(2, 0), NSIndexPath.FromRowSection(0, 0)));
			// Tapping Done leaves editing mode and saves the order, which the stored LocationOrder
			// then matches when sorted by LocIndex.
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			Assert.False(App.OnMain(() => runs.TableViewEditingEnabled));
			Assert.Equal(new[] { "S2", "C1", "S1" }, Sites(runs));
			Assert.Equal(new[] { "S2", "C1", "S1" }, ApplicationStateManager.Current.LocationOrder.OrderBy(l => l.LocIndex).Select(l => l.SiteCode));

			// Add Location to Run: the store not in the run, picked and selected, opens at the end of the run.
			App.Menu("Add Location to Run");
			var add = App.Showing<NewLocationViewController>();
			// Add Location opens with the one store not yet in the run already selected.
			Assert.Equal("Store Frankston", App.OnMain(() => add.SelectedLocation.Name));
			App.Segment(add, "SelectCancelBtns", 0);
			Assert.Equal("S3", App.Showing<LocationDetailsViewController>().Location.SiteCode);
		}

		[Fact]
		public void LoadAtTheWarehouseThenDepartWithASignature()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			// The home delivery cannot be loaded: its reason picked, a PIN given.
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			var load = App.Showing<LoadDocketsViewController>();
			var dockets = App.OnMain(() => App.Find<UITableView>(load.View));
			// The row is found by docket number, so the test does not depend on the order of the
			// data source.
			App.TapRow(dockets, App.OnMain(() => ((DocketLoadingTableDataSource)dockets.Source).Dockets.FindIndex(d => d.DocketNumber == "100101")));
			App.TapSheet("LOAD");
			App.TapAlert("Load Docket 100101", "Unable to Load");
			var unable = App.Showing<UnableToLoadDocketViewController>();
			App.OnMain(() =>
			{
				// Picker row 1 gives the reason whose UID is checked below. The same row gives the
				// same UID for a location in RunSheetRuleTests.
				App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true);
				App.Outlet<UITextField>(unable, "PinTF").TypeText("4321");
			});
			App.Segment(unable, "CompleteCancelButtons", 0);
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			var docket = DocketManager.FindByGUID("dc000000-0000-4000-8000-000000100101");
			Assert.Equal("c0de0000-0000-4000-8000-000000000802", docket.ReasonUID);
			Assert.Equal("4321", docket.ReasonPIN);
			// Every item of the unloadable docket is marked UnableToPickup, not only one of them.
			Assert.All(docket.Items, i => Assert.Equal("UnableToPickup", i.Status));

			// Load again: the store delivery is loaded; the signature screen left once with Back, then signed for and departed.
			App.Press(App.LoadAtWarehouse(), "SignatureBTN");
			App.Showing<SignatureViewController>();
			// Leaving the signature screen once with Back must not stop DepartWarehouse from
			// signing and departing afterwards.
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));
			App.DepartWarehouse();

			Assert.Equal("DepartedWarehouse", RunSheetManager.FindByGUID(Run1001).Status);
			Assert.Equal(ApplicationStateManager.APPLICATION_STATUS.DEPARTED, AppDelegate.WorkFlow.CurrentState);
			Assert.Equal("Next>>", App.OnMain(() => runs.NavigationItem.RightBarButtonItem.Title));
			// C1 no longer appears after the home docket was rejected; only the store sites
			// remain.
			Assert.Equal(new[] { "S1", "S2" }, Sites(runs));
			Assert.Equal("Rejected", DocketManager.FindByGUID("dc000000-0000-4000-8000-000000100101").Status);
			// The unallocation goes on a queue of its own: it may come after the departure.
			ServiceTests.WaitFor(server, () => server.RunStatuses.Any(s => s.Uid == Run1001 && s.Status == "DepartedWarehouse")
				&& server.Unallocated.Contains("dc000000-0000-4000-8000-000000100101"));
			// The exact sequence shows that no status other than Started and DepartedWarehouse was
			// sent for the run.
			lock (server.Gate)
				Assert.Equal(new[] { "Started", "DepartedWarehouse" }, server.RunStatuses.Select(s => s.Status));

			// Next>>: the first location not done yet opens.
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			Assert.Equal("S1", App.Showing<LocationDetailsViewController>().Location.SiteCode);
			var signed = RunSheetManager.FindByGUID(Run1001).Dockets.Single(d => d.DocketNumber == "100102");
			// The signature given while departing becomes the single proof of delivery on the
			// loaded store docket.
			Assert.Equal("Wendy Warehouse", signed.Pops.Single().ReceiverName);
			Assert.All(signed.Items, i => Assert.Equal("PickedUp", i.Status));
		}

		[Fact]
		public void DeliveryWindowsShowTheRunsDayAndTheListChangesAHomeWindow()
		{
			var server = App.Fresh();
			App.LogOn();
			App.DownloadRun();

			// The Delivery windows tab: a block for each location of the run.
			App.OnMain(() => AppDelegate.tabBarController.TapTab(1));
			var windows = App.Showing<DeliveryWindowViewController>();
			var blocks = App.OnMain(() => Blocks(windows.DayView));
			Assert.Equal(new[] { "Customer Delivery @ Alice Brown", "Store Delivery @ Store Richmond", "Store Pickup @ Store Box Hill" }, blocks.Select(b => b.Title).OrderBy(t => t));
			var home = blocks.Single(b => b.Title.EndsWith("Alice Brown"));
			// The home delivery's window runs from 9:00 to 11:00 on today's date.
			Assert.Equal(DateTime.Today.AddHours(9), home.startDate);
			Assert.Equal(DateTime.Today.AddHours(11), home.endDate);
			App.OnMain(() => windows.DayView.OnEventClicked(home));
			Assert.Equal("Delivery Window", App.Showing<ScheduledEventEditor>().Title);
			App.OnMain(() => AppDelegate.DeliveryWindowNavigationController.PopViewController(true));

			// Before departing, the home delivery's window is moved on the delivery window list.
			App.OnMain(() => AppDelegate.tabBarController.TapTab(0));
			App.LoadAtWarehouse();
			var depart = App.Showing<DepartWarehouseViewController>();
			// The signature button is fired directly, then signed. With a home delivery still on
			// the run, departing opens the delivery window list before the run sheet.
			App.OnMain(() => App.Outlet<UIButton>(depart, "SignatureBTN").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			App.Sign("Wendy Warehouse");
			App.Tap(App.OnMain(() => App.Showing<DepartWarehouseViewController>().NavigationItem.RightBarButtonItem));
			var list = App.Showing<DeliveryWindowListViewController>();
			// The list shows the stored window as formatted times, here 9:00 AM - 11:00 AM.
			Assert.Equal("9:00 AM - 11:00 AM", App.OnMain(() => list.TableView.CellAt(NSIndexPath.FromRowSection(0, 0)).DetailTextLabel.Text));
			App.TapRow(App.OnMain(() => list.TableView), 0);
			var editor = App.Showing<DeliveryWindowEditorViewController>();
			// The window moves from 9–11 to 13–15, shown below as 1:00 PM - 3:00 PM.
			SetTime(editor, "Start Time", DateTime.Today.AddHours(13));
			SetTime(editor, "End Time", DateTime.Today.AddHours(15));
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));
			Assert.Equal("1:00 PM - 3:00 PM", App.OnMain(() => App.Showing<DeliveryWindowListViewController>().TableView.CellAt(NSIndexPath.FromRowSection(0, 0)).DetailTextLabel.Text));
			// Confirming the list writes the new times to the docket and returns to the run sheet.
			App.Tap(App.OnMain(() => list.NavigationItem.RightBarButtonItem));

			App.Showing<RunSheetViewController>();
			var docket = DocketManager.FindByGUID("dc000000-0000-4000-8000-000000100101");
			Assert.Equal(DateTime.Today.AddHours(13), docket.WindowStart);
			Assert.Equal(DateTime.Today.AddHours(15), docket.WindowEnd);
			App.OnMain(() => AppDelegate.tabBarController.TapTab(1));
			// The calendar controller is the same instance as before, and its blocks now show the
			// new start time.
			Assert.Same(windows, App.Showing<DeliveryWindowViewController>());
			home = App.OnMain(() => Blocks(windows.DayView)).Single(b => b.Title.EndsWith("Alice Brown"));
			Assert.Equal(DateTime.Today.AddHours(13), home.startDate);
		}

		/// <summary>
		/// Searches the view tree depth first and stops at each event block, so blocks nested
		/// inside blocks are not counted.
		/// </summary>
		static CalendarDayScheduledEventView[] Blocks(UIView view)
		{
			return view is CalendarDayScheduledEventView block ? new[] { block } : view.Subviews.SelectMany(Blocks).ToArray();
		}

		// The user taps the time's button and turns the picker of the sheet it opens to the time.
		static void SetTime(DeliveryWindowEditorViewController editor, string button, DateTime time)
		{
			// Matches the button by title prefix, for example Start Time. Single throws if no
			// button or more than one matches.
			App.OnMain(() => Buttons(editor.View).Single(b => b.Title(UIControlState.Normal).StartsWith(button)).SendActionForControlEvents(UIControlEvent.TouchUpInside));
			// The sheet title is matched by the first word of the button name, for example Start
			// for Start Time.
			App.WaitFor(() => UIActionSheet.Visible.Any(s => s.Title.Contains(button.Split(' ')[0])));
			App.OnMain(() =>
			{
				var sheet = UIActionSheet.Visible.Last();
				var picker = App.Find<UIDatePicker>(sheet);
				picker.Date = time.DateTimeToNSDate();
				// Setting Date in code does not send ValueChanged in UIKit, so it is sent here so
				// the editor reads the new time.
				picker.SendActionForControlEvents(UIControlEvent.ValueChanged);
				// The sheet must hold exactly one button, and that button closes the sheet.
				Buttons(sheet).Single().SendActionForControlEvents(UIControlEvent.TouchUpInside);
			});
		}

		/// <summary>
		/// Returns the view itself if it is a button, then every button below it, in depth-first
		/// order.
		/// </summary>
		static UIButton[] Buttons(UIView view)
		{
			return (view is UIButton b ? new[] { b } : new UIButton[0]).Concat(view.Subviews.SelectMany(Buttons)).ToArray();
		}
	}
}
