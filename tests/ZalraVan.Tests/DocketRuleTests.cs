/*
 * UI tests for the refusals and error paths around docket transfer and pushes. They cover a
 * missing transfer run number or the docket's own run, a wrong reason PIN, pushes that arrive
 * after the van has left the warehouse, and pushes while nobody is logged on. They reuse the job
 * tests' helpers for opening details, moving dockets on the server and picking runs, and they
 * check the screen, the local status and the server calls as those tests do.
 */
using System;
using System.Linq;
using Mivoza.Runtime.iOS;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Views;
using static ZalraVan.Tests.DocketJobTests;
using static ZalraVan.Tests.RunSheetJobTests;

namespace ZalraVan.Tests
{
	// The rules and error paths the docket and drop zone jobs rest on.
	public class DocketRuleTests
	{
		/// <summary>
		/// From location details the PIN field is hidden. Transfer is refused with no run number
		/// and then with 1001, and Cancel goes back with nothing changed.
		/// </summary>
		[Fact]
		public void TransferNeedsTheNumberOfAnotherActiveRunAndCancelLeavesTheDocket()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			var details = Details(runs, "S1");
			App.TapRow(App.Outlet<UITableView>(details, "DocketsTable"), 0);
			App.TapSheet("UnAllocate / Transfer");
			var transfer = App.Showing<TransferDocketsViewController>();
			Assert.True(App.OnMain(() => App.Outlet<UITextField>(transfer, "PinTF").Hidden));

			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 1);
			// Transfer tapped with the run number field still empty.
			App.TapAlert("Runsheet Number is Required", "OK");
			App.OnMain(() => App.Outlet<UITextField>(transfer, "RunNoTF").TypeText("1001"));
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 1);
			// Typing 1001, the docket's own run, gives Run Number Not Found, and the transfer
			// screen stays up.
			App.TapAlert("Run Number Not Found", "OK");
			Assert.Same(transfer, App.Visible);
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 2);

			Assert.Same(details, App.Showing<LocationWithDocketsDetailsViewController>());
			// The docket keeps its Acknowledged status from the download, and no transfer call
			// reached the server.
			Assert.Equal("Acknowledged", DocketManager.FindByGUID(Docket100102).Status);
			lock (server.Gate)
				Assert.DoesNotContain(server.Calls, c => c.Contains("TransferDocket"));
		}

		// At the warehouse the docket loading screen transfers dockets chosen with Select More, once a reason PIN is given.
		[Fact]
		public void TransferSeveralDocketsWhileLoadingTakesAReasonPin()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			var load = App.Showing<LoadDocketsViewController>();
			var table = App.OnMain(() => App.Find<UITableView>(load.View));
			App.TapRow(table, 0);
			App.TapSheet("UnAllocate / Transfer");
			var transfer = App.Showing<TransferDocketsViewController>();
			// Select More adds row 1 of the selection list to the docket already tapped on the
			// loading screen, giving two.
			App.OnMain(() => App.Outlet<UIButton>(transfer, "SelectMoreButton").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			var select = App.Showing<SelectDocketsTableController>();
			App.TapRow(App.OnMain(() => select.TableView), 1);
			App.TapSheet("SELECT");
			App.Tap(App.OnMain(() => select.NavigationItem.RightBarButtonItem));
			Assert.Same(transfer, App.Showing<TransferDocketsViewController>());
			var selected = App.Outlet<UITableView>(transfer, "DocketsTableView");
			Assert.Equal("2 Selected Dockets", App.OnMain(() => selected.Source.TitleForHeader(selected, 0)));

			PickRun(transfer, 0);
			App.OnMain(() => App.Outlet<UITextField>(transfer, "PinTF").TypeText("9999"));
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 1);
			// 9999 is refused with Invalid PIN; Retry keeps the screen open for a second PIN,
			// 4321, which is accepted.
			App.TapAlert("Invalid PIN", "Retry");
			App.OnMain(() => App.Outlet<UITextField>(transfer, "PinTF").TypeText("4321"));
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 1);
			App.TapAlert("Transfer Docket", "Yes");

			Assert.Same(load, App.Showing<LoadDocketsViewController>());
			// Both dockets leave the loading list and are marked Rejected locally.
			Assert.Empty(App.OnMain(() => ((DocketLoadingTableDataSource)table.Source).Dockets));
			Assert.All(new[] { Docket100101, Docket100102 }, uid => Assert.Equal("Rejected", DocketManager.FindByGUID(uid).Status));
			ServiceTests.WaitFor(server, () => server.Transfers.Count(t => t.ToRun == "1002") == 2);
			lock (server.Gate)
			{
				Assert.Contains("/mobile-runsheets TransferDockets", server.Calls);
				// Run 1002 now holds its own two dockets plus the two transferred in.
				Assert.Equal(new[] { "100101", "100102", "100201", "100202" }, server.Runs.Single(r => r.RunNumber == "1002").Dockets.Select(d => d.DocketNumber).OrderBy(n => n));
			}
		}

		// Once the van has left the warehouse a docket pushed in is turned away: rejected on the server, not added to the run.
		[Fact]
		public void DocketsPushedInAfterDepartingAreRejected()
		{
			var server = App.Fresh();
			App.LogOn();
			App.DownloadRun();
			App.LoadAtWarehouse();
			var runs = App.DepartWarehouse();
			// Moved on the server after departure, so the pushes below name dockets now assigned
			// to run 1001.
			MoveOnServer(server, Docket100201, Docket100202);

			App.Push("Docket Transferred", "Docket 100201 has been transferred to your run.", "Acknowledge Docket", "GUID", Docket100201);
			App.TapAlert("Docket Transferred", "Acknowledge Docket");
			App.TapAlert("Docket Removed", "Ok");
			App.Push("Dockets Transferred", "Docket 100202 has been transferred to your run.", "Acknowledge Dockets", "GUIDs", Docket100202);
			App.TapAlert("Dockets Transferred", "Acknowledge Dockets");
			App.TapAlert("Dockets Removed", "Ok");

			// The Run tab keeps its three sites; neither pushed docket adds its location.
			Assert.Equal(new[] { "S1", "S2", "C1" }, Sites(runs));
			Assert.All(new[] { Docket100201, Docket100202 }, uid => Assert.Equal("Rejected", DocketManager.FindByGUID(uid).Status));
			// Both dockets are reported to the server as Rejected and are not acknowledged.
			ServiceTests.WaitFor(server, () => server.DocketStatuses.Count(s => s.Status == "Rejected" && (s.Uid == Docket100201 || s.Uid == Docket100202)) == 2);
			lock (server.Gate)
				Assert.DoesNotContain(server.DocketAcks, a => a.Uid == Docket100201 || a.Uid == Docket100202);
		}

		// With nobody logged on a docket push leaves a reminder for later and a drop zone push fetches nothing.
		[Fact]
		public void PushesWhileLoggedOffFetchNothing()
		{
			// No LogOn, so the login dialog is up when the pushes arrive.
			var server = App.Fresh();

			App.Push("Drop Zones", "Drop zones are ready for run 1001.", "Retrieve Zones", "DropZone", "1001");
			App.TapAlert("Drop Zones", "Retrieve Zones");
			App.Push("Docket Transferred", "Docket 100201 has been transferred to your run.", "Acknowledge Docket", "GUID", Docket100201);
			App.TapAlert("Docket Transferred", "Acknowledge Docket");

			// Exactly one reminder is scheduled, for the docket push, due four to five minutes on.
			App.WaitFor(() => UIApplication.SharedApplication.ScheduledLocalNotifications.Length == 1);
			var reminder = App.OnMain(() => UIApplication.SharedApplication.ScheduledLocalNotifications).Single();
			Assert.StartsWith("A Docket dispatch message has been sent.", reminder.AlertBody);
			Assert.InRange(reminder.FireDate.NSDateToDateTime(), DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(5));
			App.Showing<LoginDialogController>();
			// Neither push fetched a docket or drop zones from the server.
			lock (server.Gate)
				Assert.DoesNotContain(server.Calls, c => c.Contains("GetDocket") || c.Contains("GetDropZonesForItems"));
		}
	}
}
