/*
 * Contract for looking up one Driver by username.
 */
namespace au.com.pelreza.mobile.drivermanagement.svc
{
    using au.com.pelreza.mobile.drivermanagement;

    public interface MobileDriverManagementService
    {
        Driver GetDriver(string username);
    }
}
