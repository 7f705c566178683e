// Stands in for the ZalraVan back-end server: HttpListener on loopback, Hessian calls dispatched to the services, state in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using au.com.mivoza.cserv.adapter.ws;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.geolocationmanagement;
using au.com.pelreza.mobile.messagemanagement;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using hessiancsharp.io;
using ZalraVan.Core.MT;

namespace ZalraVan.Server
{
	public record StatusUpdate(string Uid, string Status, string Reason, DateTime Date);
	public record Acknowledgement(string Uid, string DeviceId, DateTime Date);
	public record Transfer(string DocketUID, string FromRun, string ToRun, DateTime Date);
	public record GeoPosition(string DriverGUID, string DeviceIP, MobileWebPosition Position);
	public record DriverMessage(string DriverGUID, Message Message);

	public class BackEnd : IDisposable
	{
		// Every call runs under this lock; take it to read the state while the app may be calling.
		public readonly object Gate = new object();
		public readonly int Port;
		public readonly string Url;

		public readonly List<Driver> Drivers;
		public readonly List<RunSheet> Runs = new List<RunSheet>();
		public readonly Dictionary<string, string> RunDrivers = new Dictionary<string, string>(); // run Guid -> DriverGUID
		public readonly Dictionary<string, string> DeviceDrivers = new Dictionary<string, string>(); // device id -> DriverGUID
		public readonly List<Location> Stores;
		public readonly List<CodeTables> Tables;
		public readonly List<DriverMessage> Messages = new List<DriverMessage>();

		public readonly List<StatusUpdate> RunStatuses = new List<StatusUpdate>();
		public readonly List<StatusUpdate> DocketStatuses = new List<StatusUpdate>();
		public readonly List<Acknowledgement> RunAcks = new List<Acknowledgement>();
		public readonly List<Acknowledgement> DocketAcks = new List<Acknowledgement>();
		public readonly List<Acknowledgement> MessageAcks = new List<Acknowledgement>();
		public readonly Dictionary<string, string> Images = new Dictionary<string, string>(); // UID -> base64
		public readonly List<GeoPosition> Positions = new List<GeoPosition>();
		public readonly Dictionary<string, DateTime> Pings = new Dictionary<string, DateTime>(); // device id -> last ping
		public readonly Dictionary<string, string> PushTokens = new Dictionary<string, string>(); // device id -> token
		public readonly List<Transfer> Transfers = new List<Transfer>();
		public readonly List<string> Unallocated = new List<string>(); // DocketUIDs
		public readonly Dictionary<string, DateTime> EndOfDays = new Dictionary<string, DateTime>(); // RunNumber -> date
		public readonly List<string> XcsQueues = new List<string>(); // queue of each enqueued XCS message
		public readonly List<string> Calls = new List<string>(); // "path Method"

		private readonly Dictionary<string, object> services = new Dictionary<string, object>();
		private readonly HttpListener listener = new HttpListener();
		private int serving; // requests taken and not answered yet

		public BackEnd(int port)
		{
			var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")),
				new JsonSerializerOptions { Converters = { new TodayConverter() } });
			Drivers = seed.Drivers;
			Stores = seed.Places.FindAll(p => p.IsStore);
			Tables = seed.CodeTables;
			foreach (SeedRun s in seed.Runs)
			{
				s.Run.LastModified = DateTime.Now;
				foreach (Docket d in s.Run.Dockets)
				{
					d.RunNumber = s.Run.RunNumber;
					d.PickupLocation = Place(seed.Places, d.PickupLocation.SiteCode, d.DocketUID + "-P");
					d.DeliveryLocation = Place(seed.Places, d.DeliveryLocation.SiteCode, d.DocketUID + "-D");
					d.Pops = new List<POP>();
					d.Pods = new List<POD>();
					d.Notes = new List<Note>();
				}
				Runs.Add(s.Run);
				if (s.Driver != null)
					RunDrivers[s.Run.Guid] = Drivers.Find(x => x.Username == s.Driver).DriverGUID;
			}
			foreach (SeedMessage m in seed.Messages)
				Messages.Add(new DriverMessage(Drivers.Find(x => x.Username == m.Driver).DriverGUID, m.Message));

			var runSheets = new RunSheets(this);
			Add(runSheets, HessianServicesConfig.RUNSHEET_HESSIAN_SERVICE, HessianServicesConfig.OLD.RUNSHEET_HESSIAN_SERVICE);
			Add(new Security(this), HessianServicesConfig.SECURITY_HESSIAN_SERVICE, HessianServicesConfig.OLD.SECURITY_HESSIAN_SERVICE);
			Add(new CodeTableService(this), HessianServicesConfig.CODE_TABLE_HESSIAN_SERVICE, HessianServicesConfig.OLD.CODE_TABLE_HESSIAN_SERVICE);
			Add(new DriverService(this), HessianServicesConfig.DRIVER_HESSIAN_SERVICE, HessianServicesConfig.OLD.DRIVER_HESSIAN_SERVICE);
			Add(new Geolocations(this), HessianServicesConfig.GEOLOCATIONS_HESSIAN_SERVICE, HessianServicesConfig.OLD.GEOLOCATIONS_HESSIAN_SERVICE);
			Add(new Messaging(this), HessianServicesConfig.MESSAGING_HESSIAN_SERVICE, HessianServicesConfig.OLD.MESSAGING_HESSIAN_SERVICE);
			Add(new Xcs(this), HessianServicesConfig.XCS_HESSIAN_SERVICE);

