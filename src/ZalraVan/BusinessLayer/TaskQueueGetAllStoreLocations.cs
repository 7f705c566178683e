/*
 * Queued task that downloads every store location from the server and replaces the local store
 * locations with them. It runs on the SYSTEM queue with up to five attempts. Task returns true
 * whenever the server returns a list, even an empty one, and only then runs the optional done
 * callback.
 */
using System;

using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;

using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Services;
using Mivoza.Runtime;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.Core.MT.BusinessLayer;

namespace ZalraVan.BusinessLayer
{
    public class TaskQueueGetAllStoreLocations : ServerUpdateQueue
    {
        Action done;

        /// <summary>
        /// The done callback is set only here; the parameterless constructor leaves it null.
        /// </summary>
        public TaskQueueGetAllStoreLocations(Action done ) : base()
        {           
            MaxSendAttempts = 5;           
            QueueName = SYSTEM;
            RemoveAfterRetries = true;
            this.done = done;
        }

        public TaskQueueGetAllStoreLocations() : base()
        {           
            MaxSendAttempts = 5;           
            QueueName = SYSTEM;
            RemoveAfterRetries = true;
        }

		protected override Boolean Task()
		{
			var taskResult = false;
			if (NetworkUtility.Instance.IsOnline()) {
				try {
					NetworkUtility.Instance.AddNetworkConnection();
					Log.LogInfo("Executing TaskQueueGetAllStoreLocations using queue " + QueueName);

					var service = new HessianRunSheetWrapper();
					var locations = service.GetAllStoreLocations();

					// Null means no answer, so taskResult stays false. An empty list counts as
					// success but leaves the stored locations untouched, because the delete runs
					// only when at least one location arrived.
					if (locations != null) {
						taskResult = true;
						if (locations.Count > 0) {
							// Deleting before saving keeps old and new entries from mixing. If a
							// save throws midway, only the locations saved so far remain and the
							// result is false.
							LocationManager.DeleteAllStoreLocations();

							// wrap the location incase we need to add informaiton.
							foreach (var l in locations) {
								LocationManager.Save (new StoreLocation (l));
							}
						}
						if (done != null)
							done ();
					}
				} catch(System.Net.WebException we) {
					Log.LogWarn("Error for TaskQueueGetAllStoreLocations", we);
				} catch (Exception e) {
					Log.LogErrorStr("Error for TaskQueueGetAllStoreLocations", e);
				} finally {
					NetworkUtility.Instance.RemoveNetworkConnection();
				}
			}
			return taskResult;
		}
    }
}
