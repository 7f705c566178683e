/*
 * Calls every service wrapper against a BackEnd that the app's settings point at, then checks both
 * the returned data and what the server recorded. xUnit builds a new instance for each test, so
 * each test gets its own server from the field initializer. Dispose stops that server and resets
 * the static XCS and offline flags. The server's recorded collections are read only under
 * server.Gate. Queued updates are checked by polling until the server has recorded them.
 */
using System;
using System.Linq;
using System.Threading;
using au.com.pelreza.mobile.geolocationmanagement;
using au.com.pelreza.mobile.securitymanagement;
using Mivoza.Runtime.QueueManagement;
using SystemConfiguration;
using Xunit;
using ZalraVan.BusinessLayer;
using ZalraVan.Server;
using ZalraVan.Services;
using AppSettings = ZalraVan.Settings.IOS.Settings;

namespace ZalraVan.Tests
{
	// Each service through its wrapper to the server stand-in, directly and through XCS, and through the queue.
	public class ServiceTests : IDisposable
	{
		/// <summary>
		/// Identifiers that the server's data answers to; the tests pass them as arguments and
		/// compare results against them.
		/// </summary>
		internal const string Run1001 = "a1000000-0000-4000-8000-000000001001", Driver1 = "d1000000-0000-4000-8000-000000000001";
		internal const string Docket1 = "dc000000-0000-4000-8000-000000100101", Docket2 = "dc000000-0000-4000-8000-000000100102";
		internal const string Welcome = "3e000000-0000-4000-8000-000000000001", RoadWorks = "3e000000-0000-4000-8000-000000000002";

		/// <summary>
		/// TestServer.Start also empties the persisted update queue, so no update left by an
		/// earlier test reaches this server.
		/// </summary>
		BackEnd server = TestServer.Start();

		public void Dispose()
		{
			NetworkReachability.Offline = false;
			// UseXCS is a static setting; left on, it would route every later test through XCS.
			AppSettings.UseXCS = false;
			server.Dispose();
		}

		// Polls (waking the queues) until the condition holds or App.Limit seconds have passed.
		internal static void WaitFor(BackEnd server, Func<bool> condition)
		{
			// The condition reads server collections, so it takes server.Gate just as the
			// assertions do.
			Func<bool> check = () => { lock (server.Gate) return condition(); };
			for (var until = DateTime.Now.AddSeconds(App.Limit); DateTime.Now < until && !check();)
			{
				// Wakes the update queues on each poll, so a queued update gets another try within
				// the limit rather than waiting on the queue's own timing.
				ServerUpdateQueue.WakeUpQueues(false);
				Thread.Sleep(50);
			}
			Assert.True(check());
		}

		[Fact]
		public void RunSheetServiceRoundTrips()
		{
			var service = new HessianRunSheetWrapper();
			var run = service.GetRunSheet(Run1001);
			Assert.Equal("1001", run.RunNumber);
			Assert.Equal(new[] { "100101", "100102", "100103" }, run.Dockets.Select(d => d.DocketNumber));
			Assert.Equal("C1", service.GetDocket(Docket1).DeliveryLocation.SiteCode);
			Assert.Equal(new[] { "100101", "100102" }, service.GetDockets(new[] { Docket1, Docket2 }).Select(d => d.DocketNumber));
			Assert.Equal(new[] { "1001", "1002" }, service.GetAvailableRunIds());
			Assert.Equal(3, service.GetAllStoreLocations().Count(l => l.IsStore));
			Assert.True(service.AcknowledgeRunSheetDispatch(Run1001, "ZV-DEVICE-01", DateTime.Now));
			Assert.True(service.UpdateRunSheetStatus(Run1001, "Started", null, DateTime.Now));
			Assert.True(service.UpdateDocketsStatus(new[] { Docket2 }, "Rejected", "R-1", DateTime.Now));
			Assert.True(service.RequestDropZonesForItems("1001", null));
			Assert.All(service.GetDropZonesForItems(Run1001, null), i => Assert.StartsWith("Zone ", i.Zone));
			Assert.True(service.UpdateImage(new[] { "POD-1" }, "aW1hZ2U=", DateTime.Now));
			Assert.True(service.TransferDocket(Docket1, "1002", DateTime.Now));
			// Single on each list shows that every update call reached the server exactly once.
			lock (server.Gate)
			{
				Assert.Equal(Run1001, server.RunAcks.Single().Uid);
				Assert.Equal("Started", server.RunStatuses.Single().Status);
				Assert.Equal("R-1", server.DocketStatuses.Single().Reason);
				Assert.Equal("aW1hZ2U=", server.Images["POD-1"]);
				Assert.Equal("1002", server.Transfers.Single().ToRun);
			}
		}

