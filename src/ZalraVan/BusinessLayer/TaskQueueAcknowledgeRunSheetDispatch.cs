/*
 * Queued task that acknowledges to the server that a whole run sheet's dispatch was received. It
 * runs on a queue named after the run sheet GUID and has a seven-day lifetime. Task follows the
 * same online check, connection counting and done/fail reporting as the docket acknowledgement. It
 * differs by using a 20-minute service timeout and by logging the server's answer.
 */
using System;

using Mivoza.Runtime;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;

using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueAcknowledgeRunSheetDispatch : ServerUpdateQueue
    {
        private Action done;
        private Action fail;

        public TaskQueueAcknowledgeRunSheetDispatch(string runsheetGUID, string deviceId, DateTime date, Action done, Action fail) : base(runsheetGUID, deviceId, date)
        { 
            this.done = done;
            this.fail = fail;
            DaysToLive = 7;
            // All tasks for one run sheet that key their queue by its GUID share this queue.
            QueueName = runsheetGUID;
        }

        public TaskQueueAcknowledgeRunSheetDispatch(string runsheetGUID, string deviceId, DateTime date) : base(runsheetGUID, deviceId, date)
        {
			DaysToLive = 7;
			QueueName = runsheetGUID;
        }

        protected override Boolean Task()
        {
			var taskResult = false;

			if(NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueAcknowledgeRunSheetDispatch using queue " + QueueName);                   

					// Args holds run sheet GUID, device id and date by position; the date must be
					// a DateTime.
					var date = (DateTime)Args [2];

					// 20 * 60 * 1000 = 1,200,000 ms, a 20-minute timeout, in milliseconds as with
					// the timeout argument in TaskQueueGetRunSheetNumbers.
					var service = new HessianRunSheetWrapper(20 * 60 * 1000);
					service.CurrentAction = ServiceCommand.EnqueueWith (QueueName);
					taskResult = service.AcknowledgeRunSheetDispatch (Args [0] as string, Args [1] as string, date);
					Log.LogInfo ("TaskQueueAcknowledgeRunSheetDispatch - Received response from server - " + (taskResult ? "successful" : "not successful"));

					// A false answer without an exception also runs fail.
					if (taskResult && done != null)
						done ();
					else if (!taskResult && fail != null)
						fail ();
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueAcknowledgeRunSheetDispatch", we);
					if (fail != null)
						fail ();
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueAcknowledgeRunSheetDispatch", e);
					if (fail != null)
						fail ();
				} finally {
					// Always paired with the AddNetworkConnection above, including when the call
					// throws.
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