			Port = port;
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "server" }.Start();
		}

		// Starts on the port given, or on a free loopback port when it is 0.
		public static BackEnd Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			return new BackEnd(port);
		}

		// Requests taken are answered before the listener closes, as a server shutting down does.
		public void Dispose()
		{
			SpinWait.SpinUntil(() => Volatile.Read(ref serving) == 0);
			listener.Close();
		}

		private void Add(object service, params string[] paths)
		{
			foreach (string path in paths)
				services[path] = service;
		}

		private static Location Place(List<Location> places, string siteCode, string taskUID)
		{
			Location p = places.Find(l => l.SiteCode == siteCode);
			return new Location
			{
				Name = p.Name, Address1 = p.Address1, Address2 = p.Address2, Suburb = p.Suburb, State = p.State, Postcode = p.Postcode,
				Contact = p.Contact, Phone = p.Phone, IsWarehouse = p.IsWarehouse, IsStore = p.IsStore, SiteCode = siteCode,
				TaskUID = taskUID, Status = "Unactioned"
			};
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				Interlocked.Increment(ref serving);
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
				if (context.Request.HttpMethod != "POST" || !services.ContainsKey(path))
				{
					response.StatusCode = 404;
					return;
				}
				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				body.Position = 0;
				byte[] reply = Call(path, body);
				response.ContentType = "application/x-hessian";
				response.ContentLength64 = reply.Length;
				response.OutputStream.Write(reply, 0, reply.Length);
			}
			catch (Exception e)
			{
				Console.WriteLine("server: " + e.Message);
				try { response.StatusCode = 500; } catch (ObjectDisposedException) { } // closed with its listener while it served
			}
			finally
			{
				try { response.Close(); } catch (Exception) { }
				Interlocked.Decrement(ref serving);
			}
		}

		// Reads a Hessian call for the service at the path, invokes it and answers its reply (or a fault).
		internal byte[] Call(string path, Stream body)
		{
			object service = services[path];
			var reply = new MemoryStream();
			var output = new CHessianOutput(reply);
			lock (Gate)
			{
				MethodInfo method = null;
				object[] args = null;
				try
				{
					method = new CHessianInput(body).ReadCall(service.GetType().GetInterfaces()[0], out args);
					Calls.Add(path + " " + method.Name);
					object result = method.Invoke(service, args);
					Console.WriteLine("server: " + path + " " + method.Name + "(" + string.Join(", ", args.Select(a => Describe(a, false))) + ") -> " + Describe(result, true));
					output.WriteReply(result);
				}
				catch (Exception e)
				{
					e = (e as TargetInvocationException)?.InnerException ?? e;
					Console.WriteLine("server: " + path + " " + method?.Name + " fault: " + e.Message);
					new CHessianOutput(reply).WriteFault(e is MissingMethodException ? "NoSuchMethodException" : "ServiceException", e.Message);
				}
			}
			return reply.ToArray();
		}

		private static string Describe(object value, bool result)
		{
			switch (value)
			{
				case null: return "null";
				case string s: return s.Length > 40 ? s.Substring(0, 40) + "..." : s;
				case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				case Authentication a: return result ? "IsAuthenticated=" + a.IsAuthenticated + (a.Error != null ? " (" + a.Error + ")" : "") : a.Username;
				case RunSheet r: return "RunSheet " + r.RunNumber;
				case Docket d: return "Docket " + d.DocketNumber;
				case Item i: return i.Barcode + (i.Zone != null ? " " + i.Zone : "");
				case Location l: return l.Name;
				case CodeTables t: return "CodeTables " + t.Name;
				case Message m: return "Message " + m.Subject;
				case Driver d: return "Driver " + d.Username;
				case XMessage x: return "XMessage " + (string.IsNullOrEmpty(x.Target?.Action) ? x.Content?.Length + " bytes" : x.Target.Action);
				case MobileWebPositionCollection c: return (c.Positions?.Length ?? 0) + " positions";
				case IEnumerable e:
					List<object> list = e.Cast<object>().ToList();
					return list.Count > 4 ? "[" + list.Count + " items]" : "[" + string.Join(", ", list.Select(o => Describe(o, result))) + "]";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private record Seed(List<Location> Places, List<Driver> Drivers, List<SeedRun> Runs, List<CodeTables> CodeTables, List<SeedMessage> Messages);
		private record SeedRun(string Driver, RunSheet Run);
		private record SeedMessage(string Driver, Message Message);

		// Seed times are offsets from today ("09:30", "1.08:00").
		private class TodayConverter : JsonConverter<DateTime>
		{
			public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				return DateTime.Today + TimeSpan.Parse(reader.GetString(), CultureInfo.InvariantCulture);
			}

			public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
			{
				writer.WriteStringValue(value);
			}
		}
	}
}
