/*
 * Moves the schema from 6 to 7 by rebuilding Images with an AlbumFilePath column.
 */
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;



namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase6To7_Sqlite : BaseMigration
	{
		/// <summary>
		/// AlbumFilePath comes last, so existing images keep their ids, flags and FilePath and get
		/// NULL for it.
		/// </summary>
		public UpgradeDatabase6To7_Sqlite() : base(
			"ALTER TABLE Images RENAME TO Images_Old;",

			@"CREATE TABLE Images (ImageId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Base64Image VARCHAR, SentToServer INTEGER, SavedOnServer INTEGER, FilePath VARCHAR, AlbumFilePath VARCHAR)",

			@"INSERT INTO Images
			SELECT ImageId, Base64Image, SentToServer, SavedOnServer, FilePath, NULL 
			FROM Images_Old",

			"DROP TABLE Images_Old;"
			)
		{
		}
	}
}
