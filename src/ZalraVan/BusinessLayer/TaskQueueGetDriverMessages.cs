/*
 * Pulls pending messages for a driver from the server and saves them locally, as a system-queue
 * task. It runs only while online, inside an add/remove network connection pair. Any run that
 * completes without an exception counts as success, including one where the server returned no
 * messages. The optional done callback fires just before success is recorded. If the fetch, the
 * save or done throws, the exception is logged, done may not have run, and Task returns false.
 */
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using System;
using System.Collections.Generic;
using Mivoza.Runtime.QueueManagement;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetDriverMessages : ServerUpdateQueue
    {
        private Action done;

        public TaskQueueGetDriverMessages(string driverGUID, Action done)
            : base(driverGUID)
        {
            this.done = done;
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetDriverMessages(string driverGUID)
            : base(driverGUID)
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

                    Log.LogInfo("Executing TaskQueueGetDriverMessages using queue " + QueueName);
                    // Args[0] is the driver GUID from the constructor.
                    var messages = new HessianMessageWrapper().GetDriverMessages(Args[0] as string);
                    // A null or empty list skips the save, but the run still succeeds below.
                    if (messages != null && messages.Count > 0)
                    {
                        MessageManager.SaveServerMessages(messages);
                        Log.LogInfo("Executing TaskQueueGetDriverMessages - " + messages.Count + " Messages saved to DB");
                    }
                    if (done != null)
                    {
                        done();
                    }
                    // Set only after done returns, so an exception thrown inside done makes the
                    // task report failure.
                    return_value = true;
                }
                catch (WebException ex)
                {
                    Log.LogWarn("Error for TaskQueueGetDriverMessages", ex);
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Error for TaskQueueGetDriverMessages", ex);
                }
                finally
                {
                    // Releases the connection on every exit path, including the offline-safe early
                    // catches.
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return return_value;
        }
    }
}
