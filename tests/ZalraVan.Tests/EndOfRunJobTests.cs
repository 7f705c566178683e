using System;
using System.Linq;
using Foundation;
using ObveTra.Sdk.iOS;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using static ZalraVan.Tests.LocationJobTests;
using static ZalraVan.Tests.RunSheetJobTests;

namespace ZalraVan.Tests
{
	// Finding an item, drop zones on the unload screen, the return to the warehouse and the end of the run, each job
	// from the program's start through its screens.
	public class EndOfRunJobTests
	{
		/// <summary>
		/// The returned lamp's barcode, the same one scanned at S2 on pickup.
		/// </summary>
		internal const string Lamp = "Z1001031SD100103P000301WH";

		// The run started: S1 delivered, S2 picked up, C1 delivered and paid; "Run Completed?" answered (Continue: its tip too).
		// Leaves the Run tab or the end of day screen, the returned lamp (S2 -> WH) still on the van.
		internal static void DoTheRun(string answer)
		{
			App.Deliver("S1");
			App.Depart();
			App.PickUp("S2");
			App.Depart();
			App.Deliver("C1", "Alice Brown");
			// answer is the alert's button title: "Continue" or "Confirm End of Day".
			App.TapAlert("Run Completed?", answer);
			if (answer == "Continue")
				App.TapAlert("Tip: Return to Warehouse", "Ok");
		}

		// The items a table lists, as its cells show them (description), with the zone each item holds.
		internal static string[] Listed(UITableView table)
		{
			// Rows come from the source's count for section 0. An item with no zone shows its
			// description alone, so " Zone " appears only once zones have arrived.
			return App.OnMain(() => Enumerable.Range(0, (int)table.Source.RowsInSection(table, 0)).Select(r =>
				App.Outlet<UILabel>(table.Source.GetCell(table, NSIndexPath.FromRowSection(r, 0)), "DescriptionLBL").Text
				+ (((ItemTableDataSource)table.Source).Items[r].Zone is string zone ? " " + zone : "")).ToArray());
		}

		/// <summary>
		/// This edits only the server's copy, so it must run before the run is downloaded.
		/// </summary>
		internal static void RemoveFromTheRun(Server.BackEnd server, string docketUID)
		{
			lock (server.Gate)
				server.Runs.Single(r => r.Guid == Run1001).Dockets.RemoveAll(d => d.DocketUID == docketUID);
		}

		// The run without its store pickup started: C1 cannot be done, at S1 the bookcase cannot be unloaded; "Run Completed?"
		// answered Continue. Leaves the Run tab, nothing delivered.
		internal static void NothingDelivered(Server.BackEnd server)
		{
			// Without the pickup nothing is picked up at S2 and nothing new comes back to the
			// warehouse.
			RemoveFromTheRun(server, StorePickup);
			App.StartRun();
			App.Details("C1");
			App.Menu("Cannot Complete");
			// Segment 0 confirms the location as unable to complete.
			App.Segment(App.Showing<UnableToUnLoadLocationViewController>(), "ConfirmCancelBTNS", 0);
			App.Tap(App.OnMain(() => App.Arrive("S1").NavigationItem.RightBarButtonItem));
			App.TapRow(App.Outlet<UITableView>(App.Showing<ArriveLocationController>(), "ItemsTable"), 0);
			App.TapSheet("Unable to Unload");
			App.Segment(App.Showing<UnableToUnloadItemsViewController>(), "CompleteCancelButtons", 0);
			App.TapAlert("Unload Unsuccessful", "Ok");
			App.TapAlert("Location Complete", "No");
			App.Depart();
			App.TapAlert("Run Completed?", "Continue");
			App.TapAlert("Tip: Return to Warehouse", "Ok");
		}

		// LocationJobTests goes through Find Item to record items; here the search itself: what is typed filters, a row opens.
		[Fact]
		public void FindItemListsTheItemsMatchingWhatIsTypedAndOpensOne()
		{
			var server = App.Fresh();
			ThreeItemsForTheStore(server);
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S1").NavigationItem.RightBarButtonItem));
			App.Showing<ArriveLocationController>();

			App.Menu("Find Item");
			var search = App.Showing<SearchViewController>();
			var table = App.Outlet<UITableView>(search, "ItemsTable");
			// Typing replaces the search text. The listing is read back after the filter has run.
			Func<string, string[]> find = text =>
			{
				App.OnMain(() => App.Outlet<UITextField>(search, "SearchTF").TypeText(text));
				return Listed(table);
			};
			Assert.Equal(new[] { "Bookcase", "Shelf", "Cabinet" }, Listed(table));
			// Matching ignores case and covers barcodes as well as descriptions. The lamp belongs
			// to another docket, so it never shows. A blank search filters nothing.
			Assert.Equal(new[] { "Shelf" }, find("SHEL"));
			Assert.Equal(new[] { "Cabinet" }, find("p000203"));
			Assert.Empty(find("lamp"));
			Assert.Equal(new[] { "Bookcase", "Shelf", "Cabinet" }, find(" "));

			// "cab" leaves the cabinet alone at row 0.
			find("cab");
			App.TapRow(table, 0);
			App.TapSheet("Item Details");
			var item = App.Showing<ItemDetailsController>();
			Assert.Equal(("Cabinet", "Z1001023TF100102P000203S1"), App.OnMain(() => (item.Title, App.Outlet<UILabel>(item, "BarcodeLBL").Text)));
			// Opening the details leaves the item as it was.
			Assert.Equal("PickedUp", ItemOf(StoreDelivery, "Cabinet").Status);
		}

