/*
 * Drives the app through its screens with the App helpers to check the rules at a single location
 * on a started run. It covers where departing leads, when an SMS ETA is offered and what it says,
 * and how unloading, payments, proof of delivery and scheduled pickups are checked. It also covers
 * when a location can be returned to. Each test begins with App.Fresh, which gives the fake
 * server, and then App.StartRun. Local state is read through DocketManager and the settings. The
 * server's copy is read through App.OnServer and awaited with ServiceTests.WaitFor, because
 * uploads run in the background. StoreDelivery, HomeDelivery, StorePickup, Text, AddPayment and
 * ItemOf come from LocationJobTests through the static using.
 */
using System;
using System.Linq;
using MessageUI;
using ObveTra.Sdk.iOS;
using UIKit;
using XamDialogs;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using static ZalraVan.Tests.LocationJobTests;
using Sms = ZalraVan.Settings.IOS.Settings.Sms;

namespace ZalraVan.Tests
{
	// The rules and error paths the jobs at a location rest on.
	public class LocationRuleTests
	{
		[Fact]
		public void DepartingLeadsToTheRunToTheNextHomesSmsOrToTheRunsEnd()
		{
			var server = App.Fresh();
			// The stored next-customer name is cleared first, so the name asserted on the SMS
			// screen below is the one the app sets on departing, not one kept from an earlier
			// test.
			Sms.NextCustomerName = null;
			var runs = App.StartRun();

			// After a store with another store next: back to the Run tab.
			App.Deliver("S1");
			App.Depart();
			// Assert.Same checks that the very Run tab controller StartRun returned is back on
			// top, not a new one.
			Assert.Same(runs, App.Showing<RunSheetViewController>());

			// After the last store: the next home's details, its SMS screen on top.
			App.PickUp("S2");
			App.Depart();
			var sms = App.Showing<NextCustomerSmsViewController>();
			Assert.Equal("Alice Brown", Text(sms, "CustomerNameLbl"));
			// Popping the SMS screen uncovers the location details pushed beneath it, which must
			// be for the home C1.
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));
			Assert.Equal("C1", App.Showing<LocationDetailsViewController>().Location.SiteCode);

