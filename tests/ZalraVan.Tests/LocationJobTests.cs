/*
 * Tests that drive the app through each job at a location. Each test starts a fresh back end with
 * App.Fresh, starts the run, and works its screens through the App helpers. It then checks the
 * local state through DocketManager and ItemOf, and the server's state through App.OnServer, or
 * directly under server.Gate. The docket constants and the internal static helpers are also used
 * by EndOfRunJobTests and EndOfRunRuleTests through using static, so a change to them affects
 * those tests too.
 */
using System;
using System.Linq;
using au.com.pelreza.mobile.runsheetmanagement;
using MessageUI;
using ObveTra.Sdk.iOS;
using UIKit;
using XamDialogs;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.DataAccessLayer;
using ZalraVan.Views;
using Sms = ZalraVan.Settings.IOS.Settings.Sms;

namespace ZalraVan.Tests
{
	// At a location, each job from the program's start through its screens.
	public class LocationJobTests
	{
		/// <summary>
		/// Docket GUIDs of run 1001's store delivery (S1) and home delivery (C1). The same UID
		/// finds a docket both locally (DocketManager.FindByGUID) and on the server (App.OnServer).
		/// </summary>
		internal const string StoreDelivery = "dc000000-0000-4000-8000-000000100102", HomeDelivery = "dc000000-0000-4000-8000-000000100101";
		/// <summary>
		/// The store pickup at S2, which carries the returned lamp; RemoveFromTheRun drops the
		/// whole docket by this UID.
		/// </summary>
		internal const string StorePickup = "dc000000-0000-4000-8000-000000100103";

		// The store delivery of run 1001 with two more items on the server (before the run is downloaded).
		internal static void ThreeItemsForTheStore(ZalraVan.Server.BackEnd server)
		{
			// Every direct read or change of the back end's collections in these tests is taken
			// under Gate, because the server serves the app's calls on its own threads.
			lock (server.Gate)
			{
				// Assumes Runs[0] is run 1001; Single throws if the store delivery is missing or
				// listed twice.
				var items = server.Runs[0].Dockets.Single(d => d.DocketUID == StoreDelivery).Items;
				// Added after the existing Bookcase, so the unload and search lists read Bookcase,
				// Shelf, Cabinet in that order; the tests pick rows by these positions.
				items.Add(new Item { Barcode = "Z1001022TF100102P000202S1", Description = "Shelf", Quantity = 1, Status = "Unactioned" });
				items.Add(new Item { Barcode = "Z1001023TF100102P000203S1", Description = "Cabinet", Quantity = 1, Status = "Unactioned" });
			}
		}

		/// <summary>
		/// Reads the local database, not the server. Single throws when no item or more than one
		/// item in the docket has that description, so descriptions must stay unique within a
		/// docket.
		/// </summary>
		internal static Item ItemOf(string docketUID, string description)
		{
			return DocketManager.FindByGUID(docketUID).Items.Single(i => i.Description == description);
		}

		/// <summary>
		/// UIKit objects are read on the main thread through App.OnMain.
		/// </summary>
		internal static string Text(UIViewController screen, string outlet)
		{
			return App.OnMain(() => App.Outlet<UILabel>(screen, outlet).Text);
		}

		// The user picks the ETA on the dialog the screen's Set ETA opens.
		internal static void SetEta(NextCustomerSmsViewController sms, string minutes)
		{
			App.Press(sms, "SetEtaBtn");
			// The picker dialog opens asynchronously after the button press, so the test waits
			// until it is the visible dialog before selecting.
			App.WaitFor(() => XamDialogView.Visible is XamSimplePickerDialog);
			App.OnMain(() =>
			{
				((XamSimplePickerDialog)XamDialogView.Visible).Select(minutes);
				XamDialogView.Visible.Confirm();
			});
		}

