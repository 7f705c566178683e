/*
 * UI tests that drive the app through the App helpers against the fake back end returned by
 * App.Fresh, and check both the local managers and the server's recorded state. Each test starts
 * with a fresh server, logs on and downloads the run, then taps through screens, alerts and push
 * notifications. Details, PickRun and MoveOnServer are shared steps, and Decode reads the item
 * barcode image back into text. Server collections are only read or changed while holding
 * server.Gate. Sites and Run1001 come from RunSheetJobTests through the static using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using au.com.pelreza.mobile.runsheetmanagement;
using UIKit;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Mono.Views.Components.ModalPicker;
using ZalraVan.Views;
using static ZalraVan.Tests.RunSheetJobTests;

namespace ZalraVan.Tests
{
	// Dockets (transfer, unallocate, pushed in and out, details) and drop zones, each job from the program's start.
	public class DocketJobTests
	{
		/// <summary>
		/// The tests treat 100101 and 100102 as dockets of run 1001, and 100201 and 100202 as
		/// dockets of run 1002 until MoveOnServer moves them.
		/// </summary>
		internal const string Docket100101 = "dc000000-0000-4000-8000-000000100101";
		internal const string Docket100102 = "dc000000-0000-4000-8000-000000100102";
		internal const string Docket100201 = "dc000000-0000-4000-8000-000000100201";
		internal const string Docket100202 = "dc000000-0000-4000-8000-000000100202";

		// On the Run tab: the location's row tapped and Details on its sheet.
		internal static LocationWithDocketsDetailsViewController Details(RunSheetViewController runs, string site)
		{
			// The row index is the site's position in Sites(runs), so that list must be in the
			// same order as the table's rows.
			App.TapRow(App.Outlet<UITableView>(runs, "LocationTableView"), Array.IndexOf(Sites(runs), site));
			App.TapSheet("Details");
			return App.Showing<LocationWithDocketsDetailsViewController>();
		}

		// The dispatcher moves dockets of run 1002 to run 1001 on the server.
		internal static void MoveOnServer(Server.BackEnd server, params string[] dockets)
		{
			// The lock is held across every move, so anything else locking the same gate sees
			// either none or all of the dockets moved.
			lock (server.Gate)
				foreach (var uid in dockets)
				{
					// Single throws unless exactly one run 1002 exists, and the next line throws
					// unless the docket is still in that run, so each UID can be moved only once.
					var from = server.Runs.Single(r => r.RunNumber == "1002");
					var docket = from.Dockets.Single(d => d.DocketUID == uid);
					from.Dockets.Remove(docket);
					docket.RunNumber = "1001";
					server.Runs.Single(r => r.RunNumber == "1001").Dockets.Add(docket);
				}
		}

		// On the transfer screen: the run number button tapped, the row picked on the picker of available runs once they are there,
		// Done tapped. Returns the run numbers offered.
		internal static string[] PickRun(TransferDocketsViewController transfer, int row)
		{
			App.OnMain(() => App.Outlet<UIButton>(transfer, "RunNoBTN").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			var modal = App.Showing<ModalPickerViewController>();
			var picker = modal.PickerView;
			// Titles are only read after the picker reports at least one row, so an empty list is
			// never returned just because it was read too early.
			App.WaitFor(() => picker.Model.GetRowsInComponent(picker, 0) > 0);
			return App.OnMain(() =>
			{
				// The offered titles are collected before the selection changes, from component 0
				// only.
				var offered = Enumerable.Range(0, (int)picker.Model.GetRowsInComponent(picker, 0)).Select(r => picker.Model.GetTitle(picker, r, 0)).ToArray();
				picker.Select(row, 0, true);
				// The first button found in the modal's view is tapped as Done.
				App.Find<UIButton>(modal.View).SendActionForControlEvents(UIControlEvent.TouchUpInside);
				return offered;
			});
		}

		[Fact]
		public void TransferADocketToARunPickedFromTheRunNumbers()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			App.TapRow(App.Outlet<UITableView>(Details(runs, "S1"), "DocketsTable"), 0);
			App.TapSheet("UnAllocate / Transfer");
			var transfer = App.Showing<TransferDocketsViewController>();
			// Only run 1002 is offered, so row 0 picks it and the text field then shows it.
			Assert.Equal(new[] { "1002" }, PickRun(transfer, 0));
			Assert.Equal("1002", App.OnMain(() => App.Outlet<UITextField>(transfer, "RunNoTF").Text));
			// Segment 1 leads to the "Transfer Docket" confirmation, and segment 0 to "Reject
			// Docket".
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 1);
			App.TapAlert("Transfer Docket", "Yes");
			App.TapAlert("Removing Location", "Ok");

			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// S1 drops out of the run's sites once its docket is transferred, which is what the
			// "Removing Location" alert announces.
			App.WaitFor(() => Sites(runs).SequenceEqual(new[] { "S2", "C1" }));
			// Locally a transferred docket is kept and marked Rejected rather than deleted.
			Assert.Equal("Rejected", DocketManager.FindByGUID(Docket100102).Status);
			ServiceTests.WaitFor(server, () => server.Transfers.Any(t => t.DocketUID == Docket100102));
			lock (server.Gate)
			{
				// Exactly one transfer is recorded for the docket, from 1001 to 1002, and the
				// server's run 1002 now holds it.
				Assert.Equal("1001 1002", server.Transfers.Where(t => t.DocketUID == Docket100102).Select(t => t.FromRun + " " + t.ToRun).Single());
				Assert.Contains(server.Runs.Single(r => r.RunNumber == "1002").Dockets, d => d.DocketUID == Docket100102);
			}
		}

		[Fact]
		public void UnallocateADocketWhileLoadingWithTheReasonPin()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			// The right bar button on the Run tab opens the loading screen.
			App.Tap(App.OnMain(() => runs.NavigationItem.RightBarButtonItem));
			var load = App.Showing<LoadDocketsViewController>();
			var table = App.OnMain(() => App.Find<UITableView>(load.View));
			var source = (DocketLoadingTableDataSource)table.Source;
			// The load's start, both updates of the docket, reaches the server first (sent after the unallocation, it would put the docket back in the run).
			ServiceTests.WaitFor(server, () => server.Runs.Single(r => r.Guid == Run1001).Dockets.Single(d => d.DocketUID == Docket100101).Status == "Started");
			// Also waits until the docket's pending updates have left the local server update
			// queue.
			App.WaitFor(() => Mivoza.Runtime.QueueManagement.ServerUpdateQueue.GetQueueCount("docket[" + Docket100101 + "]", true) == 0);

			// The row is looked up by docket number instead of assuming its position in the
			// loading list.
			App.TapRow(table, App.OnMain(() => source.Dockets.FindIndex(d => d.DocketNumber == "100101")));
			App.TapSheet("UnAllocate / Transfer");
			var transfer = App.Showing<TransferDocketsViewController>();
			// The reason PIN field is shown on the transfer screen when it is opened from loading.
			Assert.False(App.OnMain(() => App.Outlet<UITextField>(transfer, "PinTF").Hidden));
			App.OnMain(() => App.Outlet<UITextField>(transfer, "PinTF").TypeText("1234"));
			App.Segment(transfer, "TransferUnAllocateCancelBTNS", 0);
			App.TapAlert("Reject Docket", "Yes");

			Assert.Same(load, App.Showing<LoadDocketsViewController>());
			// After the unallocation the loading list keeps only 100102, and the same data source
			// stays on screen.
			Assert.Equal(new[] { "100102" }, App.OnMain(() => source.Dockets.Select(d => d.DocketNumber).ToArray()));
			var docket = DocketManager.FindByGUID(Docket100101);
			Assert.Equal("Rejected", docket.Status);
			Assert.Equal("1234", docket.ReasonPIN);
			// C1 also leaves the saved location order.
			Assert.DoesNotContain(ApplicationStateManager.Current.LocationOrder, l => l.SiteCode == "C1");
			ServiceTests.WaitFor(server, () => server.Unallocated.Contains(Docket100101));
			lock (server.Gate)
				Assert.DoesNotContain(server.Runs.Single(r => r.RunNumber == "1001").Dockets, d => d.DocketUID == Docket100101);
		}

		[Fact]
		public void DocketTransferredInByPushIsFetchedAcknowledgedAndListed()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			MoveOnServer(server, Docket100201);

			// The single-docket push carries its UID under the key "GUID".
			App.Push("Docket Transferred", "Docket 100201 has been transferred to your run.", "Acknowledge Docket", "GUID", Docket100201);
			App.TapAlert("Docket Transferred", "Acknowledge Docket");

			App.WaitFor(() => Sites(runs).Contains("C2"));
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// The acknowledged docket is added to the local run 1001, and its site C2 appears in
			// the list.
			Assert.Contains(RunSheetManager.FindByGUID(Run1001).Dockets, d => d.DocketUID == Docket100201);
			ServiceTests.WaitFor(server, () => server.DocketAcks.Any(a => a.Uid == Docket100201 && a.DeviceId == "ZV-DEVICE-01"));
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetDocket", server.Calls);
		}

		[Fact]
		public void DocketsTransferredInByPushAreFetchedAcknowledgedAndListed()
		{
			var server = App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();
			MoveOnServer(server, Docket100201, Docket100202);

			// The multi-docket push carries a comma-separated list with a trailing comma under
			// "GUIDs", so the empty last entry must not become a docket.
			App.Push("Dockets Transferred", "Dockets 100201, 100202 have been transferred to your run.", "Acknowledge Dockets", "GUIDs", Docket100201 + "," + Docket100202 + ",");
			App.TapAlert("Dockets Transferred", "Acknowledge Dockets");

			App.WaitFor(() => Sites(runs).Contains("C2") && Sites(runs).Contains("S3"));
			// A count of 5 is the run's existing dockets plus both pushed ones, each added once.
			Assert.Equal(5, RunSheetManager.FindByGUID(Run1001).Dockets.Count);
			// Exactly two acknowledgements for the two dockets are expected, so neither is
			// acknowledged twice.
			ServiceTests.WaitFor(server, () => server.DocketAcks.Count(a => a.Uid == Docket100201 || a.Uid == Docket100202) == 2);
			lock (server.Gate)
				Assert.Contains("/mobile-runsheets GetDockets", server.Calls);
		}

		[Fact]
		public void DocketUnallocatedByPushLeavesTheRun()
		{
			App.Fresh();
			App.LogOn();
			var runs = App.DownloadRun();

			App.Push("Job Unallocated", "Docket 100102 has been taken off your run.", "Unallocate Job", "GUID", Docket100102);
			App.TapAlert("Job Unallocated", "Unallocate Job");
			// Unallocation needs a second confirmation after the push alert.
			App.TapAlert("Acknowledge Unallocate of Docket", "Unallocate Docket");

			App.WaitFor(() => Sites(runs).SequenceEqual(new[] { "S2", "C1" }));
			Assert.Same(runs, App.Showing<RunSheetViewController>());
			// Unlike a transfer, a docket unallocated by push is deleted locally, so the lookup
			// returns null.
			Assert.Null(DocketManager.FindByGUID(Docket100102));
			Assert.DoesNotContain(RunSheetManager.FindByGUID(Run1001).Dockets, d => d.DocketUID == Docket100102);
		}

		[Fact]
		public void LocationDocketAndItemDetailsFromTheRunTab()
		{
			var server = App.Fresh();
			// Notes are added on the server before logon so that the downloaded run includes them.
			lock (server.Gate)
				server.Runs.Single(r => r.Guid == Run1001).Dockets.Single(d => d.DocketUID == Docket100101).Notes.AddRange(new[]
				{
					new Note { Text = "Leave at the side gate" },
					new Note { Text = "Call 0412 000 001 first" }
				});
			App.LogOn();
			var runs = App.DownloadRun();

			var location = Details(runs, "C1");
			Assert.Equal("Alice Brown", App.OnMain(() => location.Title));
			Assert.Equal(new[] { "12 Elm Grove", "Unit 3", "Caulfield", "3162", "VIC", "Alice Brown" },
				new[] { "Address1LBL", "Address2LBL", "SuburbLBL", "PostcodeLBL", "StateLBL", "ContactLBL" }.Select(l => App.OnMain(() => App.Outlet<UILabel>(location, l).Text)));
			var phone = App.Outlet<UIButton>(location, "ContactPhoneLBL");
			Assert.Equal("0412000001", App.OnMain(() => phone.Title(UIControlState.Normal)));
			// The phone button reacts to TouchDown, and it asks for confirmation before dialling.
			App.OnMain(() => phone.SendActionForControlEvents(UIControlEvent.TouchDown));
			App.TapAlert("Confirm Phone Call", "OK");
			App.OnMain(() => App.Outlet<UIButton>(location, "MapBTN").SendActionForControlEvents(UIControlEvent.TouchUpInside));
			var opened = App.OnMain(() => UIApplication.SharedApplication.OpenedUrls.Select(u => u.AbsoluteString).ToArray());
			Assert.Contains("tel:0412000001", opened);
			// The map query joins the first four address labels, with spaces turned into '+' and
			// then percent-encoded as %2B; state and contact are not part of it.
			Assert.Contains("http://maps.apple.com/?q=12%2BElm%2BGrove%2BUnit%2B3%2BCaulfield%2B3162", opened);

			App.TapRow(App.Outlet<UITableView>(location, "DocketsTable"), 0);
			App.TapSheet("Docket Details");
			var docket = App.Showing<DocketDetailsViewController>();
			Assert.Equal("Docket 100101", App.OnMain(() => docket.Title));
			Assert.Equal("Alice Brown, Caulfield", App.OnMain(() => App.Outlet<UILabel>(docket, "AddressLBL").Text));
			Assert.Equal("$49.95", App.OnMain(() => App.Outlet<UILabel>(docket, "OutstandingLBL").Text));
			// The date is compared using the current culture's short date format.
			Assert.Equal(DateTime.Today.ToShortDateString(), App.OnMain(() => App.Outlet<UILabel>(docket, "DateLBL").Text));
			// Notes are shown in their order on the docket, joined by newlines.
			Assert.Equal("Leave at the side gate\nCall 0412 000 001 first", App.OnMain(() => App.Outlet<UITextView>(docket, "NotesTextView").Text));
			var items = App.Outlet<UITableView>(docket, "ItemsTable");
			// The items table header counts the docket's items.
			Assert.Equal("2 Items", App.OnMain(() => items.Source.TitleForHeader(items, 0)));

			App.TapRow(items, 0);
			App.TapSheet("Item Details");
			var item = App.Showing<ItemDetailsController>();
			Assert.Equal("Armchair", App.OnMain(() => item.Title));
			Assert.Equal(new[] { "100101", "Z1001011TF100101P000101C1", "1", "Unactioned" },
				new[] { "DocketLBL", "BarcodeLBL", "QuantityLBL", "StatusLBL" }.Select(l => App.OnMain(() => App.Outlet<UILabel>(item, l).Text)));
			// The barcode image must decode to the same text as the barcode label.
			Assert.Equal("Z1001011TF100101P000101C1", Decode(App.OnMain(() => App.Outlet<UIImageView>(item, "BarcodeImageView").Image)));
		}

		// Reads the CODE_128 barcode drawn in the image (an 8-bit greyscale PNG).
		static string Decode(UIImage image)
		{
			// The PNG is read by hand: an 8-byte signature, then chunks of a 4-byte big-endian
			// length, a 4-byte type, the data and a 4-byte CRC.
			var png = image.AsPNG().ToArray();
			// Width and height are the first two fields of IHDR, whose data starts at byte 16.
			int width = Big(png, 16), height = Big(png, 20);
			var idat = new MemoryStream();
			// Each step skips the length plus 12 header and CRC bytes to reach the next chunk; all
			// IDAT data is joined because the image may be split across several of them.
			for (int at = 8; at < png.Length; at += Big(png, at) + 12)
				if (Encoding.ASCII.GetString(png, at + 4, 4) == "IDAT")
					idat.Write(png, at + 8, Big(png, at));
			idat.Position = 0;
			var raw = new MemoryStream();
			// The joined IDAT data is one zlib stream.
			new ZLibStream(idat, CompressionMode.Decompress).CopyTo(raw);
			// Each row is width + 1 bytes, a filter-type byte and then one byte per pixel, so
			// every row's first byte is dropped; with width 200, indices 0, 201, 402 and so on go.
			var grey = raw.ToArray().Where((b, i) => i % (width + 1) != 0).ToArray();
			var bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(grey, width, height, RGBLuminanceSource.BitmapFormat.Gray8)));
			// PURE_BARCODE tells the reader the image holds only the barcode, and a failed decode
			// gives null through ?.Text.
			return new Code128Reader().decode(bitmap, new Dictionary<DecodeHintType, object> { { DecodeHintType.PURE_BARCODE, true } })?.Text;
		}

		/// <summary>
		/// Reads four bytes as a big-endian int; for example 00 00 01 2C gives 300.
		/// </summary>
		static int Big(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
	}
}
