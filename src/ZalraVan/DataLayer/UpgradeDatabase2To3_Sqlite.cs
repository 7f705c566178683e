/*
 * Moves the schema from 2 to 3 by rebuilding Dockets with a nullable ReturnLocationId column.
 * Every other column and value is carried over unchanged.
 */
using System; 
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;

namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase2To3_Sqlite : BaseMigration
	{
		/// <summary>
		/// ReturnLocationId sits fourth, between PickupLocationId and ActualDateCompleted. Because
		/// the INSERT has no column list, the null in the SELECT must stay in that same fourth
		/// place. If a column is added or moved in one statement without matching the other, values
		/// shift into the wrong columns. DocketId is copied as is, so RunSheet links and other
		/// references to dockets stay valid.
		/// </summary>
		public UpgradeDatabase2To3_Sqlite() : base(
			"ALTER TABLE Dockets RENAME TO Dockets_Old;",

@"CREATE TABLE Dockets (DocketId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,  DeliveryLocationId  INTEGER NOT NULL,  PickupLocationId  INTEGER NOT NULL,  ReturnLocationId  INTEGER, ActualDateCompleted INTEGER, ActualStartDate INTEGER, LoadDepartTime INTEGER,
			DocketUID VARCHAR, RunNumber VARCHAR, DocketNumber VARCHAR, DocketDate INTEGER, ToCollect VARCHAR, RebookDate INTEGER, ReasonPIN VARCHAR, ReasonUID VARCHAR, PayedInStore  INTEGER, ReceiptNumber VARCHAR, 
            Comments VARCHAR, Status VARCHAR, Ordinal INTEGER, FinalDestination VARCHAR, CollectReasonUID VARCHAR, Type VARCHAR, WindowStart INTEGER, WindowEnd INTEGER, ArrivedDeliveryDate INTEGER, 
            RunSheet_Id INTEGER NOT NULL, FOREIGN KEY(RunSheet_Id) REFERENCES RunSheets(RunSheetId))",

			@"INSERT INTO Dockets
			SELECT DocketId, DeliveryLocationId, PickupLocationId, null, ActualDateCompleted, ActualStartDate, LoadDepartTime,
				DocketUID, RunNumber, DocketNumber, DocketDate, ToCollect, RebookDate, ReasonPIN, ReasonUID, PayedInStore, ReceiptNumber, 
	            Comments, Status, Ordinal, FinalDestination, CollectReasonUID, Type, WindowStart, WindowEnd, ArrivedDeliveryDate, 
	            RunSheet_Id
			FROM Dockets_Old",

			"DROP TABLE Dockets_Old;"
			)
		{
		}
	}
}
