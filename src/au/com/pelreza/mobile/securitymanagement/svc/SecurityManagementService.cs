/*
 * Declares device calls: registering a phone token for notifications, login and logoff that take
 * and return an Authentication with the device id and IP address, and a ping.
 */
using au.com.pelreza.mobile.securitymanagement;

namespace au.com.pelreza.mobile.securitymanagement.svc
{
	public interface SecurityManagementService
	{
		bool RegisterDeviceIDForNotifications (string phoneToken, string deviceID);
		Authentication LoginAndRegister (string deviceId, string deviceIPAddress, Authentication authenticationToken);
		Authentication LogoffAndDeRegister (string deviceId, string deviceIPAddress, Authentication authenticationToken);
		bool DevicePing (string deviceId, string deviceIPAddress);
	}
}
