/*
 * Builds the runtime SQLite database file in the Personal folder and deletes it first when
 * dropSchema is true and the file exists. It then configures a Catnap session factory with the
 * entity mappings from Map and hands that factory to RuntimeUnitOfWork. Finally it opens one
 * session to run the CreateSchema migration. The constructor must run before
 * RuntimeUnitOfWork.Start is used, because Start takes the factory set here.
 */
using System;
using System.IO;
using Catnap;
using Catnap.Configuration;
using Catnap.Database.Sqlite;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using Catnap.Migration;
using Mono.Data.Sqlite;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;

namespace Mivoza.Runtime.DataLayer
{
	/// <summary>
	/// Creates the Mivoza runtime database (server update queue and log entries).
	/// </summary>
	public class DatabaseHelper
	{
		private string dbPath;

		public string DBPath { get { return dbPath; } }

		public DatabaseHelper(string databaseName, bool dropSchema)
		{
			var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dbPath = Path.Combine(docPath, databaseName);

			// Without dropSchema an existing file is kept, and the IF NOT EXISTS statements below
			// leave its tables and rows as they are.
			if (dropSchema && File.Exists(dbPath))
			{
				File.Delete(dbPath);
				Log.LogInfo("Deleted database " + databaseName + " from " + docPath);
			}

			var factory = Configure.ConnectionString("Data source=" + dbPath)
				.DatabaseAdapter(new SqliteAdapter(typeof(SqliteConnection)))
				.Domain(Map)
				.Build();
			// The factory is registered before migrating, so any code using RuntimeUnitOfWork is
			// able to reach the same database.
			RuntimeUnitOfWork.Initialize(factory);

			using (var session = factory.Create())
			{
				session.Open();
				new DatabaseMigratorUtility(session).Migrate(new CreateSchema());
			}
		}

		private static void Map(IDomainMappable d)
		{
			d.Entity<ServerUpdateQueueRecord>(e =>
			{
				// Each record has its id map accessed through the property, and the value maps
				// name the same columns that CreateSchema creates.
				e.Map(new IdPropertyMap<ServerUpdateQueueRecord, int>(x => x.ServerUpdateQueueRecordId).Access(Access.Property));
				e.Map(new ValuePropertyMap<ServerUpdateQueueRecord, string>(x => x.QueueName));
				e.Map(new ValuePropertyMap<ServerUpdateQueueRecord, string>(x => x.TypeName));
				e.Map(new ValuePropertyMap<ServerUpdateQueueRecord, byte[]>(x => x.Args));
				e.Map(new ValuePropertyMap<ServerUpdateQueueRecord, DateTime>(x => x.Created));
			});
			d.Entity<LogEntryRecord>(e =>
			{
				e.Map(new IdPropertyMap<LogEntryRecord, int>(x => x.LogEntryRecordId).Access(Access.Property));
				e.Map(new ValuePropertyMap<LogEntryRecord, string>(x => x.LogType));
				e.Map(new ValuePropertyMap<LogEntryRecord, string>(x => x.LogMessage));
				e.Map(new ValuePropertyMap<LogEntryRecord, DateTime>(x => x.Created));
			});
		}

		/// <summary>
		/// Both statements use IF NOT EXISTS, so running them against an existing database creates
		/// nothing new.
		/// </summary>
		private class CreateSchema : BaseMigration
		{
			public CreateSchema() : base(
				"CREATE TABLE IF NOT EXISTS ServerUpdateQueueRecord (ServerUpdateQueueRecordId INTEGER PRIMARY KEY AUTOINCREMENT, QueueName VARCHAR(200), TypeName VARCHAR(500), Args BLOB, Created INTEGER)",
				"CREATE TABLE IF NOT EXISTS LogEntryRecord (LogEntryRecordId INTEGER PRIMARY KEY AUTOINCREMENT, LogType VARCHAR(20), LogMessage TEXT, Created INTEGER)")
			{
			}
		}
	}
}
