/*
 * Stores and reads ServerUpdateQueueRecord rows through static methods, each of which opens its
 * own unit of work with RuntimeUnitOfWork.Start and disposes it when its using block ends. The
 * nested QueueRecordCriteria selects the records in one queue that come before a given record. The
 * Find overload uses it to return those predecessors oldest first. GetQueueNames skips the entity
 * mapping and runs a raw SQL query to list each distinct queue name.
 */
using System;
using System.Collections.Generic;
using Mivoza.Runtime.DataLayer;
using Mivoza.Runtime.Logging;
using Catnap;
using Catnap.Citeria.Conditions;
using Catnap.Extensions;

namespace Mivoza.Runtime.DataAccessLayer
{
	public class ServerUpdateQueueRepository
	{
        public class QueueRecordCriteria : Criteria<ServerUpdateQueueRecord>
        {
            /// <summary>
            /// Finds the server update queue records sequence.
            /// </summary>
            /// <returns>The previous update queue records.</returns>
            /// <param name="queueName">Queue name.</param>
            /// <param name="currentRecordId">Current record identifier.</param>
            public QueueRecordCriteria FindPreviousRecords(string queueName, int currentRecordId)
            {
                // And groups both conditions, so a row must match the queue name and also have a
                // lower identifier. For example, queueName "A" with currentRecordId 10 matches
                // records of queue A with identifiers below 10, but not record 10 itself, because
                // Less is strict.
                base.And((and) =>
                {
                    and.Equal("QueueName", queueName);
                    and.Less("ServerUpdateQueueRecordId", currentRecordId);
                });
                return this;
            }
        }

        public static IList<ServerUpdateQueueRecord> Find()
        {
            List<ServerUpdateQueueRecord> records = null;
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                records = (List<ServerUpdateQueueRecord>)uow.Session.List<ServerUpdateQueueRecord>();
                // Sorted in memory in ascending identifier order, so the list follows insertion
                // order by identifier.
                records.Sort((a, b) => a.ServerUpdateQueueRecordId.CompareTo(b.ServerUpdateQueueRecordId));
            }
            return records;
        }

        public static IList<ServerUpdateQueueRecord> Find(string queueName, int currentRecordId)
        {
            List<ServerUpdateQueueRecord> records = null;
            using(IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                // The criteria object is built fresh on each call, so conditions from earlier
                // calls never add up.
                QueueRecordCriteria criteria = new QueueRecordCriteria().FindPreviousRecords(queueName,currentRecordId);
                records = (List<ServerUpdateQueueRecord>) uow.Session.List<ServerUpdateQueueRecord>(criteria);
                // Ascending order puts the earliest queued predecessor first.
                records.Sort((a, b) => a.ServerUpdateQueueRecordId.CompareTo(b.ServerUpdateQueueRecordId));
            }
            return records;
        }

        public static ServerUpdateQueueRecord Get(int recordId)
        {
            ServerUpdateQueueRecord record = null;
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                // The result is whatever the session returns for this identifier; record starts as
                // null and is returned as set here.
                record = uow.Session.Get<ServerUpdateQueueRecord>(recordId);
            }
            return record;
        }

        public static void Save(ServerUpdateQueueRecord record)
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
                uow.Session.Delete<ServerUpdateQueueRecord>(recordId);
            }
        }

        public static string[] GetQueueNames()
        {
            // The SQL takes no parameters, so the empty argument array is passed; the table and
            // column names match the record type and its QueueName property.
            string[] queueNames = null;Catnap.DbCommandSpec commandSpec =
                new Catnap.DbCommandSpec()
                .SetCommandText(
                "select distinct q.QueueName from ServerUpdateQueueRecord q",
                                new object[] { });
            IList<IDictionary<string, object>> results = null;
            using (IUnitOfWork uow = RuntimeUnitOfWork.Start())
            {
                results = uow.Session.ExecuteQuery(commandSpec);
                // The array is sized to the row count, so each result row fills exactly one slot,
                // in the order the rows come back.
                queueNames = new string[results.Count];
                int index = 0;
                foreach (IDictionary<string, object> row in results)
                {
                    object value;
                    // If the column is missing, TryGetValue leaves value null, and "as string"
                    // also gives null for a non-string value, so that slot holds null.
                    row.TryGetValue("QueueName", out value);
                    queueNames[index++] = value as string;
                }
            }
            return queueNames;
        }
    }
}
