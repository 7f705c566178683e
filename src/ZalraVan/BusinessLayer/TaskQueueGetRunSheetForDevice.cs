/*
 * Queued task that asks the server which run sheet is assigned to this device. When that sheet
 * differs from the one in the application state, it stores the sheet and makes it current. It uses
 * a ten-minute timeout, two attempts and the SYSTEM queue. Task returns true only when a new run
 * sheet was saved, but runs done after any call that does not throw; exceptions run fail.
 */
using System;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.DataAccessLayer;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetRunSheetForDevice : ServerUpdateQueue
    {
        private Action done;
        private Action fail;

        public TaskQueueGetRunSheetForDevice(string deviceId, Action done, Action fail ) : base(deviceId)
        {
            this.done = done;
            this.fail = fail;
            MaxSendAttempts = 2;           
            QueueName = SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetRunSheetForDevice(string deviceId) : base(deviceId)
        {
            MaxSendAttempts = 2;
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
                    Log.LogInfo("Executing TaskQueueGetRunSheetForDevice using queue " + QueueName);
                    // 10 * 60 * 1000 = 600,000 ms, ten minutes; Args[0] is the device id.
                    var runSheet = new HessianRunSheetWrapper(10 * 60 * 1000).GetRunSheetForDevice(Args[0] as string);
                    // A sheet without a Guid is treated like no sheet: nothing is saved and the
                    // result stays false.
                    if (runSheet != null && runSheet.Guid != null)
                    {
                        var state = ApplicationStateManager.Current;
                        // Comparing against the current GUID keeps the task from saving the sheet
                        // already held again.
                        if (runSheet.Guid == state.RunSheetGuid)
                        {
                            Log.LogInfo("TaskQueueGetRunSheetForDevice::RunSheet with guid " + runSheet.Guid + " already downloaded");
                        }
                        else
                        {
                            // clear any payment selections the driver made. 
                            foreach (var d in runSheet.Dockets)
                            {
                                d.Payments.Clear();
                            }
                            // Save runs before SetRunSheetGuid, so the state points at a sheet
                            // only once it is stored. Unlike TaskQueueGetRunSheet, no status is
                            // set here.
                            RunSheetRepository.Save(runSheet);
                            ApplicationStateManager.SetRunSheetGuid(runSheet.Guid);
                            taskResult = true;
                            Log.LogInfo("RunSheet " + runSheet.RunNumber + " returned from server with " + runSheet.Dockets.Count + " dockets.");  
                        }
                    }
					// Reached for a new sheet, an already held sheet and a null answer alike. So
					// done does not mean something was saved; the return value tells that.
					if(done!=null) done();
                }
                catch(System.Net.WebException we)
                {                         
                     Log.LogWarn("Error for TaskQueueGetRunSheet", we);     
                	 if(fail!=null) fail();                  
                }
                catch (Exception e)
                {
                    Log.LogErrorStr("Error for TaskQueueGetRunSheet", e);
					if(fail!=null) fail();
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
