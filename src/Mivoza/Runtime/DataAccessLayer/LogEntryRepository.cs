/*
 * Reads, saves and deletes LogEntryRecord rows through static methods, each of which opens its own
 * unit of work with RuntimeUnitOfWork.Start and disposes it when its using block ends. Find
 * returns every entry sorted by identifier. DeleteExpiredLogs builds a cutoff date, selects older
 * entries through LogCriteria, and deletes them one at a time within a single unit of work.
 */
using System;
using System.Collections.Generic;
using Mivoza.Runtime.DataLayer;
using Catnap.Citeria.Conditions;
using Catnap;

namespace Mivoza.Runtime.DataAccessLayer
{
	public class LogEntryRepository
	{
        public static IList<LogEntryRecord> Find()
        {
            List<LogEntryRecord> records = null;
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {

                records = (List<LogEntryRecord>)uow.Session.List<LogEntryRecord>();
                // The sort runs in memory after loading, so callers get entries in ascending
                // identifier order.
                records.Sort((a, b) => a.LogEntryRecordId.CompareTo(b.LogEntryRecordId));
            }
            return records;
        }

        public static void Save(LogEntryRecord record)
        {
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                uow.Session.SaveOrUpdate(record);
            }
        }

        public static void Delete(int recordId)
        {
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                uow.Session.Delete<LogEntryRecord>(recordId);
            }
        }

        public static void DeleteExpiredLogs(int days)
        {
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                // For example, with days = 30 the cutoff is now minus 30 days; with days = 0 the
                // cutoff is now, so every entry created up to this moment matches.
                DateTime expiryDate = DateTime.Now.AddDays(-days);
                LogCriteria criteria = new LogCriteria().ByOlderThan(expiryDate);
                List<LogEntryRecord> records = (List<LogEntryRecord>)uow.Session.List<LogEntryRecord>(criteria);
                if (records != null)
                {
                    foreach (LogEntryRecord record in records)
                    {
                        // Each match is deleted by its identifier inside the same unit of work
                        // that listed it.
                        uow.Session.Delete<LogEntryRecord>(record.LogEntryRecordId);
                    }
                }
            }
        }
    }
}
