/*
 * Wraps one ReachabilityStatus in an event payload that the constructor sets once and never
 * changes.
 */
using System;

namespace Mivoza.Runtime.Network
{
	public class ReachabilityEventArgs : EventArgs
	{
		readonly ReachabilityStatus _status;

		public ReachabilityStatus Status { get { return _status; } }

		public ReachabilityEventArgs(ReachabilityStatus status)
		{
			_status = status;
		}
	}
}
