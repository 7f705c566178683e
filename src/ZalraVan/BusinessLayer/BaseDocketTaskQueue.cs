/*
 * Picks the queue a docket-related task is placed on. With the UseQueuePerDocket setting off, all
 * tasks for a run sheet share one queue named by its GUID. With it on, each docket within that run
 * sheet gets its own queue.
 */
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Services;
using ZalraVan.Settings.IOS;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;

namespace ZalraVan.BusinessLayer
{
    public abstract class BaseDocketTaskQueue : ServerUpdateQueue
    {
        protected BaseDocketTaskQueue(params object[] args) : base(args)
        {
        }

        /// <summary>
        /// Example: run sheet "R1" and docket "D7" give "run[R1]-docket[D7]" with the setting on,
        /// and just "R1" with it off.
        /// </summary>
        protected string GetQueueName(string docketUID, string runSheetGuid)
        {
            if (ZalraVan.Settings.IOS.Settings.UseQueuePerDocket)
            {
                return string.Format("run[{0}]-docket[{1}]", runSheetGuid, docketUID);
            }
            else
            {
                return runSheetGuid;
            }
        }

        /// <summary>
        /// Reads the current run sheet GUID at call time, so the queue follows whichever run sheet
        /// is current when the task is built.
        /// </summary>
        protected string GetQueueName(string docketUID)
        {
            var runSheetGuid = RunSheetManager.GetCurrentRunSheetGUID();
            return GetQueueName(docketUID, runSheetGuid);
        }
    }
}
