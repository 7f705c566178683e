/*
 * Queued task that asks the server to dispatch a run sheet to the driver identified by the given
 * authentication. It makes a single attempt on the SYSTEM queue and is removed after it. Task
 * returns the server's answer, or false when offline or on any exception.
 */
using System;
using au.com.pelreza.mobile.securitymanagement;
using Mivoza.Runtime;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Network;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueRequestRunSheetDispatchForLoggedInDriver : ServerUpdateQueue
    {
        public TaskQueueRequestRunSheetDispatchForLoggedInDriver(Authentication auth) : base(auth)
        {
            MaxSendAttempts = 1;           
            QueueName = SYSTEM;
            RemoveAfterRetries = true;
        }

        protected override bool Task()
        {
            var taskResult = false;
            if (NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    NetworkUtility.Instance.AddNetworkConnection();
                    Log.LogInfo("Executing TaskQueueRequestRunSheetDispatchForLoggedInDriver using queue " + QueueName);
                    // Args[0] must be an Authentication or the cast throws and is caught below.
                    var auth = (Authentication)Args[0];
                    var service = new HessianRunSheetWrapper();
                    // ServiceCommand.Send is used instead of EnqueueWith, so no queue name is
                    // passed to the service action.
                    service.CurrentAction = ServiceCommand.Send;
                    taskResult = service.RequestRunSheetDispatchForLoggedInDriver(auth);
                    
                }
                catch (Exception e)
                {
                    // A single catch handles every exception, network ones included, and logs each
                    // as a warning.
                    Log.LogWarn("Error for TaskQueueRequestRunSheetDispatchForLoggedInDriver", e);
                }
                finally
                {
                    NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }
            return taskResult;
        }
    }
}
