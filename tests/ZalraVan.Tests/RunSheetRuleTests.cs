/*
 * Checks the refusals and error paths around the run sheet and the warehouse: no run for a driver,
 * repeated and competing pushes, a wrong PIN, ordering after departure, loading item by item, and
 * a location that cannot be completed. The tests use the App helpers, and the run guids, Sites and
 * MenuRow from RunSheetJobTests through the static import. Server data can be changed under
 * server.Gate before logging on, so the run that is then downloaded has a different shape.
 */
using System;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using ObveTra.Sdk.iOS;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using static ZalraVan.Tests.RunSheetJobTests;

namespace ZalraVan.Tests
{
	// The rules and error paths the run sheet and warehouse jobs rest on.
	public class RunSheetRuleTests
	{
		[Fact]
		public void DownloadWithNoRunForTheDriverSaysSo()
		{
			var server = App.Fresh();
			// This driver and van have no run on the server, so the download finds nothing.
			App.LogOn("driver2", "pass2", "VAN-2");
			var runs = App.Showing<RunSheetViewController>();

			App.Menu("Download Run");
			App.TapAlert("Download Run", "Yes");
			App.TapAlert("Could not Download a Run", "Ok");

			Assert.Null(runs.RunSheet);
			// Nothing was stored, so the manager has no current run.
			Assert.Null(RunSheetManager.GetCurrent());
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetRunSheetForDevice", server.Calls);
		}

		[Fact]
		public void APushWhileARunIsActiveAsksFirstAndADuplicateIsRefused()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			// The pushed run is the one already on the device, so it is refused as a duplicate.
			App.Push("New Run", "Run 1001 has been dispatched to you.", "Accept", "GUID", Run1001);
			App.TapAlert("New Run", "Accept");
			App.TapAlert("Duplicate Run", "Ok");

			App.Push("New Run", "Run 1002 has been dispatched to you.", "Accept", "GUID", Run1002);
			App.TapAlert("New Run", "Accept");
			// Choosing Download fetches and acknowledges the second run, while the sheet keeps
			// showing the first run.
			App.TapAlert("Download Another Run?", "Download");
			ServiceTests.WaitFor(server, () => server.RunAcks.Any(a => a.Uid == Run1002));
			Assert.Equal("Acknowledged", RunSheetManager.FindByGUID(Run1002).Status);
			Assert.Equal(Run1001, App.OnMain(() => runs.RunSheet.Guid));

			App.Push("New Run", "Run 1002 has been dispatched to you.", "Accept", "GUID", Run1002);
			App.TapAlert("New Run", "Accept");
			// The third push asks again. The test waits until exactly one such alert is up before
			// answering it.
			App.WaitFor(() => UIAlertView.Visible.Count(a => a.Title == "Download Another Run?") == 1);
			// Button 1 declines: the pushed run is reported as Rejected and removed from the
			// device, and the active run is left untouched.
			App.OnMain(() => UIAlertView.Visible.Single(a => a.Title == "Download Another Run?").DismissWithClickedButtonIndex(1, true));
			ServiceTests.WaitFor(server, () => server.RunStatuses.Any(s => s.Uid == Run1002 && s.Status == "Rejected"));
			Assert.Null(RunSheetManager.FindByGUID(Run1002));
			Assert.Equal(Run1001, ApplicationStateManager.Current.RunSheetGuid);
			lock (server.Gate)
				Assert.DoesNotContain(server.RunStatuses, s => s.Uid == Run1001 && s.Status == "Rejected");
		}

		[Fact]
		public void RejectRunNeedsAValidPinAndIsNotOfferedOnceLoadingStarts()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			App.Menu("Reject Run");
			var reject = App.Showing<RejectRunViewController>();
			// 9999 is refused as a PIN here, while 1234 is accepted in RunSheetJobTests.
			App.OnMain(() => App.Outlet<UITextField>(reject, "PinTF").TypeText("9999"));
			App.Segment(reject, "RejectCancelBTNS", 0);
			App.TapAlert("Invalid PIN", "Cancel");
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			Assert.NotNull(RunSheetManager.FindByGUID(Run1001));

