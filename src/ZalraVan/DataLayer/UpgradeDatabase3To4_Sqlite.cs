/*
 * Moves the schema from 3 to 4. Images gains a FilePath column, set to NULL for existing rows, and
 * RunSheets gains LastModified.
 */
using System;
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using Catnap.Linq;



namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase3To4_Sqlite : BaseMigration
	{
		/// <summary>
		/// LastModified for existing run sheets is DateTime.Now.Ticks, the local time in
		/// 100-nanosecond ticks. It is read when this constructor runs and is baked into the SQL
		/// text, so every copied row gets that same value.
		/// </summary>
		public UpgradeDatabase3To4_Sqlite() : base(
			"ALTER TABLE Images RENAME TO Images_Old;",
			"ALTER TABLE RunSheets RENAME TO RunSheets_Old;",

			@"CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, SentToServer INTEGER, SavedOnServer INTEGER, FilePath VARCHAR)",

			@"CREATE TABLE RunSheets ( RunSheetId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, RunNumber VARCHAR, Guid VARCHAR, Status VARCHAR, LastModified INTEGER)",

			@"INSERT INTO Images
			SELECT ImageId, Base64Image, SentToServer, SavedOnServer, NULL
			FROM Images_Old",

			"INSERT INTO RunSheets" + @"
			SELECT RunSheetId, RunNumber, Guid, Status, " + DateTime.Now.Ticks.ToString() + " FROM RunSheets_Old",

			"DROP TABLE Images_Old;",

			"DROP TABLE RunSheets_Old;"
			)
		{
		}
	}

}
