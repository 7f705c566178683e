/*
 * Queued task that asks the server to prepare drop zones for the items of a run, identified by run
 * number and authentication. It runs on the SYSTEM queue with up to five attempts and
 * RemoveAfterRetries off. Task only returns the server's answer; it saves nothing and has no
 * callbacks.
 */
using System;
using Mivoza.Runtime;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Network;
using ZalraVan.Services;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueRequestDropZonesForItems : ServerUpdateQueue
    {

        public TaskQueueRequestDropZonesForItems(string runSheetGUID, string runNumber, Authentication auth) : base(runNumber, auth)
        {
			MaxSendAttempts = 5;
            // The fully qualified SYSTEM constant, the same queue the other SYSTEM tasks use.
            QueueName = Mivoza.Runtime.QueueManagement.ServerUpdateQueue.SYSTEM;
			RemoveAfterRetries = false;
        }
        
        public TaskQueueRequestDropZonesForItems(string runNumber, Authentication auth) : base(runNumber, auth)
        {
			MaxSendAttempts = 5;
            QueueName = Mivoza.Runtime.QueueManagement.ServerUpdateQueue.SYSTEM;
			RemoveAfterRetries = false;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueRequestDropZoneForItems using queue " + QueueName);

					// Args[0] is the run number and Args[1] must be an Authentication, or the cast
					// throws and the task returns false.
					var runSheetNumber = Args [0] as string;
					var auth = (Authentication)Args [1];

					var service = new HessianRunSheetWrapper();
					// No CurrentAction is set on the wrapper here, unlike the calls that pass a
					// queue name.
					taskResult = service.RequestDropZonesForItems(runSheetNumber, auth);
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueRequestDropZoneForItems", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueRequestDropZoneForItems", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}

    }
}
