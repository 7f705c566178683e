/*
 * Queued task that tells the server a device acknowledged a docket's dispatch, sending the docket,
 * device id and date captured at construction. Each constructor sets a seven-day lifetime and
 * takes its queue name from BaseDocketTaskQueue. Task runs only while online and brackets the call
 * with the network connection counter. It reports the outcome through its return value and through
 * the optional done and fail callbacks.
 */
using System;

using Mivoza.Runtime;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;

using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueAcknowledgeDocketDispatch : BaseDocketTaskQueue
    {
        /// <summary>
        /// Optional callbacks set only by the first constructor; they stay null otherwise, which is
        /// why every call site checks for null.
        /// </summary>
        private Action done;
        private Action fail;

        public TaskQueueAcknowledgeDocketDispatch(string docketUID, string deviceId, DateTime date, Action done, Action fail) : 
            base(docketUID, deviceId, date, RunSheetManager.GetCurrentRunSheetGUID())        
        { 
            this.done = done;
            this.fail = fail;
            DaysToLive = 7;
            QueueName = GetQueueName(docketUID);
            NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        /// <summary>
        /// Uses the current run sheet GUID both as the fourth base argument and, through
        /// GetQueueName(docketUID), for the queue name.
        /// </summary>
        public TaskQueueAcknowledgeDocketDispatch(string docketUID, string deviceId, DateTime date) : 
            base(docketUID, deviceId, date, RunSheetManager.GetCurrentRunSheetGUID())
        {						
			DaysToLive = 7;
            QueueName = GetQueueName(docketUID);
            NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        /// <summary>
        /// Lets the caller supply the run sheet instead of reading the current one, so the
        /// arguments and the queue name refer to the same run sheet.
        /// </summary>
        public TaskQueueAcknowledgeDocketDispatch(string docketUID, string deviceId, DateTime date, string runSheetGuid) : 
			base(docketUID, deviceId, date, runSheetGuid)        
        {						
			DaysToLive = 7;
            QueueName = GetQueueName(docketUID, runSheetGuid);
            NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override Boolean Task()
        {
			var taskResult = false;

			// Offline nothing is sent, neither callback runs, and false is returned.
			if(NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueAcknowledgeDocketDispatch using queue " + QueueName);                   

					// Args holds the base constructor values by position: 0 docket UID, 1 device
					// id, 2 date, 3 run sheet GUID. The date must be a DateTime or the unboxing
					// cast throws.
					var date = (DateTime)Args [2];

					var service = new HessianRunSheetWrapper();
					service.CurrentAction = ServiceCommand.EnqueueWith (QueueName);
					taskResult = service.AcknowledgeDocketDispatch (Args [0] as string, Args [1] as string, date);

					if (taskResult && done != null)
						done ();
					else if (!taskResult && fail != null)
						fail ();
				} catch(System.Net.WebException we) {
					// Both exception branches leave taskResult false, so the task reports failure
					// after fail has run.
					Log.LogWarn("Error for AcknowledgeDocketDispatch", we);
					if (fail != null)
						fail ();
				} catch (Exception e) {
					Log.LogErrorStr("Error for AcknowledgeDocketDispatch", e);
					if (fail != null)
						fail ();
				} finally {
					// Runs on every path inside the online branch, balancing AddNetworkConnection
					// even when the call throws.
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
