using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Mivoza.Runtime.Logging;

namespace Mivoza.Runtime.QueueManagement
{
    /// <summary>
    /// Allows queue management to be decoupled (created of different types)!
    /// But supporting the same queue operations such as Peek, Count
    /// and Queueing Processing which calls a virtual Process method that derived classes override to take
    /// actions on what to do with a queued entry.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class QueueProcessor<T> : IDisposable
    {
        /// <summary>
        /// Used to manage thread wakeup handlers for the processing loop (ProcessingLoop(object)).
        /// This thread waits for an iten to be added in the queue.
        /// </summary>
        private AutoResetEvent _queueNotifier = new AutoResetEvent(false);

        /// <summary>
        /// Holds the latest or next task to be processed
        /// </summary>
        protected T QueueEntry;

        /// <summary>
        /// The provided queue
        /// </summary>
        protected ConcurrentQueue<T> queue;

        /// <summary>
        /// Denotes a sentinel for the processing loop to work.
        /// If ProcessQueue is set to false, the queue will not
        /// continue processing data.
        /// </summary>
        public bool ProcessQueue { get; set; }

        /// <summary>
        /// Gets the last used datetime
        /// </summary>
        public DateTime LastUsed { get; private set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public QueueProcessor(ConcurrentQueue<T> queue)
        {
            // The caller's queue is used by reference and is drained until StopProcessing swaps in
            // a new one.
            this.queue = queue;
            this.ProcessQueue = true;
        }

        /// <summary>
        /// Starts the processing of tasks in a separate thread 
        /// </summary>
        public void StartProcessing()
        {
            // Each call starts another loop on a thread-pool thread, and two loops would peek the
            // same head entry.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessingLoop), ProcessQueue);
        }

        /// <summary>
        /// Stops the processing loop, clears the queue and wakes the sleeping
        /// processing loop so that it can exit
        /// </summary>
        public void StopProcessing()
        {
            ProcessQueue = false;
            // Replacing the queue instead of draining it drops pending entries without calling
            // Process on them.
            queue = new ConcurrentQueue<T>();
            // if thread is waiting, wake it to allow it to exit
            _queueNotifier.Set();
        }

        /// <summary>
        /// Pending entries stay queued and the loop exits after the signal. To resume, set
        /// ProcessQueue back to true before StartProcessing, because StartProcessing does not set
        /// it.
        /// </summary>
        public void PauseProcessing()
        {
            ProcessQueue = false;
            _queueNotifier.Set();
        }

        /// <summary>
        /// Starts the processing loop
        /// </summary>
        /// <param name="context"></param>
        private void ProcessingLoop(object context)
        {
            try
            {
                while (ProcessQueue)
                {
                    if(_queueNotifier != null){
                        // Waits for a Set from EnqueueAndSignal, StopProcessing, PauseProcessing
                        // or Dispose. Several Sets before a wait count as one, but the inner loop
                        // drains everything queued, so nothing is left behind.
                        _queueNotifier.WaitOne();
                        // TryPeek leaves the entry at the head, so Process receives the same entry
                        // again and again until it removes it. An override that never dequeues
                        // keeps this loop on one entry.
                        while (ProcessQueue && (queue != null) && queue.TryPeek(out QueueEntry))
                        {
                            Log.LogInfo("Processing queue entry - " + QueueEntry.GetType());
                            try
                            {
                                // Stamped before every attempt, including ones that throw.
                                // ServerUpdateQueue uses it to find idle processors.
                                LastUsed = DateTime.Now;
                                Process(QueueEntry);
                            }
                            catch (Exception e)
                            {
                                // The entry is still at the head, so it is retried on the next
                                // pass.
                                Log.LogErrorStr("Error processing queue", e);
                            }
                        }
                    } else {
                        Log.LogDebug("_queueNotifier is null. QueueProcessor must have been disposed.");
                    }
                    Log.LogDebug("Finished processing Queue");
                }
            }
            catch (Exception e)
            {
                Log.LogErrorStr("Error in processing loop. Exiting...", e);
            }
            finally
            {
                Log.LogDebug("Exiting ProcessingLoop");
            }
        }

        #region NonPublic Methods
        /// <summary>
        /// Adds an item to the queue then 
        /// signals the processing loop to start processing data
        /// </summary>
        /// <param name="entry"></param>
        public void EnqueueAndSignal(T entry)
        {
            try
            {
                queue.Enqueue(entry);
                // The entry is enqueued before Set so that the woken loop's TryPeek finds it.
                _queueNotifier.Set();
            } catch(Exception e){
                Log.LogErrorStr("Failed to Enqueue entry " + entry.GetType(), e);
            }
        }

        /// <summary>
        /// Provides a method to queue items that must be processed immediately
        /// it bypasses the normal queue management i.e without queueing.
        /// By nature, the enqueue and dequeue of concurrent queues take care
        /// of this as they do not wait for lock(s) to be release by another locking thread.
        /// </summary>
        /// <param name="entry"></param>
        public void ProcessImmediately(T entry)
        {
            try 
            {
                // Process runs on its own pool thread, outside the queue, with no ordering against
                // queued entries.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessCallBack), entry);
            } catch(Exception e){
                Log.LogErrorStr("Failed to ProcessImmediately for entry " + entry.GetType(), e);
            }
        }
        #endregion NonPublic Methods

        /// <summary>
        /// Retrieves count of the current queue
        /// </summary>
        /// <returns></returns>
        public int GetQueueCount()
        {
            // Returns 0 when no queue is set.
            if(queue != null) {
                return queue.Count;
            }
            return 0;
        }

        /// <summary>
        /// CallBack method to be invoked following queuing of task
        /// for complete isolation from the Processing loop thereby
        /// enabling blocking operations.
        /// </summary>
        /// <param name="qEntry"></param>
        private void ProcessCallBack(object qEntry) { Process((T)qEntry); }

        /// <summary>
        /// Derived classes override this; the base version only logs.
        /// </summary>
        public virtual void Process(T entry) 
        {
            Log.LogError("Base class Process method called!!");
        }

        public void Dispose()
        {
            // Stopping first clears ProcessQueue and signals the waiting loop so it can exit.
            StopProcessing();
            if(_queueNotifier != null){
                _queueNotifier.Dispose();
                _queueNotifier = null;
            }
        }
    }
}
