/*
 * Fetches one message by its GUID for the currently signed-in driver and saves it locally, as a
 * system-queue task. It runs only while online, inside an add/remove network connection pair. A
 * null message from the server still counts as success: nothing is saved, but done runs and Task
 * returns true. Exceptions are logged and make Task return false without calling done.
 */
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using System;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetMessage : ServerUpdateQueue
    {
        private Action done;

        public TaskQueueGetMessage(string messageGUID, Action done)
            : base(messageGUID)
        {
            this.done = done;
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetMessage(string messageGUID)
            : base(messageGUID)
        {
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        protected override bool Task()
        {
            bool success_status = false;

            if (NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    NetworkUtility.Instance.AddNetworkConnection();
                    // The driver GUID comes from the current authentication state, not from Args;
                    // only the message GUID is passed in through the constructor.
                    var message = new HessianMessageWrapper()
                        .GetMessage(Args[0] as string, Managers.AuthenticationManager.Current.DriverGUID);
                    Log.LogInfo("Executing TaskQueueGetMessage using Queue Name " + QueueName);

                    if (message != null)
                    {
                        MessageManager.SaveMessage(message);
                        Log.LogInfo("TaskQueueGetMessage successful - Message saved to DB");
                    }
                    // Set before done runs, so an exception thrown by done is caught and logged,
                    // but the task still reports success.
                    success_status = true;
                    if (done != null)
                    {
                        done();
                    }
                }
                catch (WebException ex)
                {
                    Log.LogWarn("Error for TaskQueueGetMessage", ex);
                }
                catch (Exception ex)
                {
                    Log.LogErrorStr("Error for TaskQueueGetMessage", ex);
                }
                finally
                {
                    // Releases the connection on every exit path.
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return success_status;
        }
    }
}
