/*
 * Queued task that registers the device id with its phone token for notifications, on the
 * "RegisterForNotifications" queue with up to 30 attempts. A static flag records the first success
 * for all instances. Until that flag is set, every run of Task ends with a 30-second sleep on the
 * calling thread, whether it was offline or failed, which spaces the retries out.
 */
using System;
using System.Threading;

using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;

using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueRegisterDeviceIDForNotifications : ServerUpdateQueue
    {
        /// <summary>
        /// Static and only ever set to true here, never reset, so after one success later failures
        /// skip the sleep.
        /// </summary>
        public static bool RegistrationSuccessful {get;private set;}

        public TaskQueueRegisterDeviceIDForNotifications(String phoneToken, string deviceID) : base(phoneToken, deviceID)
        {
            MaxSendAttempts = 30;
            QueueName = "RegisterForNotifications";
            RemoveAfterRetries = true;
            // Called after QueueName is assigned, since it takes that name.
            RemoveProcessor(QueueName);
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueRegisterDeviceIDForNotifications using queue " + QueueName);
					var service = new HessianSecurityWrapper ();
					service.CurrentAction = ServiceCommand.EnqueueWith (QueueName);
					// Args[0] is the phone token and Args[1] the device id, in constructor order.
					taskResult = service.RegisterDeviceIDForNotifications (this.Args [0] as string, this.Args [1] as string);

					if (taskResult) {
						Log.LogInfo ("TaskQueueRegisterDeviceIDForNotifications:: Registered device " + this.Args [1] + " with phone token " + this.Args [0]);
						RegistrationSuccessful = true;
					}
					else {
						Log.LogInfo ("TaskQueueRegisterDeviceIDForNotifications::Registration failed. Will retry later.");
                    }
                    
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueRegisterDeviceIDForNotifications", we);
				
                }
                catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueRegisterDeviceIDForNotifications", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			else {
				Log.LogInfo ("TaskQueueRegisterDeviceIDForNotifications::Offline. Will retry later.");
			}
            
            // 30 * 1000 ms = 30 seconds, blocking the thread that runs the task. Across 30
            // attempts that adds up to about 15 minutes of sleep.
            if(!RegistrationSuccessful) Thread.Sleep(30 * 1000);

            return taskResult;
		}
	}
}
