using System;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using Mivoza.Runtime.Network;
using ObjCRuntime;
using Mivoza.Runtime.Logging;

namespace Mivoza.Runtime.Network
{        
	public class NetworkUtility        
	{
		#region Variables

		private static NetworkUtility instance = null;

		/// <summary>
		/// Number of connections in progress; Remove clamps it at zero so an unmatched remove
		/// cannot push it negative.
		/// </summary>
		private int Connections = 0;
		private Uri mUri;

		//Used by task bar to tell the UI the network is talking.
		public Action<bool> ShowNetworkActivityIndicator;

		ReaderWriterLock rwl = new ReaderWriterLock();
		
		#endregion

		#region Constructors

		NetworkUtility()
		{
		}

		#endregion

		#region Instance

		/// <summary>
		/// The first access creates the instance without a Uri; every later access throws until
		/// Initialise has set one.
		/// </summary>
		public static NetworkUtility Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new NetworkUtility();
				}
				else if(instance.mUri == null)
				{
					throw new InvalidOperationException("Class not initialised!");
				}
				
				return instance;
			}
		}

		#endregion

		#region Methods

		public void Initialise(Uri uri)
		{
			// Sets the Uri on the shared instance; IsServerAvailable reads its host.
			instance.mUri = uri;
		}

		/// <summary>
		/// Calls to this method should be surrounded by a try-catch.
		/// </summary>
		public void AddNetworkConnection()
		{
			try
			{
				//Stop calls whilst a reader lock acquired.
				rwl.AcquireReaderLock(TimeSpan.FromSeconds(1));
				LockCookie lc = new LockCookie();
				
				try
				{
					//Turn on Network activity indicator when the first connection is added.
					if(Connections == 0 && ShowNetworkActivityIndicator != null)
						ShowNetworkActivityIndicator(true);

					// A one-second lock timeout here throws and is swallowed below, leaving the
					// count unchanged.
					lc = rwl.UpgradeToWriterLock(TimeSpan.FromSeconds(1));
					Connections++;
				}
				catch (Exception ex)
				{
					//Shhh.
				}
				finally
				{
					// Ensure that the writer lock is downgraded.
					if (rwl.IsWriterLockHeld)
						rwl.DowngradeFromWriterLock(ref lc);
				}
			}
			catch (Exception exx)
			{
				//Shhh.
			}
			finally
			{
				// Release the lock.
				rwl.ReleaseLock();
				
			}
		}

		/// <summary>
		/// Calls to this method should be surrounded by a try-catch.
		/// </summary>
		public void RemoveNetworkConnection()
		{
			//Stop deleting more than one at a time.
			try
			{
				rwl.AcquireReaderLock(TimeSpan.FromSeconds(1));
				LockCookie lc = new LockCookie();
				
				try
				{
					lc = rwl.UpgradeToWriterLock(TimeSpan.FromSeconds(1));
					Connections--;

					// Keeps the count at zero so the next add, which checks for exactly zero,
					// turns the indicator back on.
					if(Connections < 0)
						Connections = 0;

					//Turn off Network activity indicator when no connections are left.
					if(Connections <= 0 && ShowNetworkActivityIndicator != null)
						ShowNetworkActivityIndicator(false);
				}
				catch (Exception ex)
				{
					//Shhh.
				}
				finally
				{
					// Ensure that the writer lock is downgraded.
					if (rwl.IsWriterLockHeld)
						rwl.DowngradeFromWriterLock(ref lc);
				}
			}
			catch (Exception exx)
			{
				//Shhh.
			}
			finally
			{
				// Release the lock.
				rwl.ReleaseLock();
			}
		}

		/// <summary>
		/// Determines whether the server is reachable, restarting the WWAN connection if it is not.
		/// </summary>
		/// <returns><c>true</c> if the server is available; otherwise, <c>false</c>.</returns>
		public bool IsOnline()
		{
			if(IsServerAvailable())
			{
				return true;
			}
			
			// false is returned whatever the restart callback reports.
			ObjCRuntime.Runtime.StartWWAN(mUri, (ex) =>
			{
				if(ex == null)
				{
					Log.LogInfo("Restarted Network after server not available returned FALSE.");
				}
				else
				{
					Log.LogErrorStr("Failed to restart Network.", ex);
				}
			});
			return false;
		}
		
		/// <summary>
		/// Test the remote host to see if we can reach it using Reachability.
		/// </summary>
		/// <returns><c>true</c>, if server available was found, <c>false</c> otherwise.</returns>
		public bool IsServerAvailable()
		{
			// Needs a Uri from Initialise; a null Uri throws when its host is read.
			using (Reachability r = new Reachability(mUri.Host, true))
			{
				return r.IsReachable;
			}
		}

		public string GetNetworkType()
		{
			return Reachability.ReachabilityForInternet(true).GetReachabilityString();
		}

		public string GetDeviceWiFiIP()
		{
			// Returns the first IPv4 address of interface en0, or an empty string if the interface
			// or such an address is missing.
			string wifiName = "en0";
			var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.Name.Equals(wifiName));

			if(interfaces.Count() > 0)
			{
				var addresses = interfaces.First().GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork);

				if(addresses.Count() > 0)
					return addresses.First().Address.ToString();
			}

			return string.Empty;
		}

		public string GetDeviceWANIP()
		{
			// Same lookup as GetDeviceWiFiIP, on interface pdp_ip0.
			string wwanName = "pdp_ip0";
			var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.Name.Equals(wwanName));

			if(interfaces.Count() > 0)
			{
				var addresses = interfaces.First().GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork);

				if(addresses.Count() > 0)
					return addresses.First().Address.ToString();
			}

			return string.Empty;
		}

		#endregion
	}
}
