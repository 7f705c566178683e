using System;
using System.IO;
using System.Linq;
using Catnap;
using Catnap.Configuration;
using Catnap.Domain.Map;
using Catnap.Fluently;
using Catnap.Database.Sqlite;
using Catnap.Migration;
using Mono.Data.Sqlite;
using Mivoza.Runtime.Logging;

namespace ZalraVan.DataLayer
{
  public class DatabaseHelper
  {
    /// <summary>
    /// Schema version the code targets. It is written into user_version after a fresh build and
    /// matches the end of the upgrade chain in Upgrade, so raising it needs a matching case there.
    /// </summary>
    private const int Version = 8;
    private string dbPath; 

		public string DBPath 
		{
			get { return dbPath; }
			set { dbPath = value; }
		}      

    /// <summary>
    /// Only a file name is taken, and it is joined onto the personal folder, so the same name
    /// always maps to the same file. With dropSchema true any existing file is removed first, so
    /// the schema is built from scratch.
    /// </summary>
    public DatabaseHelper(string databaseName, bool dropSchema)
    {
      var docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      dbPath = Path.Combine(docPath, databaseName);      

      if (dropSchema)
      {
        if (File.Exists(dbPath))
        {
          File.Delete(dbPath);          
          Log.LogInfo("Deleted database " + databaseName + " from " + docPath);
        }        
        buildDatabase(configure(dbPath), buildSchema());
      }
      else if (File.Exists(dbPath))
      {
        // The returned factory is not kept here; the call is needed for its UnitOfWork.Initialize
        // step, which CheckVersion relies on.
        configure(dbPath);
        CheckVersion();
      }
      else
      {
        buildDatabase(configure(dbPath), buildSchema());
      }
    }
    
    /// <summary>
    /// Removes the file only; the factory registered with UnitOfWork still points at this path.
    /// </summary>
    public void Drop()
    {      
      if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
      {
        File.Delete(dbPath);
      }
    }

    private CreateSchema_Sqlite buildSchema()
    {
      return new CreateSchema_Sqlite();
    }   

    /// <summary>
    /// Runs the full create-schema migration on one session from the given factory and stamps
    /// user_version with Version on that same session. A new file therefore goes straight to the
    /// current version without running any upgrade step.
    /// </summary>
    private void buildDatabase(ISessionFactory sessionFactory, IDatabaseMigration createSchema)
    {
      using (var session = sessionFactory.Create())
      {
        session.Open();

        var migrator = new DatabaseMigratorUtility(session);

        migrator.Migrate(createSchema);

        setDatabaseVersion(Version, session);
      }      
    }

    private ISessionFactory configure(string databasePath)
    {
      var configure = Configure.ConnectionString("Data source=" + databasePath);

      var adapter = new SqliteAdapter(typeof(SqliteConnection));
      configure.DatabaseAdapter(adapter);
      configure.Domain(DomainMapping.Get());
      var factory = configure.Build();
      // Registers the factory so that UnitOfWork.Start in the version and upgrade methods opens
      // sessions on this database.
      UnitOfWork.Initialize(factory);

      return factory;
    }

    /// <summary>
    /// Only a stored version lower than Version triggers Upgrade; an equal or higher one leaves the
    /// file as it is.
    /// </summary>
    private void CheckVersion()
    {
      var currentVersion = getDatabaseVersion();

      if (Version == currentVersion)
      {
        Log.LogDebug("DatabaseHelper::CheckVersion - No upgrade required (Version = " + Version + ")");
      }
      else if (Version > currentVersion)
      {
        Log.LogInfo("DatabaseHelper::CheckVersion - Upgrade required (Required Version = " + Version + ", Current Version = " + currentVersion + ")");
        Upgrade (currentVersion, Version);
      }
    }

    private int getDatabaseVersion()
    {
      // SQLite reports 0 for user_version on a file where it was never set, so such a file
      // upgrades starting from step 0 to 1.
      var currentVersion = -1;

      var sql = "PRAGMA user_version;";

      using (var unitOfWork = UnitOfWork.Start())
      {
        var command = new DbCommandSpec().SetCommandText(sql);
        currentVersion = Convert.ToInt32(unitOfWork.Session.ExecuteScalar(command));
      }

      return currentVersion;
    }

    private void setDatabaseVersion(int version)
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        setDatabaseVersion(version, unitOfWork.Session);
      }
    }

    private void setDatabaseVersion(int version, ISession session)
    {
      var sql = string.Format("PRAGMA user_version = {0};", version);
      var command = new DbCommandSpec().SetCommandText(sql);
      session.ExecuteNonQuery(command);
    }


    /// <summary>
    /// Each case runs one migration, records the new version, then jumps with goto to the next
    /// case. For example, oldVersion 5 runs 5 to 6 and sets 6, case 6 runs 6 to 7 and sets 7, then
    /// case 7 runs 7 to 8, sets 8 and breaks. newVersion only gates entry, because the chain always
    /// ends at 8, and an oldVersion outside 0 to 7 runs nothing.
    /// </summary>
    private void Upgrade(int oldVersion, int newVersion)
    {
      if (newVersion > oldVersion) 
      {
        switch (oldVersion) {
        case 0:
          UpgradeDatabase0To1();
          setDatabaseVersion(1);
          goto case 1;
        case 1:
          UpgradeDatabase1To2();
          setDatabaseVersion(2);
          goto case 2;
        case 2:
          UpgradeDatabase2To3();
          setDatabaseVersion(3);
          goto case 3;
        case 3:
          UpgradeDatabase3To4();
          setDatabaseVersion(4);
          goto case 4;
        case 4:
          UpgradeDatabase4To5();
          setDatabaseVersion(5);
          goto case 5;
        case 5:
          UpgradeDatabase5To6();
          setDatabaseVersion(6);
          goto case 6;
        case 6:
          UpgradeDatabase6To7();
          setDatabaseVersion(7);
          goto case 7;
        case 7:
          UpgradeDatabase7To8();
          setDatabaseVersion(8);
          break;
        default:
          break;
        }
      }
    }

    /// <summary>
    /// Each step method opens its own unit of work and applies one migration class. Upgrade writes
    /// the version stamp afterwards in a separate unit of work.
    /// </summary>
    private void UpgradeDatabase0To1()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase0To1_Sqlite()
        );
      }
    }

    private void UpgradeDatabase1To2()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase1To2_Sqlite()
        );
      }
    }

    private void UpgradeDatabase2To3()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase2To3_Sqlite()
        );
      }
    }

    private void UpgradeDatabase3To4()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase3To4_Sqlite()
        );
      }
    }

    private void UpgradeDatabase4To5()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase4To5_Sqlite()
        );
      }
    }

    private void UpgradeDatabase5To6()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase5To6_Sqlite()
        );
      }
    }

    private void UpgradeDatabase6To7()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase6To7_Sqlite()
        );
      }
    }

    /// <summary>
    /// Last step of the chain; case 7 in Upgrade breaks after it instead of jumping on.
    /// </summary>
    private void UpgradeDatabase7To8()
    {
      using (var unitOfWork  = UnitOfWork.Start())
      {
        var migrator = new DatabaseMigratorUtility(unitOfWork.Session);

        migrator.Migrate(
          new UpgradeDatabase7To8_Sqlite()
        );
      }
    }

  }
}
