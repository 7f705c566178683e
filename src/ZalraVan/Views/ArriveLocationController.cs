/*
 * Runs the unload screen for one run-sheet stop. It shows the stop's address, lists the delivery
 * items that are still LOADED or UNKNOWN, and turns barcode scans into item status changes saved
 * through ItemManager. Each change rebuilds the list through SetItems, whose CheckAllUnloaded
 * shows or hides the Next button and starts completeUnloading the first time a location has
 * nothing left to unload. Stops where something was delivered then go to proof of delivery,
 * through payment confirmation when IsHome is true. Stops with nothing delivered go to the depart
 * screen. Depart marks the stop, restarts the workflow and chooses the next screen from the
 * remaining pending stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;
using ZalraVan.Core.MT;
using ZalraVan.Settings.IOS;
using System.Text;
using MessageBar;
using ZalraVan.Services;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using System.Text.RegularExpressions;
using XamDialogs;
using System.Threading.Tasks;

namespace ZalraVan.Views
{
	public partial class ArriveLocationController : BaseScanViewController
	{
		#region Constructors

		/// <summary>
		/// Created once by SetItems and then reused; later calls only swap its Items and total,
		/// then reload the table.
		/// </summary>
		ItemTableDataSource itemTableDataSource;

		public LocationWithDockets LocationWithDockets { get; set;}
		public System.Collections.Generic.List<LocationWithDockets> RunSheetLocations { get; set; }

		/// <summary>
		/// A single list that FindRemaingItems clears and refills on every call. The same instance
		/// is handed to the table source, and the test-barcode path reads its first entry.
		/// </summary>
		List<Item> locationItems;

		UIBarButtonItem next;

		ProofOfDeliveryViewController proofOfDeliveryViewController;

		/// <summary>
		/// The title is set here so it is present before the view appears. RunSheetLocations is
		/// only passed on to the depart, payment and details screens.
		/// </summary>
		public ArriveLocationController(LocationWithDockets locationWithDockets, List<LocationWithDockets> runSheetLocations)
			: base("ArriveLocationController", null)
		{
			LocationWithDockets = locationWithDockets;
			RunSheetLocations = runSheetLocations;

			locationItems = new List<Item>();

			Title = "Unload @" + LocationWithDockets.Location.Name;
		}

		/// <summary>
		/// This constructor leaves LocationWithDockets null. ViewWillAppear reads
		/// LocationWithDockets.Location, so the property must be set before the view is shown.
		/// </summary>
		public ArriveLocationController()
			: base("ArriveLocationController", null)
		{
			locationItems = new List<Item>();
		}
		#endregion

		#region Override Methods
		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
			// Release any cached data, images, etc that aren't in use.
		}

		/// <summary>
		/// Runs on every appearance, so coming back from pushed screens refreshes the address and
		/// the remaining items from current statuses.
		/// </summary>
		public override void ViewWillAppear(bool animated)
		{
			Log.LogDebug("ArriveLocationController::ViewWillAppear - Start");

			base.ViewWillAppear(animated);

			Title = "Unload @" + LocationWithDockets.Location.Name;
			this.SlideMenuController().Title = "Unload @" + LocationWithDockets.Location.Name;

			// Warehouses show only the site code. Other locations join their non-blank address
			// parts with newlines, for example Address1 "1 Main St" and Postcode "3000" give "1
			// Main St\n3000". If Address1 is blank, the text starts with a newline.
			if (LocationWithDockets.Location.IsWarehouse)
			{
				AddressLBL.Text = LocationWithDockets.Location.SiteCode;
			}
			else
			{
				var addressStr = new StringBuilder();
				if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Address1))
				{
					addressStr.Append(LocationWithDockets.Location.Address1);
				}

				if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Address2))
				{
					addressStr.Append("\n" + LocationWithDockets.Location.Address2);
				}

				if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Suburb))
				{
					addressStr.Append("\n" + LocationWithDockets.Location.Suburb);
				}

				if (!string.IsNullOrWhiteSpace(LocationWithDockets.Location.Postcode))
				{
					addressStr.Append("\n" + LocationWithDockets.Location.Postcode);
				}

				AddressLBL.Text = addressStr.ToString();

				// Falls back to the site code when every address part is blank.
				if (string.IsNullOrWhiteSpace(AddressLBL.Text))
				{
					AddressLBL.Text = LocationWithDockets.Location.SiteCode;
				}
			}

			// SetItems can lead straight into completeUnloading, through CheckAllUnloaded, when no
			// item is left to unload.
			SetItems();

            // When IsHome is true, scanning is switched off for this controller. No code here
            // switches it back on.
            if (LocationWithDockets.Location.IsHome())
            {
                ScanningEnabled = false;
            }

            Log.LogDebug("ArriveLocationController::ViewWillAppear - End");
		}

        /// <summary>
        /// Location id for which completeUnloading was last started automatically. It stops every
        /// table reload from prompting again for the same location. It starts at 0.
        /// </summary>
        int locationIdLastPromptedPod;

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// On iOS 7 and later, content is laid out below the bars rather than under them.
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
			{
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}

			NavigationItem.HidesBackButton = true;

			// Kept in the next field because CheckAllUnloaded removes the button entirely and has
			// to put the same instance back. Tapping it re-checks the statuses and runs
			// completeUnloading again, so the flow can be repeated after the automatic prompt.
			next = new UIBarButtonItem("Next", UIBarButtonItemStyle.Done, (sender, e) =>
			{
                if (AllUnloaded())
                {
                    completeUnloading();
                    return;
                }
                else
                {
                    var notAllUnloadedView = new UIAlertView()
                    {
                        Title = "Unloading not complete",
                        Message = "You must complete unloading before continuing"
                    };
                    notAllUnloadedView.AddButton("Ok");
                    notAllUnloadedView.Show();
                }
			});

			// Placed at load time; CheckAllUnloaded later removes or restores it as statuses
			// change.
			NavigationItem.SetRightBarButtonItem(next, false);
		}

		
		/// <summary>
		/// On a missing signature or too few photos this returns early with the proof-of-delivery
		/// screen still open, so the user can fix it and tap Done again. Nothing is attached until
		/// both checks pass.
		/// </summary>
		private void proofOfDeliveryDoneClicked(object sender, EventArgs e)
		{
			var signatureImage = proofOfDeliveryViewController.Signature;
			if (signatureImage == null)
			{
                var ShowSignatureRequired = new UIAlertView()
				{
					Title = "A Signature is Required",
					Message = "You cannot depart without signing for all the items unloaded."
				};
				ShowSignatureRequired.AddButton("Ok");
				ShowSignatureRequired.CancelButtonIndex = 0;
				ShowSignatureRequired.Show();
				return;
			}

            // Check if there's the required number of photos
            #region PhotoCheck
            var requiredPhotos = LocationWithDockets.Location.IsHome() ? Settings.IOS.Settings.MinimumCustomerPODPhotos : Settings.IOS.Settings.MinimumStorePODPhotos;
            if (requiredPhotos > 0)
            {
                var photos = proofOfDeliveryViewController.Photos?.Count ?? 0;
                if (requiredPhotos > photos)
                {
                    var needed = requiredPhotos - photos;
                    Utils.ShowAlert(String.Format("{0} Required", needed == 1 ? "Photo" : "Photos"), String.Format("A minimum of {0} {1} is required.", requiredPhotos, requiredPhotos  == 1 ? "photo" : "photos"), "OK");
                    return;
                }
            }

            #endregion

			// Only dockets with at least one UNLOADED item get the POD images. Dockets with
			// nothing unloaded at this stop get none.
			List<Docket> dockets =
				LocationWithDockets.DeliveryDockets.FindAll(d => d.Items.Exists(i => i.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED)));

			// The signature is PNG-encoded and its native bytes are copied into a managed array.
			// That array becomes Base64 text and is attached as a customer-signature POD. A
			// failure is only logged, and the flow continues without it.
			using (var data = signatureImage.AsPNG())
            {
                try
                {
					byte[] byteArray = new byte[data.Length];
					System.Runtime.InteropServices.Marshal.Copy(data.Bytes, byteArray, 0, Convert.ToInt32(data.Length));
					var base64String = Convert.ToBase64String(byteArray, 0, byteArray.Length);

					Base64Image bImage = new Base64Image()
					{
						Image = base64String
					};

					DocketManager.AddPODImageToDockets(dockets, bImage, proofOfDeliveryViewController.ReceiverName, DocketManager.POD_TYPE.CUSTOMERSIGNATURE);
				}
				catch (Exception ex)
				{
					Log.LogErrorStr("Failed to update Signature POD", ex);
				}
			}

            // Each photo is attached in its own try, so one failure is logged and the remaining
            // photos are still attached.
            if(proofOfDeliveryViewController.Photos != null)
            {
                foreach(Base64Image photo in proofOfDeliveryViewController.Photos)
                {
                    try
                    {
                        DocketManager.AddPODImageToDockets(dockets, photo, proofOfDeliveryViewController.ReceiverName, DocketManager.POD_TYPE.CUSTOMERPHOTO);
                    }
                    catch(Exception ex)
                    {
                        Log.LogErrorStr("Failed to update Photo POD", ex);
                    }
                }
            }

			// A location with IsHome true and no outstanding pickup items departs directly. Every
			// other case goes to the depart screen.
			if (LocationWithDockets.Location.IsHome())
			{
				if (ItemsToPickup)
				{
					DisplayDepartLocationViewController();
				}
				else
				{
					Depart();
				}
			}
			else
			{
				DisplayDepartLocationViewController();
			}

			// Unhooking and disposing leaves no handler on a dead controller.
			// DisplayProofOfDelivery creates a fresh instance each time.
			proofOfDeliveryViewController.Done.Clicked -= proofOfDeliveryDoneClicked;
			proofOfDeliveryViewController.Dispose();
			proofOfDeliveryViewController = null;
		}

		/// <summary>
		/// True when any pickup item's status is still null or UNKNOWN.
		/// </summary>
		bool ItemsToPickup
		{
			get
			{
				return LocationWithDockets.PickupItems.Exists(item => item.Status == null || item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNKNOWN));
			}
		}


		/// <summary>
		/// Normalises the scan in order: strip a leading "00", trim, then drop the barcode prefix
		/// together with its parameter block. It then takes the serial substring. An item matches
		/// when its barcode equals the whole normalised string or the serial, ignoring case.
		/// </summary>
		protected override async Task ProcessBarcodeScanned(string barcode)
		{
			var barcodeStr = barcode;

			// For example "00ABC" becomes "ABC". The strip happens before Trim, so leading
			// whitespace stops it.
			if (barcodeStr.StartsWith("00"))
			{
				barcodeStr = barcodeStr.Remove(0, 2);
			}

			barcodeStr = barcodeStr.Trim();

            if (barcodeStr.StartsWith(ZalraVan.Core.MT.Scanner.ZalravanBarcode.BARCODE_PREFIX))
			{
                barcodeStr = ZalraVan.Core.MT.Scanner.ExtensionMethods.SafeSubstring(barcodeStr, ZalraVan.Core.MT.Scanner.ZalravanBarcode.BARCODE_PREFIX.Length + ZalraVan.Core.MT.Scanner.ZalravanBarcode.BARCODE_PARAM_LENGTH);
			}

			var serial = ZalraVan.Core.MT.Scanner.ExtensionMethods.SafeSubstring(barcodeStr, ZalraVan.Core.MT.Scanner.ZalravanBarcode.SERIAL_START, ZalraVan.Core.MT.Scanner.ZalravanBarcode.SERIAL_LENGTH);

			// A null or empty serial ends processing with no message or sound.
			if (!string.IsNullOrEmpty(serial))
			{
				Item item = null;

				// The test barcode value skips the lookup and takes the first remaining item.
				if (TestBarcodeValue == barcodeStr)
				{
					item = locationItems.First();
				}
				else
				{
					// Only delivery items are searched, so a pickup item's barcode ends in the
					// "Incorrect Item" error.
					item = LocationWithDockets.DeliveryItems?.Find(i => i.Barcode.ToUpper() == barcodeStr.ToUpper() || i.Barcode.ToUpper() == serial.ToUpper());
				}

				if (item != null)
				{
					// LOADED becomes UNLOADED and is saved. A half-second banner confirms it, and
					// SetItems drops the item from the list and may complete the stop.
					if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED))
					{
						item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED);
						ItemManager.Save(item);

						MessageBarManager.SharedInstance.HideAll();
						MessageBarManager.SharedInstance.ShowMessage("Last Item scanned", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds(0.5));

						SetItems();
					}
					else if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNKNOWN))
					{
						// An UNKNOWN item needs confirmation. Index 0 ("Unload") unloads it like a
						// LOADED scan. Index 1 ("Cancel") only reloads the table.
						var response = await Utils.ShowAlert("Item Status Error",
							  "The scanned item appears not to have been scanned on to this load. Press Unload to continue or cancel to allow you to Manually unload this item.", 
                              "Unload", "Cancel");
						
                        if(response == 0)
						{
							item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED);
							ItemManager.Save(item);

							SetItems();

						}
						else if (response == 1)
						{
							ItemsTable.ReloadData();
						}
					}
					else
					{
						// The test barcode never reaches these re-status prompts.
						if (TestBarcodeValue != barcodeStr && item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED))
						{
							// For an already UNLOADED item, confirming only pushes the
							// unable-to-unload screen; any status change happens there.
							var response = await Utils.ShowAlert("Item Already Delivered",
																"Description: " + item.Description +
																"\nBarcode: " + item.Barcode +
																"\n\n" +
																"Would you like to change it's status to \"Unable to Unload\"?",
																"Change to Unable to Unloaded", "Cancel");
							
                            if(response == 0)
							{
								AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetUnableToUnloadItemsViewController(item), true);
							}
						}
						else if (TestBarcodeValue != barcodeStr && item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNABLETOUNLOAD))
						{
							var response = await Utils.ShowAlert("Item set as Unable to Unload",
																"Description: " + item.Description +
																"\nBarcode: " + item.Barcode +
																"\n\n" +
								   "Would you like to change it's status to \"Unloaded\"?",
                                   "Change to Unloaded", "Cancel");
							
                            if(response == 0)
							{
								// The unable reason is cleared so an UNLOADED item carries no
								// leftover reason. SetItems is not called because neither status
								// is in the remaining list.
								item.UnableReasonGuid = null;
								item.Status = ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNLOADED);

                                ItemManager.Save(item);

								MessageBarManager.SharedInstance.ShowMessage("Item changed to Unloaded", item.Description + " " + item.Barcode, MessageType.Success, TimeSpan.FromSeconds(3));
							}
						}
					}
				}
				else
				{
					// For an unknown barcode, earlier banners are cleared, an error tone plays,
					// and an error banner is shown with no duration given.
					MessageBarManager.SharedInstance.HideAll();

					PlayLineaSound(LineaDevice, 100, ErrorTone);

					MessageBarManager.SharedInstance.ShowMessage("ERROR! Incorrect Item", "The scanned item is not required to fulfil this docket number", MessageType.Error);
				}
			}
		}


        /// <summary>
        /// Any LOADED or UNKNOWN delivery item means unloading is not done. UNLOADED,
        /// UNABLETOUNLOAD and other statuses count as finished, and an empty item list returns
        /// true.
        /// </summary>
        bool AllUnloaded()
        {
            bool allUnloaded = true;

            foreach (Item item in LocationWithDockets.DeliveryItems)
            {
                if (item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED) ||
                    item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNKNOWN))
                {
                    allUnloaded = false;
                    break;
                }
            }

            return allUnloaded;
        }

		void SetItems()
		{
			// Before the view loads, the outlet is null and nothing is built. ViewWillAppear calls
			// this again later.
			if (ItemsTable == null)
			{
				return;
			}

			ItemsTable.RowHeight = 70;

            List<Item> itmesToAdd = FindRemaingItems(LocationWithDockets.DeliveryItems);

			if (itemTableDataSource == null)
			{
				// The table type depends on IsHome, and the total shown is the location's
				// NumberOfItemsToDeliver.
				var tableType = LocationWithDockets.Location.IsHome() ? ItemTableDataSource.TABLE_TYPE.SHOW_LOAD_AND_UNLOAD : ItemTableDataSource.TABLE_TYPE.SHOW_LOAD;
                itemTableDataSource = new ItemTableDataSource(itmesToAdd, tableType, LocationWithDockets.NumberOfItemsToDeliver);

                ItemsTable.Source = itemTableDataSource;

				// Subscribed only once, because the source is built only once. Every later reload
				// of the table re-runs the unload check.
				itemTableDataSource.TableReloaded += (sender, e) =>
				{
					CheckAllUnloaded();
				};
			}
			else
			{
                itemTableDataSource.Items = itmesToAdd;
				itemTableDataSource.TotalNoOfItems = LocationWithDockets.NumberOfItemsToDeliver;
				ItemsTable.ReloadData();
			}

			CheckAllUnloaded();
		}

		/// <summary>
		/// Shows Next only when everything is unloaded. It starts completeUnloading automatically
		/// once per location id. For example, with id 42 and a last prompt of 0, it prompts and
		/// stores 42; later reloads keep Next but skip the prompt.
		/// </summary>
		void CheckAllUnloaded()
		{
			if (AllUnloaded())
			{
                if (locationIdLastPromptedPod != LocationWithDockets.Location.LocationId)
                {
                    locationIdLastPromptedPod = LocationWithDockets.Location.LocationId;
                    completeUnloading();
                }

                // Re-adds the button because the else branch removes it from the navigation item,
                // not just disables it.
                NavigationItem.SetRightBarButtonItem(next, true);
				NavigationItem.RightBarButtonItem.Enabled = true;
			}
			else
			{
				if (NavigationItem.RightBarButtonItem != null)
				{
					NavigationItem.RightBarButtonItem.Enabled = false;
				}
				NavigationItem.SetRightBarButtonItem(null, true);
			}
		}

		/// <summary>
		/// ItemsDelivered is set even when nothing was delivered. HasDeliveredSomething then
		/// chooses between the proof-of-delivery path and the depart path.
		/// </summary>
		void completeUnloading()
		{
			LocationWithDockets.ItemsDelivered = true;

            if (LocationWithDockets.HasDeliveredSomething)
            {
                UIAlertView allDoneView = new UIAlertView("Delivery completed", "Please select next to continue.", null, "Next");
                allDoneView.Clicked += (sender, e) =>
                {
                    if(LocationWithDockets.Location.IsHome())
                    {
                        // A docket counts as paid when it is marked PayedInStore or has a
                        // non-empty receipt number.
                        var paidDockets = LocationWithDockets.DeliveryDockets.FindAll(d => d.PayedInStore || !string.IsNullOrEmpty(d.ReceiptNumber));

                        if(paidDockets.Count > 0)
                        {
							var clearPaymentsView = new UIAlertView()
							{
								Title = "Restart Payments",
								Message =  "You had previously confirmed payments for dockets. Do you need to redo any payments?",
							};

							clearPaymentsView.AddButton("Restart Payments");
							clearPaymentsView.AddButton("Continue");
							clearPaymentsView.AddButton("Go Back");

                            clearPaymentsView.Clicked += (sender2, e2) =>
                            {
                                // Indexes follow the AddButton order. 0 clears the paid dockets'
                                // payment data and redoes confirmation. 1 confirms with the data
                                // kept. 2 ("Go Back") leaves the user on this screen.
                                switch (e2.ButtonIndex)
                                {
                                    case 0:
										DocketManager.ClearPaymentData(paidDockets);
										DisplayConfirmPaymentViewController();
                                        break;
                                    case 1:
										DisplayConfirmPaymentViewController();
										break;
                                    default:
                                        break;
                                }
                            };
                            clearPaymentsView.Show();
                            return;
                        }

                        DisplayConfirmPaymentViewController();
                    }
                    else
                    {
                        DisplayProofOfDelivery();
                    }
                };

                allDoneView.Show();
            }
            else 
			{
				var UnableToCompleteView = new UIAlertView()
				{
					Title = "Unload Unsuccessful",
					Message = "You have not unloaded any items."
				};
				UnableToCompleteView.AddButton("Ok");
				UnableToCompleteView.Clicked += (sender, e) =>
				{
                    if(LocationWithDockets.Location.IsHome())
                    {
                        var paidDockets = LocationWithDockets.DeliveryDockets.FindAll(d => d.PayedInStore || !string.IsNullOrEmpty(d.ReceiptNumber));

                        // Here the flow goes to departure instead of payment, but paid dockets
                        // still get a chance to clear their payments first.
                        if(paidDockets.Count > 0)
                        {
                            var clearPaymentsView = new UIAlertView()
                            {
                                Title = "Clear Payments",
                                Message =  "You had previously confirmed payments for this customer. Do you wish to clear these payments?",
                            };

                            clearPaymentsView.AddButton("Clear");
                            clearPaymentsView.AddButton("Go Back");
                            clearPaymentsView.AddButton("Depart");

                            clearPaymentsView.Clicked += (sender2, e2) =>
                            {
                                // 0 clears payment data and departs. 1 ("Go Back") does nothing. 2
                                // departs with the payments kept.
                                switch (e2.ButtonIndex)
                                {
                                    case 0:
                                        DocketManager.ClearPaymentData(paidDockets);
                                        DisplayDepartLocationViewController();
                                        break;
                                    case 2:
                                        DisplayDepartLocationViewController();
                                        break;
                                    default:
                                        break;
                                }
                            };
                            clearPaymentsView.Show();
                            return;
                        }

                        DisplayDepartLocationViewController();
                    }
                    else
                    {
                        DisplayDepartLocationViewController();
                    }
				};
				UnableToCompleteView.Show();
			}
		}

		

		/// <summary>
		/// A new proof-of-delivery controller is made on each call, with its Done handler hooked
		/// first. It is pushed only when the alert is dismissed.
		/// </summary>
		void DisplayProofOfDelivery()
		{
			proofOfDeliveryViewController = new ProofOfDeliveryViewController(LocationWithDockets);
			proofOfDeliveryViewController.Done.Clicked += proofOfDeliveryDoneClicked;
			proofOfDeliveryViewController.Location = LocationWithDockets;

			var proofOfDeliveryRequiredAlert = new UIAlertView()
			{
				Title = "Proof of Delivery Required",
				Message = "A signature and/or a photo are required as proof of delivery for this location"
			};
			proofOfDeliveryRequiredAlert.AddButton("Ok");
			proofOfDeliveryRequiredAlert.Clicked += (sender, e) =>
			{
				AppDelegate.RunSheetNavigationController.PushViewController(proofOfDeliveryViewController, true);
			};
			proofOfDeliveryRequiredAlert.Show();
		}

		

		void DisplayDepartLocationViewController()
		{
            // The workflow is advanced with QUIT before the depart screen is pushed.
            AppDelegate.WorkFlow.MoveNext(Command.QUIT);
            var departLocationController = ViewsFactory.GetDepartLocationController(LocationWithDockets, RunSheetLocations, true);

			AppDelegate.RunSheetNavigationController.PushViewController(departLocationController, true);
		}

		void DisplayConfirmPaymentViewController()
		{
			var confirmPaymentViewController = ViewsFactory.GetConfirmPaymentViewController(LocationWithDockets, RunSheetLocations);
			// When payments are confirmed, the payment screen is popped and the proof-of-delivery
			// prompt follows.
			confirmPaymentViewController.Done = new Action(() =>
			{
				AppDelegate.RunSheetNavigationController.PopViewController(true);

                DisplayProofOfDelivery();
			});
			AppDelegate.RunSheetNavigationController.PushViewController(confirmPaymentViewController, true);
		}

		/// <summary>
		/// Returns the shared locationItems instance, not a copy. A list returned earlier changes
		/// whenever this runs again.
		/// </summary>
		List<Item> FindRemaingItems(List<Item> items)
		{
			locationItems.Clear();
			locationItems.AddRange(
				items
				.Where((Item item) =>
					   item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.LOADED) ||
					   item.Status == ItemStateManagement.GetItemStatus(ItemStateManagement.ITEM_STATUS.UNKNOWN))
				.ToList());

			return locationItems;
		}

		/// <summary>
		/// Marks the location departed and restarts the workflow. It then counts other locations
		/// that are PENDING or UNKNOWN, sets that count as the tab badge, and uses it to choose the
		/// next screen.
		/// </summary>
		void Depart()
		{
            RunStatusManager.DepartLocation(LocationWithDockets);

            AppDelegate.WorkFlow.MoveNext(Command.RE_START);

            try
			{
				var runSheetLocations = AppDelegate.runSheetViewController.Locations;

				// Locations are compared by site code, so any stop sharing the current site code
				// is left out as well.
				List<LocationWithDockets> nextActiveLocations =
					runSheetLocations
									 .Where((LocationWithDockets l) => l.Location.SiteCode != LocationWithDockets.Location.SiteCode && (l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.PENDING) || 
                                            l.Location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNKNOWN)))
									 .ToList();

				if (nextActiveLocations != null)
				{
					AppDelegate.RunSheetNavigationController.TabBarItem.BadgeValue = nextActiveLocations.Count.ToString();
				}

				if (nextActiveLocations == null || nextActiveLocations.Count == 0)
				{
					// With no stops left, index 0 goes to the end-of-day screen from the root. Any
					// other choice returns to the root and may show the warehouse tip.
					UIAlertView noMoreLocationsAlert = new UIAlertView()
					{
						Title = "Run Completed?",
						Message = "There are no more locations to process for this Run. Either select confirm end of day or Continue to return to the warehouse next."
					};
					noMoreLocationsAlert.AddButton("Confirm End of Day");
					noMoreLocationsAlert.AddButton("Continue");

					noMoreLocationsAlert.Clicked += (sender, e) =>
					{
						if (e.ButtonIndex == 0)
						{
							AppDelegate.RunSheetNavigationController.PopToRootViewController(false);
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetEndOfDayViewController(), true);
							return;
						}

						AppDelegate.RunSheetNavigationController.PopToRootViewController(true);

						// The tip keeps appearing until "Got It" (index 0) sets
						// DisableReturnToWarehouseTip; "Ok" leaves it on.
						if (!SettingsManager.DisableReturnToWarehouseTip)
						{
							UIAlertView returnAlert = new UIAlertView()
							{
								Title = "Tip: Return to Warehouse",
								Message =  "Use the menu to confirm you have returned to the warehouse and ready to start unloading.\r\n\r\nTap 'Got It' to not show this message again."
							};
							returnAlert.AddButton("Got It");
							returnAlert.AddButton("Ok");
							returnAlert.Clicked += (sender2, e2) =>
							{
								if (e2.ButtonIndex == 0)
								{
									SettingsManager.DisableReturnToWarehouseTip = true;
								}
							};
							returnAlert.Show();
						}

					};
					noMoreLocationsAlert.Show();
				}
				else if(nextActiveLocations[0].Location.IsHome() && Regex.IsMatch(nextActiveLocations[0].Location.Phone ?? string.Empty, Settings.IOS.Settings.MobileNumberRegex))
				{
					// When the next stop has IsHome true and its phone matches the mobile-number
					// setting, the stack is rebuilt as root, then that stop's details, then the
					// SMS screen. Going back from SMS lands on the details.
					AppDelegate.RunSheetNavigationController.PopToRootViewController(false);

					AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetLocationDetailsController(nextActiveLocations[0], runSheetLocations), false);

					NextCustomerSmsViewController nextCustomerSmsViewController = new NextCustomerSmsViewController(nextActiveLocations[0]);

					AppDelegate.RunSheetNavigationController.PushViewController(nextCustomerSmsViewController, true);
				}
				else
				{
					AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
				}
			}
			catch (Exception ex)
			{
				Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to Depart Location", ex);
			}
		}
		#endregion
	}
}
