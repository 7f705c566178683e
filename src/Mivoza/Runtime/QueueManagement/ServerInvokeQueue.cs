using System;
using System.Collections.Generic;
using System.Threading;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;

namespace Mivoza.Runtime.QueueManagement
{
    public abstract class ServerInvokeQueue
    {
        public delegate bool TaskDelegate();

        #region Instance Variables
        /// <summary>
        /// Static, so every subclass shares one queue and at most one task runs at a time across
        /// all of them.
        /// </summary>
        private static Queue<ServerInvokeQueue.TaskDelegate> _q = new Queue<ServerInvokeQueue.TaskDelegate>();
        /// <summary>
        /// True while a chain of BeginInvoke calls is running; read and written only under
        /// lockObject.
        /// </summary>
        private static bool Busy = false;

        private int recordId;

        /// <summary>
        /// Provides a lock because access to the queue needs to occur serially
        /// </summary>
        private static object lockObject = new object();
        #endregion Instance Variables

        #region Properties
        /// <summary>
        /// The arguments to be invoked.
        /// </summary>
        /// <value>The args.</value>
        public object[] Args {get;private set;}

        /// <summary>
        /// Stores the Task Delegate for the queued  task
        /// </summary>
        public TaskDelegate TaskDlgt {get; private set;}

        public bool TaskCompleted {get; private set;}

        /// <summary>
        /// Date the queue item was created
        /// </summary>
        /// <value>The created.</value>
        public DateTime Created {get;private set;}

        /// <summary>
        /// The number of times the queue item has failed service invocation.
        /// </summary>
        /// <value>The no of retrys.</value>
        protected int NoOfRetrys {get;set;}

        /// <summary>
        /// The number of times the queue item will try to send before removal from queue.
        /// </summary>
        /// <value>The retry number.</value>
        protected int RetryNumber {get;set;}

        protected bool RemoveAfterRetrys {get;set;}
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerInvokeQueue"/> class.
        /// </summary>
        /// <param name="args">Argument array.</param>
        public ServerInvokeQueue(params object[] args)
        {
            Args = args;
            Created = DateTime.Now;
            NoOfRetrys = 0;
            // -1 means no limit: a failing task is retried forever and holds up every task behind
            // it.
            RetryNumber = -1;
        }

        /// <summary>
        /// Enqueue the task.
        /// </summary>
        public void Enqueue()
        {
            TaskDlgt = new TaskDelegate(Task);
            lock(lockObject)
            {
                _q.Enqueue(TaskDlgt);
                // Only a task queued while idle is started here. Later ones are started by
                // NextTask after the running one finishes.
                if(Busy == false)
                {
                    Busy = true;
                    TaskDlgt.BeginInvoke(new AsyncCallback(TaskCallback),TaskDlgt);
                }
            }
        }

        /// <summary>
        /// Task Callback delegate
        /// </summary>
        /// <param name="ar">The invoke results.</param>
        private static void TaskCallback(IAsyncResult ar)
        {
            ServerInvokeQueue.TaskDelegate d =ar.AsyncState as ServerInvokeQueue.TaskDelegate;

            try
            {
                // The running task is always the head, so Dequeue removes exactly this one.
                if(d.EndInvoke(ar))
                {
                    ((ServerInvokeQueue)d.Target).TaskCompleted = true;
                    lock(lockObject) _q.Dequeue();
                }
                else
                {
                    // Have been unsuccessful in invoking the task
                    ServerInvokeQueue sQueue = (ServerInvokeQueue)d.Target;
                    sQueue.NoOfRetrys++;
                    Log.LogInfo("TaskDelegate Target RetryNumber = " + sQueue.RetryNumber + "  NoOfRetrys = " + sQueue.NoOfRetrys);
                    // With RetryNumber 3 the task is dropped on its third failure. With zero or
                    // less it is never dropped.
                    if(sQueue.RetryNumber > 0 && sQueue.NoOfRetrys >= sQueue.RetryNumber)
                    {
                        Log.LogInfo("Removing task from queue after " + sQueue.RetryNumber + " retries");
                        sQueue.TaskCompleted = true;
                        lock(lockObject) _q.Dequeue();
                    }
                    else
                    {
                        Log.LogInfo("Queued task " + sQueue.GetType() + "  sleeping for " + (sQueue.NoOfRetrys+2) + " seconds");
                        // The wait grows by one second per failure: 3 s after the first, 4 s after
                        // the second. The task stays at the head, so NextTask runs it again.
                        Thread.Sleep(2000+(1000*sQueue.NoOfRetrys));
                    }
                }
            }
            catch(Exception e)
            {
                Log.LogError(e);
                ServerInvokeQueue sQueue = (ServerInvokeQueue)d.Target;
                sQueue.NoOfRetrys++;
                if(sQueue.RetryNumber > 0 && sQueue.NoOfRetrys >= sQueue.RetryNumber)
                {
                    sQueue.TaskCompleted = true;
                    lock(lockObject) _q.Dequeue();
                }
                else
                {
                    Thread.Sleep(2000+(1000*sQueue.NoOfRetrys));
                }
            }

            // Runs on the callback thread after any sleep and starts whatever is now at the head.
            NextTask();
        }

        #region Task
        /// <summary>
        /// Task delegate
        /// </summary>
        protected abstract bool Task();
        #endregion Task

        #region Next Task
        /// <summary>
        /// Next task delegate
        /// </summary>
        private static void NextTask()
        {
            lock(lockObject)
            {
                if(_q.Count > 0)
                {
                    TaskDelegate qItem = _q.Peek();
                    qItem.BeginInvoke(new AsyncCallback(TaskCallback), qItem);
                }
                else
                {
                    // Busy is cleared under the same lock that Enqueue checks it with, so a task
                    // added afterwards starts a new chain.
                    Busy = false;
                }
            }

        }
        #endregion Next Task
    }
}