			// Starting the loading replaces Reject Run in the menu, sends Started, and sends no
			// rejection.
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			App.Showing<LoadDocketsViewController>();
			Assert.Equal("Next Location", MenuRow(runs, 0));
			Assert.Equal(ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD, AppDelegate.WorkFlow.CurrentState);
			ServiceTests.WaitFor(server, () => server.RunStatuses.Any(s => s.Status == "Started"));
			lock (server.Gate)
				Assert.DoesNotContain(server.RunStatuses, s => s.Status == "Rejected");
		}

		[Fact]
		public void OrderRunIsRefusedAfterDeparting()
		{
			App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			App.LoadAtWarehouse();
			App.DepartWarehouse();

			App.Menu("Order Run");
			// After departing, Order Run only shows an alert; editing stays off and the button
			// still reads Next>>.
			App.TapAlert("Order Run", "OK");

			Assert.False(App.OnMain(() => runs.TableViewEditingEnabled));
			Assert.Equal("Next>>", App.OnMain(() => runs.NavigationItem.RightBarButtonItem.Title));
		}

		// A run of store deliveries only (the home delivery taken off on the server) loads item by item.
		[Fact]
		public void StoreRunLoadsByScanManualRecordAndUnableToLoadAndAnUnknownItemIsAdded()
		{
			var server = App.Fresh();
			lock (server.Gate)
				server.Runs.Single(r => r.Guid == Run1001).Dockets.RemoveAll(d => d.DocketNumber == "100101");
			// Gives the store docket the three items used below.
			LocationJobTests.ThreeItemsForTheStore(server);
			App.LogOn();
			var runs = App.DownloadRun();
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			var load = App.Showing<LoadLocationsItemsViewController>();
			var items = App.Outlet<UITableView>(load, "ItemsTable");
			// Rows are looked up by description because each handled item leaves the list and
			// later rows move up.
			Func<string, int> row = description => App.OnMain(() => ((ItemTableDataSource)items.Source).Items.FindIndex(i => i.Description == description));

			// Manual record: the driver's password and a reason.
			App.TapRow(items, row("Shelf"));
			App.TapSheet("Manual Record");
			var manual = App.Showing<ManualRecordLoadItemViewController>();
			App.OnMain(() =>
			{
				App.Outlet<UITextField>(manual, "PasswordTF").TypeText("pass1");
				// Picker row 2 gives the scan reason checked below for the shelf.
				App.Outlet<UIPickerView>(manual, "ReasonSelector").Select(2, 0, true);
			});
			App.Segment(manual, "LoadCancelBTN", 0);
			App.Showing<LoadLocationsItemsViewController>();

			// Unable to load: a reason and a PIN.
			App.TapRow(items, row("Cabinet"));
			App.TapSheet("Unable to Load");
			var unable = App.Showing<UnableToLoadItemViewController>();
			App.OnMain(() =>
			{
				App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true);
				App.Outlet<UITextField>(unable, "PinTF").TypeText("1234");
			});
			App.Segment(unable, "CompleteCancelButtons", 0);
			App.Showing<LoadLocationsItemsViewController>();
			// After the manual record and the unable-to-load, only the one item still waiting
			// remains listed.
			Assert.Equal(new[] { "Bookcase" }, App.OnMain(() => ((ItemTableDataSource)items.Source).Items.Select(i => i.Description)));

			// An unknown barcode for this store opens add-item-at-warehouse, filled from the barcode.
			DTDevices.SharedDevice.Scan("Z9000011TF900001P009001S1", 0);
			var add = App.Showing<AddItemAtWarehouseViewController>();
			Assert.Equal("900001", App.OnMain(() => App.Outlet<UITextField>(add, "DocketNoTF").Text));
			App.Tap(App.OnMain(() => add.NavigationItem.RightBarButtonItem));

			// The last item scanned completes the loading; departing needs the signature first.
			App.Showing<LoadLocationsItemsViewController>();
			// Scanning the last item still waiting completes the loading.
			DTDevices.SharedDevice.Scan("Z1001021TF100102P000201S1", 0);
			App.TapAlert("Loading Completed", "Continue");
			var depart = App.Showing<DepartWarehouseViewController>();
			Assert.Equal("Depart", App.OnMain(() => depart.NavigationItem.RightBarButtonItem.Title));
			App.Tap(App.OnMain(() => depart.NavigationItem.RightBarButtonItem));
			// Departing is refused until a signature is given; DepartWarehouse then signs and
			// departs.
			App.TapAlert("A Signature is Required", "Ok");
			App.DepartWarehouse();

			var dockets = RunSheetManager.FindByGUID(Run1001).Dockets;
			var loaded = dockets.Single(d => d.DocketNumber == "100102").Items;
			Assert.Equal("PickedUp", loaded.Single(i => i.Description == "Bookcase").Status);
			var shelf = loaded.Single(i => i.Description == "Shelf");
			// The manually recorded item counts as picked up and keeps the reason that was picked.
			Assert.Equal(("PickedUp", "c0de0000-0000-4000-8000-000000000503"), (shelf.Status, shelf.ScanReasonGuid));
			var cabinet = loaded.Single(i => i.Description == "Cabinet");
			Assert.Equal(("UnableToPickup", "c0de0000-0000-4000-8000-000000000702", "1234"), (cabinet.Status, cabinet.UnableReasonGuid, cabinet.ReasonPIN));
			Assert.Equal("Z9000011", dockets.Single(d => d.DocketNumber == "900001").Items.Single().Barcode);
			ServiceTests.WaitFor(server, () => server.RunStatuses.Any(s => s.Status == "DepartedWarehouse"));
			lock (server.Gate)
			{
				// The docket added at the warehouse is uploaded with AddDocket and is held by the
				// server for the same site and barcode.
				Assert.Contains("/mobile-runsheets AddDocket", server.Calls);
				var added = server.Runs.Single(r => r.Guid == Run1001).Dockets.Single(d => d.DocketNumber == "900001");
				Assert.Equal(("S1", "Z9000011"), (added.DeliveryLocation.SiteCode, added.Items.Single().Barcode));
			}
		}

		[Fact]
		public void UnableToLoadALocationRecordsItsReason()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			App.LoadAtWarehouse();
			App.DepartWarehouse();

			// After departing, row 1 is S2, which Start opens.
			App.TapRow(App.Outlet<UITableView>(runs, "LocationTableView"), 1);
			App.TapSheet("Start");
			Assert.Equal("S2", App.Showing<LocationDetailsViewController>().Location.SiteCode);
			App.Menu("Cannot Complete");
			var unable = App.Showing<UnableToLoadLocationViewController>();
			App.OnMain(() => App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true));
			App.Segment(unable, "ConfirmCancelBTNS", 0);

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			var pickup = DocketManager.FindByGUID("dc000000-0000-4000-8000-000000100103");
			// Picker row 1 gives the same reason UID as the unloadable docket in RunSheetJobTests.
			Assert.Equal("c0de0000-0000-4000-8000-000000000802", pickup.ReasonUID);
			Assert.Equal(LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE), pickup.PickupLocation.Status);
			// The reason reaches the server in the background, so the test polls for it.
			ServiceTests.WaitFor(server, () => server.Runs[0].Dockets.Single(d => d.DocketNumber == "100103").ReasonUID == "c0de0000-0000-4000-8000-000000000802");
		}
	}
}