		[Fact]
		public void LocationDetailsShowTheHomeAndSmsEtaSendsTheNextCustomerTextFromTheSettings()
		{
			App.Fresh();
			// Cleared first, so the later check that it reads "Alice Brown" shows the send wrote
			// it.
			Sms.NextCustomerName = null;
			App.StartRun();

			var details = App.Details("C1");
			Assert.Equal(new[] { "12 Elm Grove", "Unit 3", "Caulfield", "3162", "Alice Brown" },
				new[] { "Address1LBL", "Address2LBL", "SuburbLBL", "PostCodeLBL", "ContactNameLBL" }.Select(l => Text(details, l)));
			Assert.Equal("0412000001", App.OnMain(() => App.Outlet<UIButton>(details, "ContactNoBTN").Title(UIControlState.Normal)));
			Assert.False(App.OnMain(() => App.Outlet<UIButton>(details, "SmsEtaBtn").Hidden));

			App.Press(details, "SmsEtaBtn");
			var sms = App.Showing<NextCustomerSmsViewController>();
			Assert.Equal(("Alice Brown", "ETA (optional)"), (Text(sms, "CustomerNameLbl"), Text(sms, "EtaTitleLbl")));
			SetEta(sms, "20");
			Assert.Equal("20 min", Text(sms, "EtaLbl"));
			App.Tap(App.OnMain(() => sms.NavigationItem.RightBarButtonItem));

			var composer = App.Showing<MFMessageComposeViewController>();
			Assert.Equal(new[] { "0412000001" }, composer.Recipients);
			Assert.Equal("Hi, I have just completed the job before yours. I expect to be at your address in the next 20 minutes.", composer.Body);
			// Stands in for the user sending the message; only after this result does the screen
			// return to the details and the Sms settings hold the ETA, name and location id.
			App.OnMain(() => composer.Finish(MessageComposeResult.Sent));

			Assert.Same(details, App.Showing<LocationDetailsViewController>());
			Assert.Equal((20, "Alice Brown", details.Location.LocationId), (Sms.NextCustomerETAMinutes, Sms.NextCustomerName, Sms.NextCustomerID));
			// Sending the ETA text leaves the location unactioned; it records no arrival.
			Assert.Equal("Unactioned", DocketManager.FindByGUID(HomeDelivery).DeliveryLocation.Status);
		}

		[Fact]
		public void ArriveAtAStoreThenUnloadByScanUnableToUnloadAndManualRecord()
		{
			var server = App.Fresh();
			ThreeItemsForTheStore(server);
			App.StartRun();

			var arrived = App.Arrive("S1");
			Assert.Equal("Arrived @Store Richmond", App.OnMain(() => arrived.Title));
			Assert.Equal("Arrived", DocketManager.FindByGUID(StoreDelivery).DeliveryLocation.Status);
			// Waits until the server has both the arrival and all three items (the Bookcase plus
			// the two added by ThreeItemsForTheStore).
			ServiceTests.WaitFor(server, () => App.OnServer(server, StoreDelivery) is var d && d.DeliveryLocation.Status == "Arrived" && d.Items.Count == 3);
			App.Tap(App.OnMain(() => arrived.NavigationItem.RightBarButtonItem));
			var unload = App.Showing<ArriveLocationController>();
			var items = App.Outlet<UITableView>(unload, "ItemsTable");
			// The data source's items are the ones still to unload; a scanned or unable-to-unload
			// item drops out of this list.
			Func<string[]> left = () => App.OnMain(() => ((ItemTableDataSource)items.Source).Items.Select(i => i.Description).ToArray());
			Assert.Equal(new[] { "Bookcase", "Shelf", "Cabinet" }, left());

			// The bookcase scanned.
			DTDevices.SharedDevice.Scan("Z1001021TF100102P000201S1", 0);
			// Scanning the Bookcase leaves 2 of the 3 items, and the message bar confirms it.
			App.WaitFor(() => left().Length == 2);
			Assert.Equal("Last Item scanned", App.OnMain(() => MessageBar.MessageBarManager.SharedInstance.Shown.Last().Title));

			// The shelf cannot be unloaded: its reason and a photo (no PIN away from the warehouse).
			App.TapRow(items, 0);
			App.TapSheet("Unable to Unload");
			var unable = App.Showing<UnableToUnloadItemsViewController>();
			Assert.True(App.OnMain(() => App.Outlet<UITextField>(unable, "PinTF").Hidden));
			// Reason row 1 is the one whose GUID ends in 902, as asserted below.
			App.OnMain(() => App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true));
			// The photo must be prepared before the segments are tapped, because the UTD pod's
			// stored image is compared byte for byte with it.
			var photo = App.Photo();
			App.Segment(unable, "CompleteCancelButtons", 1);
			App.Segment(unable, "CompleteCancelButtons", 0);
			App.Showing<ArriveLocationController>();
			Assert.Equal(new[] { "Cabinet" }, left());
			var shelf = ItemOf(StoreDelivery, "Shelf");
			Assert.Equal(("UnableToUnload", "c0de0000-0000-4000-8000-000000000902"), (shelf.Status, shelf.UnableReasonGuid));
			// Unable to unload adds a single UTD pod to the docket, named after the item.
			var utd = DocketManager.FindByGUID(StoreDelivery).Pods.Single();
			Assert.Equal(("UTD", "Unable to Deliver Item: Shelf"), (utd.Type, utd.ReceiverName));
			// ImageRepository keeps images as base64, hence the decode.
			Assert.Equal(photo, Convert.FromBase64String(ImageRepository.GetImageData(utd.ImageId)));

