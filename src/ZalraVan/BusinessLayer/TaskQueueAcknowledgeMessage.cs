/*
 * Asks the server to acknowledge one driver message, as a task queued on the system queue with up
 * to five send attempts. The constructor hands the message GUID and device ID to the base, and
 * Task reads them back from Args by position. Task only calls the server while the device reports
 * online, and holds a network connection open for the length of the call. It returns the server's
 * answer, or false when offline or when the call throws; exceptions are logged and not rethrown.
 */
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using System;
using Mivoza.Runtime.QueueManagement;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueAcknowledgeMessage : ServerUpdateQueue
    {
        public TaskQueueAcknowledgeMessage(string messageGUID, string deviceId)
            : base(messageGUID, deviceId)
        {
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        protected override bool Task()
        {
            var return_value = false;

            if (NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    NetworkUtility.Instance.AddNetworkConnection();
                    Log.LogInfo("Executing TaskQueueAcknowledgeMessage using queue" + QueueName);

                    var service = new HessianMessageWrapper { CurrentAction = ServiceCommand.Send };
                    // The device ID from Args[1] is passed first and the message GUID from Args[0]
                    // second; if an arg is not a string, the `as` cast yields null.
                    return_value = service.AcknowledgeDriverMessage(Args[1] as string, Args[0] as string);
                    if (return_value)
                    {
                        Log.LogInfo("TaskQueueAcknowledgeMessage:: Successfully acknowledged message");
                    }
                }
                catch (WebException ex)
                {
                    Log.LogWarn("Error for TaskQueueAcknowledgeMessage", ex);
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Error for TaskQueueAcknowledgeMessage", ex);
                }
                finally
                {
                    // Runs on success and on exception alike, so every AddNetworkConnection above
                    // has a matching removal.
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return return_value;
        }
    }
}
