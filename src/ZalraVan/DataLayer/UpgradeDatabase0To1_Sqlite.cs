/*
 * Moves an SQLite database from schema 0 to 1 by rebuilding Images, PODS and POPS. Each old table
 * is renamed aside, a new one is created, rows are copied across and the old table is dropped.
 * Images gains SentToServer, and PODS and POPS gain Image_Id and SavedOnServer.
 */
using System;
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;

namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase0To1_Sqlite : BaseMigration
	{
		/// <summary>
		/// The statements depend on their order: the renames free the names before the CREATEs, and
		/// the DROPs come after the copies that read the _Old tables. The INSERTs list no columns,
		/// so values fill the new columns by position. Image ids are kept, so a POD or POP gets the
		/// id of the old image whose OwnerUid equals its Poduid, or NULL if none matches. New flags
		/// start at 0.
		/// </summary>
		public UpgradeDatabase0To1_Sqlite() : base(
			"ALTER TABLE Images RENAME TO Images_Old;",
			"ALTER TABLE PODS RENAME TO PODS_Old;",
			"ALTER TABLE POPS RENAME TO POPS_Old;",

			@"CREATE TABLE PODS ( PodId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR,
        Docket_Id INTEGER NOT NULL, Image_Id INTEGER, SavedOnServer INTEGER, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId), FOREIGN KEY(Image_Id) REFERENCES Images(ImageId))",

			@"CREATE TABLE POPS ( PopId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ReceiverName VARCHAR, TimeStamp INTEGER, Poduid VARCHAR, Type VARCHAR, ImageType VARCHAR,
        Docket_Id INTEGER NOT NULL, Image_Id INTEGER, SavedOnServer INTEGER, FOREIGN KEY(Docket_Id) REFERENCES Dockets(DocketId), FOREIGN KEY(Image_Id) REFERENCES Images(ImageId))",

			@"CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, SentToServer INTEGER)",

			@"INSERT INTO Images
		SELECT ImageId, Base64Image, 0
		FROM Images_Old",

			@"INSERT INTO PODS
		SELECT PodId, ReceiverName, TimeStamp, Poduid, Type, ImageType, Docket_Id, 
			(SELECT ImageId
			FROM Images_Old
			WHERE OwnerUid = Poduid), 0
		FROM PODS_Old",

			@"INSERT INTO POPS
		SELECT PopId, ReceiverName, TimeStamp, Poduid, Type, ImageType, Docket_Id, 
			(SELECT ImageId
			FROM Images_Old
			WHERE OwnerUid = Poduid), 0
		FROM POPS_Old",

			"DROP TABLE Images_Old;",

			"DROP TABLE PODS_Old;",

			"DROP TABLE POPS_Old;")
		{
		}
	}

}