			// Found again and recorded as unloaded by hand: the driver's password and a reason.
			App.Menu("Find Item");
			var search = App.Showing<SearchViewController>();
			// The search lists all three items again, so row 1 is the Shelf that was marked unable
			// to unload.
			App.TapRow(App.Find<UITableView>(search.View), 1);
			App.TapSheet("Unload");
			App.TapAlert("Manual Record", "Ok");
			var manual = App.Showing<ManualRecordUnloadItemViewController>();
			App.OnMain(() =>
			{
				App.Outlet<UITextField>(manual, "PasswordTF").TypeText("pass1");
				App.Outlet<UIPickerView>(manual, "ReasonSelector").Select(1, 0, true);
			});
			App.Segment(manual, "UnloadCancelBTN", 0);
			App.Showing<SearchViewController>();
			// Pops the search screen to get back to the arrive screen, where scanning goes on.
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));

			// The cabinet, the last item, scanned: unloading is complete.
			App.Showing<ArriveLocationController>();
			// The Cabinet is the only item left, so this scan ends the unloading and raises
			// "Delivery completed".
			DTDevices.SharedDevice.Scan("Z1001023TF100102P000203S1", 0);
			App.Alert("Delivery completed");
			shelf = ItemOf(StoreDelivery, "Shelf");
			// Recording the item by hand turns the Shelf to Delivered, clears its unable reason,
			// and stores the manual screen's reason (row 1, GUID ending 502) as the scan reason.
			Assert.Equal(("Delivered", null, "c0de0000-0000-4000-8000-000000000502"), (shelf.Status, shelf.UnableReasonGuid, shelf.ScanReasonGuid));
			Assert.All(DocketManager.FindByGUID(StoreDelivery).Items, i => Assert.Equal("Delivered", i.Status));
		}

		[Fact]
		public void ProofOfDeliveryAtAStoreSavesNameSignatureAndPhotoAndSendsThem()
		{
			var server = App.Fresh();
			App.StartRun();
			App.UnloadAll("S1");

			var photo = App.ProofOfDelivery("Sam Store");

			App.Showing<DepartLocationController>();
			var pods = DocketManager.FindByGUID(StoreDelivery).Pods;
			// Two pods are made in order, the signature then the photo, both named after the
			// receiver.
			Assert.Equal(new[] { ("Signature", "Sam Store"), ("Photo", "Sam Store") }, pods.Select(p => (p.Type, p.ReceiverName)));
			var signature = ImageRepository.GetImageData(pods[0].ImageId);
			// The first four bytes are the PNG file signature, which shows the signature was saved
			// as a PNG.
			Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Convert.FromBase64String(signature).Take(4));
			Assert.Equal(photo, Convert.FromBase64String(ImageRepository.GetImageData(pods[1].ImageId)));

			App.TapAlert("Location Complete", "No");
			App.Depart();
			// Departing uploads both images and completes the docket; the test waits for all three
			// before comparing.
			ServiceTests.WaitFor(server, () => server.Images.ContainsKey(pods[0].Poduid) && server.Images.ContainsKey(pods[1].Poduid)
				&& App.OnServer(server, StoreDelivery).Status == "Completed");
			lock (server.Gate)
			{
				// The server keeps the signature as the same base64 string that is stored locally,
				// and the photo as the base64 of the captured bytes.
				Assert.Equal(signature, server.Images[pods[0].Poduid]);
				Assert.Equal(Convert.ToBase64String(photo), server.Images[pods[1].Poduid]);
			}
			Assert.Equal(pods.Select(p => p.Poduid), App.OnServer(server, StoreDelivery).Pods.Select(p => p.Poduid));
			// Once uploaded, every pod is flagged as saved on the server.
			Assert.True(DocketManager.FindByGUID(StoreDelivery).Pods.All(p => p.SavedOnServer));
		}

		// On the payment screen: Add Payment, the payment type (row of the picker) and amount given, Collect.
		internal static void AddPayment(int type, string amount)
		{
			App.Press(App.Showing<ConfirmPaymentViewController>(), "AddPaymentButton");
			var collect = App.Showing<CollectPaymentViewController>();
			App.OnMain(() =>
			{
				// The type is a picker row index (row 1 is card, GUID ending 402) and the amount
				// is typed as text.
				App.Outlet<UIPickerView>(collect, "PaymentTypeSelector").Select(type, 0, true);
				App.Outlet<UITextField>(collect, "AmountTF").TypeText(amount);
			});
			App.Segment(collect, "CollectCancelBTNS", 0);
		}

		[Fact]
		public void PaymentAtAHomeByCardIsRecordedOnlyWhenPayPalCompletesIt()
		{
			var server = App.Fresh();
			App.StartRun();
			App.UnloadAll("C1");
			var confirm = App.Showing<ConfirmPaymentViewController>();
			var payments = App.Outlet<UITableView>(confirm, "PaymentsTable");

			// PayPal answers the payment cancelled: nothing is recorded.
			AddPayment(1, "49.95");
			App.TapAlert("Payment Cancelled", "Ok");
			Assert.Same(confirm, App.Showing<ConfirmPaymentViewController>());
			Assert.Empty(DocketManager.FindByGUID(HomeDelivery).Payments);

			// PayPal completes it: the payment is on the docket, then the receipt number.
			Paypal.PayPalPaymentViewController.NextPaymentCompletes = true;
			AddPayment(1, "49.95");
			App.TapAlert("Payment Completed", "Ok");
			App.Showing<ConfirmPaymentViewController>();
			// One row: the cancelled attempt never reached the payments table.
			Assert.Equal(1, App.OnMain(() => payments.Source.RowsInSection(payments, 0)));
			App.OnMain(() => App.Outlet<UITextField>(confirm, "ReceiptNumberTF").TypeText("R-4995"));
			App.Tap(App.OnMain(() => confirm.NavigationItem.RightBarButtonItem));

			App.ProofOfDelivery("Alice Brown");
			// The stores are still to do: back to the Run tab, no "Run Completed?".
			App.Showing<RunSheetViewController>();
			var docket = DocketManager.FindByGUID(HomeDelivery);
			Assert.Equal("R-4995", docket.ReceiptNumber);
			var card = docket.Payments.Single();
			// The amount compares as the float 49.95f, the type it is stored in.
			Assert.Equal((49.95f, "c0de0000-0000-4000-8000-000000000402"), (card.Amount, card.PaymentType));
			ServiceTests.WaitFor(server, () => App.OnServer(server, HomeDelivery) is var d && d.ReceiptNumber == "R-4995" && d.Status == "Completed");
			var paid = App.OnServer(server, HomeDelivery).Payments.Single();
			Assert.Equal((49.95f, "c0de0000-0000-4000-8000-000000000402"), (paid.Amount, paid.PaymentType));
		}

		[Fact]
		public void PickupAtAStoreByScanAndAnUnscheduledItemFromTheEditorGoesToTheServerAsANewDocket()
		{
			var server = App.Fresh();
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S2").NavigationItem.RightBarButtonItem));
			var pickups = App.Showing<PickupItemsViewController>();

			// The returned lamp, the same barcode as EndOfRunJobTests.Lamp; scanning it completes
			// the pickup dockets.
			DTDevices.SharedDevice.Scan("Z1001031SD100103P000301WH", 0);
			App.WaitFor(() => pickups.Location.PickupDocketsCompleted);
			App.Menu("Add Item");
			var editor = App.Showing<PickupItemsEditorViewController>();
			// A barcode that belongs to no docket of the run. The editor fills its fields from the
			// scan, as asserted: barcode Z9000021, docket 900002, description P009002, and the WH
			// destination shown as the depot name.
			DTDevices.SharedDevice.Scan("Z9000021SD900002P009002WH", 0);
			App.WaitFor(() => App.Outlet<UITextField>(editor, "DocketNoTF").Text == "900002");
			Assert.Equal(("Z9000021", "P009002", "ZalraVan Depot"), App.OnMain(() => (App.Outlet<UITextField>(editor, "BarCodeTF").Text,
				App.Outlet<UITextField>(editor, "DescriptionTF").Text, App.Outlet<UITextField>(editor, "ToDestinationTF").Text)));
			App.Tap(App.OnMain(() => editor.NavigationItem.RightBarButtonItem));
			App.Showing<PickupItemsViewController>();
			// The scheduled lamp and the added item.
			Assert.Equal(2, App.OnMain(() => pickups.PickupItems.Count));
			App.Tap(pickups.Done);

			App.Press(App.Showing<DepartLocationController>(), "SignatureBTN");
			App.Sign("Sam Store");
			App.Depart();

			App.Showing<RunSheetViewController>();
			// The added item becomes a new local Store-Pickup docket from S2 to WH, found by its
			// docket number.
			var added = DocketManager.GetDocketByDocketNumber("900002");
			Assert.Equal(("Store-Pickup", "S2", "WH", "PickedUp"), (added.Type, added.PickupLocation.SiteCode, added.DeliveryLocation.SiteCode, added.Items.Single().Status));
			Assert.Equal("PickedUp", ItemOf(StorePickup, "Returned lamp").Status);
			ServiceTests.WaitFor(server, () => server.Runs[0].Dockets.Any(d => d.DocketUID == added.DocketUID));
			lock (server.Gate)
			{
				// The new docket reaches the server through AddDocket, with the same UID.
				Assert.Contains("/mobile-runsheets AddDocket", server.Calls);
				var sent = server.Runs[0].Dockets.Single(d => d.DocketUID == added.DocketUID);
				Assert.Equal(("900002", "S2", "WH", "Z9000021"), (sent.DocketNumber, sent.PickupLocation.SiteCode, sent.DeliveryLocation.SiteCode, sent.Items.Single().Barcode));
			}
			// Proof of pickup (Pops) holds the signature; both the pop and its image must reach
			// the server.
			var pop = DocketManager.FindByGUID(StorePickup).Pops.Single();
			ServiceTests.WaitFor(server, () => App.OnServer(server, StorePickup).Pops.Any(p => p.Poduid == pop.Poduid) && server.Images.ContainsKey(pop.Poduid));
			Assert.Equal("Sam Store", App.OnServer(server, StorePickup).Pops.Single().ReceiverName);
		}

		[Fact]
		public void DepartSendsTheUpdateAfterTheDelayAndAReturnWithinItTakesTheLocationBack()
		{
			var server = App.Fresh();
			var runs = App.StartRun();
			// The server's settings give a grace window of 5 s; the first depart's is a minute, which a busy machine does not outlast.
			Assert.Equal(5, ZalraVan.Settings.IOS.Settings.DepartUpdateDelay);
			// Raised so the first depart is still pending when the location is taken back.
			ZalraVan.Settings.IOS.Settings.DepartUpdateDelay = 60;
			App.Deliver("S1");
			App.Depart();

			// Back within the grace window: the pending update dropped, the location arrived again.
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			Assert.Equal(("Departed", "Completed"), (DocketManager.FindByGUID(StoreDelivery).DeliveryLocation.Status, DocketManager.FindByGUID(StoreDelivery).Status));
			// A pending depart is kept in the scheduled list until its update is sent.
			Assert.Contains("S1", ApplicationStateManager.Current.GetScheduledDepartUpdatesList());
			App.TapRow(App.Outlet<UITableView>(runs, "LocationTableView"), 0);
			// Taking the location back drops its pending update and returns the location and
			// docket to Arrived and Started.
			App.TapSheet("Return");
			var arrived = App.Showing<ArriveLocationWithDocketsViewController>();
			Assert.Equal(("Arrived", "Started"), (DocketManager.FindByGUID(StoreDelivery).DeliveryLocation.Status, DocketManager.FindByGUID(StoreDelivery).Status));
			Assert.DoesNotContain("S1", ApplicationStateManager.Current.GetScheduledDepartUpdatesList());

			// Departed again: the update reaches the server only after DepartUpdateDelay, the server's 5 s.
			App.Tap(App.OnMain(() => arrived.NavigationItem.RightBarButtonItem));
			App.TapAlert("Delivery completed", "Next");
			App.ProofOfDelivery("Sam Store");
			App.TapAlert("Location Complete", "No");
			// Set back before the second depart, so this update is sent after 5 s.
			ZalraVan.Settings.IOS.Settings.DepartUpdateDelay = 5;
			var departed = DateTime.Now;
			App.Depart();
			var pods = DocketManager.FindByGUID(StoreDelivery).Pods.Select(p => p.Poduid).ToList();
			ServiceTests.WaitFor(server, () => App.OnServer(server, StoreDelivery).DeliveryLocation.Status == "Departed" && pods.All(p => App.OnServer(server, StoreDelivery).Pods.Any(s => s.Poduid == p)));
			// The lower bound of 4 s, one second under the 5 s delay, shows the update was held
			// back and not sent at once.
			Assert.InRange((DateTime.Now - departed).TotalSeconds, 4, App.Limit);
			Assert.Equal("Completed", App.OnServer(server, StoreDelivery).Status);
			// Sent, the depart is no longer kept for a restart (the timer drops it just after handing the update to the queue).
			App.WaitFor(() => ApplicationStateManager.Current.GetScheduledDepartUpdatesList().Count == 0);
		}

		internal static UIButton Button(UIView view, string title)
		{
			// Depth-first search from the given view; it returns the first UIButton whose normal
			// title starts with the text, or null. A button that does not match still has its
			// subviews searched.
			return view is UIButton b && b.Title(UIControlState.Normal).StartsWith(title) ? b : view.Subviews.Select(v => Button(v, title)).FirstOrDefault(v => v != null);
		}

		[Fact]
		public void UnableToCompleteAnArrivedHomeWithItsReasonRebookDateAndPhotoIsSentWhenTheDriverDeparts()
		{
			var server = App.Fresh();
			var runs = App.StartRun();
			// Arrives at the home and goes on to its items screen before choosing Cannot Complete.
			App.Tap(App.OnMain(() => App.Arrive("C1").NavigationItem.RightBarButtonItem));
			App.Showing<ArriveLocationController>();

			App.Menu("Cannot Complete");
			var unable = App.Showing<UnableToUnLoadLocationViewController>();
			Assert.Equal("Alice Brown", Text(unable, "LocationNameLBL"));
			Assert.True(App.OnMain(() => App.Outlet<UITextField>(unable, "PinTF").Hidden));
			// Reason row 1 here is the location reason whose GUID ends in 602, as the server later
			// shows.
			App.OnMain(() => App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true));
			var photo = App.Photo();
			App.Segment(unable, "ConfirmCancelBTNS", 1);
			App.OnMain(() => Button(unable.View, "Rebook Date").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			App.OnMain(() =>
			{
				((XamDatePickerDialog)XamDialogView.Visible).Select(DateTime.Today.AddDays(2));
				XamDialogView.Visible.Confirm();
			});
			App.Segment(unable, "ConfirmCancelBTNS", 0);

			// Arrived: on to the depart screen, whose Depart sends the home's dockets.
			App.Depart();
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// Cannot complete makes one UTD pod named after the contact, not after an item.
			var utd = DocketManager.FindByGUID(HomeDelivery).Pods.Single();
			Assert.Equal(("UTD", "Unable to Deliver @Alice Brown"), (utd.Type, utd.ReceiverName));
			ServiceTests.WaitFor(server, () => server.Images.ContainsKey(utd.Poduid) && App.OnServer(server, HomeDelivery).ReasonUID != null);
			lock (server.Gate)
				Assert.Equal(Convert.ToBase64String(photo), server.Images[utd.Poduid]);
			var sent = App.OnServer(server, HomeDelivery);
			Assert.Equal(("Departed", "c0de0000-0000-4000-8000-000000000602", DateTime.Today.AddDays(2)), (sent.DeliveryLocation.Status, sent.ReasonUID, sent.RebookDate));
			// Both home items are sent as unable to deliver, with the single UTD pod as the
			// docket's only pod.
			Assert.Equal(new[] { "UnableToDeliver", "UnableToDeliver" }, sent.Items.Select(i => i.Status));
			Assert.Equal(new[] { utd.Poduid }, sent.Pods.Select(p => p.Poduid));
		}
	}
}
