/*
 * Queued task that pings the server with this device's id and IP address on the shared
 * "DevicePing" queue. It allows two send attempts and is set to be removed once retries run out.
 * Task returns the server's answer; exceptions are logged and become false rather than being
 * thrown.
 */
using System;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueDevicePing : ServerUpdateQueue
    {
        /// <summary>
        /// Public and static so other code can refer to the same queue name; it is not readonly.
        /// </summary>
        public static string QUEUENAME = "DevicePing";

        public TaskQueueDevicePing(string deviceID, string deviceIP) : base(deviceID, deviceIP)
        {
			MaxSendAttempts = 2;
			QueueName = QUEUENAME;
			RemoveAfterRetries = true;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			// Offline returns false without calling the server.
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueDevicePing using queue " + QueueName);
                    var hessianSecurityWrapper = new HessianSecurityWrapper();
                    hessianSecurityWrapper.CurrentAction = ServiceCommand.EnqueueWith(QueueName);
                    // Args[0] is the device id and Args[1] the IP, in constructor order; "as
                    // string" yields null for a non-string value.
                    taskResult = hessianSecurityWrapper.DevicePing(this.Args[0] as string, this.Args[1] as string);
                    if (taskResult)
                        Log.LogInfo("TaskQueueDevicePing:: Pinged device " + this.Args[0] + " IP = " + this.Args[1]);
                  }
                  catch (System.Net.WebException we)
                  {                         
                      Log.LogWarn("Error for TaskQueueDevicePing", we);                                            
                  }
                
                catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueDevicePing", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
