/*
 * Queued background tasks that talk to the run-sheet server about dockets and task locations. Some
 * fetch dockets into the local repository; others push adds, updates, status changes,
 * unallocations, transfers and location-status changes. Each class packs its inputs into the base
 * class's Args array at construction, usually with the current run sheet GUID appended, and sets a
 * queue name plus retry or lifetime settings. Its Task override later unpacks Args by position,
 * makes one HessianRunSheetWrapper call and returns true only on success. Every Task skips all
 * work and returns false while NetworkUtility reports offline. Otherwise it brackets the work with
 * AddNetworkConnection and RemoveNetworkConnection in try/finally, and exceptions raised in the
 * try are logged and leave the result false.
 */
using System;
using System.Linq;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.Settings.IOS;

namespace ZalraVan.BusinessLayer
{
    /// <summary>
    /// Downloads one docket by UID and stores it under the current run sheet, replacing any local
    /// docket with the same docket number. Args layout: [0] docket UID, [1] run sheet GUID.
    /// </summary>
    public class TaskQueueGetDocket : BaseDocketTaskQueue
    {
        /// <summary>
        /// Called after the docket is saved locally. Only the first constructor sets it; the other
        /// two leave it null, which is why Task checks it before calling.
        /// </summary>
        private Action done;
        /// <summary>
        /// Called when the fetch or save throws. It is not called when the server returns null or
        /// when there is no current run, so callers get no callback in those cases.
        /// </summary>
        private Action fail;

