// Stand-in for the Catnap ORM: configuration of a session factory for a SQLite database.
using System;
using Catnap.Database.Sqlite;
using Catnap.Mapping;
using Microsoft.Data.Sqlite;

namespace Catnap.Configuration
{
	public static class Configure
	{
		public static SessionFactoryConfiguration ConnectionString(string connectionString)
		{
			return new SessionFactoryConfiguration(connectionString);
		}
	}

	public class SessionFactoryConfiguration
	{
		readonly string connectionString;
		readonly DomainMap domain = new DomainMap();
		SqliteAdapter adapter;

		internal SessionFactoryConfiguration(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public SessionFactoryConfiguration DatabaseAdapter(SqliteAdapter databaseAdapter)
		{
			adapter = databaseAdapter;
			return this;
		}

		public SessionFactoryConfiguration Domain(Action<IDomainMappable> mapping)
		{
			mapping(domain);
			return this;
		}

		// Unpooled, so a closed unit of work really closes the file; foreign keys stay off as on iOS.
		public ISessionFactory Build()
		{
			var builder = new SqliteConnectionStringBuilder(connectionString) { Pooling = false, ForeignKeys = false };
			return new SessionFactory(builder.ToString(), adapter, domain);
		}
	}
}

namespace Catnap.Database.Sqlite
{
	public class SqliteAdapter
	{
		readonly Type connectionType;

		public SqliteAdapter(Type connectionType)
		{
			this.connectionType = connectionType;
		}

		internal SqliteConnection CreateConnection()
		{
			return (SqliteConnection)Activator.CreateInstance(connectionType);
		}
	}
}
