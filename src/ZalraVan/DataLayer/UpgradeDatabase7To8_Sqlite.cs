/*
 * Rebuilds the SQLite ApplicationState table to add LastUser and LastVehicle columns while keeping
 * existing rows, by renaming, recreating, copying and dropping, in that order.
 */
using Catnap.Migration;

namespace ZalraVan.DataLayer
{
    public class UpgradeDatabase7To8_Sqlite : BaseMigration
    {
        /// <summary>
        /// The INSERT copies by position, so its SELECT list must follow the new column order; the
        /// two new columns start as NULL.
        /// </summary>
        public UpgradeDatabase7To8_Sqlite() : base("ALTER TABLE ApplicationState RENAME TO ApplicationState_Old;",
        @"CREATE TABLE ApplicationState ( ApplicationStateId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Status VARCHAR, LastTimeUpdated INTEGER, RunSheetGuid VARCHAR, CurrentLocationSiteCode VARCHAR, 
            NextLocationSiteCode VARCHAR, CurrentLocationIndex INTEGER, ScheduledDepartUpdatesString VARCHAR, LastUser VARCHAR, LastVehicle VARCHAR)",

        @"INSERT INTO ApplicationState
			SELECT ApplicationStateId, Status, LastTimeUpdated, RunSheetGuid, CurrentLocationSiteCode, NextLocationSiteCode, CurrentLocationIndex, ScheduledDepartUpdatesString, NULL, NULL 
			FROM ApplicationState_Old",

        "DROP TABLE ApplicationState_Old;")
        {
        }
    }
}
