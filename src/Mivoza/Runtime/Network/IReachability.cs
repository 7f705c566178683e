/*
 * Publishes reachability changes as events whose arguments carry a ReachabilityStatus.
 */
using System;

using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Mivoza.Runtime.Network
{
	public interface IReachability
	{
		event EventHandler<ReachabilityEventArgs> ReachabilityUpdated;
	}
}
