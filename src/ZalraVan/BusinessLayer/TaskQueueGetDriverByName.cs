/*
 * Fetches a driver record by name from the server and saves it to the local driver repository, as
 * a system-queue task. The call only happens while the device is online, inside an add/remove
 * network connection pair. Task returns true only when the server returned a driver and the save
 * completed. The optional done callback runs after any call that does not throw, even when no
 * driver was found. When offline or after an exception, done is not called and the result is
 * false.
 */
using au.com.pelreza.mobile.drivermanagement;
using ZalraVan.DataAccessLayer;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using System;
using Mivoza.Runtime.QueueManagement;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetDriverByName : ServerUpdateQueue
    {
        private Action done;

        public TaskQueueGetDriverByName(string name, Action done)
            : base(name)
        {
            this.done = done;
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetDriverByName(string name)
            : base(name)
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
                    Log.LogInfo("Executing TaskQueueGetDriverByName using queue " + QueueName);

                    // Args[0] is the name given to the constructor.
                    var driver = new HessianDriverWrapper().GetDriver(Args[0] as string);
                    if (driver != null)
                    {
                        DriverRepository.Save(driver);
                        return_value = true;
                        Log.LogInfo("Driver returned from server.");
                    }
                    // Runs whether or not a driver came back, so callers cannot tell from done
                    // alone whether anything was saved.
                    if (done != null)
                    {
                        done();
                    }
                }
                catch (WebException ex)
                {
                    Log.LogWarn("Error for TaskQueueGetDriverByName", ex);
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Error for TaskQueueGetDriverByName", ex);
                }
                finally
                {
                    // Releases the connection taken at the start of the try, on every exit path.
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return return_value;
        }
    }
}
