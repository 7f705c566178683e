/*
 * Reports whether a host, or any address when built through ReachabilityForInternet, can be
 * reached, and over which link, using SystemConfiguration's NetworkReachability. CurrentStatus
 * reads the flags on demand and maps them through GetStatus. When startNotifier is true, a
 * callback raises ReachabilityUpdated with the mapped status, and it is scheduled so the system
 * delivers changes. Dispose unschedules and releases the native object.
 */
using System;
using System.Net;
using SystemConfiguration;

namespace Mivoza.Runtime.Network
{
	/// <summary>
	/// Reachability of a host, or of the internet, over the device's network links.
	/// </summary>
	public class Reachability : IReachability, IDisposable
	{
		private NetworkReachability networkReachability;

		public event EventHandler<ReachabilityEventArgs> ReachabilityUpdated;

		public Reachability(string hostName, bool startNotifier) : this(new NetworkReachability(hostName), startNotifier)
		{
		}

		private Reachability(NetworkReachability networkReachability, bool startNotifier)
		{
			this.networkReachability = networkReachability;

			if (startNotifier)
			{
				networkReachability.SetNotification(flags =>
				{
					// The handler is copied to a local so an unsubscribe between the check and the
					// call cannot leave it null.
					var handler = ReachabilityUpdated;
					if (handler != null)
					{
						handler(this, new ReachabilityEventArgs(GetStatus(flags)));
					}
				});
				networkReachability.Schedule();
			}
		}

		public static Reachability ReachabilityForInternet(bool startNotifier)
		{
			return new Reachability(new NetworkReachability(IPAddress.Any), startNotifier);
		}

		public ReachabilityStatus CurrentStatus
		{
			get
			{
				NetworkReachabilityFlags flags;
				// If the flags cannot be read, the status counts as NotReachable.
				return networkReachability.TryGetFlags(out flags) ? GetStatus(flags) : ReachabilityStatus.NotReachable;
			}
		}

		public bool IsReachable
		{
			get { return CurrentStatus != ReachabilityStatus.NotReachable; }
		}

		public string GetReachabilityString()
		{
			switch (CurrentStatus)
			{
				case ReachabilityStatus.ViaWiFi:
					return "WiFi";
				case ReachabilityStatus.ViaWWAN:
					return "Cellular";
				default:
					return "No Connection";
			}
		}

		private static ReachabilityStatus GetStatus(NetworkReachabilityFlags flags)
		{
			// For example, Reachable with ConnectionRequired gives NotReachable, Reachable with
			// IsWWAN gives ViaWWAN, and Reachable alone gives ViaWiFi.
			if ((flags & NetworkReachabilityFlags.Reachable) == 0 || (flags & NetworkReachabilityFlags.ConnectionRequired) != 0)
			{
				return ReachabilityStatus.NotReachable;
			}
			return (flags & NetworkReachabilityFlags.IsWWAN) != 0 ? ReachabilityStatus.ViaWWAN : ReachabilityStatus.ViaWiFi;
		}

		public void Dispose()
		{
			// The null check and the reset let Dispose be called more than once.
			if (networkReachability != null)
			{
				networkReachability.Unschedule();
				networkReachability.Dispose();
				networkReachability = null;
			}
		}
	}
}
