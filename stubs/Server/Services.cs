// Stands in for the ZalraVan back-end server: the Hessian services, working on the BackEnd state (called under its lock).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using au.com.mivoza.cserv.adapter.ws;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.codetablemanagement.svc;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.drivermanagement.svc;
using au.com.pelreza.mobile.geolocationmanagement;
using au.com.pelreza.mobile.geolocationmanagement.svc;
using au.com.pelreza.mobile.messagemanagement;
using au.com.pelreza.mobile.messagemanagement.svc;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.runsheetmanagement.svc;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.securitymanagement.svc;

namespace ZalraVan.Server
{
	class Security : SecurityManagementService
	{
		private readonly BackEnd b;

		public Security(BackEnd backEnd)
		{
			b = backEnd;
		}

		public bool RegisterDeviceIDForNotifications(string phoneToken, string deviceID)
		{
			if (string.IsNullOrEmpty(phoneToken) || string.IsNullOrEmpty(deviceID))
				return false;
			b.PushTokens[deviceID] = phoneToken;
			return true;
		}

		public Authentication LoginAndRegister(string deviceId, string deviceIPAddress, Authentication authenticationToken)
		{
			Driver driver = b.Drivers.Find(d => string.Equals(d.Username, authenticationToken?.Username, StringComparison.OrdinalIgnoreCase));
			if (driver == null || string.IsNullOrEmpty(authenticationToken.Password) || driver.Password != authenticationToken.Password)
			{
				return new Authentication { Username = authenticationToken?.Username, VehicleName = authenticationToken?.VehicleName, LastTimeUsed = DateTime.Now, Error = "Invalid username or password" };
			}
			b.DeviceDrivers[deviceId] = driver.DriverGUID;
			driver.MyDevice = b.Drivers.Select(d => d.MyDevice).FirstOrDefault(d => d?.MivozaDeviceId == deviceId) ?? driver.MyDevice;
			driver.MyVehicle = b.Drivers.Select(d => d.MyVehicle).FirstOrDefault(v => v?.Name == authenticationToken.VehicleName) ?? driver.MyVehicle;
			return new Authentication
			{
				DriverGUID = driver.DriverGUID, Username = driver.Username, VehicleName = authenticationToken.VehicleName,
				IsAuthenticated = true, IsActive = true, LastTimeUsed = DateTime.Now
			};
		}

		public Authentication LogoffAndDeRegister(string deviceId, string deviceIPAddress, Authentication authenticationToken)
		{
			b.DeviceDrivers.TryGetValue(deviceId, out string driverGUID);
			b.DeviceDrivers.Remove(deviceId);
			return new Authentication { DriverGUID = driverGUID, Username = authenticationToken?.Username, VehicleName = authenticationToken?.VehicleName, LastTimeUsed = DateTime.Now };
		}

		public bool DevicePing(string deviceId, string deviceIPAddress)
		{
			b.Pings[deviceId] = DateTime.Now;
			return true;
		}
	}

	class RunSheets : RunSheetManagementService
	{
		private static readonly JsonSerializerOptions copy = new JsonSerializerOptions { IgnoreReadOnlyProperties = true };
		private readonly BackEnd b;

		public RunSheets(BackEnd backEnd)
		{
			b = backEnd;
		}

		private RunSheet Run(string guid) => b.Runs.Find(r => r.Guid == guid);

		private RunSheet RunByNumber(string runNumber) => b.Runs.Find(r => r.RunNumber == runNumber);

		private RunSheet RunOf(string docketUID) => b.Runs.Find(r => r.Dockets.Exists(d => d.DocketUID == docketUID));

		private Docket Find(string docketUID) => RunOf(docketUID)?.Dockets.Find(d => d.DocketUID == docketUID);

		private static bool Active(RunSheet run) => run.Status != "Rejected" && run.Status != "Completed";

