// Stand-in for the Catnap ORM: sessions, units of work and commands, run on Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Catnap.Citeria.Conditions;
using Catnap.Database.Sqlite;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using Microsoft.Data.Sqlite;

namespace Catnap
{
	public interface ISessionFactory
	{
		ISession Create();
	}

	public interface ISession : IDisposable
	{
		void Open();
		IList<T> List<T>();
		IList<T> List<T>(ICriteria<T> criteria);
		T Get<T>(object id);
		void SaveOrUpdate<T>(T entity);
		void SaveOrUpdate<T>(T entity, string parentIdColumn, object parentId);
		void Delete<T>(object id);
		void ExecuteNonQuery(DbCommandSpec command);
		object ExecuteScalar(DbCommandSpec command);
		IList<IDictionary<string, object>> ExecuteQuery(DbCommandSpec command);
	}

	public interface IUnitOfWork : IDisposable
	{
		ISession Session { get; }
	}

	// One connection and one IMMEDIATE transaction, committed on Dispose.
	public class UnitOfWork : IUnitOfWork
	{
		static ISessionFactory factory;
		[ThreadStatic] static UnitOfWork current;
		readonly Session session;

		public UnitOfWork(ISessionFactory sessionFactory)
		{
			session = (Session)sessionFactory.Create();
			session.Open();
			session.Begin();
		}

		public ISession Session
		{
			get { return session; }
		}

		public static IUnitOfWork Current
		{
			get { return current; }
		}

		public static void Initialize(ISessionFactory sessionFactory)
		{
			factory = sessionFactory;
		}

		// Inside a running unit of work on this thread, joins it instead of opening a second one.
		public static IUnitOfWork Start()
		{
			if (current != null)
				return new Joined(current.session);
			return current = new UnitOfWork(factory);
		}

		public void Dispose()
		{
			if (current == this)
				current = null;
			try
			{
				session.Commit();
			}
			finally
			{
				session.Dispose();
			}
		}

		class Joined : IUnitOfWork
		{
			readonly ISession session;

			internal Joined(ISession session)
			{
				this.session = session;
			}

			public ISession Session
			{
				get { return session; }
			}

			public void Dispose()
			{
			}
		}
	}

	public static class Criteria
	{
		public static ICriteria<T> For<T>()
		{
			return new Criteria<T>();
		}
	}

	public class Repository<T>
	{
	}

	public class DbCommandSpec
	{
		internal string CommandText;
		internal readonly List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();

		public DbCommandSpec SetCommandText(string commandText, params object[] args)
		{
			CommandText = commandText;
			return this;
		}

		// The lambda's parameter name is the SQL parameter name: AddParameter(ImageId => id) binds @ImageId.
		public DbCommandSpec AddParameter(Func<string, object> parameter)
		{
			var name = parameter.Method.GetParameters()[0].Name;
			Parameters.Add(new KeyValuePair<string, object>("@" + name, parameter(name)));
			return this;
		}

		internal string Param(object value)
		{
			var name = "@p" + Parameters.Count;
			Parameters.Add(new KeyValuePair<string, object>(name, value));
			return name;
		}
	}

	internal class SessionFactory : ISessionFactory
	{
		internal readonly string ConnectionString;
		internal readonly SqliteAdapter Adapter;
		internal readonly DomainMap Domain;

		internal SessionFactory(string connectionString, SqliteAdapter adapter, DomainMap domain)
		{
			ConnectionString = connectionString;
			Adapter = adapter;
			Domain = domain;
		}

		public ISession Create()
		{
			return new Session(this);
		}
	}

	internal class Session : ISession
	{
		readonly SessionFactory factory;
		SqliteConnection connection;
		SqliteTransaction transaction;

		internal Session(SessionFactory factory)
		{
			this.factory = factory;
		}

		public void Open()
		{
			connection = factory.Adapter.CreateConnection();
			connection.ConnectionString = factory.ConnectionString;
			connection.Open();
			ExecuteNonQuery(new DbCommandSpec().SetCommandText("PRAGMA journal_mode = WAL;"));
		}

		internal void Begin()
		{
			transaction = connection.BeginTransaction(false);
		}

		internal void Commit()
		{
			transaction.Commit();
		}

		public void Dispose()
		{
			if (transaction != null)
				transaction.Dispose();
			if (connection != null)
				connection.Dispose();
		}

		public IList<T> List<T>()
		{
			return List<T>(null);
		}

		public IList<T> List<T>(ICriteria<T> criteria)
		{
			var map = factory.Domain.For(typeof(T));
			var spec = new DbCommandSpec();
			var where = criteria == null ? "" : ((Criteria<T>)criteria).ToSql(map, spec);
			spec.CommandText = "SELECT * FROM " + Quote(map.Table) + (where.Length > 0 ? " WHERE " + where : "");
			return (List<T>)Load(map, spec, typeof(T));
		}

		public T Get<T>(object id)
		{
			return (T)Get(factory.Domain.For(typeof(T)), id);
		}

		public void SaveOrUpdate<T>(T entity)
		{
			Save(entity, null, null);
		}

		public void SaveOrUpdate<T>(T entity, string parentIdColumn, object parentId)
		{
			Save(entity, parentIdColumn, parentId);
		}

		public void Delete<T>(object id)
		{
			var map = factory.Domain.For(typeof(T));
			var spec = new DbCommandSpec();
			spec.CommandText = "DELETE FROM " + Quote(map.Table) + " WHERE " + Quote(map.Id.Column) + " = " + spec.Param(id);
			ExecuteNonQuery(spec);
		}

