/*
 * A queued task that uploads one stored image, tagged with the uids of all PODs and POPs that
 * reference it, and then flags the image and those records as saved. While any referencing POD or
 * POP is not yet on the server, it returns false instead of sending, unless SkipChecks is set.
 */
using System;
using System.Linq;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.DataAccessLayer;
using ZalraVan.Services;

namespace ZalraVan.BusinessLayer
{
    // Sends one saved image for every POD/POP that shares it (UpdateImage), then marks it saved on the server.
    public class TaskQueueSendImage : ServerUpdateQueue
    {
        // While set (log off flushing the queues) the image goes even if a POD/POP sharing it is not yet on the server.
        public static bool SkipChecks { get; set; }

        public TaskQueueSendImage(int imageId, DateTime date, string runSheetGuid) : base(imageId, date, runSheetGuid)
        {
            DaysToLive = 7;
            // One queue per run sheet: a run sheet guid of abc gives "abc-images". The service
            // call below is enqueued under the same name.
            QueueName = runSheetGuid + "-images";
            NextMessageDelayMillseconds = ZalraVan.Settings.IOS.Settings.MessageQueueDelayDefaultSeconds;
        }

        protected override bool Task()
        {
            var taskResult = false;
            // When offline, nothing is tried and the task returns false.
            if (NetworkUtility.Instance.IsOnline())
            {
                try
                {
                    NetworkUtility.Instance.AddNetworkConnection();
                    // Args[0] is read as the int image id, and Args[1] (below) as the DateTime
                    // sent with the image.
                    var imageId = (int)Args[0];
                    Log.LogInfo("Executing TaskQueueSendImage for image " + imageId + " using queue " + QueueName);
                    var image = ImageRepository.Get(imageId);
                    // A deleted image leaves nothing to send, so the task returns true. The
                    // finally block still releases the network connection.
                    if (image == null)
                        return true;
                    if (!SkipChecks && (PODRepository.AnyNotSavedOnServer(imageId) || POPRepository.AnyNotSavedOnServer(imageId)))
                    {
                        Log.LogInfo("TaskQueueSendImage:: a POD/POP sharing image " + imageId + " is not on the server yet.");
                        return false;
                    }
                    var pods = PODRepository.GetByImageId(imageId);
                    var pops = POPRepository.GetByImageId(imageId);
                    // POD uids come first, then POP uids; both types hold their uid in Poduid.
                    var uids = pods.Select(p => p.Poduid).Concat(pops.Select(p => p.Poduid)).ToArray();
                    var service = new HessianRunSheetWrapper { CurrentAction = ServiceCommand.EnqueueWith(QueueName) };
                    // The data from GetImageData is preferred; the stored Base64 column is the
                    // fallback when it returns null.
                    taskResult = service.UpdateImage(uids, ImageRepository.GetImageData(image) ?? image.Image, (DateTime)Args[1]);
                    if (taskResult)
                    {
                        ImageRepository.SetSentToServer(imageId, true);
                        ImageRepository.SetSavedOnServer(imageId, true);
                        pods.ForEach(p => { p.SavedOnServer = true; PODRepository.Save(p); });
                        pops.ForEach(p => { p.SavedOnServer = true; POPRepository.Save(p); });
                        Log.LogInfo("TaskQueueSendImage:: image " + imageId + " saved on the server.");
                    }
                }
                catch (System.Net.WebException we)
                {
                    Log.LogWarn("Error for TaskQueueSendImage", we);
                }
                catch (Exception e)
                {
                    Log.LogErrorStr("Error for TaskQueueSendImage", e);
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
