/*
 * Sends a batch of mobile web GPS positions for a driver to the server, as a task on its own "GPS"
 * queue rather than the system queue. The constructor passes the driver GUID, device IP and
 * position collection to the base, and Task reads them back from Args as indexes 0, 1 and 2. The
 * send only happens while online and is wrapped in an add/remove network connection pair. Task
 * returns the service result, or false when offline or when an exception is caught and logged.
 */
using ZalraVan.Core.MT;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using System;
using Mivoza.Runtime.QueueManagement;
using au.com.pelreza.mobile.geolocationmanagement;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueAddMobileWebPositions : ServerUpdateQueue
    {
        public TaskQueueAddMobileWebPositions(string driverGUID, string deviceIP, MobileWebPositionCollection webPositions)
            : base(driverGUID, deviceIP, webPositions)
        {
            MaxSendAttempts = 5;
            QueueName = "GPS";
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
                    Log.LogInfo("Executing TaskQueueAddMobileWebPositions using queue " + QueueName);

                    // The service command is built from QueueName, so changing the queue name in
                    // the constructor also changes what this call is enqueued with.
                    var service = new HessianGeoLocationWrapper { CurrentAction = ServiceCommand.EnqueueWith(QueueName) };

                    // A wrong type in any slot turns into null through `as`, and the service is
                    // still called.
                    return_value = service.ReportGeoPositions(Args[0] as string, Args[1] as string, Args[2] as MobileWebPositionCollection);
                    if (return_value)
                    {
                        Log.LogInfo("Mobile web positions updated successfully");
                    }
                }
                catch (WebException ex)
                {
                    Log.LogWarn("Error for TaskQueueAddMobileWebPositions", ex);
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Error for TaskQueueAddMobileWebPositions", ex);
                }
                finally
                {
                    // Always releases the connection taken above, even after an exception.
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return return_value;
        }
    }
}
