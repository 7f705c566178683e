/*
 * Queued task that fetches the run ids available from the server and stores them, without
 * duplicates, in RunSheetManager.RunSheetNumbers. It uses its own "GetRunSheetNumbers" queue with
 * up to five attempts. The caller sets the service timeout in milliseconds. Offline, a null answer
 * or an exception leaves the stored list unchanged and returns false.
 */
using System;

using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;
using System.Collections.Generic;
using System.Linq;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetRunSheetNumbers : ServerUpdateQueue
    {
        public static readonly string QUEUE_NAME = "GetRunSheetNumbers";
        
        public TaskQueueGetRunSheetNumbers(int timeoutMilliseconds) : base(timeoutMilliseconds)
        {
            MaxSendAttempts = 5;
			QueueName = QUEUE_NAME;
			RemoveAfterRetries = true;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueGetRunSheetNumbers using queue " + QueueName);

					// Args[0] is the timeout passed to the constructor; it must be an int or the
					// unboxing cast throws.
					var timeout = (int)Args[0];
					var service = new HessianRunSheetWrapper(timeout);
					
					var numbers = service.GetAvailableRunIds();

					Log.LogInfo("Received server response for TaskQueueGetRunSheetNumbers");         
					if (numbers != null) {
                        // Distinct keeps the first occurrence of each id in order, so a, b, a
                        // becomes a, b. An empty answer replaces the stored list and counts as
                        // success.
                        RunSheetManager.RunSheetNumbers = numbers.Distinct().ToList();
                        taskResult = true;
					}
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueGetRunSheetNumbers", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueGetRunSheetNumbers", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
