/*
 * Drives the app's managers directly and checks both the local records and what the server side
 * received. The server field and the constructor prepare each test, and Dispose waits for run
 * 1001's update queue to drain before shutting the server down. Tests that need a driver call
 * LogOn first, then Download, then act on the locations that Locations groups from the run's
 * dockets. Assertions on server collections hold server.Gate; several checks first WaitFor the
 * server to catch up, because updates reach it later than the local database changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using CoreLocation;
using Mivoza.Runtime.QueueManagement;
using UICalendar.BusinessLayer;
using UICalendar.BusinessLayer.Managers;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.BusinessLayer.Managers.IOS;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.Scanner;
using ZalraVan.Server;
using static ZalraVan.Tests.ServiceTests;
using AppSettings = ZalraVan.Settings.IOS.Settings;
using AS = ZalraVan.Core.MT.ApplicationStateManager.APPLICATION_STATUS;
using IS = ZalraVan.BusinessLayer.Managers.ItemStateManagement;
using RS = ZalraVan.BusinessLayer.Managers.RunSheetStateManagement;

namespace ZalraVan.Tests
{
	// The managers the screens call, against the server stand-in, each test on an empty app database.
	public class BusinessTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance for every test, so each test gets its own server from
		/// this initializer.
		/// </summary>
		readonly BackEnd server = TestServer.Start();

		public BusinessTests()
		{
			// The helper is built only for what its constructor does; the instance is not kept.
			new ZalraVan.DataLayer.DatabaseHelper("ZalraVanMobile", true);
			// Set to 50 for the test and put back to 5000 in Dispose.
			AppSettings.MessageQueueDelayDefaultSeconds = 50;
			// Clears any driver an earlier test left current, so a failed logon can be checked to
			// leave Current null.
			AuthenticationManager.Current = null;
		}

		public void Dispose()
		{
			// Disposing the server only after run 1001's queue is empty means updates queued by
			// this test are taken by this test's server.
			WaitFor(server, () => ServerUpdateQueue.GetQueueCount(Run1001, true) == 0);
			AppSettings.MessageQueueDelayDefaultSeconds = 5000;
			server.Dispose();
		}

		static void LogOn()
		{
			Assert.True(AuthenticationManager.Logon("driver1", "pass1", "VAN-1").IsAuthenticated);
		}

		RunSheet Download()
		{
			// The completion callback sets done and WaitFor polls it, so the run is read only
			// after the download finishes, by the GUID the application state now holds.
			bool done = false;
			RunSheetManager.GetRunSheetFromServer(() => done = true, null);
			WaitFor(server, () => done);
			return RunSheetManager.FindByGUID(ApplicationStateManager.Current.RunSheetGuid);
		}

		// One LocationWithDockets per place, as RunSheetViewController builds them.
		static Dictionary<string, LocationWithDockets> Locations(RunSheet run)
		{
			// Keyed by SiteCode, so dockets sharing a site collect in one entry that is created
			// the first time the site is seen.
			var at = new Dictionary<string, LocationWithDockets>();
			// A docket bound for a warehouse adds itself only to its pickup site; any other docket
			// adds itself to both sites. A docket from S2 to WH lands only under S2, while one
			// from WH to C1 lands under WH and C1.
			foreach (var d in run.Dockets)
				foreach (var l in d.DeliveryLocation.IsWarehouse ? new[] { d.PickupLocation } : new[] { d.PickupLocation, d.DeliveryLocation })
				{
					if (!at.ContainsKey(l.SiteCode))
						at[l.SiteCode] = new LocationWithDockets(l, run);
					at[l.SiteCode].Add(d);
				}
			return at;
		}

		static void Set(IEnumerable<Item> items, IS.ITEM_STATUS status)
		{
			foreach (var item in items)
			{
				// Each item is saved right after its status changes, so the managers later read
				// the new status from the database.
				item.Status = IS.GetItemStatus(status);
				ItemManager.Save(item);
			}
		}

		static void Depart(LocationWithDockets location)
		{
			RunStatusManager.DepartLocation(location);
			// The depart updates are invoked immediately after DepartLocation rather than left to
			// the queue.
			RunStatusManager.InvokeDepartUpdatesNow();
		}

		Docket OnServer(string docketUID)
		{
			// Searches every server run and returns null while the docket is unknown there, which
			// the pickup test's wait relies on.
			return server.Runs.SelectMany(r => r.Dockets).FirstOrDefault(d => d.DocketUID == docketUID);
		}

		[Fact]
		public void LogonSucceedsIsKeptLocallyAndLogsOff()
		{
			LogOn();
			Assert.Equal(Driver1, AuthenticationManager.Current.DriverGUID);
			Assert.Equal("VAN-1", AuthenticationManager.FindLast("driver1").VehicleName);
			Assert.True(AuthenticationManager.AuthenticateLocally("driver1", "pass1"));
			Assert.False(AuthenticationManager.AuthenticateLocally("driver1", "pass2"));
			lock (server.Gate)
				Assert.Equal(Driver1, server.DeviceDrivers["ZV-DEVICE-01"]);

			// Local state is checked straight after the call, but the server's device record is
			// awaited because its removal arrives later.
			AuthenticationManager.LogoffAsync(60, null);
			Assert.False(AuthenticationManager.Current.IsAuthenticated);
			Assert.Null(AuthenticationManager.FindLast("driver1"));
			WaitFor(server, () => !server.DeviceDrivers.ContainsKey("ZV-DEVICE-01"));
		}

		[Fact]
		public void WrongPasswordFailsWithTheServersError()
		{
			var auth = AuthenticationManager.Logon("driver1", "wrong", "VAN-1");
			Assert.False(auth.IsAuthenticated);
			// A failed logon carries the server's error text and leaves Current unset.
			Assert.Equal("Invalid username or password", auth.Error);
			Assert.Null(AuthenticationManager.Current);
		}

		[Fact]
		public void WithTheServerDownADriverWhoLoggedOnBeforeLogsOnLocally()
		{
			LogOn();
			// The admin user is created while the server is still up; afterwards it can only
			// authenticate locally and cannot log on as a driver.
			AuthenticationManager.CreateAdminUser();
			server.Dispose();
			// With the server disposed, an online logon throws instead of returning a failed
			// result.
			Assert.ThrowsAny<Exception>(() => AuthenticationManager.Logon("driver1", "pass1", "VAN-1"));
			// A different vehicle name is accepted offline, and the driver GUID comes from the
			// earlier online logon. driver2 never logged on here, so its local logon fails.
			Assert.Equal(Driver1, AuthenticationManager.LogonLocally("driver1", "pass1", "VAN-2").DriverGUID);
			Assert.False(AuthenticationManager.LogonLocally("driver1", "pass2", "VAN-1").IsAuthenticated);
			Assert.False(AuthenticationManager.LogonLocally("driver2", "pass2", "VAN-2").IsAuthenticated);
			Assert.False(AuthenticationManager.LogonLocally("admin", "device-secret", "VAN-1").IsAuthenticated);
			Assert.True(AuthenticationManager.AuthenticateLocally("admin", "device-secret"));
		}

		[Fact]
		public void RunGoesFromReceivedToEndOfDayThroughTheManagers()
		{
			LogOn();
			var flow = new WorkFlow();
			var run = Download();
			Assert.Equal("Received", run.Status);
			RunSheetManager.AcknowledgeRunSheetDispatch(run.RunSheetId);
			// WorkFlow is stepped by hand beside the manager calls, and each MoveNext result is
			// checked against the status the screen flow expects.
			Assert.Equal(AS.AWAITING_RUN, flow.MoveNext(Command.RUN_SHEET_DOWNLOADED));

			run = RunSheetManager.GetCurrent();
			Assert.Equal("Acknowledged", run.Status);
			var at = Locations(run);
			Assert.Equal(AS.WAREHOUSE_WAITING_TO_LOAD, flow.MoveNext(Command.START_RUN));
			ApplicationStateManager.SetLocation(at["WH"].Location);
			RunSheetManager.StartRunSheet(run);
			RunStatusManager.ArriveLocation(at["WH"]);
			Set(at["WH"].PickupItems, IS.ITEM_STATUS.LOADED);
			RunSheetManager.UpdateRunSheetStatus(run, RS.RUN_SHEET_STATUS.DEPARTED_WAREHOUSE);
			Depart(at["WH"]);
			flow.MoveNext(Command.DepartWarehouse);

			// S1, C1 and S2 are visited in this order, each with the same arrive, unload, pick up
			// and depart steps.
			foreach (var site in new[] { "S1", "C1", "S2" })
			{
				var location = at[site];
				flow.MoveNext(Command.DriverStartExecution);
				RunStatusManager.ArriveLocation(location);
				Assert.Equal(AS.ARRIVED_STORE_WAITING_TO_UNLOAD, flow.MoveNext(Command.LOCATION));
				Set(location.DeliveryItems, IS.ITEM_STATUS.UNLOADED);
				Set(location.PickupItems, IS.ITEM_STATUS.ItemPickedUp);
				// Only locations with delivery dockets get a customer signature; the run ends with
				// two PODs in all, and their ids must match the server's image keys.
				if (location.DeliveryDockets.Count > 0)
					DocketManager.AddPODImageToDockets(location.DeliveryDockets, new Base64Image { Image = "c2lnbmVk" }, "Receiver", DocketManager.POD_TYPE.CUSTOMERSIGNATURE);
				Depart(location);
				Assert.Equal(AS.DEPARTED_LOCATION, flow.MoveNext(Command.DEPART));
			}

			// The return leg uses the manager's own warehouse location for unloading, not the WH
			// entry that Locations built.
			var warehouse = RunSheetManager.GetWarehouseLocationWithDocketsForUnloading();
			RunStatusManager.ArriveLocation(warehouse);
			RunSheetManager.UpdateRunSheetStatus(RunSheetManager.GetCurrent(), RS.RUN_SHEET_STATUS.OFFLOADING);
			Assert.Equal(AS.AWAITING_UNLOAD_AT_WAREHOUSE, flow.MoveNext(Command.RETURNED_TO_WAREHOUSE));
			Set(warehouse.GetItemsToUnloadAtWarehouse(false), IS.ITEM_STATUS.UnloadedWarehouse);
			RunStatusManager.FinishUnloadingAtWarehouse(warehouse);
			RunSheetManager.EndOfDay();
			RunSheetManager.CompleteRunSheet(RunSheetManager.GetCurrent());
			Assert.Equal(AS.RUN_COMPLETE, flow.MoveNext(Command.UNLOADING_FINISHED));
			// Log off as LogOffAction does: the run's updates are flushed, images without their checks.
			TaskQueueSendImage.SkipChecks = true;
			try
			{
				// Run 1001's queues are woken and drained, then put back to normal in the finally
				// block even if the wait fails.
				ServerUpdateQueue.WakeUpQueues(true, true, Run1001);
				WaitFor(server, () => ServerUpdateQueue.GetQueueCount(Run1001, true) == 0);
			}
			finally
			{
				TaskQueueSendImage.SkipChecks = false;
				ServerUpdateQueue.ContinueQueuesAsNormal(true, Run1001);
			}
			AuthenticationManager.LogoffAsync(AppSettings.LogoffDelaySeconds, Run1001);

			run = RunSheetManager.FindByGUID(Run1001);
			Assert.Equal("Completed", run.Status);
			Assert.All(run.Dockets, d => Assert.Equal("Completed", d.Status));
			var pods = run.Dockets.SelectMany(d => d.Pods).Select(p => p.Poduid).ToList();
			Assert.Equal(2, pods.Count);
			WaitFor(server, () => !server.DeviceDrivers.ContainsKey("ZV-DEVICE-01"));
			lock (server.Gate)
			{
				// The server must have received exactly these five run statuses, in this order,
				// and a single run acknowledgement.
				Assert.Equal(new[] { "Started", "DepartedWarehouse", "ReturnedToWarehouse", "EndOfDay", "Completed" }, server.RunStatuses.Select(s => s.Status));
				Assert.Equal(Run1001, server.RunAcks.Single().Uid);
				Assert.True(server.EndOfDays.ContainsKey("1001"));
				Assert.Equal(pods.OrderBy(p => p), server.Images.Keys.OrderBy(p => p));
				// Docket1's delivery location must show as departed on the server as well as
				// locally.
				Assert.Equal("Departed", OnServer(Docket1).DeliveryLocation.Status);
				Assert.All(run.Dockets, d => Assert.Equal("Completed", OnServer(d.DocketUID).Status));
			}
		}

		[Fact]
		public void LocationUnableToCompleteKeepsReasonAndPin()
		{
			LogOn();
			// The code tables are loaded first so that the reason and the pin can both be taken
			// from the first rows.
			CodeTableManager.AddCodeTables(true, null, null);
			var reason = CodeTableManager.GetCodes(CodeTableManager.UNABLE_TO_DELIVER_TASK_CODE_TABLE_NAME)[0];
			var pin = CodeTableManager.GetCodeTable(CodeTableManager.REASON_PINS_TABLE_NAME).Codes[0].Name;
			var run = Download();
			RunSheetManager.StartRunSheet(run);
			var store = Locations(run)["S1"];
			Set(store.DeliveryItems, IS.ITEM_STATUS.LOADED);
			RunStatusManager.ArriveLocation(store);
			RunStatusManager.UnableToComplete(store, LocationStateManagement.LOCATION_STATUS.UNABLE_TO_COMPLETE, reason.Guid, pin, null, null);

			var docket = DocketManager.FindByGUID(Docket2);
			// The reason, the PIN and the location status are all kept on the docket after
			// UnableToComplete.
			Assert.Equal((reason.Guid, "1234", "UnableToComplete"), (docket.ReasonUID, docket.ReasonPIN, docket.DeliveryLocation.Status));
			// The docket's first item becomes UnableToDeliver together with the location.
			Assert.Equal("UnableToDeliver", docket.Items[0].Status);
			// Waits until the server holds the pin, then checks the reason and status under the
			// lock.
			WaitFor(server, () => OnServer(Docket2).ReasonPIN == pin);
			lock (server.Gate)
				Assert.Equal((reason.Guid, "UnableToComplete"), (OnServer(Docket2).ReasonUID, OnServer(Docket2).DeliveryLocation.Status));
		}

		[Fact]
		public void NewPickupItemsBecomeADocketOnTheServer()
		{
			LogOn();
			var run = Download();
			RunSheetManager.StartRunSheet(run);
			// By the layout that ZalravanBarcodeSplitsEachLayout shows, this gives serial
			// Z9990011, type SD, docket 999001, product P000901 and destination WH.
			var barcode = new ZalravanBarcode("Z9990011SD999001P000901WH");
			var item = new PickupItem(new Item { Barcode = barcode.Serial, Description = barcode.Product, Quantity = 1 })
			{
				DocketNumber = barcode.Docket, FinalDestination = "WH", DeliveryLocation = LocationManager.GetWarehouseLocation(), DeliverToWarehouse = true
			};
			// One new docket is expected, with S2 as its pickup location.
			Assert.Equal(1, PickupItemManager.CreateDocketsForNewPickupItems(new List<PickupItem> { item }, Locations(run)["S2"]));

			var docket = DocketManager.GetDocketByDocketNumber("999001");
			// The new docket is stored as a Store-Pickup from S2 to WH, and its item is already
			// PickedUp.
			Assert.Equal(("Store-Pickup", "S2", "WH", "PickedUp"), (docket.Type, docket.PickupLocation.SiteCode, docket.DeliveryLocation.SiteCode, docket.Items[0].Status));
			// Once the server knows the docket, it must sit in run 1001.
			WaitFor(server, () => OnServer(docket.DocketUID) != null);
			lock (server.Gate)
				Assert.Equal("1001", server.Runs.Single(r => r.Dockets.Any(d => d.DocketNumber == "999001")).RunNumber);
		}

		[Fact]
		public void DocketsTransferToAnotherRun()
		{
			LogOn();
			var run = Download();
			Assert.Contains("1002", RunSheetManager.GetRunSheetNumbers(false));
			// Every docket except 100103 moves to run 1002.
			var dockets = run.Dockets.FindAll(d => d.DocketNumber != "100103");
			DocketManager.TransferDockets(dockets, "1002");
			// The moved dockets stay in run 1001 locally, marked Rejected.
			Assert.All(RunSheetManager.FindByGUID(Run1001).Dockets.FindAll(d => d.DocketNumber != "100103"), d => Assert.Equal("Rejected", d.Status));
			// Two transfers are awaited for the two dockets moved.
			WaitFor(server, () => server.Transfers.Count == 2);
			lock (server.Gate)
				Assert.Equal(new[] { "100201", "100202", "100101", "100102" }, server.Runs[1].Dockets.Select(d => d.DocketNumber));
		}

		[Fact]
		public void MessagesAreFetchedAcknowledgedAndDeleted()
		{
			LogOn();
			bool fetched = false;
			MessageManager.GetMessageFromServer(Welcome, () => fetched = true, true);
			// The callback has already run when GetMessageFromServer returns.
			Assert.True(fetched);
			var message = MessageManager.GetMessages().Single();
			Assert.Equal("Welcome", message.Subject);
			MessageManager.AcknowledgeMessage(Welcome);
			Assert.True(MessageManager.GetMessages().Single().RespondedTo);
			// The acknowledgement shows locally at once; the server's copy, with the device id, is
			// awaited.
			WaitFor(server, () => server.MessageAcks.Count == 1);
			lock (server.Gate)
				Assert.Equal((Welcome, "ZV-DEVICE-01"), (server.MessageAcks[0].Uid, server.MessageAcks[0].DeviceId));
			MessageManager.DeleteMessage(message.MessageId);
			Assert.Empty(MessageManager.GetMessages());
		}

		[Fact]
		public void DevicePositionsReachTheServerOnlyWhileUpdating()
		{
			LogOn();
			var gps = GPSLocationManager.getInstance();
			// An update period of 0 with ten fixes delivered; the wait asks for at least five
			// positions on the server, not all ten.
			gps.UpdatePeriod = 0;
			gps.StartUpDatingLocations(true);
			for (int i = 0; i < 10; i++)
				CLLocationManager.DeliverLocation(new CLLocation(-37.81, 144.96));
			gps.StopUpdatingLocations();
			WaitFor(server, () => server.Positions.Count >= 5);
			int count;
			lock (server.Gate)
			{
				Assert.All(server.Positions, p => Assert.Equal((Driver1, "-37.81"), (p.DriverGUID, p.Position.latitude)));
				count = server.Positions.Count;
			}
			// A fix delivered after StopUpdatingLocations must not add a position; the count is
			// compared at once, without waiting.
			CLLocationManager.DeliverLocation(new CLLocation(-37.81, 144.96));
			lock (server.Gate)
				Assert.Equal(count, server.Positions.Count);
		}

		[Fact]
		public void BatteryMonitorRaisesTheDeviceBatteryChanges()
		{
			var monitor = BatteryStatusMonitor.Instance();
			var raised = new List<string>();
			// Each handler records the value it reads from the monitor when its event fires.
			EventHandler level = (s, e) => raised.Add("level " + monitor.BatteryLevel), state = (s, e) => raised.Add("state " + monitor.BatteryState);
			monitor.BatteryLevelChanged += level;
			monitor.BatteryStateChanged += state;
			UIDevice.CurrentDevice.SetBattery(0.25f, UIDeviceBatteryState.Unplugged);
			// Only the state changes here, so the expected list has one level entry and two state
			// entries.
			UIDevice.CurrentDevice.SetBattery(0.25f, UIDeviceBatteryState.Charging);
			monitor.BatteryLevelChanged -= level;
			monitor.BatteryStateChanged -= state;
			// Raised after both handlers are removed, so Full and 1 never appear in the list.
			UIDevice.CurrentDevice.SetBattery(1f, UIDeviceBatteryState.Full);
			Assert.Equal(new[] { "level 0.25", "state Unplugged", "state Charging" }, raised);
		}

		[Fact]
		public void ScheduleKeepsTodaysWindowsBySiteCode()
		{
			ScheduleManager.AddEvent(new ScheduledEvent { Title = "Delivery @ Alice", LocationIdentifier = "C1", StartDate = DateTime.Today.AddHours(9), EndDate = DateTime.Today.AddHours(11) });
			// An event dated tomorrow is left out of today's list, so exactly one event remains.
			ScheduleManager.AddEvent(new ScheduledEvent { Title = "Tomorrow", LocationIdentifier = "S1", StartDate = DateTime.Today.AddDays(1) });
			Assert.Equal("Delivery @ Alice", ScheduleManager.ListTodaysEvents().Single(e => e.LocationIdentifier == "C1").Title);
			Assert.Single(ScheduleManager.ListTodaysEvents());
			ScheduleManager.ClearSchedule();
			Assert.Empty(ScheduleManager.ListTodaysEvents());
		}

		[Fact]
		public void CodeTablesConfigureTheDevice()
		{
			CodeTableManager.AddCodeTables(true, null, null);
			// GPSBatchSize is saved and restored in the finally block because UpdateSettings
			// changes it for the whole process.
			var batchSize = AppSettings.GPSBatchSize;
			try
			{
				AppSettings.UpdateSettings(CodeTableManager.GetCodeTable(CodeTableManager.DEVICE_CONFIG_TABLE_NAME).Codes);
				Assert.Equal(2, AppSettings.GPSBatchSize);
			}
			finally
			{
				AppSettings.GPSBatchSize = batchSize;
			}
			Assert.Equal(new[] { "Cash", "Card", "Cheque" }, CodeTableManager.GetCodes(CodeTableManager.PAYMENT_TYPE_TABLE_NAME).Select(c => c.Value));
			// An unknown table name yields an empty list rather than an exception.
			Assert.Empty(CodeTableManager.GetCodes("No Such Table"));
		}

		[Fact]
		public void WorkFlowTakesEachScreenToTheStatusRestoreRunExpectsAndFallsBack()
		{
			ApplicationStateManager.SetLogin("driver1", "VAN-1");
			Assert.Equal("driver1", ApplicationStateManager.Current.LastUser);
			var flow = new WorkFlow();
			// ResetToState sets the starting status without running a command.
			flow.ResetToState(AS.AWAITING_RUN);
			var steps = new[] {
				(Command.START_RUN, AS.WAREHOUSE_WAITING_TO_LOAD), (Command.DepartWarehouse, AS.DEPARTED), (Command.RETURNED_TO_WAREHOUSE, AS.WAREHOUSE_LOADING),
				(Command.DepartWarehouse, AS.DEPARTED), (Command.DriverStartExecution, AS.TRANSPORTING_LOAD), (Command.LOCATION, AS.ARRIVED_STORE_WAITING_TO_UNLOAD),
				(Command.HAVE_UNLOADED, AS.DEPARTED_STORE_WAITING_TO_LOAD), (Command.DEPART, AS.DEPARTED_LOCATION), (Command.ARRIVE, AS.ARRIVED_AT_LOCATION),
				(Command.LOCATION, AS.ARRIVED_STORE_WAITING_TO_UNLOAD), (Command.QUIT, AS.DEPARTED_CUSTOMER_WAITING_TO_LOAD), (Command.RE_START, AS.DEPARTED_LOCATION),
				(Command.DriverStartExecution, AS.TRANSPORTING_LOAD), (Command.LOCATION, AS.ARRIVED_STORE_WAITING_TO_UNLOAD), (Command.Back, AS.DEPARTED_STORE_WAITING_TO_LOAD),
				(Command.DEPART, AS.DEPARTED_LOCATION), (Command.ArrivingAtLocation, AS.AWAITING_UNLOAD_AT_WAREHOUSE), (Command.UNLOADING_FINISHED, AS.RUN_COMPLETE),
				(Command.END_OF_DAY, AS.END_OF_DAY), (Command.RUN_COMPLETE, AS.RUN_COMPLETE) };
			// Each step checks both the returned status and ApplicationStateManager.CurrentStatus,
			// so MoveNext must also store the status it returns. DepartWarehouse gives DEPARTED
			// both times, and LOCATION gives ARRIVED_STORE_WAITING_TO_UNLOAD after
			// DriverStartExecution and after ARRIVE alike.
			foreach (var (command, status) in steps)
			{
				Assert.Equal(status, flow.MoveNext(command));
				Assert.Equal(status, ApplicationStateManager.CurrentStatus);
			}
			// After a reset to APP_STARTED, the remaining commands give the statuses listed, Back
			// included.
			flow.ResetToState(AS.APP_STARTED);
			Assert.Equal(AS.LOGGED_IN, flow.MoveNext(Command.LOG_ON));
			Assert.Equal(AS.UNABLE_TO_COMPLETE_LOCATION, flow.MoveNext(Command.Back));
			Assert.Equal(AS.AWAITING_RUN, flow.MoveNext(Command.RunSheetPrompt));
			Assert.Equal(AS.START_OF_DAY, flow.MoveNext(Command.ACK_RUNSHEET));
		}

		[Fact]
		public void ZalravanBarcodeSplitsEachLayout()
		{
			// Surrounding spaces are trimmed before the split: serial Z1001011, type TF, docket
			// 100101, product P000101, destination C1.
			var plain = new ZalravanBarcode(" Z1001011TF100101P000101C1 ");
			Assert.Equal(("Z1001011", "TF", "100101", "P000101", "C1", true), (plain.Serial, plain.DeliveryType, plain.Docket, plain.Product, plain.Destination, plain.IsValid));
			// The characters before the Z are skipped, so the fields come out the same as for a
			// plain code. WH is not a store destination.
			var prefixed = new ZalravanBarcode("]C100Z1001031SD100103P000301WH");
			Assert.Equal(("Z1001031", "SD", "100103", "WH", false), (prefixed.Serial, prefixed.DeliveryType, prefixed.Docket, prefixed.Destination, prefixed.IsDestinationStore));
			// A TF destination counts as a store.
			Assert.True(new ZalravanBarcode("Z1001021TF100102P000201TF").IsDestinationStore);
			// A code cut off after the serial is not valid.
			Assert.False(new ZalravanBarcode("Z100102").IsValid);
		}
	}
}
