// Stand-in for Mono.Data.Sqlite: the connection type handed to Catnap's SqliteAdapter, on Microsoft.Data.Sqlite.
namespace Mono.Data.Sqlite
{
	/// <summary>
	/// Mono.Data.Sqlite's own connection derives from DbConnection, but this one is a
	/// Microsoft.Data.Sqlite connection.
	/// </summary>
	public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
	{
	}
}
