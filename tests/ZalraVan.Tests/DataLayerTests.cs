/*
 * Integration tests for the SQLite data layer and the persisted app settings, run against real
 * database files and the device's user defaults. Each database test first builds a DatabaseHelper,
 * and the static repositories called after it then read and write the database that helper opened.
 * A test that opens a different file therefore reopens the main one in a finally block. Scalar
 * reaches the raw file through its own connection to check the schema version and tables beside
 * what the repositories return. Small builders assemble locations, items, dockets and runs, and
 * AssertSame compares a saved object graph with the one read back, property by property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using au.com.pelreza.mobile.codetablemanagement;
using au.com.pelreza.mobile.devicemanagement;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.messagemanagement;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.vehiclemanagement;
using Foundation;
using Microsoft.Data.Sqlite;
using Xunit;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Core.MT.DataAccessLayer;
using ZalraVan.DataAccessLayer;
using AppSettings = ZalraVan.Settings.IOS.Settings;
using DatabaseHelper = ZalraVan.DataLayer.DatabaseHelper;
using RS = ZalraVan.BusinessLayer.Managers.RunSheetStateManagement;
using IS = ZalraVan.BusinessLayer.Managers.ItemStateManagement;

namespace ZalraVan.Tests
{
	/// <summary>
	/// The tests share the ZalraVanMobile database and the static settings, so each test sets up
	/// the rows it asserts on itself.
	/// </summary>
	public class DataLayerTests
	{
		/// <summary>
		/// Every table a version 8 database must hold; NewDatabaseIsAtVersion8WithEveryTable checks
		/// that each name appears exactly once in sqlite_master.
		/// </summary>
		static readonly string[] Tables = { "ApplicationState", "Authentications", "Codes", "CodeTables", "Devices", "Drivers", "Dockets", "Items", "Locations",
			"LocationIndex", "Messages", "MobileWebPositions", "Notes", "Payments", "PODS", "POPS", "Images", "RunSheets", "ScheduledEvents", "StoreLocations", "Vehicles", "Settings" };

		// The updates earlier tests left queued would read and write the databases these tests open.
		public DataLayerTests()
		{
			TestServer.EmptyQueue();
		}

		static object Scalar(string path, string sql)
		{
			// Pooling is off so disposing the connection closes the file rather than keeping it in
			// a pool, leaving no handle open on a database that DatabaseHelper opens or upgrades
			// next.
			using (var c = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
			{
				c.Open();
				var cmd = c.CreateCommand();
				cmd.CommandText = sql;
				return sql.StartsWith("CREATE") ? cmd.ExecuteNonQuery() : cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Address1 is built from the name, so "Home" gives "1 Home St"; the two flags mark
		/// warehouses and stores, which the location finders tell apart.
		/// </summary>
		static Location Place(string name, string siteCode, bool warehouse = false, bool store = false)
		{
			return new Location { Name = name, SiteCode = siteCode, Address1 = "1 " + name + " St", Suburb = "Carlton", IsWarehouse = warehouse, IsStore = store };
		}

		/// <summary>
		/// Status holds the string IS.GetItemStatus maps the enum to, which is what the item
		/// queries later filter on.
		/// </summary>
		static Item NewItem(string barcode, IS.ITEM_STATUS status)
		{
			return new Item { Barcode = barcode, Description = "box " + barcode, Quantity = 1, Status = IS.GetItemStatus(status), Zone = "A" };
		}

		/// <summary>
		/// Every derived number comes from uid, so "d-2" gives docket number "Nd-2", which
		/// FindByDocketNumber looks up later. The child lists start empty rather than null so the
		/// save and AssertSame can walk them.
		/// </summary>
		static Docket NewDocket(string uid, Location pickup, Location delivery, DateTime date, params Item[] items)
		{
			return new Docket {
				DocketUID = uid, DocketNumber = "N" + uid, RunNumber = "R" + uid, ReceiptNumber = "RC" + uid, DocketDate = date, PickupLocation = pickup, DeliveryLocation = delivery,
				Items = items.ToList(), Notes = new List<Note>(), Payments = new List<Payment>(), Pods = new List<POD>(), Pops = new List<POP>()
			};
		}

		/// <summary>
		/// The run number is "R-" plus the guid, so "run-b" gives "R-run-b" for
		/// FindByRunSheetNumber.
		/// </summary>
		static RunSheet NewRun(string guid, RS.RUN_SHEET_STATUS status, params Docket[] dockets)
		{
			return new RunSheet { Guid = guid, RunNumber = "R-" + guid, Status = RS.GetRunSheetStatus(status), Dockets = dockets.ToList() };
		}

		// Every mapped (settable) property, lists and referenced entities included, reads back as it was saved.
		static void AssertSame(object expected, object actual)
		{
			// Null, strings and value types (DateTime, numbers, bools) are compared by value, and
			// a null expected demands a null actual. Lists are compared by length and then element
			// by element in order, so a reload that reorders dockets, items or notes fails. Any
			// other object is walked through each property that has both a getter and a setter, so
			// ids the save filled in must equal those read back.
			if (expected == null || expected is string || expected.GetType().IsValueType)
				Assert.Equal(expected, actual);
			else if (expected is IList list)
			{
				Assert.Equal(list.Count, ((IList)actual).Count);
				for (int i = 0; i < list.Count; i++)
					AssertSame(list[i], ((IList)actual)[i]);
			}
			else
				foreach (var p in expected.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite))
					AssertSame(p.GetValue(expected), p.GetValue(actual));
		}

		/// <summary>
		/// A fresh database must carry user_version 8 and every table in Tables.
		/// </summary>
		[Fact]
		public void NewDatabaseIsAtVersion8WithEveryTable()
		{
			var db = new DatabaseHelper("ZalraVanMobile", true);

			Assert.Equal(8L, Scalar(db.DBPath, "PRAGMA user_version"));
			foreach (var table in Tables)
				Assert.Equal(1L, Scalar(db.DBPath, "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '" + table + "'"));
		}

		/// <summary>
		/// Builds a database by hand in the oldest layout with one row per table, lets
		/// DatabaseHelper run all the upgrades over it, and checks that the rows survive with the
		/// added columns at their starting values.
		/// </summary>
		[Fact]
		public void Version0DatabaseUpgradesTo8AndKeepsItsRows()
		{
			// The file is named as later passed to DatabaseHelper, and the user_version check
			// below confirms the helper upgraded this very file. Deleting it first means each run
			// starts from the old layout, not from an already upgraded file.
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ZalraVanV0");
			File.Delete(path);
			// The tables the upgrades start from (before 0->1), with one row each.
			Scalar(path, @"CREATE TABLE ApplicationState (ApplicationStateId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Status VARCHAR, LastTimeUpdated INTEGER, RunSheetGuid VARCHAR,
					CurrentLocationSiteCode VARCHAR, NextLocationSiteCode VARCHAR, CurrentLocationIndex INTEGER, ScheduledDepartUpdatesString VARCHAR);
				CREATE TABLE LocationIndex (LocationIndexId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, LocIndex INTEGER, SiteCode VARCHAR, ApplicationState_Id INTEGER NOT NULL);
				CREATE TABLE Authentications (AuthenticationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, DriverGUID VARCHAR, Username VARCHAR, Password VARCHAR, IsActive INTEGER,
					IsAuthenticated INTEGER, LastTimeUsed INTEGER, VehicleName VARCHAR, Error VARCHAR);
				CREATE TABLE RunSheets (RunSheetId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, RunNumber VARCHAR, Guid VARCHAR, Status VARCHAR);
				CREATE TABLE Locations (LocationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name VARCHAR, Address1 VARCHAR, Address2 VARCHAR, Suburb VARCHAR, Postcode VARCHAR, State VARCHAR,
					Contact VARCHAR, Phone VARCHAR, IsWarehouse INTEGER, IsStore INTEGER, TaskUID VARCHAR, Status VARCHAR, SiteCode VARCHAR);
				CREATE TABLE Dockets (DocketId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, DeliveryLocationId INTEGER NOT NULL, PickupLocationId INTEGER NOT NULL, ActualDateCompleted INTEGER,
					ActualStartDate INTEGER, LoadDepartTime INTEGER, DocketUID VARCHAR, RunNumber VARCHAR, DocketNumber VARCHAR, DocketDate INTEGER, ToCollect VARCHAR, RebookDate INTEGER,
					ReasonPIN VARCHAR, ReasonUID VARCHAR, PayedInStore INTEGER, ReceiptNumber VARCHAR, Comments VARCHAR, Status VARCHAR, Ordinal INTEGER, FinalDestination VARCHAR,
					CollectReasonUID VARCHAR, Type VARCHAR, WindowStart INTEGER, WindowEnd INTEGER, ArrivedDeliveryDate INTEGER, RunSheet_Id INTEGER NOT NULL);
				CREATE TABLE Items (ItemId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Barcode VARCHAR, Description VARCHAR, Quantity INTEGER, Status VARCHAR, UnableReasonGuid VARCHAR,
					UnableToReturn VARCHAR, ReasonPIN VARCHAR, CorrelationUID VARCHAR, ScanReasonGuid VARCHAR, Zone VARCHAR, PickupInstanceUID VARCHAR, DeliveryInstanceUID VARCHAR, Docket_Id INTEGER NOT NULL);
				CREATE TABLE Notes (NoteId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Text VARCHAR, NoteUID VARCHAR, Docket_Id INTEGER NOT NULL);
				CREATE TABLE Payments (PaymentId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Amount REAL, PaymentType VARCHAR, Docket_Id INTEGER NOT NULL);
				CREATE TABLE PODS (PodId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR, Docket_Id INTEGER NOT NULL);
				CREATE TABLE POPS (PopId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR, Docket_Id INTEGER NOT NULL);
				CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, OwnerUid VARCHAR);
				INSERT INTO ApplicationState (Status, RunSheetGuid, CurrentLocationIndex) VALUES ('Started', 'run-0', 1);
				INSERT INTO Authentications (DriverGUID, Username, Password, IsActive, IsAuthenticated, VehicleName) VALUES ('drv-1', 'driver1', 'pass1', 1, 1, 'VAN-1');
				INSERT INTO RunSheets VALUES (1, 'R0', 'run-0', 'Started');
				INSERT INTO Locations (LocationId, Name, IsWarehouse, IsStore, SiteCode) VALUES (1, 'Warehouse', 1, 0, 'WH'), (2, 'Home', 0, 0, 'C1');
				INSERT INTO Dockets (DocketId, DeliveryLocationId, PickupLocationId, DocketUID, PayedInStore, RunSheet_Id) VALUES (1, 2, 1, 'd-0', 0, 1);
				INSERT INTO Items (Barcode, Quantity, Docket_Id) VALUES ('B0', 2, 1);
				INSERT INTO Notes (Text, Docket_Id) VALUES ('back door', 1);
				INSERT INTO Payments (Amount, PaymentType, Docket_Id) VALUES (12.5, 'cash', 1);
				INSERT INTO PODS (ReceiverName, Poduid, Docket_Id) VALUES ('Jo', 'pod-0', 1);
				INSERT INTO POPS (ReceiverName, Poduid, Docket_Id) VALUES ('Al', 'pop-0', 1);
				INSERT INTO Images VALUES (1, 'aW1n', 'pod-0'), (2, 'cG9w', 'pop-0');");
			try
			{
				// Opening the old file runs the upgrades from version 0 to 8 and points the static
				// repositories at it.
				new DatabaseHelper("ZalraVanV0", false);

				Assert.Equal(8L, Scalar(path, "PRAGMA user_version"));
				var docket = RunSheetRepository.FindByGUID("run-0").Dockets.Single();
				// What the upgrades must produce: the POD and POP get ImageId 1 and 2, matching
				// the Images rows whose OwnerUid equals their Poduid ("pod-0" and "pop-0").
				// SavedOnServer starts false, and the added ReturnLocation and TransactionGuid
				// stay null. Amount is compared as the float 12.5f.
				Assert.Equal(new object[] { "d-0", "Warehouse", "Home", null, "B0", "back door", 12.5f, null, 1, false, 2 }, new object[] {
					docket.DocketUID, docket.PickupLocation.Name, docket.DeliveryLocation.Name, docket.ReturnLocation, docket.Items.Single().Barcode, docket.Notes.Single().Text,
					docket.Payments.Single().Amount, docket.Payments.Single().TransactionGuid, docket.Pods.Single().ImageId, docket.Pods.Single().SavedOnServer, docket.Pops.Single().ImageId });
				Assert.Equal("aW1n", ImageRepository.Get(1).Image);
				Assert.False(ImageRepository.ImageSavedOnServer(1));
				// LastModified is absent from the old layout and must be filled with a recent
				// time, not left at its default.
				Assert.True(RunSheetRepository.FindByGUID("run-0").LastModified > DateTime.Now.AddDays(-1));
				var auth = AuthenticationRepository.FindByUsername("driver1").Single();
				Assert.True(auth.IsActive);
				// Queue, like LastUser below, is an added column that reads back null.
				Assert.Null(auth.Queue);
				var state = ApplicationStateRepository.GetApplicationState();
				Assert.Equal("run-0", state.RunSheetGuid);
				Assert.Null(state.LastUser);
			}
			finally
			{
				// Runs in finally so later tests, whether this one passed or failed, use the
				// repositories against ZalraVanMobile and not the upgraded test file.
				new DatabaseHelper("ZalraVanMobile", false);
			}
		}

		/// <summary>
		/// Saves a run with two dockets and every child list filled, and checks it reloads whole by
		/// guid and by id. It then appends a docket, changes the status, and deletes the run along
		/// with what hangs off it.
		/// </summary>
		[Fact]
		public void RunSheetSavesAndReloadsWhole()
		{
			new DatabaseHelper("ZalraVanMobile", true);
			// Saved first so it has an ImageId for the POD and POP to point to; Delete later
			// removes it with the run.
			var image = new Base64Image { Image = "aGk=" };
			ImageRepository.Save(image);
			// One warehouse object serves as pickup for both dockets and as the first docket's
			// return location, so the save must handle the same location referenced several times.
			var warehouse = Place("Warehouse", "WH", warehouse: true);
			var first = NewDocket("d-1", warehouse, Place("Home", "C1"), new DateTime(2024, 5, 2, 8, 30, 0),
				NewItem("B1", IS.ITEM_STATUS.UNACTIONED), NewItem("B2", IS.ITEM_STATUS.DELIVERED));
			first.ReturnLocation = warehouse;
			first.WindowStart = new DateTime(2024, 5, 2, 9, 0, 0);
			first.PayedInStore = true;
			first.Notes.Add(new Note { Text = "back door", NoteUID = "n-1" });
			first.Payments.Add(new Payment { Amount = 20.5f, PaymentType = "cash", TransactionGuid = "tx-1" });
			first.Pods.Add(new POD { ReceiverName = "Jo", Poduid = "pod-1", TimeStamp = new DateTime(2024, 5, 2, 10, 0, 0), ImageId = image.ImageId, ImageType = "signature" });
			first.Pops.Add(new POP { ReceiverName = "Al", Poduid = "pop-1", ImageId = image.ImageId, SavedOnServer = true });
			var run = NewRun("run-1", RS.RUN_SHEET_STATUS.RECEIVED, first, NewDocket("d-2", warehouse, Place("Shop", "S1", store: true), new DateTime(2024, 5, 2)));

			// Save writes ids back into the objects passed in (run.RunSheetId is used below) and
			// sets location status on them.
			RunSheetRepository.Save(run);

			// The save marked the warehouse Unactioned on the object itself, so the AssertSame
			// comparisons below include that status.
			Assert.Equal(LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNACTIONED), warehouse.Status);
			AssertSame(run, RunSheetRepository.FindByGUID("run-1"));
			AssertSame(run, RunSheetRepository.Find(run.RunSheetId));

			var added = NewDocket("d-3", warehouse, Place("Flat", "C3"), new DateTime(2024, 5, 3), NewItem("B3", IS.ITEM_STATUS.UNACTIONED));
			// Added to the saved run by its id; it must come back after the two dockets saved with
			// the run, as the order check shows.
			DocketRepository.Add(added, run.RunSheetId);
			RunSheetRepository.SaveStatus(run.RunSheetId, RS.GetRunSheetStatus(RS.RUN_SHEET_STATUS.STARTED));
			var reloaded = RunSheetRepository.Find(run.RunSheetId);
			Assert.Equal(new[] { "d-1", "d-2", "d-3" }, reloaded.Dockets.Select(d => d.DocketUID));
			// SaveStatus stores the string from GetRunSheetStatus, which reads back as "Started".
			Assert.Equal("Started", reloaded.Status);

			// Deleting by guid must also clear the run's locations, the image its POD and POP
			// used, and the docket added afterwards.
			RunSheetRepository.Delete("run-1");
			Assert.Null(RunSheetRepository.FindByGUID("run-1"));
			Assert.Null(LocationRepository.FindBySiteCode("WH"));
			Assert.Null(ImageRepository.Get(image.ImageId));
			Assert.Null(DocketRepository.FindByGUID("d-3"));
		}

		/// <summary>
		/// Saves four runs in different states and checks each finder, and the clearing of old
		/// runs, against them.
		/// </summary>
		[Fact]
		public void RunSheetDocketItemLocationAndImageCriteriaFindTheirRows()
		{
			new DatabaseHelper("ZalraVanMobile", true);
			var warehouse = Place("Warehouse", "WH", warehouse: true);
			var later = NewDocket("d-1", warehouse, Place("Home", "C1"), new DateTime(2024, 5, 2),
				NewItem("B1", IS.ITEM_STATUS.DELIVERED), NewItem("B2", IS.ITEM_STATUS.UNABLE_TO_DELIVER), NewItem("B3", IS.ITEM_STATUS.PICKEDUP));
			var earlier = NewDocket("d-2", warehouse, Place("Shop", "S1", store: true), new DateTime(2024, 5, 1), NewItem("B4", IS.ITEM_STATUS.UNABLE_TO_UNLOAD));
			var runA = NewRun("run-a", RS.RUN_SHEET_STATUS.ACCEPTED, later);
			var runB = NewRun("run-b", RS.RUN_SHEET_STATUS.RECEIVED, earlier);
			var image = new Base64Image { Image = "aGk=", AlbumFilePath = "/album/1.jpg" };
			ImageRepository.Save(image);
			// A second Place named Warehouse with site code WH; FindWareHouses below still yields
			// a single WH, so the warehouse shared across runs ends up as one row.
			var done = NewDocket("d-3", Place("Warehouse", "WH", warehouse: true), Place("Flat", "C3"), new DateTime(2024, 4, 1));
			done.Pods.Add(new POD { Poduid = "pod-3", ImageId = image.ImageId, SavedOnServer = true });
			var unsent = NewDocket("d-4", Place("Warehouse", "WH", warehouse: true), Place("Farm", "C4"), new DateTime(2024, 4, 1));
			// Not yet on the server, which is what keeps run-d through ClearRunSheets below.
			unsent.Pods.Add(new POD { Poduid = "pod-4", SavedOnServer = false });
			foreach (var run in new[] { runA, runB, NewRun("run-c", RS.RUN_SHEET_STATUS.COMPLETED, done), NewRun("run-d", RS.RUN_SHEET_STATUS.REJECTED, unsent) })
				RunSheetRepository.Save(run);

			// With run-a Accepted and run-b Received, run-b is current. Once run-a is Started it
			// becomes current and run-b is next.
			Assert.Equal("run-b", RunSheetRepository.GetCurrent().Guid);
			RunSheetRepository.SaveStatus(runA.RunSheetId, RS.GetRunSheetStatus(RS.RUN_SHEET_STATUS.STARTED));
			Assert.Equal("run-a", RunSheetRepository.GetCurrent().Guid);
			Assert.Equal("run-b", RunSheetRepository.GetNext().Guid);
			Assert.Equal("run-b", RunSheetRepository.FindByRunSheetNumber("R-run-b").Guid);

			Assert.Equal("d-2", DocketRepository.FindByDocketNumber("Nd-2").DocketUID);
			Assert.Equal("run-b", DocketRepository.GetRunSheetGuid(DocketRepository.FindByGUID("d-2").DocketId));

			// Only B1 is Delivered. The Unable to Deliver, Picked Up and Unable to Unload items
			// all count as not delivered, across both runs.
			var notDelivered = ItemRepository.NotDeliveredItems();
			Assert.Equal(new[] { "B2", "B3", "B4" }, notDelivered.Select(i => i.Barcode).OrderBy(b => b));
			Assert.Equal("d-2", ItemRepository.GetDocketForItem(notDelivered.Single(i => i.Barcode == "B4")).DocketUID);

			Assert.Equal(new[] { "WH" }, LocationRepository.FindWareHouses().Select(l => l.SiteCode));
			Assert.Equal(new[] { "S1" }, LocationRepository.FindStores().Select(l => l.SiteCode));
			// Customers are the locations flagged neither warehouse nor store, drawn from all four
			// runs.
			Assert.Equal(new[] { "C1", "C3", "C4" }, LocationRepository.FindCustomers().Select(l => l.SiteCode).OrderBy(s => s));
			Assert.Equal("C1", LocationRepository.FindByName("Home").SiteCode);

			Assert.Equal(new[] { "pod-3" }, PODRepository.GetByImageId(image.ImageId).Select(p => p.Poduid));
			// The only POD on this image is saved on the server, so none is outstanding.
			Assert.False(PODRepository.AnyNotSavedOnServer(image.ImageId));
			ImageRepository.SetSavedOnServer(image.ImageId, true);
			Assert.True(ImageRepository.ImageSavedOnServer(image.ImageId));

			// Completed or rejected runs older than DeleteRunAfterXMinutes go, unless a POD or POP is not on the server yet.
			AppSettings.DeleteRunAfterXMinutes = -1;
			// DeleteRunAfterXMinutes is -1 here, which moves the cut-off past now, so every
			// completed or rejected run counts as old enough.
			try
			{
				RunSheetRepository.ClearRunSheets();
			}
			finally
			{
				// Restored in finally so that a failing clear does not leave later tests deleting
				// runs at once.
				AppSettings.DeleteRunAfterXMinutes = 4320;
			}
			// run-c goes; run-d stays because of its unsent POD, and run-a stays because it is
			// Started.
			Assert.Null(RunSheetRepository.FindByGUID("run-c"));
			Assert.NotNull(RunSheetRepository.FindByGUID("run-d"));
			Assert.NotNull(RunSheetRepository.FindByGUID("run-a"));
		}

		/// <summary>
		/// Saves rows through the authentication, message, code table, store location and settings
		/// repositories, and finds each row by its key.
		/// </summary>
		[Fact]
		public void AuthenticationMessageCodeStoreAndSettingsCriteriaFindTheirRows()
		{
			new DatabaseHelper("ZalraVanMobile", true);
			AuthenticationRepository.Save(new Authentication { Username = "driver1", DriverGUID = "drv-1", IsActive = true, IsAuthenticated = true, LastTimeUsed = DateTime.Now });
			AuthenticationRepository.Save(new Authentication { Username = "driver2", DriverGUID = "drv-2" });
			Assert.Equal("drv-2", AuthenticationRepository.FindByUsername("driver2").Single().DriverGUID);

			MessageRepository.Save(new Message { MessageGUID = "m-1", Subject = "Hello" });
			MessageRepository.Save(new Message { MessageGUID = "m-2", Subject = "Road closed", Created = new DateTime(2024, 5, 2) });
			Assert.Equal("Road closed", MessageRepository.GetMessageByGUID("m-2").Subject);

			CodeTableRepository.AddCodeTables(new[] {
				new CodeTables { Name = "PDA Config", Codes = new List<Code> { new Code { Name = "GPSBatchSize", Value = "2" } } },
				new CodeTables { Name = "Reason PINs", Codes = new List<Code> { new Code { Name = "1234" } } } });
			// Adding "PDA Config" again replaces that table's codes. Single() would fail if the
			// first GPSBatchSize code had been kept, and the value read is "3".
			CodeTableRepository.AddCodeTable(new CodeTables { Name = "PDA Config", Codes = new List<Code> { new Code { Name = "GPSBatchSize", Value = "3" } } });
			Assert.Equal("3", CodeTableRepository.GetCodeTable("PDA Config").Codes.Single().Value);
			Assert.Equal("3", CodeTableRepository.GetCodeByName("GPSBatchSize").Value);
			Assert.Equal("1234", CodeTableRepository.getCodes("Reason PINs").Single().Name);

			StoreLocationRepository.Save(new StoreLocation { Name = "North", SiteCode = "S1" });
			StoreLocationRepository.Save(new StoreLocation { Name = "South", SiteCode = "S2" });
			Assert.Equal("South", StoreLocationRepository.GetStoreLocationBySiteCode("S2").Name);
			Assert.Equal("S1", StoreLocationRepository.GetStoreLocationByName("North").SiteCode);
			// Counts both store locations saved above.
			Assert.Equal(2, StoreLocationRepository.Count());

			SettingsRepository.Save(new SettingsEntry { Key = "DisableReturnToWarehouseTip", Value = "true" });
			Assert.Equal("true", SettingsRepository.FindByKey("DisableReturnToWarehouseTip").Value);
			// A key that was never saved gives null rather than an exception.
			Assert.Null(SettingsRepository.FindByKey("Other"));
		}

		/// <summary>
		/// Writes settings, drops the cached user defaults and reads them back, then checks the
		/// nested settings and updates from codes. The finally block puts the four main values
		/// back.
		/// </summary>
		[Fact]
		public void SettingsWrittenSurviveAReload()
		{
			AppSettings.Read();
			// The values present before the test, restored in finally.
			var before = new object[] { AppSettings.DeviceID, AppSettings.Vehicle, AppSettings.ClearDB, AppSettings.GPSBatchSize };
			try
			{
				AppSettings.DeviceID = "ZV-DEVICE-07";
				AppSettings.Vehicle = "VAN-3";
				AppSettings.ClearDB = true;
				AppSettings.GPSBatchSize = 9;
				AppSettings.Sms.NextCustomerID = 42;
				AppSettings.Write();

				// Drops the in-memory defaults so the Read below must take values from what Write
				// stored. The nulls and false set next prove the values came back from storage.
				NSUserDefaults.ResetStandardUserDefaults();
				AppSettings.DeviceID = AppSettings.Vehicle = null;
				AppSettings.ClearDB = false;
				AppSettings.Read();

				Assert.Equal(new object[] { "ZV-DEVICE-07", "VAN-3", true, 9, 42 },
					new object[] { AppSettings.DeviceID, AppSettings.Vehicle, AppSettings.ClearDB, AppSettings.GPSBatchSize, AppSettings.Sms.NextCustomerID });
				// Nested Sms settings are read back without calling Read: clearing NextCustomerID
				// and resetting the defaults makes it read as 0.
				AppSettings.Sms.NextCustomerID = null;
				NSUserDefaults.ResetStandardUserDefaults();
				Assert.Equal(0, AppSettings.Sms.NextCustomerID);

				// Device-config codes set the settings of the same name, nested classes included.
				AppSettings.UpdateSettings(new[] { new Code { Name = "GPSBatchSize", Value = "2" }, new Code { Name = "NextCustomerName", Value = "Kim" }, new Code { Name = "TestBarcode", Value = "1" } });
				// GPSBatchSize and the nested Sms.NextCustomerName both took their code's value;
				// TestBarcode is passed too but not asserted.
				Assert.Equal(2, AppSettings.GPSBatchSize);
				Assert.Equal("Kim", AppSettings.Sms.NextCustomerName);
				// Cleared here because the finally block restores only the four values saved in
				// before.
				AppSettings.Sms.NextCustomerName = null;
			}
			finally
			{
				// The Write after restoring puts the earlier values back into storage for later
				// tests.
				AppSettings.DeviceID = (string)before[0];
				AppSettings.Vehicle = (string)before[1];
				AppSettings.ClearDB = (bool)before[2];
				AppSettings.GPSBatchSize = (int)before[3];
				AppSettings.Write();
			}
		}
	}
}
