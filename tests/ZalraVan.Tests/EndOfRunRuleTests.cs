using System;
using System.Linq;
using ObveTra.Sdk.iOS;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using static ZalraVan.Tests.EndOfRunJobTests;
using static ZalraVan.Tests.LocationJobTests;
using static ZalraVan.Tests.RunSheetJobTests;

namespace ZalraVan.Tests
{
	// The rules and error paths the return to the warehouse and the end of the run rest on.
	public class EndOfRunRuleTests
	{
		// The Run menu's end of day waits for every location, then offers the return first; a day ended with the lamp still on the
		// van is not the run's end: the run stays open and the return still lists the lamp.
		[Fact]
		public void EndOfDayFromTheRunMenuWithItemsOnTheVanLeavesTheRunOpenForTheReturn()
		{
			var server = App.Fresh();
			var runs = App.StartRun();
			// Before any location is done, Log Off only answers with an error.
			App.Menu("Log Off");
			App.TapAlert("End of Day Error", "Ok");
			DoTheRun("Continue");

			App.Menu("Log Off");
			var choice = App.Alert("Log Off");
			// The return is offered before the end of day.
			Assert.Equal(("Return to Warehouse", "Confirm End of Day"), App.OnMain(() => (choice.ButtonTitle(0), choice.ButtonTitle(1))));
			App.TapAlert("Log Off", "Confirm End of Day");
			var endOfDay = App.Showing<EndOfDayViewController>();
			Assert.Equal(new[] { "Returned lamp" }, Listed(App.Outlet<UITableView>(endOfDay, "ItemsTable")));
			// Segment 0 continues with the lamp still listed.
			App.Segment(endOfDay, "ContinueCancelBTNS", 0);
			App.TapAlert("Log Off", "Remain Logged On");

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// EndOfDay on the device, not Completed, because the lamp still has to come off.
			Assert.Equal("EndOfDay", RunSheetManager.FindByGUID(Run1001).Status);
			ServiceTests.WaitFor(server, () => server.EndOfDays.ContainsKey("1001") && server.RunStatuses.Any(s => s.Status == "EndOfDay"));
			lock (server.Gate)
				Assert.DoesNotContain(server.RunStatuses, s => s.Status == "Completed");

			App.Menu("Return to Warehouse");
			App.TapAlert("Return to Warehouse", "Yes");
			Assert.Equal(new[] { "Returned lamp" }, Listed(App.Outlet<UITableView>(App.Showing<UnloadLocationItemsViewController>(), "ItemsTable")));
		}

		// The Run menu's Return to Warehouse: nothing to return without a run; just after leaving the warehouse (its depart not yet
		// sent) back to loading; later refused as expired; after the first location refused until every location is done.
		[Fact]
		public void ReturnToWarehouseFromTheRunMenuDependsOnWhereTheRunIs()
		{
			var server = App.Fresh();
			App.LogOn();
			App.Menu("Return to Warehouse");
			App.TapAlert("Nothing to Return", "Ok");
			App.DownloadRun();
			App.LoadAtWarehouse();
			// The server's settings give a grace window of 5 s; the first departure's is a minute, which a busy machine does not outlast.
			ZalraVan.Settings.IOS.Settings.DepartUpdateDelay = 60;
			var runs = App.DepartWarehouse();

			App.Menu("Return to Warehouse");
			App.Showing<LoadDocketsViewController>();
			// Within the grace window the return reopens loading. The warehouse is arrived again,
			// the run is back to Started and the pending depart is dropped.
			Assert.Equal(("Arrived", "Started"), App.OnMain(() => (runs.WarehouseLocationsWithDockets[0].Location.Status, runs.RunSheet.Status)));
			Assert.Equal(ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING, AppDelegate.WorkFlow.CurrentState);
			Assert.Empty(ApplicationStateManager.Current.GetScheduledDepartUpdatesList());
			App.TapAlert("Loading Completed", "Continue");
			// Five seconds, so the second departure is sent while the test runs.
			ZalraVan.Settings.IOS.Settings.DepartUpdateDelay = 5;
			App.DepartWarehouse();

			// Once the pending update is sent the window is gone.
			App.WaitFor(() => ApplicationStateManager.Current.GetScheduledDepartUpdatesList().Count == 0);
			App.Menu("Return to Warehouse");
			Assert.Equal("Your chance to return to the warehouse has expired.", App.Alert("Cannot Return to Warehouse").Message);
			App.TapAlert("Cannot Return to Warehouse", "Ok");
			App.Deliver("S1");
			App.Depart();
			App.Menu("Return to Warehouse");
			Assert.StartsWith("The Run has been started and you should complete all locations", App.Alert("Cannot Return to Warehouse").Message);
			App.TapAlert("Cannot Return to Warehouse", "Ok");

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			Assert.Equal(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, AppDelegate.WorkFlow.CurrentState);
			// Both departures reach the server, with the return's Started between them.
			ServiceTests.WaitFor(server, () => server.RunStatuses.Count(s => s.Status == "DepartedWarehouse") == 2);
			lock (server.Gate)
				Assert.Equal(new[] { "DepartedWarehouse", "Started", "DepartedWarehouse" }, server.RunStatuses.Select(s => s.Status).SkipWhile(s => s != "DepartedWarehouse"));
		}

		// Back with nothing delivered, through the Run menu's Return to Warehouse: the home's unable to complete is sent on arrival;
		// an item not on the van is refused; the bookcase unable to unload is scanned back in and its docket completed;
		// the home's undelivered items need no scan, so the run is completed with them still undelivered.
		[Fact]
		public void ReturnWithNothingDeliveredSendsTheHomeScansTheBookcaseBackAndCompletesTheRun()
		{
			var server = App.Fresh();
			NothingDelivered(server);

			App.Menu("Return to Warehouse");
			App.TapAlert("Return to Warehouse", "Yes");
			App.Showing<UnloadLocationItemsViewController>();
			// The home's unable to complete is sent on arrival at the warehouse, before any scan.
			ServiceTests.WaitFor(server, () => App.OnServer(server, HomeDelivery).DeliveryLocation.Status == "UnableToComplete");
			Assert.NotNull(App.OnServer(server, HomeDelivery).ReasonUID);
			// This barcode belongs to no item on the van.
			DTDevices.SharedDevice.Scan("Z1002011TF100201P000401C2", 0);
			App.WaitFor(() => MessageBar.MessageBarManager.SharedInstance.Shown.Last().Title == "ERROR! Incorrect Item");
			DTDevices.SharedDevice.Scan("Z1001021TF100102P000201S1", 0);
			App.TapAlert("Unloading Completed", "Log Off");

			App.Showing<LoginDialogController>();
			Assert.Equal(("Completed", "ReturnedToWarehouse"), (DocketManager.FindByGUID(StoreDelivery).Status, ItemOf(StoreDelivery, "Bookcase").Status));
			var home = DocketManager.FindByGUID(HomeDelivery);
			// The docket itself stays Started while its items are UnableToDeliver.
			Assert.Equal("Started UnableToDeliver UnableToDeliver", string.Join(" ", home.Items.Select(i => i.Status).Prepend(home.Status)));
			ServiceTests.WaitFor(server, () => App.OnServer(server, StoreDelivery).Status == "Completed" && server.RunStatuses.Any(s => s.Status == "Completed")
				&& server.DeviceDrivers.Count == 0);
			Assert.Equal("ReturnedToWarehouse", App.OnServer(server, StoreDelivery).Items.Single().Status);
			Assert.Equal("Started", App.OnServer(server, HomeDelivery).Status);
		}
	}
}
