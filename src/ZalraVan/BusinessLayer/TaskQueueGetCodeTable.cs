/*
 * Downloads one named code table from the server and stores it locally, as a system-queue task
 * with optional done and fail callbacks. Unlike the message and driver tasks, Task does not check
 * whether the device is online first and just attempts the call. A table the server returns as
 * null still counts as success. A failed save, a WebException or any other exception makes Task
 * return false and call fail, if one was given.
 */
using au.com.pelreza.mobile.codetablemanagement;
using ZalraVan.Core.MT;
using ZalraVan.Services;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using System;
using Mivoza.Runtime.QueueManagement;
using System.Net;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetCodeTable : ServerUpdateQueue
    {
        /// <summary>
        /// Optional callbacks; the two-argument constructor leaves both null, and every call site
        /// checks for null first.
        /// </summary>
        private Action done;
        private Action fail;

        public TaskQueueGetCodeTable(string codeTableName, int timeoutSeconds, Action done, Action fail)
            : base(codeTableName, timeoutSeconds)
        {
            this.done = done;
            this.fail = fail;
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetCodeTable(string codeTableName, int timeoutSeconds)
            : base(codeTableName, timeoutSeconds)
        {
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        protected override bool Task()
        {
            var return_value = false;

            try
            {
                NetworkUtility.Instance.AddNetworkConnection();
                var code_table_name = Args[0] as String;
                // Unboxes the timeout in seconds; this throws if Args[1] is not an int, and that
                // exception is caught below, which calls fail.
                var timeout = (int)Args[1];
                Log.LogInfo("Executing TaskQueueGetCodeTable for " + code_table_name + " using queue " + QueueName);
                // Seconds are scaled to milliseconds, so a timeout of 30 gives the wrapper 30000.
                var code_table = new HessianCodeTableWrapper(timeout * 1000)
                    .GetCodeTableByName(code_table_name);

                // Not all tables a saved to DB, e.g. positives and negatives, so check for null
                if (code_table != null)
                {
                    return_value = CodeTableRepository.AddCodeTable(code_table);
                    Log.LogInfo("Code Table Updated - " + code_table_name);
                    if (return_value && done != null)
                    {
                        done();
                    }
                }
                else
                {
                    // A null table is treated as success: done runs, and fail is skipped because
                    // return_value is true.
                    return_value = true;
                    if (done != null) done();
                }
                // Reached only when the repository reported a failed save; done was skipped in
                // that case, so exactly one callback fires.
                if (return_value == false && fail != null)
                {
                    fail();
                }
            }
            catch (WebException ex)
            {
                Log.LogWarn("Error for TaskQueueGetCodeTables", ex);
                if (fail != null)
                {
                    fail();
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorStr("Error for TaskQueueGetCodeTables", ex);
                if (fail != null)
                {
                    fail();
                }
            }
            finally
            {
                NetworkUtility.Instance.RemoveNetworkConnection();
            }

            return return_value;
        }
    }
}
