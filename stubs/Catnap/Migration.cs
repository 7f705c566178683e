// Stand-in for the Catnap ORM: migrations, each a list of SQL statements run in order.
namespace Catnap.Migration
{
	public interface IDatabaseMigration
	{
	}

	public abstract class BaseMigration : IDatabaseMigration
	{
		internal readonly string[] Statements;

		protected BaseMigration(params string[] statements)
		{
			Statements = statements;
		}
	}

	public class DatabaseMigratorUtility
	{
		readonly ISession session;

		public DatabaseMigratorUtility(ISession session)
		{
			this.session = session;
		}

		public void Migrate(IDatabaseMigration migration)
		{
			foreach (var sql in ((BaseMigration)migration).Statements)
				session.ExecuteNonQuery(new DbCommandSpec().SetCommandText(sql));
		}
	}
}
