/*
 * Writes timestamped log lines to a per-device file under Personal/Logs. Lines written before
 * Initialise collect in pending. Initialise moves the previous run's log to the old file name,
 * writes out the collected text and sets pending to null, so every later Write appends straight to
 * the file. All file access and the pending switch happen under the sync lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Mivoza.Runtime.Logging
{
	/// <summary>
	/// Thread safe file log. The log of the previous run is kept as the old log.
	/// </summary>
	public static class Log
	{
		private static readonly object sync = new object();
		/// <summary>
		/// A non-null pending means Initialise has not run yet; it is never set back once it is
		/// null.
		/// </summary>
		private static StringBuilder pending = new StringBuilder();
		private static string logFileName;
		private static string oldLogFileName;

		public static void Initialise(string deviceId)
		{
			lock (sync)
			{
				var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Logs");
				Directory.CreateDirectory(folder);
				logFileName = Path.Combine(folder, "ZalraVan-" + deviceId + ".log");
				oldLogFileName = Path.Combine(folder, "ZalraVan-" + deviceId + ".old.log");

				if (File.Exists(logFileName))
				{
					// Overwriting with Copy and then deleting keeps only one previous run as the
					// old log.
					File.Copy(logFileName, oldLogFileName, true);
					File.Delete(logFileName);
				}

				// On a second Initialise, pending is already null, so the file is rotated again
				// and an empty string is written.
				File.AppendAllText(logFileName, pending == null ? string.Empty : pending.ToString());
				pending = null;
			}
		}

		public static void LogDebug(string message)
		{
			Write("DEBUG", message, null);
		}

		public static void LogInfo(string message)
		{
			Write("INFO", message, null);
		}

		public static void LogWarn(string message)
		{
			Write("WARN", message, null);
		}

		public static void LogWarn(string message, Exception ex)
		{
			Write("WARN", message, ex);
		}

		public static void LogError(string message)
		{
			Write("ERROR", message, null);
		}

		public static void LogError(Exception ex)
		{
			Write("ERROR", null, ex);
		}

		public static void LogErrorStr(string message, Exception ex)
		{
			Write("ERROR", message, ex);
		}

		public static string GetLogFileName()
		{
			return logFileName;
		}

		public static string GetLogFileText()
		{
			lock (sync)
			{
				// Before Initialise, logFileName is null and File.Exists returns false, so empty
				// text is returned.
				return File.Exists(logFileName) ? File.ReadAllText(logFileName) : string.Empty;
			}
		}

		public static bool OldLogExists()
		{
			// This is false before Initialise because the name is still null.
			return oldLogFileName != null && File.Exists(oldLogFileName);
		}

		public static string GetOldLogFileName()
		{
			return oldLogFileName;
		}

		public static string GetOldLogFileText()
		{
			lock (sync)
			{
				return OldLogExists() ? File.ReadAllText(oldLogFileName) : string.Empty;
			}
		}

		public static void DeleteLogFile()
		{
			lock (sync)
			{
				if (File.Exists(logFileName))
				{
					// Later Writes create the file again, because AppendAllText creates a missing
					// file.
					File.Delete(logFileName);
				}
			}
		}

		private static void Write(string level, string message, Exception ex)
		{
			// The line is built outside the lock to keep the lock short; it holds the time to
			// milliseconds, the level and the managed thread id in brackets, then the message,
			// with any exception added after a space; a null message, as from LogError(Exception),
			// formats as empty.
			var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}{5}", DateTime.Now, level,
				Thread.CurrentThread.ManagedThreadId, message, ex == null ? "" : " " + ex, Environment.NewLine);

			lock (sync)
			{
				if (pending != null)
				{
					pending.Append(line);
				}
				else
				{
					File.AppendAllText(logFileName, line);
				}
			}
		}
	}
}
