/*
 * Contract for sending a batch of positions for a driver and a device IP address, answering with a
 * bool.
 */
namespace au.com.pelreza.mobile.geolocationmanagement.svc
{
    using au.com.pelreza.mobile.geolocationmanagement;

    public interface GeolocationManagementService
    {
        bool ReportGeoPositions(string driverGUID, string deviceIPAddress, MobileWebPositionCollection webPositions);
    }
}