        /// <summary>
        /// GetCurrentRunSheetGUID is evaluated here, so Args[1] holds the run sheet that was
        /// current when the task was created, not when Task later runs.
        /// </summary>
        public TaskQueueGetDocket(string docketUID, Action done, Action fail) : base(new object[] { docketUID, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.done = done;
            this.fail = fail;

            // The fetch tasks cap sending at 5 attempts with RemoveAfterRetries set, where the
            // update-style tasks below set DaysToLive instead. The same three settings are
            // repeated in every constructor, so a policy change must be made in each one.
            this.MaxSendAttempts = 5;
            this.QueueName = GetQueueName(docketUID);
            this.RemoveAfterRetries = true;
        }

        public TaskQueueGetDocket(string docketUID) : base(new object[] { docketUID, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.MaxSendAttempts = 5;
            this.QueueName = GetQueueName(docketUID);
            this.RemoveAfterRetries = true;
        }

        /// <summary>
        /// With an explicit GUID, both Args[1] and the queue name come from the caller's run sheet,
        /// using the two-argument GetQueueName instead of the docket-only form.
        /// </summary>
        public TaskQueueGetDocket(string docketUID, string runSheetGuid) : base(new object[] { docketUID, runSheetGuid })
        {
            this.MaxSendAttempts = 5;
            this.QueueName = GetQueueName(docketUID, runSheetGuid);
            this.RemoveAfterRetries = true;
        }
        protected override bool Task()
        {
            bool response = false;
            // When offline, nothing is attempted, no callback runs and Task returns false.
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    // This call sits inside the try so the finally block's RemoveNetworkConnection
                    // always runs after it, even if the fetch or the save throws.
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueGetDocket using queue " + this.QueueName);
                    Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper();
                    // The as-cast yields null if Args[0] is not a string, and that null is passed
                    // straight to GetDocket.
                    au.com.pelreza.mobile.runsheetmanagement.Docket matching = (cls.GetDocket(this.Args[0] as string));
                    // A null docket from the server leaves response false and runs neither done
                    // nor fail.
                    if (matching != null)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("Docket returned from server.");
                        //If exists then delete docket. This would mean we are refreshing the docket.
                        au.com.pelreza.mobile.runsheetmanagement.Docket currentDocket = DataAccessLayer.DocketRepository.FindByDocketNumber(matching.DocketNumber);
                        // The old copy is deleted only when a current run exists. With no current
                        // run, the local docket is kept, because nothing could be added back in
                        // its place.
                        if (currentDocket != null && ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrent() != null)
                        {
                            Mivoza.Runtime.Logging.Log.LogInfo("Docket already exists so removing existing copy first.");
                            DataAccessLayer.DocketRepository.Delete(currentDocket);
                        }

                        // The status is overwritten with RECEIVED whatever the server sent, so a
                        // re-fetched docket always starts again from the received state locally.
                        matching.Status = ZalraVan.BusinessLayer.Managers.DocketStateManagement.GetDocketStatus(ZalraVan.BusinessLayer.Managers.DocketStateManagement.DOCKET_STATUS.RECEIVED);
                        // GetCurrent is read again here, and its RunSheetId is what the docket is
                        // attached to. The GUID stored in Args[1] is not used for this.
                        au.com.pelreza.mobile.runsheetmanagement.RunSheet run = ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrent();

                        if (run != null)
                        {
                            // Task returns true only when this add completes. A later failure
                            // inside done would be caught below after response is already true.
                            DataAccessLayer.DocketRepository.Add(matching, run.RunSheetId);
                            response = true;
                            Mivoza.Runtime.Logging.Log.LogInfo("Docket now saved.");

                            if (done != null)
                            {
                                done();
                            }
                        }
                        else
                        {
                            // With no run, the fetched docket is dropped, response stays false and
                            // done is not called.
                            Mivoza.Runtime.Logging.Log.LogWarn("There is no current run so cannot add the docket.");
                        }
                    }
                }
                catch (System.Net.WebException exwa)
                {
                    // Network and general exceptions are handled the same way apart from the log
                    // level: a warning here, an error below. Both call fail when it is set.
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueGetDocket", exwa);
                    if (fail != null)
                    {
                        fail();
                    }
                    //Do not accpet-dequeue this message
                }
                catch (Exception ex)
                {

                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueGetDocket", ex);
                    if (fail != null)
                    {
                        fail();
                    }
                    //Do not accept-dequeue this message.
                }
                finally
                {
                   // Releases the connection taken before the fetch, on success, on exception and
                   // on the null-docket path alike.
                   Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Batch form of the docket fetch: Args[0] is an array of docket UIDs and Args[1] the run sheet
    /// GUID. Each returned docket goes through the same delete-then-add replacement as the single
    /// version.
    /// </summary>
    public class TaskQueueGetDockets : BaseDocketTaskQueue
    {
        private Action done;
        private Action fail;

        /// <summary>
        /// Only this constructor keeps done and fail. The others leave both null.
        /// </summary>
        public TaskQueueGetDockets(string[] docketUIDs, Action done, Action fail) : base(new object[] { docketUIDs, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.done = done;
            this.fail = fail;
            this.MaxSendAttempts = 5;
            // The queue name is the run sheet GUID itself rather than a per-docket name, so it
            // matches the name used by the batch status and location status tasks for the same
            // run.
            this.QueueName = ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID();
            this.RemoveAfterRetries = true;
        }

        public TaskQueueGetDockets(string[] docketUIDs) : base(new object[] { docketUIDs, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.MaxSendAttempts = 5;
            this.QueueName = ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID();
            this.RemoveAfterRetries = true;
        }

        public TaskQueueGetDockets(string[] docketUIDs, string runSheetGuid) : base(new object[] { docketUIDs, runSheetGuid })
        {
            this.MaxSendAttempts = 5;
            this.QueueName = runSheetGuid;
            this.RemoveAfterRetries = true;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueGetDockets using queue " + this.QueueName);
                    // The as-cast passes null to GetDockets if Args[0] is not a string array.
                    au.com.pelreza.mobile.runsheetmanagement.Docket[] matching = (new Services.HessianRunSheetWrapper().GetDockets(this.Args[0] as string[]));
                    if (matching != null)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("Dockets returned from server.");
                        // Each returned docket is replaced one at a time. A null element throws on
                        // DocketNumber, and dockets saved before it stay saved while fail is
                        // called.
                        foreach (var match in matching)
                        {
                            //If exists then delete docket. This would mean we are refreshing the docket.
                            au.com.pelreza.mobile.runsheetmanagement.Docket currentDocket = DataAccessLayer.DocketRepository.FindByDocketNumber(match.DocketNumber);
                            // As in the single fetch, an existing copy is removed only when a
                            // current run exists, so a missing run never leaves a docket deleted
                            // without a replacement.
                            if (currentDocket != null && Managers.RunSheetManager.GetCurrent() != null)
                            {
                                Mivoza.Runtime.Logging.Log.LogInfo("Docket already exists so removing existing copy first.");
                                DataAccessLayer.DocketRepository.Delete(currentDocket);
                            }

                            match.Status = Managers.DocketStateManagement.GetDocketStatus(Managers.DocketStateManagement.DOCKET_STATUS.RECEIVED);
                            au.com.pelreza.mobile.runsheetmanagement.RunSheet run = Managers.RunSheetManager.GetCurrent();

                            if (run != null)
                            {
                                DataAccessLayer.DocketRepository.Add(match, run.RunSheetId);
                                // A single saved docket is enough to make Task return true. For
                                // example, three dockets returned with a current run present gives
                                // true; the same three with no run gives false, because all are
                                // skipped.
                                response = true;
                                Mivoza.Runtime.Logging.Log.LogInfo("Docket now saved.");
                            }
                            else
                            {
                                Mivoza.Runtime.Logging.Log.LogWarn("There is no current run so cannot add the docket.");
                            }
                        }

                        // Unlike the single fetch, done runs whenever the server returned an
                        // array, even an empty one or one where every docket was skipped because
                        // there was no run.
                        if (done != null)
                        {
                            done();
                        }
                    }
                }
                catch (System.Net.WebException exwa)
                {
                    // Both exception paths call fail when it is set, and docket saves made before
                    // the exception are not undone.
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueGetDockets", exwa);
                    if (fail != null)
                    {
                        fail();
                    }
                    //Do not accpet-dequeue this message
                }
                catch (Exception ex)
                {

                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueGetDockets", ex);
                    if (fail != null)
                    {
                        fail();
                    }
                    //Do not accept-dequeue this message.
                }
                finally
                {
                   Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Pushes a locally changed docket to the server and, once accepted, starts its image upload.
    /// Args layout: [0] docket, [1] last-updated time, [2] run sheet GUID.
    /// </summary>
    public class TaskQueueUpdateDocket : BaseDocketTaskQueue
    {
        private Action done;
        private Action fail;

        /// <summary>
        /// docket.DocketUID is read while building the queue name, so passing a null docket throws
        /// during construction rather than in Task.
        /// </summary>
        public TaskQueueUpdateDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date, Action done, Action fail) : base(new object[] { docket, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.done = done;
            this.fail = fail;
            // Unlike the fetch tasks, this sets a lifetime in days instead of a send-attempt
            // limit.
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID);
            // The delay between queued messages comes from the shared settings value, the same for
            // every update-style task in this file.
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueUpdateDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date) : base(new object[] { docket, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            // The two constructors without callbacks set both fields to null explicitly, so Task
            // runs with no notification.
            this.done = null;
            this.fail = null;
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueUpdateDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date, string runSheetGuid) : base(new object[] { docket, date, runSheetGuid })
        {
            this.done = null;
            this.fail = null;
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID, runSheetGuid);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueUpdateDocket using queue " + this.QueueName);
                    au.com.pelreza.mobile.runsheetmanagement.Docket d = this.Args[0] as au.com.pelreza.mobile.runsheetmanagement.Docket;
                    // An unboxing cast: anything other than a boxed DateTime in Args[1] throws
                    // InvalidCastException, which the general catch below logs.
                    DateTime lastUpdated = (DateTime)this.Args[1];


                    // The log line reads PickupLocation and DeliveryLocation. This inner try
                    // swallows any exception from it, such as a null location, so a logging
                    // failure cannot stop the update from being sent.
                    try
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo(string.Format("TaskQueueUpdateDocket - Date: {0}, Docket#: {1}, Docket Status: {2}, Pickup Status: {3}, Del Status: {4}", lastUpdated.ToString("dd/MM/yy hh:mm:ss"), d.DocketNumber, d.Status, d.PickupLocation.Status, d.DeliveryLocation.Status));
                    }
                    catch
                    {

                    }

                   
                    // EnqueueWith(QueueName) gives the wrapper this task's queue name. The
                    // unallocate and transfer tasks use Send instead.
                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                         CurrentAction = Services.ServiceCommand.EnqueueWith(this.QueueName)
                     };

                    response = cls.UpdateDocket(d, lastUpdated);
                   
                    // Images are uploaded only after the server has accepted the docket. If
                    // SendImagesToServer throws, response is already true, so Task still returns
                    // true but done is skipped.
                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueUpdateDocket:: Updated Docket");

                        //Start uploading images
                        ZalraVan.BusinessLayer.Managers.DocketManager.SendImagesToServer(d);

                        if (done != null)
                        {
                            done();
                        }
                    }
                    else if (fail != null)
                    {
                        // fail runs only when the server returns false. In this class neither
                        // exception path calls fail or done.
                        fail();
                    }
                }
                catch (System.Net.WebException exwa)
                {
                    // Exceptions only log here, and response keeps whatever value it had when the
                    // exception occurred.
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueUpdateDocket", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueUpdateDocket", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                   Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Sends a docket created on the device to the server, then uploads its images. Args layout
    /// matches the update task: [0] docket, [1] last-updated time, [2] run sheet GUID.
    /// </summary>
    public class TaskQueueAddDocket : BaseDocketTaskQueue
    {
        private Action done;
        private Action fail;

        public TaskQueueAddDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date, Action done, Action fail) : base(new object[] { docket, date,  ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.done = done;
            this.fail = fail;
            // Lifetime and message delay match TaskQueueUpdateDocket.
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueAddDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date) : base(new object[] { docket, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.done = null;
            this.fail = null;
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        /// <summary>
        /// The caller's GUID ends up in Args[2], which Task passes to AddDocket, so this
        /// constructor decides which run sheet the server adds the docket to.
        /// </summary>
        public TaskQueueAddDocket(au.com.pelreza.mobile.runsheetmanagement.Docket docket, DateTime date, string runSheetGuid) : base(new object[] { docket, date, runSheetGuid })
        {
            this.done = null;
            this.fail = null;
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docket.DocketUID, runSheetGuid);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();

                    au.com.pelreza.mobile.runsheetmanagement.Docket d = this.Args[0] as au.com.pelreza.mobile.runsheetmanagement.Docket;
                    DateTime lastUpdated = (DateTime)this.Args[1];
                    // Unlike the update task, Args[2] is read and sent to the server here. With
                    // the first two constructors it is the GUID that was current at construction.
                    string guid = this.Args[2] as string;

                    // d is dereferenced here, so a null or non-Docket Args[0] throws before the
                    // server call and ends in the general catch.
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueAddDocket for docket " + d.DocketNumber  +  " using queue " + this.QueueName);

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.EnqueueWith(this.QueueName)
                    };

                    // The wrapper is built with this task's queue name, as in the update task.
                    response = cls.AddDocket(d, guid, lastUpdated);

                    // Images are sent only after a successful add. An exception from the upload
                    // leaves response true but skips done.
                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueAddDocket:: Added Docket");

                        //Start uploading images
                        ZalraVan.BusinessLayer.Managers.DocketManager.SendImagesToServer(d);

                        if (done != null)
                        {
                            done();
                        }
                    }
                    else if (fail != null)
                    {
                        // fail is reached only when AddDocket returns false. Exceptions in this
                        // class do not call it.
                        fail();
                    }
                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueAddDocket", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    // response stays false if the exception came before or from AddDocket.
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueAddDocket", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Sets one status, with a reason, on several dockets in a single server call. Args layout: [0]
    /// UID array, [1] status, [2] reason, [3] time, [4] run sheet GUID. There are no done or fail
    /// callbacks.
    /// </summary>
    public class TaskQueueUpdateDocketsStatus : BaseDocketTaskQueue
    {
        public TaskQueueUpdateDocketsStatus(string[] docketUIDs, string docketStatus, string reason, DateTime date) : base(new object[] { docketUIDs, docketStatus, reason, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.DaysToLive = 7;
            // The queue name is the run sheet GUID itself, shared with other run-level tasks,
            // rather than a per-docket name.
            this.QueueName = ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID();
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueUpdateDocketsStatus(string[] docketUIDs, string docketStatus, string reason, DateTime date, string runSheetGuid) : base(new object[] { docketUIDs, docketStatus, reason, date, runSheetGuid })
        {
            this.DaysToLive = 7;
            this.QueueName = runSheetGuid;
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueUpdateDocketsStatus using queue " + this.QueueName);
                    // Args are read by position, so they must stay in the order the constructors
                    // build them.
                    string[] docketUIDs =  this.Args[0] as string[] ;
                    string docketStatus = this.Args[1] as string;
                    string reason = this.Args[2] as string;
                    DateTime lastUpdated = (DateTime)this.Args[3];

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.EnqueueWith(this.QueueName)
                    };

                    // The success of the whole batch is reported as one boolean. A false result is
                    // not logged on this path.
                    response = cls.UpdateDocketsStatus(docketUIDs, docketStatus, reason, lastUpdated);

                    if (response)
                    {
                        // The null check keeps string.Join from receiving null. A null array logs
                        // an empty list of UIDs.
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueUpdateDocketsStatus:: Updated Docket Status UUID =  " + (docketUIDs != null ? string.Join(",", docketUIDs) : null));
                    }


                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueUpdateDocketsStatus", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueUpdateDocketsStatus", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Single-docket status change. It uses a per-docket queue name from GetQueueName but sends
    /// through the same batch endpoint as TaskQueueUpdateDocketsStatus.
    /// </summary>
    public class TaskQueueUpdateDocketStatus : BaseDocketTaskQueue
    {
        public TaskQueueUpdateDocketStatus(string docketUID, string docketStatus, string reason, DateTime date) : base(new object[] { docketUID, docketStatus, reason, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.DaysToLive = 7;
            // Keyed by docket UID, unlike the batch status task, which is keyed by the run sheet
            // GUID.
            this.QueueName = GetQueueName(docketUID);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueUpdateDocketStatus(string docketUID, string docketStatus, string reason, DateTime date, string runSheetGuid) : base(new object[] { docketUID, docketStatus, reason, date, runSheetGuid })
        {
            this.DaysToLive = 7;
            this.QueueName = GetQueueName(docketUID, runSheetGuid);
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueUpdateDocketStatus using queue " + this.QueueName);
                    string docketUID = this.Args[0] as string;
                    string docketStatus = this.Args[1] as string;
                    string reason = this.Args[2] as string;
                    // Args[3] must be a boxed DateTime; other types fail the unboxing cast and are
                    // caught below.
                    DateTime lastUpdated = (DateTime)this.Args[3];

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                         CurrentAction = Services.ServiceCommand.EnqueueWith(this.QueueName)
                     };

                    // The single UID is wrapped in a one-element array. For example, "D1" becomes
                    // { "D1" } for UpdateDocketsStatus.
                    response = cls.UpdateDocketsStatus(new string[] { docketUID }, docketStatus, reason, lastUpdated);

                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueUpdateDocketStatus:: Updated Docket Status UUID =  " + docketUID);
                    }


                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueUpdateDocketStatus", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueUpdateDocketStatus", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
               		Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Asks the server to unallocate one docket at a given time. Args[0] is the docket UID and
    /// Args[1] the time.
    /// </summary>
    public class TaskQueueUnallocateDocket : BaseDocketTaskQueue
    {
        public TaskQueueUnallocateDocket(string docketUID, DateTime date) : base(new object[] { docketUID, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            // A lifetime of 1 day, shorter than the 7 days used by the update-style tasks. The
            // same value is used by both transfer tasks.
            this.DaysToLive = 1;
            // The queue name is a fixed prefix plus the docket UID, so every unallocation of the
            // same docket uses the same name.
            this.QueueName = "UnallocateDocket-" + docketUID;
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        /// <summary>
        /// This constructor's Args hold only the UID and the date, so Args has two elements instead
        /// of three.
        /// </summary>
        public TaskQueueUnallocateDocket(string docketUID, DateTime date, string runSheetGuid) : base(new object[] { docketUID, date })
        {
            this.DaysToLive = 1;
            this.QueueName = "UnallocateDocket-" + docketUID;
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    string docketUID = this.Args[0] as string;
                    
                    // Unboxing cast; a non-DateTime Args[1] throws here and is caught below.
                    DateTime dt = (DateTime)this.Args[1];

                    // The "O" round-trip format writes the full date and time with its kind
                    // information, so the logged time is unambiguous.
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueUnallocateDocket using queue " + this.QueueName + " for docket " + docketUID + " (Unallocated at " + dt.ToString("O") + ")" );

                    // The wrapper is given Send rather than EnqueueWith, as in both transfer
                    // tasks.
                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.Send
                    };

                    response = cls.UnallocateDocket(docketUID, dt);

                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueUnallocateDocket:: Unallocated DocketUID =  " + docketUID);

                    }
                    
                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueUnallocateDocket", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    // The catch reads Args again so the error log names the docket and its
                    // unallocation time.
                    var docketUID = this.Args[0] as string;
                    var dt = (DateTime)this.Args[1];
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueUnallocateDocket for docket " + docketUID + " (Unallocated at " + dt.ToString("O") + ")", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Moves one docket to another run on the server. Args layout: [0] docket UID, [1] target run
    /// ID, [2] time, [3] run sheet GUID.
    /// </summary>
    public class TaskQueueTransferDocket : BaseDocketTaskQueue
    {
        public TaskQueueTransferDocket(string docketUID, string runID, DateTime date) : base(new object[] { docketUID, runID, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.DaysToLive = 1;
            // The queue name is keyed by docket UID, so repeated transfers of one docket share a
            // name.
            this.QueueName = "TransferDockets-" + docketUID;
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueTransferDocket(string docketUID, string runID, DateTime date, string runSheetGuid) : base(new object[] { docketUID, runID, date, runSheetGuid })
        {
            this.DaysToLive = 1;
            this.QueueName = "TransferDockets-" + docketUID;
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueTransferDocket using queue " + this.QueueName);
                    string docketUID = this.Args[0] as string;
                    string runID = this.Args[1] as string;
                    // Args[2] holds the time here, because the run ID takes index 1; the other
                    // tasks keep the time at a different index.
                    DateTime dt = (DateTime)this.Args[2];

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.Send
                    };

                    // The server's boolean is returned as-is; there are no callbacks to run.
                    response = cls.TransferDocket(docketUID, runID, dt);

                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueTransferDocket:: Transferred DocketUID =  " + docketUID + " To Run ID " + runID);
                    }
                    else
                    {
                        // Unlike the other tasks, a false result is logged as well, at info level.
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueTransferDocket:: Server returned false. Could not transfer DocketUID =  " + docketUID + " To Run ID " + runID);
                    }


                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueTransferDocket", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueTransferDocket", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                   Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Moves several dockets to one run in a single server call. Args layout: [0] UID array, [1]
    /// target run ID, [2] time, [3] run sheet GUID.
    /// </summary>
    public class TaskQueueTransferDockets : BaseDocketTaskQueue
    {
        public TaskQueueTransferDockets(string[] docketUIDs, string runID, DateTime date) : base(new object[] { docketUIDs, runID, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.DaysToLive = 1;
            // The queue name comes from the local clock down to the second, so two batches created
            // within the same second get the same name.
            this.QueueName = "TransferDockets-" + DateTime.Now.ToString("yyyy-M-d-HHmmss");
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        public TaskQueueTransferDockets(string[] docketUIDs, string runID, DateTime date, string runSheetGuid) : base(new object[] { docketUIDs, runID, date, runSheetGuid })
        {
            this.DaysToLive = 1;
            this.QueueName = "TransferDockets-" + DateTime.Now.ToString("yyyy-M-d-HHmmss");
            this.NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueTransferDockets using queue " + this.QueueName);
                    string[] docketUIDs = this.Args[0] as string[];
                    string runID = this.Args[1] as string;
                    // Unboxing cast of the transfer time; a wrong type throws here and is caught
                    // below.
                    DateTime dt = (DateTime)this.Args[2];

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.Send
                    };

                    // The whole batch succeeds or fails as one boolean from the server.
                    response = cls.TransferDockets(docketUIDs, runID, dt);

                    if (response)
                    {
                        // The UIDs are joined only on success, for the log message.
                        string uidsString = string.Join(",", docketUIDs);
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueTransferDockets:: Transferred DocketUIDs =  " + uidsString + " To Run ID " + runID);
                    }


                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueTransferDockets", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueTransferDockets", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }

    /// <summary>
    /// Sends a task location's status and reason to the server. Args layout: [0] task UID, [1]
    /// location status, [2] reason, [3] time, [4] run sheet GUID. It derives from ServerUpdateQueue
    /// rather than BaseDocketTaskQueue and sets no message delay.
    /// </summary>
    public class TaskQueueUpdateLocationStatus : ServerUpdateQueue
    {
        public TaskQueueUpdateLocationStatus(string taskUID, string locationStatus, string reason, DateTime date) : base(new object[] { taskUID, locationStatus, reason, date, ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID() })
        {
            this.DaysToLive = 7;
            // The queue name is the run sheet GUID itself, the same name the batch status and
            // batch fetch tasks use for that run.
            this.QueueName = ZalraVan.BusinessLayer.Managers.RunSheetManager.GetCurrentRunSheetGUID();
        }

        public TaskQueueUpdateLocationStatus(string taskUID, string locationStatus, string reason, DateTime date, string runSheetGuid) : base(new object[] { taskUID, locationStatus, reason, date, runSheetGuid })
        {
            this.DaysToLive = 7;
            this.QueueName = runSheetGuid;
        }

        protected override bool Task()
        {
            bool response = false;
            if (Mivoza.Runtime.Network.NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    Mivoza.Runtime.Network.NetworkUtility.Instance.AddNetworkConnection();
                    Mivoza.Runtime.Logging.Log.LogInfo("Executing TaskQueueUpdateLocationStatus using queue " + this.QueueName);
                    string taskUID = this.Args[0] as string;
                    string locationStatus = this.Args[1] as string;
                    string reason = this.Args[2] as string;
                    // Unboxing cast of the update time; anything other than a DateTime throws and
                    // is caught below.
                    DateTime lastUpdate = (DateTime)this.Args[3];

                    ZalraVan.Services.HessianRunSheetWrapper cls = new Services.HessianRunSheetWrapper()
                    {
                        CurrentAction = Services.ServiceCommand.EnqueueWith(this.QueueName)
                    };

                    // The wrapper carries this task's queue name through EnqueueWith, and the
                    // server's boolean becomes the Task result.
                    response = cls.UpdateLocationStatus(taskUID, locationStatus, reason, lastUpdate);

                    if (response)
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("TaskQueueUpdateLocationStatus:: Updated Location Status TaskUID =  " + taskUID);
                    }


                }
                catch (System.Net.WebException exwa)
                {
                    Mivoza.Runtime.Logging.Log.LogWarn("Error for TaskQueueUpdateLocationStatus", exwa);
                    //Do not accept-dequeue this message.
                }
                catch (Exception ex)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Error for TaskQueueUpdateLocationStatus", ex);
                    //Do not accept-dequeue this message.
                }
                finally
                {
                    // Releases the connection taken at the start of the try on every path,
                    // matching the other tasks.
                    Mivoza.Runtime.Network.NetworkUtility.Instance.RemoveNetworkConnection();
                }
            }

            return response;
        }

    }


}
