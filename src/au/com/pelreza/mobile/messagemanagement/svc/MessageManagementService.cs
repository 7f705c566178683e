/*
 * Declares calls that return Message lists for a driver GUID, optionally narrowed by message
 * GUIDs, fetch one Message, and acknowledge a message from a device.
 */
namespace au.com.pelreza.mobile.messagemanagement.svc
{
    using au.com.pelreza.mobile.messagemanagement;

    public interface MessageManagementService
    {
        System.Collections.Generic.List<Message> GetDriverMessages(string driverGUID);
        System.Collections.Generic.List<Message> GetMessages(string[] guids, string driverGUID);
        Message GetMessage(string guid, string driverGUID);
        bool AcknowledgeDriverMessage(string deviceId, string messageGUID);
    }
}