			// After the home, the last location: the run is complete; Continue leaves the Run tab and its tip.
			App.Deliver("C1", "Alice Brown");
			App.TapAlert("Run Completed?", "Continue");
			App.TapAlert("Tip: Return to Warehouse", "Ok");
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// Once the run is completed, every location on it, stores and home alike, is Departed
			// locally.
			Assert.All(runs.Locations, l => Assert.Equal("Departed", l.Location.Status));
			// The deliveries reach Completed on the server only after the background upload, hence
			// the wait.
			ServiceTests.WaitFor(server, () => new[] { StoreDelivery, HomeDelivery }.All(d => App.OnServer(server, d).Status == "Completed"));
			Assert.Equal("Started", App.OnServer(server, StorePickup).Status); // the lamp is on the van until it is unloaded at the warehouse
		}

		[Fact]
		public void DepartingToAHomeWithNoPhoneRecordedLeadsToTheRun()
		{
			var server = App.Fresh();
			// The phone is removed on the fake server under its Gate lock before the run is
			// downloaded. The home then has no number, and departing S2 skips the SMS screen that
			// the first test sees.
			lock (server.Gate)
				server.Runs[0].Dockets.Single(d => d.DocketUID == HomeDelivery).DeliveryLocation.Phone = null;
			var runs = App.StartRun();
			App.Deliver("S1");
			App.Depart();
			App.PickUp("S2");
			App.Depart();
			Assert.Same(runs, App.Showing<RunSheetViewController>());
		}

		[Fact]
		public void SmsEtaIsOnlyForHomesWithAMobileAndASecondSmsNeedsAnEtaAndSaysItIsAnUpdate()
		{
			App.Fresh();
			Sms.NextCustomerName = null;
			App.StartRun();

			// A store: no SMS ETA.
			var store = App.Details("S1");
			// Outlets are read through App.OnMain because UIKit views belong to the main thread.
			Assert.True(App.OnMain(() => App.Outlet<UIButton>(store, "SmsEtaBtn").Hidden));
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));

			// The first SMS without an ETA, after the question.
			var details = App.Details("C1");
			App.Press(details, "SmsEtaBtn");
			var sms = App.Showing<NextCustomerSmsViewController>();
			// The right bar button sends. With no ETA picked, the Missing ETA alert asks first,
			// and Send SMS goes on without one.
			App.Tap(App.OnMain(() => sms.NavigationItem.RightBarButtonItem));
			App.TapAlert("Missing ETA", "Send SMS");
			var composer = App.Showing<MFMessageComposeViewController>();
			Assert.Equal("Hi, I have just completed the job before yours. I will be arriving at your address soon.", composer.Body);
			// Finishing the composer as Sent closes the SMS screen as well, back to the details.
			App.OnMain(() => composer.Finish(MessageComposeResult.Sent));
			Assert.Same(details, App.Showing<LocationDetailsViewController>());

			// The second to the same customer: an ETA is required, and the text is the update; cancelled, nothing is kept.
			App.Press(details, "SmsEtaBtn");
			sms = App.Showing<NextCustomerSmsViewController>();
			// After one sent SMS to this customer, the ETA is marked required.
			Assert.Equal("ETA (required)", Text(sms, "EtaTitleLbl"));
			App.Tap(App.OnMain(() => sms.NavigationItem.RightBarButtonItem));
			// OK rather than Send SMS: the ETA picker dialog opens instead of the composer.
			App.TapAlert("Missing ETA", "OK");
			App.WaitFor(() => XamDialogView.Visible is XamSimplePickerDialog);
			App.OnMain(() =>
			{
				((XamSimplePickerDialog)XamDialogView.Visible).Select("30");
				XamDialogView.Visible.Confirm();
			});
			App.Tap(App.OnMain(() => sms.NavigationItem.RightBarButtonItem));
			composer = App.Showing<MFMessageComposeViewController>();
			Assert.Equal("Hi I now expect to arrive at your address in the next 30 minutes.", composer.Body);
			// Cancelled keeps the SMS screen open and stores no ETA, so Sms.NextCustomerETAMinutes
			// stays null.
			App.OnMain(() => composer.Finish(MessageComposeResult.Cancelled));
			App.TapAlert("SMS Cancelled", "OK");
			Assert.Same(sms, App.Showing<NextCustomerSmsViewController>());
			Assert.Null(Sms.NextCustomerETAMinutes);
		}

		/// <summary>
		/// Returns the title of the newest banner the MessageBar manager has shown. Last throws
		/// InvalidOperationException while none has been shown.
		/// </summary>
		static string LastMessage()
		{
			return App.OnMain(() => MessageBar.MessageBarManager.SharedInstance.Shown.Last().Title);
		}

		[Fact]
		public void AWrongItemIsRefusedAndUnloadingNothingGoesStraightToDepart()
		{
			var server = App.Fresh();
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S1").NavigationItem.RightBarButtonItem));
			var unload = App.Showing<ArriveLocationController>();
			// Before any item is handled, the unload screen has no right bar button.
			Assert.Null(App.OnMain(() => unload.NavigationItem.RightBarButtonItem));

			// This scan belongs to no item being unloaded here, so the app answers with a banner
			// rather than an alert, and LastMessage polls for it.
			DTDevices.SharedDevice.Scan("Z1001031SD100103P000301WH", 0);
			App.WaitFor(() => LastMessage() == "ERROR! Incorrect Item");
			// The only item is marked unable to unload. With nothing unloaded, the app goes
			// straight to the depart screen rather than to proof of delivery.
			App.TapRow(App.Outlet<UITableView>(unload, "ItemsTable"), 0);
			App.TapSheet("Unable to Unload");
			App.Segment(App.Showing<UnableToUnloadItemsViewController>(), "CompleteCancelButtons", 0);
			App.TapAlert("Unload Unsuccessful", "Ok");
			App.Showing<DepartLocationController>();
			App.TapAlert("Location Complete", "No");
			App.Depart();

			var docket = DocketManager.FindByGUID(StoreDelivery);
			// The location is Departed while the docket stays Started, and no proof of delivery
			// was taken.
			Assert.Equal(("Departed", "Started"), (docket.DeliveryLocation.Status, docket.Status));
			Assert.Empty(docket.Pods);
			// The pattern var d binds the server's docket once, so both conditions read the same
			// copy.
			ServiceTests.WaitFor(server, () => App.OnServer(server, StoreDelivery) is var d && d.DeliveryLocation.Status == "Departed" && d.Items.Single().Status == "UnableToUnload");
			Assert.Equal("c0de0000-0000-4000-8000-000000000901", App.OnServer(server, StoreDelivery).Items.Single().UnableReasonGuid);
		}

		[Fact]
		public void AtAHomeThePaymentAndTheProofAreCheckedBeforeTheyAreTaken()
		{
			App.Fresh();
			App.StartRun();
			App.UnloadAll("C1");
			var confirm = App.Showing<ConfirmPaymentViewController>();
			// done taps the confirm screen's right bar button, and each tap below runs the payment
			// checks again.
			Action done = () => App.Tap(App.OnMain(() => confirm.NavigationItem.RightBarButtonItem));

			// Nothing paid; then less than the total (kept), no receipt: refused.
			done();
			App.TapAlert("No Payment Collected", "OK");
			// 40.00 is less than the docket total, so the next done meets Underpayment, while the
			// payment itself is kept.
			AddPayment(0, "40.00");
			App.TapAlert("Add Another Payment", "Cancel");
			App.Showing<ConfirmPaymentViewController>();
			done();
			App.TapAlert("Underpayment", "Cancel");
			Assert.Equal(40f, DocketManager.FindByGUID(HomeDelivery).Payments.Single().Amount);

			// The payment edited and collected again as it is shown: still the one payment of 40.
			App.TapRow(App.Outlet<UITableView>(confirm, "PaymentsTable"), 0);
			App.TapSheet("Edit");
			App.Segment(App.Showing<CollectPaymentViewController>(), "CollectCancelBTNS", 0);
			App.TapAlert("Add Another Payment", "Cancel");
			App.Showing<ConfirmPaymentViewController>();
			Assert.Equal(40f, DocketManager.FindByGUID(HomeDelivery).Payments.Single().Amount);

			// Paid in store instead: the name of who confirmed it and the store; the payment taken is removed.
			App.Segment(confirm, "SegmentedButtons", 1);
			done();
			App.TapAlert("Missing Name", "OK");
			App.OnMain(() =>
			{
				App.Outlet<UITextField>(confirm, "PaidInStoreName").TypeText("Mia Manager");
				// Row 1 of the store picker is the store named in the comment asserted below,
				// Store Frankston.
				App.Outlet<UIPickerView>(confirm, "PaidInStoreLocation").Select(1, 0, true);
			});
			done();
			// Confirming removes the 40 already collected, and proof of delivery is asked for
			// next.
			App.TapAlert("Removing Payments", "OK");

			// The proof: a signature first, then at a home at least one photo.
			App.TapAlert("Proof of Delivery Required", "Ok");
			var pod = App.Showing<ProofOfDeliveryViewController>();
			App.Tap(pod.Done);
			App.TapAlert("A Signature is Required", "Ok");
			// One stroke on the signature pad counts as a signature. The photo check then keeps
			// the proof screen open, so Pods stays empty.
			App.OnMain(() => App.Find<Xamarin.Controls.SignaturePadView>(pod.View).Sign(new CoreGraphics.CGPoint(5, 5), new CoreGraphics.CGPoint(50, 50)));
			App.Tap(pod.Done);
			App.TapAlert("Photo Required", "OK");
			Assert.Same(pod, App.Visible);

			var docket = DocketManager.FindByGUID(HomeDelivery);
			Assert.True(docket.PayedInStore);
			Assert.Equal("Confirmed Paid In Store with Mia Manager at Store Frankston", docket.Comments);
			Assert.Empty(docket.Payments);
			Assert.Empty(docket.Pods);
		}

		[Fact]
		public void ScheduledPickupsMustBeDoneOrUnableAndSignedForBeforeDeparting()
		{
			var server = App.Fresh();
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S2").NavigationItem.RightBarButtonItem));
			var pickups = App.Showing<PickupItemsViewController>();

			// Done while a scheduled pickup is neither loaded nor marked unable is refused with an
			// alert.
			App.Tap(pickups.Done);
			App.TapAlert("Incomplete Scheduled Collections", "Ok");
			App.TapRow(App.Outlet<UITableView>(pickups, "PickedUpItemsTable"), 0);
			App.TapSheet("Unable to Load");
			var unable = App.Showing<UnableToLoadItemViewController>();
			// Reason row 1 is the reason whose GUID the server is checked for below.
			App.OnMain(() => App.Outlet<UIPickerView>(unable, "ReasonSelector").Select(1, 0, true));
			App.Segment(unable, "CompleteCancelButtons", 0);
			App.Showing<PickupItemsViewController>();
			App.Tap(pickups.Done);

			App.Showing<DepartLocationController>();
			// The first tap of the depart button, without a signature, only raises Signature
			// Required.
			App.Tap(App.OnMain(() => App.Visible.NavigationItem.RightBarButtonItem));
			App.TapAlert("Signature Required", "Ok");
			App.Press(App.Showing<DepartLocationController>(), "SignatureBTN");
			App.Sign("Sam Store");
			App.Depart();

			Assert.Equal("UnableToPickup", ItemOf(StorePickup, "Returned lamp").Status);
			// With its item unable to be picked up, the pickup docket ends Rejected on the server
			// and locally.
			ServiceTests.WaitFor(server, () => App.OnServer(server, StorePickup).Status == "Rejected");
			Assert.Equal("c0de0000-0000-4000-8000-000000000702", App.OnServer(server, StorePickup).ReasonUID);
			Assert.Equal("Rejected", DocketManager.FindByGUID(StorePickup).Status);
		}

		// An item the run does not hold, scanned at a store's pickups, is picked up unscheduled, once; an invalid barcode is refused.
		[Fact]
		public void AnUnknownItemScannedAtAStoresPickupsIsAddedOnceAndAnInvalidBarcodeIsRefused()
		{
			App.Fresh();
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S2").NavigationItem.RightBarButtonItem));
			var pickups = App.Showing<PickupItemsViewController>();
			// The count of scheduled pickups before the scan, so the unscheduled item shows as one
			// more.
			var scheduled = App.OnMain(() => pickups.PickupItems.Count);

			DTDevices.SharedDevice.Scan("Z9000051TF900005P009005S1", 0);
			App.WaitFor(() => pickups.PickupItems.Count == scheduled + 1);
			// The new entry's barcode, docket number and site code are all taken from the scanned
			// string.
			Assert.Equal(("Z9000051", "900005", "S1"), App.OnMain(() => (pickups.PickupItems.Last().Item.Barcode, pickups.PickupItems.Last().DocketNumber,
				pickups.PickupItems.Last().DeliveryLocation.SiteCode)));
			DTDevices.SharedDevice.Scan("Z9000051TF900005P009005S1", 0);
			// The same barcode scanned again raises an alert and adds nothing.
			App.TapAlert("This Item Already Scanned", "Ok");
			// This barcode is refused with the Invalid Barcode banner. The count check after it
			// shows that neither the repeat nor this scan added an entry.
			DTDevices.SharedDevice.Scan("Z9000", 0);
			App.WaitFor(() => MessageBar.MessageBarManager.SharedInstance.Shown.Last().Title == "ERROR! Invalid Barcode");
			Assert.Equal(scheduled + 1, App.OnMain(() => pickups.PickupItems.Count));
		}

		[Fact]
		public void ALocationCannotBeReturnedToAfterTheGraceWindow()
		{
			var server = App.Fresh();
			var runs = App.StartRun();
			App.Deliver("S1");
			App.Depart();
			// The test waits until the scheduled depart update has been processed, after
			// AppSettings.DepartUpdateDelay. It treats the emptied list as the end of the window
			// in which a departed location can be continued.
			App.WaitFor(() => ApplicationStateManager.Current.GetScheduledDepartUpdatesList().Count == 0);

			// Row 0 is the store just departed.
			App.TapRow(App.Outlet<UITableView>(runs, "LocationTableView"), 0);
			App.TapSheet("Continue");
			App.TapAlert("Cannot Continue", "Ok");
			Assert.Equal("Departed", DocketManager.FindByGUID(StoreDelivery).DeliveryLocation.Status);
			ServiceTests.WaitFor(server, () => App.OnServer(server, StoreDelivery).DeliveryLocation.Status == "Departed");
		}

		// Marked unable from its details, before arriving: the home waits for the return to the warehouse, and stays open to a return.
		[Fact]
		public void AHomeMarkedUnableCanBeReturnedToAndCannotCompleteIsRefusedOnceSomethingIsDelivered()
		{
			App.Fresh();
			var runs = App.StartRun();
			App.Details("C1");
			App.Menu("Cannot Complete");
			// Segment 0 confirms, with the reason whose GUID is asserted below.
			App.Segment(App.Showing<UnableToUnLoadLocationViewController>(), "ConfirmCancelBTNS", 0);

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			var docket = DocketManager.FindByGUID(HomeDelivery);
			Assert.Equal(("UnableToComplete", "c0de0000-0000-4000-8000-000000000601"), (docket.DeliveryLocation.Status, docket.ReasonUID));
			// Both items of the home's docket turn UnableToDeliver with the location.
			Assert.Equal(new[] { "UnableToDeliver", "UnableToDeliver" }, docket.Items.Select(i => i.Status));

			// Row 2 is the home C1.
			App.TapRow(App.Outlet<UITableView>(runs, "LocationTableView"), 2);
			App.TapSheet("Return");
			var arrived = App.Showing<ArriveLocationWithDocketsViewController>();
			docket = DocketManager.FindByGUID(HomeDelivery);
			Assert.Equal("Arrived", docket.DeliveryLocation.Status);
			// Returning reopens the home: it is Arrived again and its items are back to PickedUp.
			Assert.Equal(new[] { "PickedUp", "PickedUp" }, docket.Items.Select(i => i.Status));

			// The armchair delivered: Cannot Complete is refused.
			App.Tap(App.OnMain(() => arrived.NavigationItem.RightBarButtonItem));
			var unload = App.Showing<ArriveLocationController>();
			App.TapRow(App.Outlet<UITableView>(unload, "ItemsTable"), 0);
			App.TapSheet("Unload");
			// Once an item is unloaded, Cannot Complete is refused with an alert and the unload
			// screen stays on top.
			App.Menu("Cannot Complete");
			App.TapAlert("Cannot Complete", "Ok");
			Assert.Same(unload, App.Showing<ArriveLocationController>());
		}

		// On the pickup item editor: the fields typed, the final destination picked by name on its modal picker, Done.
		static void TypeItem(string docket, string barcode, string description, string destination)
		{
			var editor = App.Showing<PickupItemsEditorViewController>();
			App.OnMain(() =>
			{
				App.Outlet<UITextField>(editor, "DocketNoTF").TypeText(docket);
				App.Outlet<UITextField>(editor, "BarCodeTF").TypeText(barcode);
				App.Outlet<UITextField>(editor, "DescriptionTF").TypeText(description);
			});
			App.Press(editor, "FinalDestinationBTN");
			var modal = App.Showing<ZalraVan.Mono.Views.Components.ModalPicker.ModalPickerViewController>();
			App.OnMain(() =>
			{
				var picker = modal.PickerView;
				// The row is found by matching its title to destination. First throws if no row
				// has that title.
				picker.Select(Enumerable.Range(0, (int)picker.Model.GetRowsInComponent(picker, 0)).First(r => picker.Model.GetTitle(picker, r, 0) == destination), 0, true);
				App.Find<UIButton>(modal.View).SendActionForControlEvents(UIControlEvent.TouchUpInside);
			});
			// The field is read from the editor again, after the modal picker has closed.
			Assert.Equal(destination, App.OnMain(() => App.Outlet<UITextField>(App.Showing<PickupItemsEditorViewController>(), "FinalDestinationTF").Text));
			App.Tap(App.OnMain(() => editor.NavigationItem.RightBarButtonItem));
		}

		[Fact]
		public void AnItemTypedInTheEditorNeedsADocketAndGoesToItsStoreOnTheRunOrElseToTheWarehouse()
		{
			var server = App.Fresh();
			App.StartRun();
			App.Tap(App.OnMain(() => App.Arrive("S2").NavigationItem.RightBarButtonItem));
			var pickups = App.Showing<PickupItemsViewController>();
			// This item is scanned first, so that Done below is not held back by a scheduled
			// collection as in the test before.
			DTDevices.SharedDevice.Scan("Z1001031SD100103P000301WH", 0);

			App.Menu("Add Item");
			// An empty docket number is refused, and the editor is then popped by hand.
			TypeItem("", "Z9000031", "Rug", "Store Richmond");
			App.TapAlert("Docket Number is Required", "Ok");
			App.OnMain(() => AppDelegate.RunSheetNavigationController.PopViewController(true));
			App.Menu("Add Item");
			TypeItem("900003", "Z9000031", "Rug", "Store Richmond");
			App.Showing<PickupItemsViewController>();
			App.Menu("Add Item");
			// Store Frankston is not a stop on this run, so the item is sent to the warehouse
			// instead, and the alert says so.
			TypeItem("900004", "Z9000041", "Vase", "Store Frankston");
			App.TapAlert("Delivery set to the Warehouse", "Ok");
			App.Showing<PickupItemsViewController>();
			App.Tap(pickups.Done);
			App.Showing<DepartLocationController>();

			var toStore = DocketManager.GetDocketByDocketNumber("900003");
			// A destination on the run makes a Store-To-Store docket from this store, S2, to S1.
			Assert.Equal(("Store-To-Store", "S2", "S1", "S1"), (toStore.Type, toStore.PickupLocation.SiteCode, toStore.DeliveryLocation.SiteCode, toStore.FinalDestination));
			var toWarehouse = DocketManager.GetDocketByDocketNumber("900004");
			// The warehouse docket keeps the store it is meant for as FinalDestination.
			Assert.Equal(("Store-Pickup", "WH", "S3"), (toWarehouse.Type, toWarehouse.DeliveryLocation.SiteCode, toWarehouse.FinalDestination));
			// Both new dockets reach the fake server's run in the background.
			ServiceTests.WaitFor(server, () => server.Runs[0].Dockets.Count(d => d.DocketUID == toStore.DocketUID || d.DocketUID == toWarehouse.DocketUID) == 2);
			Assert.Equal("Rug", App.OnServer(server, toStore.DocketUID).Items.Single().Description);
		}
	}
}
