/*
 * Moves the schema from 4 to 5 by rebuilding Authentications with a Queue column.
 */
using System.Collections.Generic;
using Catnap.ComponentModel;
using Catnap.Orm;
using Catnap.Migration;



namespace ZalraVan.DataLayer
{
	public class UpgradeDatabase4To5_Sqlite : BaseMigration
	{
		/// <summary>
		/// The Queue column is added last, so the positional SELECT just appends NULL. Existing
		/// credentials, flags and ids are copied unchanged.
		/// </summary>
		public UpgradeDatabase4To5_Sqlite() : base(
			"ALTER TABLE Authentications RENAME TO Authentications_Old;",

			@"CREATE TABLE Authentications (AuthenticationId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, DriverGUID VARCHAR, Username VARCHAR, Password VARCHAR, IsActive INTEGER, IsAuthenticated INTEGER,
			LastTimeUsed INTEGER, VehicleName VARCHAR, Error VARCHAR, Queue VARCHAR)",

			@"INSERT INTO Authentications
			SELECT AuthenticationId, DriverGUID, Username, Password, IsActive, IsAuthenticated,
			LastTimeUsed, VehicleName, Error, NULL
			FROM Authentications_Old",

			"DROP TABLE Authentications_Old;"
			)
		{
		}
	}
}
