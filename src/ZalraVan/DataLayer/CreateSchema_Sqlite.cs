/*
 * Creates the local SQLite schema in a single migration, with one CREATE TABLE statement per
 * stored entity passed to the base migration. Dates and flags are declared as INTEGER columns.
 * Child tables point at their parent through an INTEGER NOT NULL column named after it, such as
 * Docket_Id or ApplicationState_Id. Dockets belong to RunSheets, and Items, Notes, Payments, PODS
 * and POPS belong to Dockets; PODS and POPS may also point at an Images row.
 */
using Catnap.Migration;

namespace ZalraVan.DataLayer
{
    /// <summary>
    /// ApplicationState.LocationOrder has no column here; its entries are LocationIndex rows whose
    /// ApplicationState_Id is NOT NULL, so index rows can be stored only against a saved state. The
    /// scheduled depart updates are a single VARCHAR holding the comma-joined string.
    /// </summary>
    public class CreateSchema_Sqlite : BaseMigration
    {
        /// <summary>
        /// Several tables reference tables created later in the list, such as Codes before
        /// CodeTables, Dockets before RunSheets and PODS before Images. SQLite allows this because
        /// a parent table is not checked when the child is created. Every table except Settings has
        /// an AUTOINCREMENT key named after it, which the classes expose as Id properties such as
        /// ApplicationStateId. Settings uses a plain INTEGER PRIMARY KEY, so its ids are still
        /// assigned as the rowid, but the id of a deleted row may be reused.
        /// </summary>
        public CreateSchema_Sqlite()
            : base(
                "CREATE TABLE ApplicationState ( ApplicationStateId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Status VARCHAR, LastTimeUpdated INTEGER, RunSheetGuid VARCHAR, CurrentLocationSiteCode VARCHAR, \n            NextLocationSiteCode VARCHAR, CurrentLocationIndex INTEGER, ScheduledDepartUpdatesString VARCHAR, LastUser VARCHAR, LastVehicle VARCHAR)",
                "CREATE TABLE Authentications (AuthenticationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, DriverGUID VARCHAR, Username VARCHAR, Password VARCHAR, IsActive INTEGER, IsAuthenticated INTEGER,\n\t\t\tLastTimeUsed INTEGER, VehicleName VARCHAR, Error VARCHAR, Queue VARCHAR)"	,
                "CREATE TABLE Codes (CodeId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name VARCHAR, Value VARCHAR, Guid VARCHAR, Tag VARCHAR,  DisplayLabel VARCHAR, CodeTables_id INTEGER NOT NULL, FOREIGN KEY(CodeTables_id) REFERENCES CodeTables(CodeTablesId))",
                "CREATE TABLE CodeTables (CodeTablesId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Guid VARCHAR,Name VARCHAR)",
                "CREATE TABLE Devices(\tDeviceId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Description VARCHAR, MivozaDeviceId VARCHAR,  Guid VARCHAR, TimeZone VARCHAR, DeviceType VARCHAR, DeviceStatus VARCHAR)",
                "CREATE TABLE Drivers(\tDriverId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, DriverGUID VARCHAR, BusUnitGuid VARCHAR, Fname VARCHAR, Lname VARCHAR, DisplayName VARCHAR, EmailAddress VARCHAR, MobileNumber VARCHAR,\n\t\t\tUsername VARCHAR, Password VARCHAR, MyDeviceId INTEGER NOT NULL, MyVehicleId INTEGER NOT NULL)",
                "CREATE TABLE Dockets (DocketId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,  DeliveryLocationId  INTEGER NOT NULL,  PickupLocationId  INTEGER NOT NULL, ReturnLocationId  INTEGER, ActualDateCompleted INTEGER, ActualStartDate INTEGER, LoadDepartTime INTEGER,\n\t\t\tDocketUID VARCHAR, RunNumber VARCHAR, DocketNumber VARCHAR, DocketDate INTEGER, ToCollect VARCHAR, RebookDate INTEGER, ReasonPIN VARCHAR, ReasonUID VARCHAR, PayedInStore  INTEGER, ReceiptNumber VARCHAR, \n            Comments VARCHAR, Status VARCHAR, Ordinal INTEGER, FinalDestination VARCHAR, CollectReasonUID VARCHAR, Type VARCHAR, WindowStart INTEGER, WindowEnd INTEGER, ArrivedDeliveryDate INTEGER, \n            RunSheet_Id INTEGER NOT NULL, FOREIGN KEY(RunSheet_Id) REFERENCES RunSheets(RunSheetId))",
                "CREATE TABLE Items (ItemId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Barcode VARCHAR, Description VARCHAR, Quantity INTEGER, Status VARCHAR, UnableReasonGuid VARCHAR,  UnableToReturn VARCHAR,\n\t\t\tReasonPIN VARCHAR, CorrelationUID VARCHAR, ScanReasonGuid VARCHAR, Zone VARCHAR, PickupInstanceUID VARCHAR, DeliveryInstanceUID VARCHAR, Docket_Id INTEGER NOT NULL, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId))",
                "CREATE TABLE Locations (LocationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name VARCHAR, Address1 VARCHAR, Address2 VARCHAR, Suburb VARCHAR, Postcode VARCHAR, State VARCHAR,\n\t\t\tContact VARCHAR, Phone VARCHAR, IsWarehouse INTEGER, IsStore INTEGER ,TaskUID VARCHAR, Status VARCHAR, SiteCode VARCHAR)"	,
                "CREATE TABLE LocationIndex (LocationIndexId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, LocIndex INTEGER, SiteCode VARCHAR, ApplicationState_Id INTEGER NOT NULL, \n            FOREIGN KEY(ApplicationState_Id) REFERENCES ApplicationState(ApplicationStateId))",
                "CREATE TABLE Messages (MessageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Subject VARCHAR, MessageBody VARCHAR, MessageGUID VARCHAR, Created INTEGER, RespondedTo INTEGER)",
                "CREATE TABLE MobileWebPositions (MobileWebPositionId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, latitude VARCHAR, longitude VARCHAR, speed VARCHAR, accuracy VARCHAR, heading VARCHAR, eventTime INTEGER)",
                "CREATE TABLE Notes ( NoteId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Text VARCHAR, NoteUID VARCHAR,\n            Docket_Id INTEGER NOT NULL, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId))",
                "CREATE TABLE Payments ( PaymentId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Amount REAL, PaymentType VARCHAR, TransactionGuid VARCHAR,\n            Docket_Id INTEGER NOT NULL, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId))",
                "CREATE TABLE PODS ( PodId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR,\n            Docket_Id INTEGER NOT NULL, Image_Id INTEGER, SavedOnServer INTEGER, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId), FOREIGN KEY(Image_Id) REFERENCES Images(ImageId))",
                "CREATE TABLE POPS ( PopId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR,\n            Docket_Id INTEGER NOT NULL, Image_Id INTEGER, SavedOnServer INTEGER, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId), FOREIGN KEY(Image_Id) REFERENCES Images(ImageId))",
                "CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, SentToServer INTEGER, SavedOnServer INTEGER, FilePath VARCHAR, AlbumFilePath VARCHAR)"	,
                "CREATE TABLE RunSheets ( RunSheetId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, RunNumber VARCHAR, Guid VARCHAR, Status VARCHAR, LastModified INTEGER)",
                "CREATE TABLE ScheduledEvents (ScheduledEventId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, StartDate INTEGER, EndDate INTEGER, AllDay INTEGER, Title VARCHAR, Location VARCHAR, Description VARCHAR)",
                "CREATE TABLE StoreLocations (StoreLocationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name VARCHAR, Address1 VARCHAR, Address2 VARCHAR, Suburb VARCHAR, Postcode VARCHAR, State VARCHAR,\n            Contact VARCHAR, Phone VARCHAR, SiteCode VARCHAR)",
                "CREATE TABLE Vehicles (VehicleId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name VARCHAR, Guid VARCHAR, Description VARCHAR, Make VARCHAR, Model VARCHAR, Year VARCHAR, VehicleType VARCHAR, VehicleStatus VARCHAR)",
                "CREATE TABLE Settings (SettingsId INTEGER PRIMARY KEY, Key VARCHAR, Value VARCHAR);"
                )
        {
        }
    }
}