		[Fact]
		public void SecurityServiceRoundTrips()
		{
			var service = new HessianSecurityWrapper();
			var token = new Authentication { Username = "driver1", Password = "pass1", VehicleName = "VAN-1" };
			var auth = service.LoginAndRegister("ZV-DEVICE-01", "127.0.0.1", token);
			Assert.True(auth.IsAuthenticated);
			Assert.Equal(Driver1, auth.DriverGUID);
			// The successful login ties the device to run 1001, which the run-sheet service then
			// returns for that device.
			Assert.Equal(Run1001, new HessianRunSheetWrapper().GetRunSheetForDevice("ZV-DEVICE-01").Guid);
			token.Password = "wrong";
			// A wrong password comes back as an Error string on the result, not as an exception.
			Assert.Equal("Invalid username or password", service.LoginAndRegister("ZV-DEVICE-01", "127.0.0.1", token).Error);
			Assert.True(service.DevicePing("ZV-DEVICE-01", "127.0.0.1"));
			Assert.True(service.RegisterDeviceIDForNotifications("push-token", "ZV-DEVICE-01"));
			// Logging off returns an unauthenticated result, and afterwards the server holds no
			// driver for the device.
			Assert.False(service.LogoffAndDeRegister("ZV-DEVICE-01", "127.0.0.1", auth).IsAuthenticated);
			lock (server.Gate)
			{
				Assert.True(server.Pings.ContainsKey("ZV-DEVICE-01"));
				Assert.Equal("push-token", server.PushTokens["ZV-DEVICE-01"]);
				Assert.False(server.DeviceDrivers.ContainsKey("ZV-DEVICE-01"));
			}
		}

		[Fact]
		public void CodeTableServiceRoundTrips()
		{
			var service = new HessianCodeTableWrapper();
			Assert.Contains("PDA Config", service.GetCodeTables().Select(t => t.Name));
			Assert.Equal(new[] { "1234", "4321" }, service.GetCodeTableByName("Reason PINs").Codes.Select(c => c.Name));
		}

		[Fact]
		public void DriverServiceRoundTrips()
		{
			var driver = new HessianDriverWrapper().GetDriver("driver1");
			Assert.Equal(Driver1, driver.DriverGUID);
			Assert.Equal("VAN-1", driver.MyVehicle.Name);
			Assert.Equal("ZV-DEVICE-01", driver.MyDevice.MivozaDeviceId);
		}

		[Fact]
		public void GeoLocationServiceRoundTrips()
		{
			var position = new MobileWebPosition { latitude = "-37.81", longitude = "144.96", speed = "0", accuracy = "10", heading = "90", eventTime = DateTime.Now };
			Assert.True(new HessianGeoLocationWrapper().ReportGeoPositions(Driver1, "127.0.0.1", new MobileWebPositionCollection(new[] { position })));
			lock (server.Gate)
				Assert.Equal("-37.81", server.Positions.Single(p => p.DriverGUID == Driver1).Position.latitude);
		}

		[Fact]
		public void MessageServiceRoundTrips()
		{
			var service = new HessianMessageWrapper();
			Assert.Equal(new[] { "Welcome", "Road works" }, service.GetDriverMessages(Driver1).Select(m => m.Subject));
			Assert.Equal("Welcome", service.GetMessage(Welcome, Driver1).Subject);
			Assert.Equal(RoadWorks, service.GetMessages(new[] { RoadWorks }, Driver1).Single().MessageGUID);
			Assert.True(service.AcknowledgeDriverMessage("ZV-DEVICE-01", Welcome));
			lock (server.Gate)
				Assert.Equal((Welcome, "ZV-DEVICE-01"), (server.MessageAcks[0].Uid, server.MessageAcks[0].DeviceId));
		}

		[Fact]
		public void XcsCarriesTheSameCallsAndQueuesUpdates()
		{
			// With UseXCS set, both the direct call and the queued update go through the XCS
			// endpoints.
			AppSettings.UseXCS = true;
			Assert.Equal("1001", new HessianRunSheetWrapper().GetRunSheet(Run1001).RunNumber);
			new TaskQueueUpdateRunSheetStatus(Run1001, "Started", null, DateTime.Now).Enqueue();
			WaitFor(server, () => server.RunStatuses.Count == 1);
			lock (server.Gate)
			{
				// The XCS queue name joins a fixed prefix, the device id set in TestServer.PointAt
				// and the run id.
				Assert.Equal("ZalraVan-ZV-DEVICE-01-" + Run1001, server.XcsQueues.Single());
				// Each XCS call is logged before the service call it carries, in the order the
				// server received them.
				Assert.Equal(new[] { "/hessian-xcs invoke", "/mobile-runsheets GetRunSheet", "/hessian-xcs enqueue", "/mobile-runsheets UpdateRunSheetStatus" }, server.Calls);
			}
		}

		[Fact]
		public void UpdateQueuedWhileTheServerIsDownReachesItOnceUp()
		{
			// The server is stopped before enqueueing, so the update cannot be delivered at once.
			server.Dispose();
			new TaskQueueUpdateRunSheetStatus(Run1001, "DepartedWarehouse", "late", DateTime.Now).Enqueue();
			Thread.Sleep(300);
			// Restarting on the same port keeps the URL the wrapper settings already hold, since
			// PointAt is not called again.
			server = BackEnd.Start(server.Port);
			WaitFor(server, () => server.RunStatuses.Count == 1);
			lock (server.Gate)
				Assert.Equal(new[] { "DepartedWarehouse", "late" }, new[] { server.RunStatuses[0].Status, server.RunStatuses[0].Reason });
		}
	}
}
