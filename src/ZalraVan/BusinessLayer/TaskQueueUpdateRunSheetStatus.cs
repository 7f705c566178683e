/*
 * Queued task that sends a run sheet status change, with its reason and date, to the server. It
 * runs on a queue named after the run sheet GUID, shared with the other tasks keyed that way, and
 * is kept for seven days. Task returns the server's answer, or false when offline or on any
 * exception.
 */
using System;
using au.com.pelreza.mobile.runsheetmanagement;
using Mivoza.Runtime;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Network;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueUpdateRunSheetStatus : ServerUpdateQueue
    {
		public TaskQueueUpdateRunSheetStatus(string runSheetGUID, string status, string reason, DateTime date) : base(runSheetGUID, status, reason, date)
        {
			DaysToLive = 7;
           	QueueName = runSheetGUID;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueUpdateRunSheetStatus using queue " + QueueName);

					// Args are read in constructor order: GUID, status, reason, then date, which
					// must be a DateTime.
					var runSheetGUID = Args [0] as string;
					var status = Args [1] as string;
					var reason = Args [2] as string;
					var date = (DateTime)Args [3];
					var service = new HessianRunSheetWrapper();
					// Passes this task's queue name to the service action, as the other run sheet
					// updates do.
					service.CurrentAction = ServiceCommand.EnqueueWith (QueueName);

					taskResult = service.UpdateRunSheetStatus (runSheetGUID, status, reason, date);
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueUpdateRunSheetStatus", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueUpdateRunSheetStatus", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
	}
}
