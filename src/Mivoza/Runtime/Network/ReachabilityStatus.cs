/*
 * Lists reachability states; each Reachable name shares its Via value, so the two compare equal.
 */
namespace Mivoza.Runtime.Network
{
	public enum ReachabilityStatus
	{
		NotReachable = 0,
		ViaWiFi = 1,
		ViaWWAN = 2,
		ReachableViaWiFi = ViaWiFi,
		ReachableViaWWAN = ViaWWAN,
	}
}
