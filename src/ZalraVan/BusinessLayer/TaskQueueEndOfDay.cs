/*
 * Queued task that sends an end-of-day call for a run, using the run id, authentication and date
 * captured at construction. It is kept for seven days. Task returns the service result, and any
 * exception is logged and gives false.
 */
using System;
using Mivoza.Runtime;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Network;
using au.com.pelreza.mobile.securitymanagement;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueEndOfDay : ServerUpdateQueue
    {
		/// <summary>
		/// runSheetGUID only names the queue and is not sent; the base arguments are run id, auth
		/// and date.
		/// </summary>
		public TaskQueueEndOfDay (string runSheetGUID, string runID, Authentication auth, DateTime date) : base(runID, auth, date)
        {
            DaysToLive = 7;
            QueueName = runSheetGUID;
        }

        /// <summary>
        /// Sets no QueueName here, unlike the overload above.
        /// </summary>
        public TaskQueueEndOfDay (string runID, Authentication auth, DateTime date) : base(runID, auth, date)
        {
			DaysToLive = 7;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueEndOfDay using queue " + QueueName);

					// Args[1] must be an Authentication and Args[2] a DateTime, or the cast throws
					// and is logged below as a failure.
					var runID = Args [0] as string;
					var auth = (Authentication)Args [1];
					var date = (DateTime)Args [2];

					var service = new HessianRunSheetWrapper();
					service.CurrentAction = ServiceCommand.EnqueueWith (QueueName);
					taskResult = service.EndOfDay (runID, auth, date);
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueEndOfDay", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueEndOfDay", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}

    }
}
