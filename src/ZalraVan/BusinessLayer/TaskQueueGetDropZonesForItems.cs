/*
 * Queued task that fetches drop zone data for the items of a run and saves each returned item
 * locally. It runs on the SYSTEM queue with up to five attempts and RemoveAfterRetries off. Task
 * succeeds whenever the server returns a list, and then runs the optional done callback.
 */
using System;

using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;

using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;

using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetDropZonesForItems : ServerUpdateQueue
    {
		private Action done;

        public TaskQueueGetDropZonesForItems(String runGUID, Authentication auth, Action done ) : base (runGUID, auth)
        {			
         	MaxSendAttempts = 5;
            QueueName = SYSTEM;
            RemoveAfterRetries = false;
			this.done = done;
        }

		public TaskQueueGetDropZonesForItems(String runGUID, Authentication auth) : base (runGUID, auth)
		{			
			MaxSendAttempts = 5;
			QueueName = SYSTEM;
			RemoveAfterRetries = false;
		}

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueGetDropZonesForItems using queue " + QueueName);

					// Args[0] is the run GUID and Args[1] must be an Authentication, in
					// constructor order.
					var runGUID = Args [0] as string;
					var auth = (Authentication)Args [1];

					// 30000 ms, a 30-second timeout.
					var service = new HessianRunSheetWrapper(30000);
					var items = service.GetDropZonesForItems(runGUID, auth);

					// An empty list still counts as success; nothing is saved and done runs. Items
					// saved before an exception stay saved, but the result is false.
					if (items != null) {
						taskResult = true;
						foreach (var item in items) {
							ItemManager.Save (item);
						}
						if (done != null)
							done ();
					}
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueGetDropZonesForItems", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueGetDropZonesForItems", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
