/*
 * Downloads every code table from the server in one call and stores them locally, as a
 * system-queue task with optional done and fail callbacks. Task does not check whether the device
 * is online and makes the request straight away, using a timeout built from the seconds given to
 * the constructor. Exactly one callback fires per run: done on a successful save, and fail
 * otherwise or on any caught exception. The return value matches the outcome, so an empty result
 * counts as failure.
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
    public class TaskQueueGetCodeTables : ServerUpdateQueue
    {
        private Action done;
        private Action fail;

        public TaskQueueGetCodeTables(int timeoutSeconds, Action done, Action fail)
            : base(timeoutSeconds)
        {
            this.done = done;
            this.fail = fail;
            MaxSendAttempts = 5;
            QueueName = ServerUpdateQueue.SYSTEM;
            RemoveAfterRetries = true;
        }

        public TaskQueueGetCodeTables(int timeoutSeconds)
            : base(timeoutSeconds)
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
                Log.LogInfo("Executing TaskQueueGetCodeTables using queue " + QueueName);
                // Args[0] is the timeout in seconds, unboxed and multiplied by 1000; for example,
                // 20 gives a 20000 ms wrapper timeout.
                var code_tables = new HessianCodeTableWrapper((int)Args[0] * 1000)
                    .GetCodeTables();
                // A null or zero-length array leaves return_value false, so an empty download goes
                // down the fail path.
                if (code_tables != null && code_tables.Length > 0)
                {
                    return_value = CodeTableRepository.AddCodeTables(code_tables);
                    Log.LogInfo("Code Tables Updated.");
                }

                if (return_value)
                {
                    if (done != null)
                    {
                        done();
                    }
                }
                else if (fail != null)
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
                // The connection is released after success, failure or exception.
                NetworkUtility.Instance.RemoveNetworkConnection();
            }

            return return_value;
        }
    }
}