		private static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, copy), copy);

		// A copy as sent to the app: the *Id fields are the app's own SQLite keys, so they go out as 0; lists are never null.
		private static Docket Send(Docket docket)
		{
			Docket d = Copy(docket);
			d.DocketId = 0;
			foreach (Location l in new[] { d.PickupLocation, d.DeliveryLocation, d.ReturnLocation }.Where(l => l != null))
				l.LocationId = 0;
			(d.Items ??= new List<Item>()).ForEach(i => i.ItemId = 0);
			(d.Pops ??= new List<POP>()).ForEach(p => { p.PopId = 0; p.ImageId = 0; });
			(d.Pods ??= new List<POD>()).ForEach(p => { p.PodId = 0; p.ImageId = 0; });
			(d.Notes ??= new List<Note>()).ForEach(n => n.NoteId = 0);
			d.Payments.ForEach(p => p.PaymentId = 0);
			return d;
		}

		private static RunSheet Send(RunSheet run)
		{
			if (run == null)
				return null;
			RunSheet r = Copy(run);
			r.RunSheetId = 0;
			r.Dockets = run.Dockets.ConvertAll(Send);
			return r;
		}

		public bool RequestRunSheetDispatchForLoggedInDriver(Authentication auth)
		{
			string driverGUID = auth?.DriverGUID;
			if (driverGUID == null)
				return false;
			if (b.Runs.Exists(r => Active(r) && b.RunDrivers.TryGetValue(r.Guid, out string d) && d == driverGUID))
				return true;
			RunSheet next = b.Runs.Find(r => Active(r) && !b.RunDrivers.ContainsKey(r.Guid));
			if (next == null)
				return false;
			b.RunDrivers[next.Guid] = driverGUID;
			return true;
		}

		public RunSheet GetRunSheet(string guid)
		{
			return Send(Run(guid));
		}

		public RunSheet GetRunSheetForDevice(string deviceId)
		{
			if (!b.DeviceDrivers.TryGetValue(deviceId, out string driverGUID))
				return null;
			return Send(b.Runs.Find(r => Active(r) && b.RunDrivers.TryGetValue(r.Guid, out string d) && d == driverGUID));
		}

		public bool EndOfDay(string runId, Authentication auth, DateTime date)
		{
			if (RunByNumber(runId) == null)
				return false;
			b.EndOfDays[runId] = date;
			return true;
		}

		public bool UpdateRunSheetStatus(string runSheetGUID, string status, string reason, DateTime date)
		{
			RunSheet run = Run(runSheetGUID);
			if (run == null)
				return false;
			run.Status = status;
			run.LastModified = date;
			b.RunStatuses.Add(new StatusUpdate(runSheetGUID, status, reason, date));
			if (status == "Rejected")
				b.RunDrivers.Remove(runSheetGUID);
			return true;
		}

		public Docket GetDocket(string docketUID)
		{
			Docket d = Find(docketUID);
			return d == null ? null : Send(d);
		}

		public Docket[] GetDockets(string[] docketUIDs)
		{
			return (docketUIDs ?? new string[0]).Select(Find).Where(d => d != null).Select(Send).ToArray();
		}

		// Replaces the docket with the same DocketUID in its run, or adds it to the run named by its RunNumber; drop zones given
		// here stay on the items the app has not had them for yet.
		public bool UpdateDocket(Docket docket, DateTime date)
		{
			RunSheet run = RunOf(docket.DocketUID) ?? RunByNumber(docket.RunNumber);
			if (run == null)
				return false;
			int index = run.Dockets.FindIndex(d => d.DocketUID == docket.DocketUID);
			if (index < 0)
				run.Dockets.Add(docket);
			else
			{
				docket.Items?.ForEach(i => i.Zone ??= run.Dockets[index].Items?.Find(o => o.Barcode == i.Barcode)?.Zone);
				run.Dockets[index] = docket;
			}
			run.LastModified = date;
			return true;
		}

		public bool AddDocket(Docket docket, string runSheetGuid, DateTime date)
		{
			RunSheet run = Run(runSheetGuid);
			if (run == null)
				return false;
			run.Dockets.RemoveAll(d => d.DocketUID == docket.DocketUID);
			run.Dockets.Add(docket);
			run.LastModified = date;
			return true;
		}

		public bool UpdateDockets(Docket[] dockets, DateTime date)
		{
			return dockets.All(d => UpdateDocket(d, date));
		}

		public bool UpdateDocketsStatus(string[] docketUIDs, string docketStatus, string reason, DateTime date)
		{
			bool all = true;
			foreach (string uid in docketUIDs)
			{
				Docket d = Find(uid);
				if (d == null)
				{
					all = false;
					continue;
				}
				d.Status = docketStatus;
				d.ReasonUID = reason;
				b.DocketStatuses.Add(new StatusUpdate(uid, docketStatus, reason, date));
			}
			return all;
		}

		public bool AcknowledgeRunSheetDispatch(string runsheetUID, string deviceID, DateTime date)
		{
			RunSheet run = Run(runsheetUID);
			if (run == null)
				return false;
			if (run.Status == "Received")
				run.Status = "Acknowledged";
			b.RunAcks.Add(new Acknowledgement(runsheetUID, deviceID, date));
			return true;
		}

		public bool AcknowledgeDocketDispatch(string docketUID, string deviceID, DateTime date)
		{
			Docket d = Find(docketUID);
			if (d == null)
				return false;
			if (d.Status == "Received")
				d.Status = "Acknowledged";
			b.DocketAcks.Add(new Acknowledgement(docketUID, deviceID, date));
			return true;
		}

		public bool UpdateLocationStatus(string taskUID, string locationStatus, string reason, DateTime date)
		{
			List<Location> tasks = b.Runs.SelectMany(r => r.Dockets).SelectMany(d => new[] { d.PickupLocation, d.DeliveryLocation })
				.Where(l => l?.TaskUID == taskUID).ToList();
			tasks.ForEach(l => l.Status = locationStatus);
			return tasks.Count > 0;
		}

		public bool UpdateLocationsStatus(string[] taskUIDs, string locationStatus, string reason, DateTime date)
		{
			return taskUIDs.Select(t => UpdateLocationStatus(t, locationStatus, reason, date)).ToList().All(x => x);
		}

		public bool UnallocateDocket(string docketUID, DateTime date)
		{
			RunSheet run = RunOf(docketUID);
			if (run == null)
				return false;
			run.Dockets.RemoveAll(d => d.DocketUID == docketUID);
			b.Unallocated.Add(docketUID);
			return true;
		}

		public bool TransferDocket(string docketUID, string runID, DateTime date)
		{
			RunSheet from = RunOf(docketUID), to = RunByNumber(runID);
			if (from == null || to == null)
				return false;
			Docket d = Find(docketUID);
			from.Dockets.Remove(d);
			d.RunNumber = to.RunNumber;
			to.Dockets.Add(d);
			b.Transfers.Add(new Transfer(docketUID, from.RunNumber, to.RunNumber, date));
			return true;
		}

		public bool TransferDockets(string[] docketUIDs, string runID, DateTime date)
		{
			return RunByNumber(runID) != null && docketUIDs.Select(uid => TransferDocket(uid, runID, date)).ToList().All(x => x);
		}

		public string[] GetAvailableRunIds()
		{
			return b.Runs.Where(Active).Select(r => r.RunNumber).ToArray();
		}

		public bool UpdateImage(string[] UIDs, string base64Image, DateTime date)
		{
			if (UIDs == null || UIDs.Length == 0 || string.IsNullOrEmpty(base64Image))
				return false;
			foreach (string uid in UIDs)
				b.Images[uid] = base64Image;
			return true;
		}

		// One zone per delivery place, lettered in the order the run reaches them.
		public bool RequestDropZonesForItems(string runID, Authentication auth)
		{
			RunSheet run = RunByNumber(runID);
			if (run == null)
				return false;
			List<string> sites = run.Dockets.Select(d => d.DeliveryLocation?.SiteCode).Distinct().ToList();
			foreach (Docket d in run.Dockets)
				d.Items?.ForEach(i => i.Zone = "Zone " + (char)('A' + sites.IndexOf(d.DeliveryLocation?.SiteCode) % 26));
			return true;
		}

		public List<Item> GetDropZonesForItems(string runGUID, Authentication auth)
		{
			return Run(runGUID)?.Dockets.SelectMany(d => d.Items ?? new List<Item>()).ToList();
		}

		public List<Location> GetAllStoreLocations()
		{
			return b.Stores;
		}
	}

	class CodeTableService : MobileCodeTableManagementService
	{
		private readonly BackEnd b;

		public CodeTableService(BackEnd backEnd)
		{
			b = backEnd;
		}

		public CodeTables[] GetCodeTables()
		{
			return b.Tables.ToArray();
		}

		public CodeTables GetCodeTableByName(string codeTableName)
		{
			return b.Tables.Find(t => t.Name == codeTableName);
		}
	}

	class DriverService : MobileDriverManagementService
	{
		private readonly BackEnd b;

		public DriverService(BackEnd backEnd)
		{
			b = backEnd;
		}

		public Driver GetDriver(string username)
		{
			Driver d = b.Drivers.Find(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
			return d == null ? null : new Driver
			{
				DriverGUID = d.DriverGUID, BusUnitGuid = d.BusUnitGuid, Fname = d.Fname, Lname = d.Lname, DisplayName = d.DisplayName,
				EmailAddress = d.EmailAddress, MobileNumber = d.MobileNumber, Username = d.Username, MyDevice = d.MyDevice, MyVehicle = d.MyVehicle
			};
		}
	}

	class Geolocations : GeolocationManagementService
	{
		private readonly BackEnd b;

		public Geolocations(BackEnd backEnd)
		{
			b = backEnd;
		}

		public bool ReportGeoPositions(string driverGUID, string deviceIPAddress, MobileWebPositionCollection webPositions)
		{
			if (webPositions?.Positions == null)
				return false;
			foreach (MobileWebPosition p in webPositions.Positions)
				b.Positions.Add(new GeoPosition(driverGUID, deviceIPAddress, p));
			return true;
		}
	}

	class Messaging : MessageManagementService
	{
		private readonly BackEnd b;

		public Messaging(BackEnd backEnd)
		{
			b = backEnd;
		}

		public List<Message> GetDriverMessages(string driverGUID)
		{
			return b.Messages.Where(m => m.DriverGUID == driverGUID).Select(m => m.Message).ToList();
		}

		public List<Message> GetMessages(string[] guids, string driverGUID)
		{
			return GetDriverMessages(driverGUID).FindAll(m => guids.Contains(m.MessageGUID));
		}

		public Message GetMessage(string guid, string driverGUID)
		{
			return GetDriverMessages(driverGUID).Find(m => m.MessageGUID == guid);
		}

		public bool AcknowledgeDriverMessage(string deviceId, string messageGUID)
		{
			if (!b.Messages.Exists(m => m.Message.MessageGUID == messageGUID))
				return false;
			b.MessageAcks.Add(new Acknowledgement(messageGUID, deviceId, DateTime.Now));
			return true;
		}
	}

	// XCS: the Hessian call travels (gzipped) inside an XMessage and goes to the service named by Target.Action.
	class Xcs : MessageDeliverer
	{
		private const string GZIP = "application/x-hessian/gzip";
		private readonly BackEnd b;

		public Xcs(BackEnd backEnd)
		{
			b = backEnd;
		}

		private byte[] Deliver(XMessage message)
		{
			Stream body = new MemoryStream(message.Content);
			if (message.Contenttype == GZIP)
				body = new GZipStream(body, CompressionMode.Decompress);
			return b.Call("/" + message.Target.Action, body);
		}

		public XMessage invoke(XMessage wsxmsg, int maxcost, int ttl)
		{
			byte[] reply = Deliver(wsxmsg);
			if (wsxmsg.Contenttype == GZIP)
			{
				var zipped = new MemoryStream();
				using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal))
					gzip.Write(reply, 0, reply.Length);
				reply = zipped.ToArray();
			}
			return new XMessage(wsxmsg.Target, wsxmsg.Source, wsxmsg.Docid, wsxmsg.Contenttype, reply);
		}

		public void enqueue(XMessage message, int maxcost, int ttl, string queue)
		{
			b.XcsQueues.Add(queue);
			Deliver(message);
		}

		public void send(XMessage wsxmsg, int maxcost, int ttl)
		{
			Deliver(wsxmsg);
		}
	}
}
