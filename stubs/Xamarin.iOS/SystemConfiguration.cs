// Stand-in for Xamarin.iOS SystemConfiguration.NetworkReachability: a host is reachable (over WiFi) when the device's
// network is on and its name resolves, the internet (IPAddress.Any) when a network interface is up. Scheduled instances
// are told of changes on the main loop (the machine's state is polled). Stand-in only: NetworkReachability.Offline is the
// device's radio switched off or on by a test or run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Foundation;

namespace SystemConfiguration
{
	[Flags]
	public enum NetworkReachabilityFlags : uint
	{
		TransientConnection = 1, Reachable = 2, ConnectionRequired = 4, ConnectionOnTraffic = 8, InterventionRequired = 16,
		ConnectionOnDemand = 32, IsLocalAddress = 65536, IsDirect = 131072, IsWWAN = 262144,
	}

	public class NetworkReachability : IDisposable
	{
		public delegate void Notification(NetworkReachabilityFlags flags);

		static readonly List<NetworkReachability> scheduled = new List<NetworkReachability>();
		static readonly Timer poll = new Timer(_ => Poll(), null, Timeout.Infinite, Timeout.Infinite);
		static bool offline;

		readonly string host;
		readonly IPAddress address;
		Notification notification;
		NetworkReachabilityFlags last;

		public NetworkReachability(string address) { host = address; }
		public NetworkReachability(IPAddress ip) { address = ip; }

		// Stand-in only: the device's network switched off (true) or on (false).
		public static bool Offline
		{
			get => offline;
			set { offline = value; Poll(); }
		}

		public bool TryGetFlags(out NetworkReachabilityFlags flags)
		{
			bool reachable;
			if (offline)
				reachable = false;
			else if (host != null)
			{
				try { reachable = Dns.GetHostAddresses(host).Length > 0; }
				catch (Exception) { reachable = false; }
			}
			else
				reachable = IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
			flags = reachable ? NetworkReachabilityFlags.Reachable : 0;
			return true;
		}

		public void SetNotification(Notification callback) { notification = callback; }

		public bool Schedule()
		{
			TryGetFlags(out last);
			lock (scheduled) scheduled.Add(this);
			poll.Change(5000, 5000);
			return true;
		}

		public bool Unschedule()
		{
			lock (scheduled) scheduled.Remove(this);
			return true;
		}

		public void Dispose() { Unschedule(); }

		static void Poll()
		{
			NetworkReachability[] all;
			lock (scheduled) all = scheduled.ToArray();
			foreach (var r in all)
			{
				r.TryGetFlags(out var flags);
				if (flags != r.last)
				{
					r.last = flags;
					MainLoop.Post(() => r.notification?.Invoke(flags));
				}
			}
		}
	}
}