		// The home cannot be done and the bookcase cannot be unloaded at the store: back at the warehouse through the Run menu's
		// Log Off the zones are asked for, and when the back end says they are ready the unload screen's items have them.
		[Fact]
		public void DropZonesPushedAfterTheReturnReachTheItemsOnTheUnloadScreen()
		{
			var server = App.Fresh();
			NothingDelivered(server);

			App.Menu("Log Off");
			App.TapAlert("Log Off", "Return to Warehouse");
			var unload = App.Showing<UnloadLocationItemsViewController>();
			var table = App.Outlet<UITableView>(unload, "ItemsTable");
			Assert.Equal(new[] { "Armchair", "Footstool", "Bookcase" }, Listed(table));
			// Wait until the request and the bookcase's status are on the server before pushing,
			// so the push finds them.
			ServiceTests.WaitFor(server, () => server.Calls.Contains("/mobile-runsheets RequestDropZonesForItems")
				&& App.OnServer(server, StoreDelivery).Items.Single().Status == "UnableToUnload");

			App.Push("Drop Zones", "Drop zones are ready for run 1001.", "Retrieve Zones", "DropZone", "1001");
			App.TapAlert("Drop Zones", "Retrieve Zones");

			// Zones are fetched after the push answers, so wait until every row has one.
			App.WaitFor(() => Listed(table).All(i => i.Contains(" Zone ")));
			Assert.Equal(new[] { "Armchair Zone A", "Footstool Zone A", "Bookcase Zone B" }, Listed(table));
			// A zone added to an item leaves its status as it was.
			Assert.Equal(("Zone B", "UnableToUnload"), (ItemOf(StoreDelivery, "Bookcase").Zone, ItemOf(StoreDelivery, "Bookcase").Status));
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetDropZonesForItems", server.Calls);
			App.TapRow(table, 2);
			App.TapSheet("Item Details");
			Assert.Equal("Zone B", App.OnMain(() => App.Outlet<UILabel>(App.Showing<ItemDetailsController>(), "ZoneLBL").Text));
		}

		[Fact]
		public void BackAtTheWarehouseTheReturnedItemIsScannedOffTheVanAndTheRunIsCompleted()
		{
			var server = App.Fresh();
			App.StartRun();
			DoTheRun("Continue");

			App.Menu("Return to Warehouse");
			App.TapAlert("Return to Warehouse", "Yes");
			var unload = App.Showing<UnloadLocationItemsViewController>();
			Assert.Equal(new[] { "Returned lamp" }, Listed(App.Outlet<UITableView>(unload, "ItemsTable")));
			// The lamp is the only item listed, so this one scan completes the unloading.
			DTDevices.SharedDevice.Scan(Lamp, 0);
			App.TapAlert("Unloading Completed", "Log Off");

			App.Showing<LoginDialogController>();
			Assert.Equal("Completed", RunSheetManager.FindByGUID(Run1001).Status);
			Assert.Equal(("Completed", "Delivered"), (DocketManager.FindByGUID(StorePickup).Status, ItemOf(StorePickup, "Returned lamp").Status));
			// No device driver left on the server means the log off has reached it.
			ServiceTests.WaitFor(server, () => server.DeviceDrivers.Count == 0 && App.OnServer(server, StorePickup).Status == "Completed");
			lock (server.Gate)
				Assert.Equal(new[] { "ReturnedToWarehouse", "Completed" }, server.RunStatuses.Select(s => s.Status).SkipWhile(s => s != "ReturnedToWarehouse"));
			Assert.Equal("Delivered", App.OnServer(server, StorePickup).Items.Single().Status);
		}

		[Fact]
		public void EndOfDayWithNothingToReturnClosesTheDayCompletesTheRunAndLogsOff()
		{
			var server = App.Fresh();
			// With nothing picked up the van returns empty, so end of day can complete the run at
			// once.
			RemoveFromTheRun(server, StorePickup);
			App.StartRun();
			App.Deliver("S1");
			App.Depart();
			App.Deliver("C1", "Alice Brown");
			App.TapAlert("Run Completed?", "Confirm End of Day");

			Assert.Equal("End of Day for 1001", App.OnMain(() => App.Showing<EndOfDayViewController>().Title));
			App.TapAlert("Log Off", "Log off");

			App.Showing<LoginDialogController>();
			Assert.Equal("Completed", RunSheetManager.FindByGUID(Run1001).Status);
			ServiceTests.WaitFor(server, () => server.DeviceDrivers.Count == 0 && server.EndOfDays.ContainsKey("1001"));
			lock (server.Gate)
				Assert.Equal(new[] { "EndOfDay", "Completed" }, server.RunStatuses.Select(s => s.Status).SkipWhile(s => s != "EndOfDay"));
			Assert.All(new[] { StoreDelivery, HomeDelivery }, d => Assert.Equal("Completed", App.OnServer(server, d).Status));
		}
	}
}
