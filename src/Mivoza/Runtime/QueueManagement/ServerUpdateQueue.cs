/*
 * Persists server update tasks and runs them in the background, one named queue at a time, with
 * retries and a growing delay between attempts. A derived type supplies Task() and calls Enqueue,
 * which saves the instance as a database record, swaps its arguments for a serialized copy, and
 * hands a delegate to the TaskQueueProcessor registered for its QueueName, creating and starting
 * that processor on first use. Each processor's loop keeps calling Process on the head delegate,
 * which stays queued until it succeeds or reaches its retry or age limit, and waits between
 * attempts. All processors live in one static dictionary guarded by lockObject, and RecoverTasks
 * rebuilds them from the stored records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;

namespace Mivoza.Runtime.QueueManagement
{
    /// <summary>
    /// Derived types need a public constructor that accepts the same values they pass to this base
    /// constructor, because Convert rebuilds stored tasks with Activator.CreateInstance using the
    /// deserialized argument array.
    /// </summary>
    public abstract class ServerUpdateQueue
    {
        #region Instance Variables
        /// <summary>
        /// Queue name given to any task whose QueueName is still null when it is added to a queue.
        /// </summary>
        protected static string SYSTEM = "System_Queue";
        public delegate bool TaskDelegate();
        public static string CURRENT_JOB_QUEUE_NAME = string.Empty;

        /// <summary>
        /// Database id of this task's record, assigned by Save and restored by Convert; it ties the
        /// in-memory task to the row that Remove deletes. Zero or less means no saved record, and
        /// DeepCopyArguments then does nothing.
        /// </summary>
        private int recordId;
        #endregion Instance Variables

        /// <summary>
        /// The queue processors by queue name
        /// </summary>
        private static ConcurrentDictionary<string, TaskQueueProcessor> _queueProcessors = new ConcurrentDictionary<string, TaskQueueProcessor>();

        /// <summary>
        /// Provides a lock because access to the queue processors and the database needs to occur serially
        /// </summary>
        private static object lockObject = new object();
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

        /// <summary>
        /// Set once the task has either succeeded or been dropped from its queue after its retry or
        /// age limit; nothing in this type sets it back to false.
        /// </summary>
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
        /// The number of times the queue item can try to send before removal from queue
        /// and optionally from database
        /// </summary>
        /// <value>The number of times the queue item can try to send.</value>
        protected int MaxSendAttempts {get;set;}

        /// <summary>
        /// Whether the task should be removed from the database after retries
        /// regardless of the setting of the days to live property
        /// </summary>
        protected bool RemoveAfterRetries {get;set;}

        /// <summary>
        /// The number of days that the queue item should be attempted for to send
        /// </summary>
        protected int DaysToLive {get;set;}

        /// <summary>
        /// The name of the queue if multiple are required
        /// </summary>
        public string QueueName { get; set; }

        /// <summary>
        /// Wait in milliseconds after this task succeeds before its queue runs the next attempt;
        /// zero or less means the processor's 1000 ms default.
        /// </summary>
        protected int NextMessageDelayMillseconds { get;set;}
        #endregion Properties

        #region Methods
        /// <summary>
        /// Defaults that a derived constructor can override: MaxSendAttempts and DaysToLive of -1
        /// mean no limit, so a failing task stays at the head of its queue and is retried until it
        /// succeeds, and dropped tasks keep their database record.
        /// </summary>
        public ServerUpdateQueue(params object[] args)
        {
            Args = args;
            Created = DateTime.Now;
            NoOfRetrys = 0;
            MaxSendAttempts = -1;
            DaysToLive = -1;
            RemoveAfterRetries = false;
        }

        public void Enqueue(){
            // Saving first gives the task a record id, so it is stored before it is queued, and
            // DeepCopyArguments needs that id to reload the record.
            recordId = Save(this);
            DeepCopyArguments();
            AddTaskToQueue();
        }

        /// <summary>
        /// Emulation of the Delegate Invoke interface.
        /// </summary>
        public bool Invoke()
        {
            // Also stores the delegate in TaskDlgt; the task runs synchronously on the calling
            // thread and its result is returned unchanged.
            TaskDlgt = new TaskDelegate(Task);
            return (TaskDlgt).Invoke();
        }
        #endregion Methods

        #region Task
        /// <summary>
        /// Task delegate
        /// This is the method where implementing classes provide their task that will be sent to the server.
        /// </summary>
        protected abstract bool Task();
        #endregion Task

        #region Static Methods
        
        #region Add task to queue and Recover Tasks
        /// <summary>
        /// Replaces Args with the arguments rebuilt from the just-saved record, so the queued task
        /// holds a serialized copy and later changes to the caller's objects do not reach it. If
        /// the record is missing, fails to convert, or yields no arguments, the original Args stay.
        /// </summary>
        private void DeepCopyArguments()
        {
            if(recordId <= 0)
                return;

            
            ServerUpdateQueueRecord r = ServerUpdateQueueRepository.Get(recordId);
            if(r != null)
            {
                try
                {
                    // Convert builds a whole new instance from the record only so its Args can be
                    // taken; the instance itself is then discarded.
                    ServerUpdateQueue obj = ServerUpdateQueue.Convert(r);
                    if(obj != null && obj.Args != null && obj.Args.Length > 0)
                        Args = obj.Args;
                }
                catch(Exception e)
                {
                    Log.LogErrorStr("Error converting in DeepCopyArguments", e);
                }
            }
        }

        private void AddTaskToQueue(){
            this.AddTaskToQueue(true);
        }

        /// <summary>
        /// Runs under lockObject so that two threads queueing to the same new name cannot both
        /// create a processor for it.
        /// </summary>
        private void AddTaskToQueue(bool checkEmptyQueues)
        {
            // Add task to the queue associated with this process
            // The queue is synchronised so can get around issue of keeping table.
            TaskQueueProcessor procToAddTo = null;
            if(QueueName == null){
                Log.LogWarn("ServerUpdateQueue::AddTaskToQueue - Queue Name is not set. Using default " + ServerUpdateQueue.SYSTEM);
                this.QueueName = ServerUpdateQueue.SYSTEM;
            }

            lock(lockObject){
                try
                {
                    // Accessing queue processors must be done one at a time so no conflicts arise because of threads trying to recreate
                    // queue processors for same name at the same time whilst still pumping out tasks to queues.
                    if(!_queueProcessors.TryGetValue(this.QueueName, out procToAddTo))
                    {
                        Log.LogInfo("Creating Queue " + QueueName + " and starting processing for type " + GetType());
                        // Starting the loop before the first EnqueueAndSignal is not a problem
                        // because the base notifier is an AutoResetEvent that stays signalled
                        // until the loop waits on it.
                        procToAddTo = new TaskQueueProcessor(new ConcurrentQueue<TaskDelegate>());
                        procToAddTo.StartProcessing();
                        _queueProcessors.TryAdd(this.QueueName, procToAddTo);

                        // Only for a new processor: stored records for this queue name are queued
                        // ahead of the current task so older work keeps its place. Their
                        // AddTaskToQueue calls find the processor already registered and re-enter
                        // lockObject on the same thread, which lock allows.
                        this.RecoverExistingTasks();
                    } else
                        Log.LogInfo("Using existing Queue " + QueueName + " for type " + GetType());

                    // The delegate's Target is this instance; Process and RemoveProcessor cast it
                    // back to ServerUpdateQueue to reach the record id, retry counter and limits.
                    TaskDlgt = new TaskDelegate(Task);
                    try
                    {
                        procToAddTo.EnqueueAndSignal(TaskDlgt);
                    } catch(Exception e){
                        Log.LogErrorStr("Failed to Enqueue and signal queue " + QueueName, e);
                    }
                }
                catch(Exception e){
                    Log.LogErrorStr("ServerUpdateQueue::AddTaskToQueue - Error preparing to add to the queue - " + QueueName, e);
                }
            }

            // Check at end of each queue whether unused queues can be disposed of
            RemoveEmptyQueues();
        }

        /// <summary>
        /// Re-queues stored records that the repository returns for this queue name and this task's
        /// record id. A record that converts to null is deleted; an error on one record is logged
        /// and the rest continue.
        /// </summary>
        private void RecoverExistingTasks()
        {
            try
            {
                // the queue name
                IList<ServerUpdateQueueRecord> tasks = ServerUpdateQueueRepository.Find(this.QueueName, recordId);
                if(tasks != null && tasks.Count > 0)
                {
                    Log.LogInfo("RecoverExistingTasks:: Found " + tasks.Count + " tasks to recover before queueing this record " + recordId);
                    foreach(ServerUpdateQueueRecord rec in tasks)
                    {
                        try
                        {
                            ServerUpdateQueue entry = ServerUpdateQueue.Convert(rec);
                            if(entry == null)
                            {
                                Log.LogInfo(String.Format("RecoverExistingTasks - Convert of task record id {0} returned NULL. Removing this record from the database.", rec.ServerUpdateQueueRecordId));
                                ServerUpdateQueueRepository.Delete(rec.ServerUpdateQueueRecordId);
                            }
                            else
                            {
                                Log.LogInfo("Recovering task " + entry.GetType().FullName + " using queue " + entry.QueueName);
                                entry.AddTaskToQueue(false);
                            }
                        }
                        catch(Exception e)
                        {
                            Log.LogErrorStr("Error processing recovering task " + rec.TypeName, e);
                        }
                    }
                } else Log.LogDebug("RecoverExistingTasks::Found no tasks to recover");
            }
            catch(Exception e)
            {
                Log.LogErrorStr("RecoverExistingTasks Failed", e);
            }
        }

        /// <summary>
        /// Wakes up all queues.
        /// </summary>
        /// <param name="stayAwake">True if should stay awake until all tasks are completed.</param>
        public static void WakeUpQueues(bool stayAwake)
        {
            // Keys returns a snapshot and ToArray fixes it, so processors added or removed
            // meanwhile do not change this pass.
            WakeUpQueues(stayAwake, false, _queueProcessors.Keys.ToArray());
        }

        /// <summary>
        /// Wakes up all queues containing the specified named queue.
        /// </summary>
        /// <param name="stayAwake">True if should stay awake until all tasks are completed.</param>
        /// <param name="containsQueueNames">True to treat the queue names as partial names of the queues to be woken up.</param>
        /// <param name="queueNames">The names of the queues to be woken up.</param>
        public static void WakeUpQueues(bool stayAwake, bool containsQueueNames, params string[] queueNames)
        {
            try
            {
                foreach(string queueName in queueNames)
                {
                    if (containsQueueNames)
                    {
                        // With containsQueueNames each name is a substring pattern: "Sync" matches
                        // "Orders_Sync" and "SyncPhotos", and those are then woken by exact name
                        // through the recursive call with containsQueueNames false.
                        var queuesToWake = _queueProcessors.Keys.Where(k => k.Contains(queueName));
                        WakeUpQueues(stayAwake, false, queuesToWake.ToArray());
                    }
                    else
                    {
                        // A name with no registered processor is skipped without logging.
                        if (_queueProcessors.ContainsKey(queueName))
                        {
                            try
                            {
                                // WakeUpQueue resets the delay to 1000 ms and ends the processor's
                                // current wait; with stayAwake true the delay stops doubling after
                                // failures until ContinueQueuesAsNormal clears the flag.
                                _queueProcessors[queueName].WakeUpQueue(stayAwake);
                            }
                            catch (Exception ex)
                            {
                                Log.LogWarn("WakeUpQueues", ex);
                            }
                        }
                    }
                }
            }
            catch(Exception er)
            {
                Log.LogWarn("WakeUpQueues", er);
            }
        }

        /// <summary>
        /// Continue to process queues as normal (if there some stay awake queues running).
        /// </summary>
        public static void ContinueQueuesAsNormal()
        {
            ContinueQueuesAsNormal(false, _queueProcessors.Keys.ToArray());
        }

        /// <summary>
        /// Continue to process queues as normal which contains the specified named queue (if there some stay awake queues running).
        /// </summary>
        /// <param name="containsQueueNames">True to treat the queue names as partial names of the queues.</param>
        /// <param name="queueNames">The names of the queues.</param>
        public static void ContinueQueuesAsNormal(bool containsQueueNames, params string[] queueNames)
        {
            try
            {
                foreach(string queueName in queueNames)
                {
                    if (containsQueueNames)
                    {
                        var matchingQueues = _queueProcessors.Keys.Where(k => k.Contains(queueName));
                        ContinueQueuesAsNormal(false, matchingQueues.ToArray());
                    }
                    else
                    {
                        if (_queueProcessors.ContainsKey(queueName))
                        {
                            try
                            {
                                // Clearing StayAwake lets the delay double again after the next
                                // failure; the current delay and any running wait are left as they
                                // are.
                                _queueProcessors[queueName].StayAwake = false;
                            }
                            catch (Exception e)
                            {
                                Log.LogWarn("ContinueQueuesAsNormal", e);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.LogWarn("ContinueQueuesAsNormal", e);
            }
        }

        /// <summary>
        /// Drops processors whose queue is empty and whose Process last started more than 10
        /// minutes ago; a processor that has never run Process has LastUsed at DateTime.MinValue
        /// and qualifies as soon as it is empty. Keys is a snapshot, so removing entries inside the
        /// loop is allowed, and RemoveProcessor re-enters lockObject on the same thread.
        /// </summary>
        private static void RemoveEmptyQueues(){
            Log.LogDebug("ServerUpdateQueue::RemoveEmptyQueues");
            lock(lockObject){
                try
                {
                    foreach(string k in _queueProcessors.Keys.Where(q => _queueProcessors[q].GetQueueCount() == 0
                                                                    && DateTime.Now.Subtract(_queueProcessors[q].LastUsed).TotalMinutes > 10)){
                        RemoveProcessor(k);
                    }
                }
                catch(Exception e){
                    Log.LogErrorStr("Error clearing empty queue processors", e);
                }
            }
        }

        /// <summary>
        /// Unregisters the processor first so no new task is added to it, pauses its loop, then
        /// drains what is still queued: each drained task's database record is deleted and the task
        /// disposed if it implements IDisposable, so those tasks are not recovered later. The
        /// processor is then disposed, which also stops its loop.
        /// </summary>
        public static void RemoveProcessor(string key){
            Log.LogDebug("ServerUpdatequeue:: Removing Processor for Queue Name " + key + ".");

            lock(lockObject){
                try{
                    TaskQueueProcessor proc = null;

                    if(_queueProcessors.TryRemove(key, out proc)){
                        if(proc != null) {
                            // Sets the loop's flag to false and signals it, so no further Process
                            // call starts once any current one returns.
                            proc.PauseProcessing();

                            while(proc.GetQueueCount() > 0){
                                ServerUpdateQueue.TaskDelegate qItem = proc.Dequeue();

                                ServerUpdateQueue sUpdtQueue = (ServerUpdateQueue)qItem.Target;
                                ServerUpdateQueue.Remove(sUpdtQueue);

                                if(sUpdtQueue is IDisposable) {
                                    (sUpdtQueue as IDisposable).Dispose();
                                }
                                Log.LogDebug("ServerUpdatequeue:: Removed ServerUpdateQueue " + sUpdtQueue.recordId + " for Queue Name " + key + ".");
                            }

                            proc.Dispose();
                            proc = null;
                        }

                        Log.LogInfo("ServerUpdatequeue:: Removed Processor for Queue Name " + key + ".");
                    } else Log.LogInfo("ServerUpdatequeue:: No Processor found for Queue Name " + key + ".");
                }
                catch(Exception e){
                    Log.LogErrorStr("ServerUpdatequeue:: Error removing Processor for Queue Name " + key + ".", e);
                }
            }
        }
        #endregion Add task to queue and Recover Tasks

        #region Recover Tasks

        /// <summary>
        /// Recovers all server update tasks saved when the app was active.
        /// </summary>
        public static void RecoverTasks()
        {
            // Discards every processor and rebuilds the queues from all stored records, all under
            // lockObject so no other enqueue interleaves. Each record is converted back to its
            // derived type and queued without being saved again; records that convert to null are
            // deleted.
            Log.LogDebug("ServerUpdateQueue::RecoverTasks - Started");
            lock(lockObject)
            {
                try
                {
                    // Always Remove all queue processors on recovery - best to start from fresh.
                    foreach(TaskQueueProcessor proc in _queueProcessors.Values)
                    {
                        // StopProcessing also swaps in an empty queue, so delegates still held in
                        // memory are dropped without touching their records, which are queued
                        // again below.
                        proc.StopProcessing();
                        proc.Dispose();
                    }

                    _queueProcessors.Clear();

                    IList<ServerUpdateQueueRecord> records = ServerUpdateQueueRepository.Find();
                    Log.LogInfo("" + records.Count + " Tasks to be replayed");
                    foreach(ServerUpdateQueueRecord rec in records)
                    {
                        try
                        {
                            ServerUpdateQueue entry = ServerUpdateQueue.Convert(rec);
                            if(entry == null)
                            {
                                Log.LogInfo(String.Format("RecoverTasks - Convert of task record id {0} returned NULL. Removing this record from the database.", rec.ServerUpdateQueueRecordId));
                                ServerUpdateQueueRepository.Delete(rec.ServerUpdateQueueRecordId);
                            }
                            else
                            {
                                Log.LogInfo("Replaying task " + entry.GetType().FullName + " using queue " + entry.QueueName);
                                // The dictionary was cleared above, so the first record for each
                                // queue name creates that queue's processor.
                                entry.AddTaskToQueue(false);
                            }
                        }
                        catch(Exception e)
                        {
                            Log.LogErrorStr("Error processing replayed task " + rec.TypeName, e);
                        }
                    }
                }
                catch(Exception e)
                {
                    // An exception occured at the database level.
                    // Most likely it is a structure issue.
                    Log.LogErrorStr("FATAL::Error during recovering server update tasks", e);
                }
            }
            Log.LogDebug("ServerUpdateQueue::RecoverTasks - Finished");
        }

        /// <summary>
        /// Gets the queue count.
        /// </summary>
        /// <returns>The queue count.</returns>
        public static int GetQueueCount(string queueName)
        {
            return GetQueueCount(queueName, false);
        }

        /// <summary>
        /// Gets the queue count.
        /// </summary>
        /// <returns>The queue count.</returns>
        public static int GetQueueCount(string queueName, bool containsQueueName)
        {
            // -1 signals a null or empty name; 0 below means a valid name with no registered
            // processor.
            if(String.IsNullOrEmpty(queueName))
                return -1;

            lock(lockObject)
            {
                if (containsQueueName)
                {
                    // Sums over every queue whose name contains queueName: "Sync" over two
                    // matching queues holding 2 and 3 entries gives 5, and no match gives 0.
                    return _queueProcessors.Keys.Where(key => key.Contains(queueName)).Sum(arg => _queueProcessors[arg].GetQueueCount());
                }
                else
                {
                    if (_queueProcessors.ContainsKey(queueName))
                        return _queueProcessors[queueName].GetQueueCount();
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts are read under lockObject so no processor is added or removed mid-sum; each count
        /// includes the head entry currently being processed, since the loop only peeks it.
        /// </summary>
        public static int GetTotalQueueCount()
        {
            var count = 0;
            lock(lockObject)
            {
                foreach(var queue in _queueProcessors.Values )
                {
                    count += queue.GetQueueCount();
                }
            }

            return count;
        }
        #endregion Recover Tasks

        #region Save,Remove, Convert
        /// <summary>
        /// Saves the specified update queue to the database.
        /// </summary>
        /// <param name="qItem">Queue item.</param>
        private static int Save(ServerUpdateQueue qItem)
        {
            int recordId = 0;
            lock(lockObject)
            {
                 // The record carries the current recordId, so a task already saved is passed with
                 // its existing id; the id left on the record after the repository call becomes
                 // the task's id.
                 ServerUpdateQueueRecord rec = ServerUpdateQueue.Convert(qItem);
                 ServerUpdateQueueRepository.Save(rec);
                            recordId = rec.ServerUpdateQueueRecordId;
            }
            Log.LogDebug("ServerUpdateQueue::Save - record id " + recordId);

            return recordId;
        }

        /// <summary>
        /// Removes the specified update queue from the database.
        /// </summary>
        /// <param name="qItem">Queue item.</param>
        private static void Remove(ServerUpdateQueue qItem)
        {
            // Deletes by recordId only; removing the task from its in-memory queue is left to the
            // caller.
            lock(lockObject)
            {
                ServerUpdateQueueRepository.Delete(qItem.recordId);
            }
            Log.LogDebug("ServerUpdateQueue::Removed - record id " + qItem.recordId);
        }

        /// <summary>
        /// Only Created, the assembly-qualified type name, QueueName, the record id and the
        /// binary-serialized Args are stored; retry counts and limits are not, so a recovered task
        /// starts with zero retries and whatever limits its constructor sets.
        /// </summary>
        private static ServerUpdateQueueRecord Convert(ServerUpdateQueue qItem)
        {
            ServerUpdateQueueRecord rec = null;
            if(qItem != null)
            {
                rec = new ServerUpdateQueueRecord();

                rec.Created = qItem.Created;
                rec.TypeName = qItem.GetType().AssemblyQualifiedName;
                rec.QueueName = qItem.QueueName;
                rec.ServerUpdateQueueRecordId = qItem.recordId;
                if(qItem.Args != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        // BinaryFormatter needs every argument object to be serializable;
                        // otherwise Serialize throws and the exception leaves Save and Enqueue
                        // before anything is queued.
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, qItem.Args);
                        rec.Args = ms.ToArray();
                    }
                }
            }
            return rec;
        }

        /// <summary>
        /// Rebuilds a task from a record and returns null when the type name is empty, the type
        /// cannot be loaded, or deserialization or construction throws; callers treat null as a
        /// record to delete.
        /// </summary>
        private static ServerUpdateQueue Convert(ServerUpdateQueueRecord record)
        {
            ServerUpdateQueue svrQueueItem = null;
            if(record != null)
            {
                if(String.IsNullOrEmpty(record.TypeName)==true)
                    Log.LogWarn("ServerUpdateQueue::Convert, No TypeName for record with Id: " + record.ServerUpdateQueueRecordId);
                else
                {
                    if(Type.GetType(record.TypeName) == null) {
                        Log.LogWarn(string.Format("ServerUpdateQueue::Convert, Cannot find matching Type for TypeName {0} (Record with Id: {1}", record.TypeName, record.ServerUpdateQueueRecordId));
                    }
                    else {
                        try
                        {
                            if(record.Args != null)
                            {
                                object[] argArray = null;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    ms.Write(record.Args, 0, record.Args.Length);
                                    ms.Seek(0, SeekOrigin.Begin);
                                    argArray = (object[]) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(ms);
                                }

                                if(argArray != null){
                                    // The deserialized array is passed as the constructor
                                    // arguments, so the derived constructor must accept exactly
                                    // the values that were stored in Args.
                                    svrQueueItem = (ServerUpdateQueue)Activator.CreateInstance(Type.GetType(record.TypeName), argArray);
                                } else {
                                    Log.LogWarn(string.Format("ServerUpdateQueue::Convert, Args deserialisation returned NULL. (TypeName: {0}, Id: {1}", record.TypeName, record.ServerUpdateQueueRecordId));
                                    svrQueueItem = (ServerUpdateQueue)Activator.CreateInstance(Type.GetType(record.TypeName));
                                }
                            } else
                                svrQueueItem = (ServerUpdateQueue)Activator.CreateInstance(Type.GetType(record.TypeName));
                            // Restored after construction to override the new Created time and the
                            // default record id, so the task keeps its original age for DaysToLive
                            // and its link to the stored row.
                            svrQueueItem.Created = record.Created;
                            svrQueueItem.recordId = record.ServerUpdateQueueRecordId;
                            svrQueueItem.QueueName = record.QueueName;
                        }
                        catch(Exception e)
                        {
                            Log.LogErrorStr("ServerUpdateQueue::Convert - Error converting record", e);
                        }
                    }
                }
            }

            return svrQueueItem;
        }
        #endregion Save, Remove, Convert

        #region Task Queue Process
        /// <summary>
        /// Processes Tasks on the queue.
        /// </summary>
        public class TaskQueueProcessor : QueueProcessor<TaskDelegate>
        {
            /// <summary>
            /// When true, failed attempts keep the current delay instead of doubling it.
            /// </summary>
            public bool StayAwake { get; set; }

            /// <summary>
            /// Delay ceiling: starting at 1000 ms and doubling while below this value gives 1000,
            /// 2000, 4000 up to 512000, then 1024000 ms (about 17 minutes), where it stays.
            /// </summary>
            private const int MAX_DELAY_MILLISECONDS = 1024000;
            private const int INIT_DEFAULT_DELAY_MILLISECONDS = 1000;
            private const int DELAY_MULTIPLIER = 2;

            private Reachability reachability;

            /// <summary>
            /// Wait between attempts: reset to 1000 ms by WakeUpQueue, set to the task's
            /// between-message delay after a success, doubled after a failure.
            /// </summary>
            private int currentDelay = INIT_DEFAULT_DELAY_MILLISECONDS;

            /// <summary>
            /// Separate from the base class notifier: this event only shortens the wait inside
            /// Process, while the base notifier wakes the loop when entries arrive.
            /// </summary>
            private AutoResetEvent wakeUpTrigger = new AutoResetEvent(false);

            public TaskQueueProcessor(ConcurrentQueue<TaskDelegate> queue):base(queue)
            {
                // Any internet reachability change wakes this queue with StayAwake false, so a
                // task sitting out a long delay is retried right away.
                reachability = Reachability.ReachabilityForInternet(true);
                reachability.ReachabilityUpdated += HandleReachabilityUpdated;
            }

            /// <summary>
            /// Returns null when the queue is empty; RemoveProcessor uses it to drain entries.
            /// </summary>
            public ServerUpdateQueue.TaskDelegate Dequeue(){
                ServerUpdateQueue.TaskDelegate qItem = null;
                queue.TryDequeue(out qItem);
                return qItem;
            }

            /// <summary>
            /// Setting the event ends a wait in progress at once. Example: during a 64000 ms wait a
            /// wake-up resets the delay to 1000, the failure path then doubles it to 2000, the next
            /// attempt runs immediately and, if it fails, waits 2000 ms.
            /// </summary>
            public void WakeUpQueue(bool stayAwake)
            {
                StayAwake = stayAwake;
                currentDelay = INIT_DEFAULT_DELAY_MILLISECONDS;
                wakeUpTrigger.Set();
            }

            private void HandleReachabilityUpdated(object sender, ReachabilityEventArgs e)
            {
                Log.LogInfo("TaskQueueProcessor received ReachabilityUpdated event");
                WakeUpQueue(false);
            }

            /// <summary>
            /// Defines how to process a TaskDelegate object.
            /// </summary>
            /// <param name="TskDlgt">The TaskDelegate object to process.</param>
            public override void Process(ServerUpdateQueue.TaskDelegate TskDlgt)
            {
                // Runs on the base loop's thread for the entry it peeked; the entry stays at the
                // head until this method dequeues it, so a failed task is tried again on the next
                // pass and the tasks behind it wait.
                var qName = string.Empty;
                bool success = false;
                int delayMillSecBetweenMessages = INIT_DEFAULT_DELAY_MILLISECONDS;
                try
                {
                    ServerUpdateQueue sUpdtQueue = (ServerUpdateQueue)TskDlgt.Target;
                    qName = sUpdtQueue.QueueName;

                    if(sUpdtQueue.NextMessageDelayMillseconds > 0){
                        delayMillSecBetweenMessages = sUpdtQueue.NextMessageDelayMillseconds;
                    }

                    Log.LogInfo("Processing Queue " + sUpdtQueue.QueueName + " - calling task for saved server queue record " + sUpdtQueue.recordId);
                    // When offline the task is not invoked and no retry is counted, so
                    // MaxSendAttempts and DaysToLive cannot remove it, while the delay still
                    // doubles because success stays false.
                    if(NetworkUtility.Instance.IsOnline())
                    {
                        success = TskDlgt.Invoke();
                        if (success)
                        {
                            sUpdtQueue.TaskCompleted = true;
                            ServerUpdateQueue.TaskDelegate dItem;
                            // Removes the head, which is the entry just run, then deletes its
                            // record so it is not replayed on recovery.
                            queue.TryDequeue(out dItem);
                            ServerUpdateQueue.Remove(sUpdtQueue);
                        }
                        else
                        {
                            // Only a false result counts as a retry; an exception thrown by the
                            // task goes to the catch below without incrementing.
                            sUpdtQueue.NoOfRetrys++;

                            var removeTask = false;
                            // Task failed.
                            // Does it have a retry count ?
                            if (sUpdtQueue.MaxSendAttempts > 0)
                            {
                                Log.LogInfo("TaskDelegate Target RetryNumber = " + sUpdtQueue.MaxSendAttempts + "  NoOfRetrys = " + sUpdtQueue.NoOfRetrys);
                                if(sUpdtQueue.NoOfRetrys >= sUpdtQueue.MaxSendAttempts)
                                {
                                    Log.LogInfo("Removing task from queue after " + sUpdtQueue.MaxSendAttempts + " retries");
                                    removeTask = true;
                                }
                            }
                            else if (sUpdtQueue.DaysToLive > 0)
                            {
                                // Age runs from Created, which Convert restores on recovery; with
                                // DaysToLive 2 a task created at noon is dropped at its first
                                // failure after noon two days later.
                                var discardAfterDate = sUpdtQueue.Created.AddDays(sUpdtQueue.DaysToLive);
                                if(DateTime.Now > discardAfterDate)
                                {
                                    Log.LogInfo("Removing task from queue after " + sUpdtQueue.DaysToLive + " days.");
                                    removeTask = true;
                                }
                            }

                            if(removeTask)
                            {
                                sUpdtQueue.TaskCompleted = true;
                                ServerUpdateQueue.TaskDelegate dItem;
                                queue.TryDequeue(out dItem);

                                // A task dropped by MaxSendAttempts has its record deleted only if
                                // RemoveAfterRetries is set or DaysToLive is positive; otherwise
                                // the record stays and RecoverTasks queues it again with zero
                                // retries. A task dropped by age always has DaysToLive above zero
                                // and is deleted.
                                if(sUpdtQueue.DaysToLive > 0 || sUpdtQueue.RemoveAfterRetries)
                                {
                                    Log.LogInfo("Removing task " + sUpdtQueue.GetType() + " from Database");
                                    ServerUpdateQueue.Remove(sUpdtQueue);
                                }
                                else
                                {
                                    Log.LogInfo("Task " + sUpdtQueue.GetType() + " removed from Queue but remains in database");
                                }


                            }
                            else
                            {
                                // Save back to existing record.
                                Log.LogInfo("Kept task " + sUpdtQueue.GetType() + "  in Queue");
                                // Passes the existing record id with the current arguments; the
                                // retry count is not part of the stored record.
                                sUpdtQueue.recordId = ServerUpdateQueue.Save(sUpdtQueue);
                            }
                        }
                    }
                    else
                    {
                        Log.LogInfo("Processing Queue " + sUpdtQueue.QueueName + " - Network offline so not calling task for saved server queue record " + sUpdtQueue.recordId + ". Sleeping for " + currentDelay + " milliseconds.");
                    }
                }
                catch(Exception ex)
                {
                    // Any exception, including a failed cast of Target, leaves success false, so
                    // the entry stays at the head and the delay doubles.
                    Log.LogError(ex);
                }

                // After a successful task, wait for the delay set on the task between messages
                // rather than the back-off delay from previous failures.
                if(success){
                    // Replaces the delay rather than adding to it: after failures have pushed it
                    // to 16000 ms, one success with no between-message delay set makes the wait
                    // that follows 1000 ms.
                    currentDelay = delayMillSecBetweenMessages;
                }
                try
                {
                    if(qName == null)
                        qName = string.Empty;
                    Log.LogDebug("******** Task queue processor going to sleep ************ - Queue Name: " + qName);
                    // Reset discards a wake-up signalled while the task ran, so only a WakeUpQueue
                    // during this wait cuts it short.
                    wakeUpTrigger.Reset();
                    // Waits up to currentDelay; the result is ignored, so a timeout and a wake-up
                    // carry on the same way.
                    wakeUpTrigger.WaitOne(currentDelay);
                    Log.LogDebug("******** Task queue processor waking up ************ - Queue Name: " + qName);
                }
                catch(System.Threading.ThreadInterruptedException)
                {
                    // An interrupted wait ends this call without doubling the delay.
                    return;
                }

                // Doubling after the wait sets the wait for the next failure, so consecutive
                // failures wait 1000, 2000, 4000 ms and so on; StayAwake keeps the delay fixed,
                // and the ceiling check stops growth at 1024000 ms.
                if(!success && !StayAwake && currentDelay < MAX_DELAY_MILLISECONDS) {
                    currentDelay *= DELAY_MULTIPLIER;
                }
            }
        }
        #endregion Task Queue Process
        #endregion Static Methods
    }
}
