/*
 * Moves the schema from 1 to 2 by rebuilding Images with a SavedOnServer column. Existing rows
 * keep their ids and flags and get SavedOnServer 0.
 */
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;



namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase1To2_Sqlite : BaseMigration
	{
		public UpgradeDatabase1To2_Sqlite() : base(
			"ALTER TABLE Images RENAME TO Images_Old;",

			@"CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, SentToServer INTEGER, SavedOnServer INTEGER)",

			@"INSERT INTO Images
		SELECT ImageId, Base64Image, SentToServer, 0
		FROM Images_Old",

			"DROP TABLE Images_Old;"
			)
		{
		}
	}
}
