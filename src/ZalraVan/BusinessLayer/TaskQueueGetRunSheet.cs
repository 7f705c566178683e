/*
 * Queued task that downloads one run sheet by GUID, prepares it and stores it locally, using the
 * SYSTEM queue and a single send attempt. Task clears every docket's payments, marks the run sheet
 * as received, saves it through RunSheetRepository and then runs done. A null run sheet or any
 * exception runs fail instead. The return value is true only after the save succeeds.
 */
using System;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using Mivoza.Runtime.Logging;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.DataAccessLayer;
using ZalraVan.Services;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetRunSheet : ServerUpdateQueue
    {
        private Action done;
        private Action fail;

        public TaskQueueGetRunSheet(string guid, Action done, Action fail ) : base(guid)
        {
            this.done = done;
            this.fail = fail;
            MaxSendAttempts = 1;           
            QueueName = SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetRunSheet(string guid) : base(guid)
        {
            MaxSendAttempts = 1;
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
                    Log.LogInfo("Executing TaskQueueGetRunSheet using queue " + QueueName);
                    // A new wrapper with its default timeout is built for each run; Args[0] is the
                    // GUID given to the constructor.
                    var runSheet = new HessianRunSheetWrapper().GetRunSheet(Args[0] as string);
                    if (runSheet != null)
                    {
                        // clear any payment selections the driver made. 
                        foreach(var d in runSheet.Dockets){
                            // Done before saving, so the stored copy starts with no payments; a
                            // null Dockets or Payments collection throws here and ends in fail.
                            d.Payments.Clear();
                        }
                        // The status is set to the RECEIVED value before the save, so the saved
                        // record carries it.
                        runSheet.Status = RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.RECEIVED);
                        RunSheetRepository.Save(runSheet);
                        // Set only after Save returns, so a failed save leaves the result false.
                        taskResult = true;
                        Log.LogInfo("RunSheet " + runSheet.RunNumber + " received from server and saved to database.");
                        if (done != null) done();
                    }
                    else
                    {
                        // Offline skips both callbacks; only an online call with a null answer or
                        // an exception reaches fail.
                        Log.LogError("Error for TaskQueueGetRunSheet - RunSheet is NULL");
                        if (fail != null) fail();
                    }
                    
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