		public void ExecuteNonQuery(DbCommandSpec command)
		{
			using (var c = Command(command))
				c.ExecuteNonQuery();
		}

		public object ExecuteScalar(DbCommandSpec command)
		{
			using (var c = Command(command))
				return c.ExecuteScalar();
		}

		public IList<IDictionary<string, object>> ExecuteQuery(DbCommandSpec command)
		{
			var rows = new List<IDictionary<string, object>>();
			using (var c = Command(command))
			using (var reader = c.ExecuteReader())
			{
				while (reader.Read())
				{
					var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < reader.FieldCount; i++)
						row[reader.GetName(i)] = reader.GetValue(i);
					rows.Add(row);
				}
			}
			return rows;
		}

		SqliteCommand Command(DbCommandSpec spec)
		{
			var c = connection.CreateCommand();
			c.Transaction = transaction;
			c.CommandText = spec.CommandText;
			foreach (var p in spec.Parameters)
				c.Parameters.AddWithValue(p.Key, ToDb(p.Value));
			return c;
		}

		object Get(EntityMap map, object id)
		{
			var spec = new DbCommandSpec();
			spec.CommandText = "SELECT * FROM " + Quote(map.Table) + " WHERE " + Quote(map.Id.Column) + " = " + spec.Param(id);
			var list = Load(map, spec, map.Type);
			return list.Count > 0 ? list[0] : null;
		}

		IList Load(EntityMap map, DbCommandSpec spec, Type elementType)
		{
			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
			foreach (var row in ExecuteQuery(spec))
			{
				var entity = Activator.CreateInstance(map.Type, true);
				foreach (var p in map.Properties)
				{
					if (p.Kind == MapKind.List)
					{
						var itemMap = factory.Domain.For(p.ItemType);
						var items = new DbCommandSpec();
						items.CommandText = "SELECT * FROM " + Quote(itemMap.Table) + " WHERE " + Quote(p.ParentColumn) + " = " + items.Param(row[map.Id.Column]);
						p.Set(entity, Load(itemMap, items, p.ItemType));
					}
					else if (row.TryGetValue(p.Column, out var value))
					{
						if (p.Kind != MapKind.BelongsTo)
							p.Set(entity, FromDb(value, p.Type));
						else if (value != DBNull.Value)
							p.Set(entity, Get(factory.Domain.For(p.Type), value));
					}
				}
				list.Add(entity);
			}
			return list;
		}

		void Save(object entity, string parentColumn, object parentId)
		{
			var map = factory.Domain.For(entity.GetType());
			var spec = new DbCommandSpec();
			var columns = new List<string>();
			var values = new List<string>();
			foreach (var p in map.Properties)
			{
				if (p.Kind == MapKind.Value)
				{
					columns.Add(Quote(p.Column));
					values.Add(spec.Param(p.Get(entity)));
				}
				else if (p.Kind == MapKind.BelongsTo)
				{
					var reference = p.Get(entity);
					columns.Add(Quote(p.Column));
					values.Add(spec.Param(reference == null ? null : factory.Domain.For(reference.GetType()).Id.Get(reference)));
				}
			}
			if (parentColumn != null)
			{
				columns.Add(Quote(parentColumn));
				values.Add(spec.Param(parentId));
			}

			var id = map.Id.Get(entity);
			if (Convert.ToInt64(id) == 0)
			{
				spec.CommandText = columns.Count == 0 ? "INSERT INTO " + Quote(map.Table) + " DEFAULT VALUES"
					: "INSERT INTO " + Quote(map.Table) + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
				ExecuteNonQuery(spec);
				id = Convert.ChangeType(ExecuteScalar(new DbCommandSpec().SetCommandText("SELECT last_insert_rowid()")), map.Id.Type);
				map.Id.Set(entity, id);
			}
			else if (columns.Count > 0)
			{
				for (int i = 0; i < columns.Count; i++)
					columns[i] += " = " + values[i];
				spec.CommandText = "UPDATE " + Quote(map.Table) + " SET " + string.Join(", ", columns) + " WHERE " + Quote(map.Id.Column) + " = " + spec.Param(id);
				ExecuteNonQuery(spec);
			}

			foreach (var p in map.Properties)
			{
				if (p.Kind != MapKind.List || !(p.Get(entity) is IEnumerable items))
					continue;
				var itemMap = factory.Domain.For(p.ItemType);
				var delete = new DbCommandSpec();
				var kept = new List<string>();
				foreach (var item in items)
				{
					Save(item, p.ParentColumn, id);
					var itemId = itemMap.Id.Get(item);
					if (Convert.ToInt64(itemId) != 0)
						kept.Add(delete.Param(itemId));
				}
				delete.CommandText = "DELETE FROM " + Quote(itemMap.Table) + " WHERE " + Quote(p.ParentColumn) + " = " + delete.Param(id)
					+ (kept.Count > 0 ? " AND " + Quote(itemMap.Id.Column) + " NOT IN (" + string.Join(", ", kept) + ")" : "");
				ExecuteNonQuery(delete);
			}
		}

		static string Quote(string name)
		{
			return "\"" + name + "\"";
		}

		// DateTime is stored as ticks, bool as 0/1.
		static object ToDb(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is DateTime date)
				return date.Ticks;
			if (value is bool flag)
				return flag ? 1L : 0L;
			return value;
		}

		static object FromDb(object value, Type type)
		{
			if (value == DBNull.Value)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target == typeof(DateTime))
				return new DateTime(Convert.ToInt64(value));
			if (target == typeof(bool))
				return Convert.ToInt64(value) != 0;
			if (target.IsInstanceOfType(value))
				return value;
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}
	}
}
