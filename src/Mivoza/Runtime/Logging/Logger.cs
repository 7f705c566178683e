using System;
using Mivoza.Runtime.DataAccessLayer;

namespace Mivoza.Runtime.Logging
{
	/// <summary>
	/// Log entries kept in the Mivoza runtime database.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Writes a database row through LogEntryRepository, not a line in the Log file.
		/// </summary>
		public static void LogInfo(string message)
		{
			LogEntryRepository.Save(new LogEntryRecord { LogType = "INFO", LogMessage = message, Created = DateTime.Now });
		}

		public static void CleanupOldLogs(int days)
		{
			LogEntryRepository.DeleteExpiredLogs(days);
		}
	}
}
