/*
 * Manages dockets on the device. It creates dockets and changes their status, delivery window,
 * payments and proof images, then saves each change through the repositories. Server work is not
 * done here: it is wrapped in task-queue objects that are only enqueued. Most write methods change
 * the docket in memory, save it locally, then enqueue a task stamped with DateTime.Now, so local
 * state is updated before any server call happens. One proof image can be shared by id across
 * several PODs or POPs, and SendImagesToServer skips any image already marked as sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mivoza.Runtime.Logging;
using ZalraVan.DataAccessLayer;

using ZalraVan.Core.MT;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
	public static class DocketManager
	{
		/// <summary>
		/// Docket Type values; IsPickup compares docket.Type against the three pickup constants
		/// with exact, case-sensitive string equality.
		/// </summary>
		public static string STORE_PICKUP = "Store-Pickup";
		public static string CUSTOMER_PICKUP = "Customer-Pickup";
		public static string WAREHOUSE_PICKUP = "Warehouse-Pickup";

		public static string STORE_DELIVERY = "Store-Delivery";
		public static string CUSTOMER_DELIVERY = "Customer-Delivery";
		public static string WAREHOUSE_DELIVERY = "Warehouse-Delivery";

		/// <summary>
		/// These two types are not counted as pickups by IsPickup.
		/// </summary>
		public static string STORE_TO_STORE = "Store-To-Store";
		public static string STORE_PICKUP_AT_WAREHOUSE = "Store-Pickup-WH";

		/// <summary>
		/// Builds a docket with an upper-case GUID and empty child lists, so later Add calls such
		/// as Pods.Add and Pops.Add do not hit null lists.
		/// </summary>
		public static Docket CreateDocket()
		{
			return new Docket()
			{
				DocketUID = Guid.NewGuid().ToString().ToUpper(),
				Notes = new List<Note>(),
				Payments = new List<Payment>(),
				Pops = new List<POP>(),
				Pods = new List<POD>()
			};
		}

        /// <summary>
        /// The aliases share values with the four base members, so a switch can only list the base
        /// values; for example, CUSTOMERPHOTO is PHOTO and NO_ACTION is UTD.
        /// </summary>
        public enum POD_TYPE
        {
            SIGNATURE = 0,
            PHOTO = 1,
	        UTD = 2,
	        UTP = 3,
	        PICKUP = SIGNATURE, CUSTOMERSIGNATURE = SIGNATURE,
	        CUSTOMERPHOTO = PHOTO,
	        NO_ACTION = UTD,
	        PICKUP_SERIAL = UTP,
        }

		/// <summary>
		/// Converts the enum to the string stored in POD.Type and POP.Type; aliases map through
		/// their base value, so PICKUP gives "Signature", and any cast value outside 0 to 3 gives
		/// "Unknown".
		/// </summary>
		public static string GetPodType(POD_TYPE podType)
		{
			var str = "Unknown";

			switch (podType)
			{
				case POD_TYPE.SIGNATURE:
					str = "Signature";
					break;
                case POD_TYPE.PHOTO:
					str = "Photo";
					break;
                case POD_TYPE.UTD:
		            str = "UTD";
		            break;
                case POD_TYPE.UTP:
		            str = "UTP";
		            break;
				default:
					str = "Unknown";
					break;
			}

			return str;
		}

        public static bool IsPickup(Docket docket)
        {
            if(docket.Type == STORE_PICKUP || docket.Type == CUSTOMER_PICKUP || docket.Type == WAREHOUSE_PICKUP)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Sets the same window on every docket and saves each one locally only; no server task is
		/// queued here.
		/// </summary>
		public static void UpdateDocketsDeliveryTimes (List<Docket> dockets, DateTime? StartDate, DateTime? EndDate)
		{
			foreach(var d in dockets)
			{
				d.WindowStart = StartDate;
				d.WindowEnd = EndDate;
				SaveDocket(d);
			}
		}

		public static void UpdateDocketStatus(Docket docket, String status, String reasonUID)
		{
			docket.Status = status;
			docket.ReasonUID = reasonUID;
			// The local save comes first, so the docket keeps its new status even if queueing the
			// server update throws.
			DocketRepository.Save (docket);

			new TaskQueueUpdateDocketStatus (docket.DocketUID, status, reasonUID, DateTime.Now).Enqueue ();
		}

		/// <summary>
		/// Dockets already at the target status are skipped and produce no server id; for example,
		/// three dockets with one already at that status send two ids. The batch task is queued
		/// only when at least one docket changed.
		/// </summary>
		public static void UpdateDocketsStatus(List<Docket> dockets, String status, String reasonUID)
		{
			var docketids = new List<String>();

			foreach (var d in dockets) 
			{
				if (d.Status != status)
				{
					d.Status = status;
					d.ReasonUID = reasonUID;
					DocketRepository.Save (d);

					docketids.Add (d.DocketUID);

				}
			}

			if(docketids.Count > 0)
			{
				new TaskQueueUpdateDocketsStatus (docketids.ToArray (), status, reasonUID, DateTime.Now).Enqueue ();
			}
		}

		public static void UpdateDocketToServer(Docket docket, Action done = null, Action fail = null)
		{
			new TaskQueueUpdateDocket (docket, DateTime.Now, done, fail).Enqueue ();
		}

		/// <summary>
		/// The failed flag is set only when constructing or enqueuing a task throws; a task that
		/// fails later calls its own logging callback and does not affect which of done or fail
		/// runs here.
		/// </summary>
		public static void UpdateDocketsToServer(IEnumerable<Docket> dockets, Action done, Action fail)
		{
			var failed = false;
			foreach (var docket in dockets) 
			{
				try
				{
					new TaskQueueUpdateDocket (docket, DateTime.Now, 
					() => { Log.LogInfo ("Updated " + docket.DocketNumber + " to server."); }, 
					() => { Log.LogError ("Failed to update Docket " + docket.DocketNumber); }
					).Enqueue ();
				}
				catch (Exception e)
				{
					Log.LogErrorStr("Failed to update Docket " + docket.DocketNumber, e);
					failed = true;
				}

			}

			if (failed)
			{
				if (fail != null)
					fail();
			}
			else if (done != null)
				done();
		}

		/// <summary>
		/// Enqueue errors are logged per docket and the loop continues, then done is called.
		/// </summary>
		public static void AddDocketsToServer(Docket[] dockets, Action done, Action fail)
		{
			foreach (var docket in dockets) 
			{
				try
				{
					new TaskQueueAddDocket (docket, DateTime.Now, 
						() => { Log.LogInfo ("Added " + docket.DocketNumber + " to server."); }, 
						() => { Log.LogError ("Failed to add Docket " + docket.DocketNumber); }
					).Enqueue ();
				}
				catch (Exception e)
				{
					Log.LogErrorStr("Failed to Add Docket " + docket.DocketNumber, e);
				}

			}

			if(done != null)
				done();
		}

		public static void AddDocketToServer(Docket docket, Action done, Action fail)
		{
			try
			{
				new TaskQueueAddDocket (docket, DateTime.Now, 
					() => { Log.LogInfo ("Added " + docket.DocketNumber + " to server."); }, 
					() => { Log.LogError ("Failed to add Docket " + docket.DocketNumber); }
				).Enqueue ();
			}
			catch (Exception e)
			{
				Log.LogErrorStr("Failed to Add Docket " + docket.DocketNumber, e);
			}

			if(done != null)
				done();
		}

		/// <summary>
		/// The acknowledgement records this device's ID from settings.
		/// </summary>
		public static void AcknowledgeDocketDispatch(Docket docket)
		{
			var acknowledgmentDevice = Settings.IOS.Settings.DeviceID;

			new TaskQueueAcknowledgeDocketDispatch (docket.DocketUID, acknowledgmentDevice, DateTime.Now).Enqueue ();
		}

		/// <summary>
		/// An unknown run sheet gives an empty dictionary; otherwise the keys are 0 to n-1 in the
		/// run sheet's docket order.
		/// </summary>
		public static Dictionary<int, Docket> GetDocketsForRunSheet(String runSheetNumber)
		{
			var dockets = new Dictionary<int, Docket>();

			var runSheet = RunSheetRepository.FindByRunSheetNumber (runSheetNumber);

			var dList = new List<Docket> ();

			if (runSheet != null) 
			{
				dList = runSheet.Dockets;
			}

			// key doesn't have any logic... it just needs to be distinct
			// only use this as my temp storage, and it doesn't matter how it's stored
			var key = 0;

			foreach(var d in dList)
			{
				dockets.Add(key++, d);
			}

			return dockets;
		}

		public static void RejectDocket(Docket docket, String reasonPin)
		{
			Log.LogInfo ("Docket " + docket.DocketNumber + " rejected");
			docket.ReasonPIN = reasonPin;
			// The rejection is recorded locally with status "Rejected" and ReasonPIN before the
			// server unallocation is queued.
			docket.Status = DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED);
			SaveDocket (docket);

			new TaskQueueUnallocateDocket (docket.DocketUID, DateTime.Now).Enqueue ();
		}

		public static void RejectDockets(List<Docket> dockets, String reasonPin)
		{
			foreach (var docket in dockets) 
			{
				RejectDocket (docket, reasonPin);
			}
		}

		public static void TransferDocket(Docket docket, String toRunId)
		{
			Log.LogInfo ("Transfering Docket " + docket.DocketNumber + " to Run Id" + toRunId);
			// A transfer marks the docket "Rejected" locally, the same status used by
			// RejectDocket, before queueing the transfer to the other run.
			docket.Status = DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED);
			SaveDocket (docket);

			new TaskQueueTransferDocket (docket.DocketUID, toRunId, DateTime.Now).Enqueue ();
		}

		public static void TransferDockets(List<Docket> dockets, String toRunId)
		{
			// One docket uses the single-transfer task; any other count, including zero, builds an
			// id array and queues one batch transfer.
			if (dockets.Count == 1) {
				TransferDocket (dockets [0], toRunId);
			} 
			else
			{
				var dids = new String[dockets.Count];
				for (int i = 0; i < dids.Length; i++) 
				{
					var d = dockets [i];

					dids [i] = d.DocketUID;

					d.Status = DocketStateManagement.GetDocketStatus (DocketStateManagement.DOCKET_STATUS.REJECTED);
					SaveDocket (d);
				}

				Log.LogInfo ("Transfering Dockets " + String.Join (",", dids) + " to Run Id" + toRunId);
				new TaskQueueTransferDockets (dids, toRunId, DateTime.Now).Enqueue();
			}
		}

		/// <summary>
		/// The run sheet GUID is looked up once and passed to every image upload task for this
		/// docket.
		/// </summary>
		public static void SendImagesToServer(Docket docket)
		{
			Log.LogInfo ("SendImagesToServer for docket " + docket.DocketNumber);
			var runSheetGuid = DocketRepository.GetRunSheetGuid (docket.DocketId);
            
            //Loop through POD's
			if (docket.Pods != null) 
			{
				// Only PODs not yet marked SavedOnServer are handled, so calling this again skips
				// PODs that were already processed.
				foreach (POD pod in docket.Pods.FindAll(
					p => !p.SavedOnServer
						))
				{
					Log.LogInfo ("SendImagesToServer for docket " + docket.DocketNumber + ". Attempting to set Pod SavedOnServer to true - POD ID: " + pod.PodId);
					//Mark as SentToServer (note this is the POD object record not the Image record)
					pod.SavedOnServer = true;
					PODRepository.Save (pod);
					Log.LogInfo ("SendImagesToServer for docket " + docket.DocketNumber + ". Set Pod SavedOnServer to true - POD ID: " + pod.PodId);

					// Only send image once. IE No Attempts
                    if (!ImageRepository.ImageSent(pod.ImageId))
                    {
                        var task = new TaskQueueSendImage(pod.ImageId, DateTime.Now, runSheetGuid);
                        task.Enqueue();
                        // The image is marked sent as soon as the upload task is enqueued, not
                        // when the upload finishes.
                        ImageRepository.SetSentToServer(pod.ImageId, true);
                    }
				}
			}
            //Loop through POP's
			if (docket.Pops != null) 
			{
				foreach (POP pop in docket.Pops.FindAll(
						p => !p.SavedOnServer
					))
				{
					Log.LogInfo ("SendImagesToServer for docket " + docket.DocketNumber + ". Attempting to set Pop SavedOnServer to true - POP ID: " + pop.PopId);
					//Mark as SentToServer (note this is the POP object record not the Image record)
					pop.SavedOnServer = true;
					POPRepository.Save (pop);
					Log.LogInfo ("SendImagesToServer for docket " + docket.DocketNumber + ". Set Pop SavedOnServer to true - POP ID: " + pop.PopId);

					// Only send image once. IE No Attempts
                    if (!ImageRepository.ImageSent(pop.ImageId))
                    {
                        var task = new TaskQueueSendImage(pop.ImageId, DateTime.Now, runSheetGuid);
                        task.Enqueue();
                        ImageRepository.SetSentToServer(pop.ImageId, true);
                    }
				}
			}
		}

		/// <summary>
		/// Unlike the public overload, this one sets a chosen ImageId before saving;
		/// AddPOPImageToDockets uses it to reuse an existing POP image id.
		/// </summary>
		private static Base64Image SaveImage (int imageId, string base64Image)
		{
			var image = new Base64Image () {
				Image = base64Image,
				ImageId = imageId
			};

			ImageRepository.Save (image);

			return image;
		}

		public static Base64Image SaveImage(string base64Image)
		{
			var image = new Base64Image()
			{
				Image = base64Image,
			};
			ImageRepository.Save(image);
			return image;
		}

		public static POD AddPODImageToDocket(Docket deliveryDocket, Base64Image base64Image, String receiverName, POD_TYPE type, bool replace)
		{
            return AddPODImageToDocket(deliveryDocket, base64Image, true, receiverName, type, replace);
		}

		/// <summary>
		/// With saveImage false, the image must already have been saved so that its ImageId is set;
		/// each call adds a new POD, and the docket save persists the Pods list.
		/// </summary>
		public static POD AddPODImageToDocket(Docket deliveryDocket, Base64Image image, bool saveImage, String receiverName, POD_TYPE type, bool replace)
		{
			if (saveImage) 
			{
				ImageRepository.Save (image);
			}

			var pod = new POD ();
			pod.ImageId = image.ImageId;
			pod.ReceiverName = receiverName;
			pod.Poduid = Guid.NewGuid ().ToString ().ToUpper ();
			pod.Type = GetPodType (type);
			deliveryDocket.Pods.Add (pod);
			SaveDocket (deliveryDocket);

			return pod;
		}

		/// <summary>
		/// The image is saved once, then every docket gets its own POD pointing at that same
		/// ImageId.
		/// </summary>
		public static void AddPODImageToDockets(List<Docket> deliveryDockets, Base64Image base64Image, String receiverName, POD_TYPE type)
		{
 			ImageRepository.Save (base64Image);
            
			foreach (Docket deliveryDocket in deliveryDockets)
			{
                AddPODImageToDocket(deliveryDocket, base64Image, false, receiverName, type, true);
			}
		}

		public static POP AddPOPImageToDocket(Docket pickupDocket, String base64Image, String receiverName, POD_TYPE type, bool replace)
		{
			var image = new Base64Image () {
				Image = base64Image
			};

			return AddPOPImageToDocket (pickupDocket, image, true, receiverName, type, replace);
		}

		/// <summary>
		/// Only the first existing POP whose Type string matches is reused.
		/// </summary>
		public static POP AddPOPImageToDocket(Docket pickupDocket, Base64Image image, bool saveImage, String receiverName, POD_TYPE type, bool replace)
		{
			
            //Find in existing POPS - return the POP, since it's the same POP type & Pickup.
			var pops = pickupDocket.Pops.Where(pop => pop.Type == GetPodType(type)).ToList();
			// In the replace path only the POP is saved, not the docket, because the docket's Pops
			// list does not change.
			if(replace && pops != null && pops.Count > 0)
			{
				if(saveImage)
				{
					ImageRepository.Save (image);
				}

				//this should never be false...
				if(pops[0].ImageId > 0 && pops[0].ImageId != image.ImageId)
				{
					//Delete the old image 
					ImageRepository.Delete(pops[0].ImageId);
				}

				pops [0].ImageId = image.ImageId;
				pops [0].ReceiverName = receiverName;
				SavePOP (pops[0]);
				return pops [0];
			} 
			else
			{
				if(saveImage)
				{
					ImageRepository.Save (image);
				}

				var pop = new POP ();
				pop.ImageId = image.ImageId;
				pop.ReceiverName = receiverName;
				pop.Poduid = Guid.NewGuid ().ToString ().ToUpper ();
				pop.Type = GetPodType (type);
				pickupDocket.Pops.Add (pop);
				SaveDocket (pickupDocket);

				return pop;
			}
		}

		/// <summary>
		/// The image id of the first docket that already has a POP of this type is reused for the
		/// new image, or 0 if none has one. As a result, that docket keeps its image id, while
		/// other dockets with a different existing image have it deleted in AddPOPImageToDocket.
		/// </summary>
		public static void AddPOPImageToDockets(List<Docket> pickupDockets, String base64Image, String receiverName, POD_TYPE type)
		{
			var imageId = 0;
			var docketWithPop = pickupDockets.Find(d => d.Pops != null && d.Pops.Count > 0 && d.Pops.Exists(p => p.Type == GetPodType(type)));
			if (docketWithPop != null) 
			{
				var pops = docketWithPop.Pops.Where (pop => pop.Type == GetPodType (type)).ToList ();

				imageId = (pops != null && pops.Count > 0) ? pops [0].ImageId : 0 ;
			}

			Base64Image imageToAdd = SaveImage (imageId, base64Image);

			foreach (var pd in pickupDockets) 
			{
				AddPOPImageToDocket (pd, imageToAdd, false, receiverName, type, true);
			}
		}

		public static Base64Image GetPODImage(POD pod)
		{
			return ImageRepository.Get (pod.ImageId);
		}

		public static Base64Image GetPOPImage(POP pop)
		{
			return ImageRepository.Get (pop.ImageId);
		}

		public static Docket GetDocket(int id)
		{
			return DocketRepository.Find(id);
		}

		public static Docket GetDocketByDocketNumber(string docketNo)
		{
			return DocketRepository.FindByDocketNumber(docketNo);
        }

		public static Docket FindByGUID(string docketGUID)
		{
			return DocketRepository.FindByGUID(docketGUID);
		}

		public static void SaveDocket(Docket docket)
		{
			DocketRepository.Save(docket);
		}

		public static void SaveServerDockets(List<Docket> dockets)
		{
			foreach (var d in dockets) 
			{
				DocketRepository.Save (d);
			}
		}

		public static void DeleteDocket(Docket docket)
		{
			DocketRepository.Delete (docket);
		}

		public static void SavePOD(POD pod)
		{
			PODRepository.Save(pod);
		}

		public static void SavePODS(POD[] pods)
		{
			foreach (var pod in pods) 
			{
				SavePOD (pod);
			}
		}

		public static void SavePOP(POP pop)
		{
			POPRepository.Save(pop);
		}

		public static void SavePOPS(POP[] pops)
		{
			foreach (var pop in pops) 
			{
				SavePOP (pop);
			}
		}

		public static void GetDocketFromServer(String docketUID, Action done, Action fail)
		{
			new TaskQueueGetDocket (docketUID, done, fail).Enqueue ();
		}

		public static void GetDocketsFromServer(String[] docketUIDs, Action done, Action fail)
		{
			new TaskQueueGetDockets (docketUIDs, done, fail).Enqueue ();
		}

		/// <summary>
		/// Same lookup as GetDocketByDocketNumber, but private.
		/// </summary>
		static Docket GetDocketByIdentifier(String docketNumber)
		{
			return DocketRepository.FindByDocketNumber (docketNumber);
		}

		/// <summary>
		/// The payment is removed from the in-memory list and the repository, but the docket itself
		/// is not saved here.
		/// </summary>
		public static void DeletePayment(Docket docket, Payment payment)
		{
			docket.Payments.Remove (payment);
			PaymentRepository.Delete (payment);
		}

		public static void DeleteAllPayments(Docket docket)
		{
			// Walking backwards means each removal does not shift the indices still to be visited.
			for (int i = docket.Payments.Count - 1; i >= 0; i--) 
			{
				PaymentRepository.Delete (docket.Payments [i]);
				docket.Payments.Remove (docket.Payments [i]);
			}
		}

		public static void ClearPaymentData (List<Docket> dockets)
		{
			foreach (var d in dockets) 
			{
				ClearPaymentData (d);
			}
		}

		/// <summary>
		/// Resets the in-store payment fields, deletes every payment, then saves the docket once.
		/// </summary>
		public static void ClearPaymentData (Docket docket)
		{
			docket.PayedInStore = false;
			docket.ReceiptNumber = null;
			docket.Comments = null;
	
			DeleteAllPayments (docket);

			SaveDocket (docket);
		}

		/// <summary>
		/// Payments are split only across two or more dockets; the first docket's payments are
		/// taken as the set to split, and matching payments in the other dockets are found by
		/// TransactionGuid.
		/// </summary>
		public static void FinalisePayments(List<Docket>dockets)
		{
			if (dockets.Count <= 1) return;

			var paymentsToSplit = new List<Payment> (dockets [0].Payments);

			if (paymentsToSplit.Count > 0) 
			{
				// With one payment, each docket's copy of it is cut down to that docket's own
				// amount to collect. For example, paying 100 across dockets collecting 30 and 50
				// leaves 70 and then 20, and the copies become 30 and 50. With 30 and 80 instead,
				// the remainder would go below zero on the second docket, so it throws after the
				// first copy has already been changed in memory.
				if (paymentsToSplit.Count == 1) 
				{
					
					var payment = paymentsToSplit [0];
					var runningRemaining = payment.Amount;

					foreach (var d in dockets) 
					{
						var thisToCollect = d.ToCollectAsFloat ();

						if (runningRemaining - thisToCollect < 0) 
						{
							// WE DONT HAVE ENOUGH
							throw new InvalidOperationException ("Not enough payment collected");
						} 
						else 
						{
							runningRemaining -= thisToCollect;
							d.Payments.Find (p=>p.TransactionGuid == payment.TransactionGuid).Amount = thisToCollect;
						}
					}

					// We found payment for all dockets
					using (Catnap.IUnitOfWork uow = Catnap.UnitOfWork.Start()) 
					{
						foreach (var d in dockets) 
						{
							// Each docket's first payment is saved, which assumes the split
							// payment is at index 0 in every docket.
							PaymentRepository.Save (d.Payments [0], uow);
						} 
					}
					return;
				} 
				else 
				{
					// With several payments, each payment must exactly equal (float equality) the
					// to-collect amount of some docket still unmatched. For example, payments 30
					// and 50 against dockets collecting 50 and 30: the 30 goes to the second
					// docket, which keeps only that payment, and the first docket drops its copy
					// of the 30.
					using (Catnap.IUnitOfWork uow = Catnap.UnitOfWork.Start()) 
					{
						var dLeft = new List<Docket> (dockets);
						var pLeft = new List<Payment> (dockets [0].Payments);

				
						foreach (var payment in paymentsToSplit) 
						{
							var dmatch = dLeft.FirstOrDefault (d => payment.Amount == d.ToCollectAsFloat ()); 
						
							if (dmatch != null) 
							{
								foreach (var p in dmatch.Payments) 
								{
									if (p.TransactionGuid != payment.TransactionGuid) 
									{
										PaymentRepository.Delete (p, uow);
									}
								}
								dmatch.Payments.RemoveAll (p => p.TransactionGuid != payment.TransactionGuid);
								dLeft.Remove (dmatch);
								pLeft.Remove (payment);

								foreach (var d in dLeft) 
								{
									var d1Payment = d.Payments.Find (dp => dp.TransactionGuid == payment.TransactionGuid);

									if (d1Payment != null) 
									{
										PaymentRepository.Delete (d1Payment, uow);
										d.Payments.Remove (d1Payment);
									}
								}
							} 
							else 
							{
								// A payment that matches no remaining docket's total stops the
								// whole split.
								throw new InvalidOperationException ("Not all payments match a docket total");
							}
						}

						// Every docket must receive exactly one payment, so unmatched dockets mean
						// too little was collected.
						if (dLeft.Count > 0) 
						{
							throw new InvalidOperationException ("Not enough payment collected");
						}

						foreach (var d in dockets) 
						{
							DocketRepository.Save (d, uow);
						}

						return;
					
					}
				}
			}
		}
	}
}
