/*
 * Builds a Catnap query condition that selects log entry records whose Created value is at or
 * before a given date.
 */
using System;
using Catnap.Citeria.Conditions;
using Catnap;
using Catnap.Extensions;

namespace Mivoza.Runtime.DataAccessLayer
{
	public class LogCriteria : Criteria<LogEntryRecord> 
	{
		public LogCriteria ByOlderThan(DateTime expiryDate)
		{
			// LessOrEqual makes the cutoff inclusive, so an entry created exactly at expiryDate
			// also matches.
			base.LessOrEqual("Created", expiryDate);
			return this;
		}
	}
}
