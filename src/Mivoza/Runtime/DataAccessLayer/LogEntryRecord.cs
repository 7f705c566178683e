using System;

namespace Mivoza.Runtime.DataAccessLayer
{
	/// <summary>
	/// Log Entry Record.
	/// </summary>
	public class LogEntryRecord
	{
        /// <summary>
        /// Gets or sets the log entry record identifier.
        /// </summary>
        /// <value>The log entry record identifier.</value>
        public int LogEntryRecordId { get; set; }

		/// <summary>
		/// Gets or sets the type of log.
		/// </summary>
		/// <value>The type of log.</value>
		public string LogType { get; set; }

		/// <summary>
		/// Gets or sets the log message.
		/// </summary>
		/// <value>The log message.</value>
		public string LogMessage { get; set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="LogEntryRecord"/> class.
		/// </summary>
		public LogEntryRecord()
		{
		}

	    /// <summary>
		/// Gets or sets when the record was created.
		/// </summary>
		/// <value>When the messge was created.</value>
		public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the created string.
        /// </summary>
        /// <value>The created string.</value>
        public string CreatedStr
        {
            get
            {
                // Short date form drops the time of day, so writing this value back through the
                // setter sets Created to midnight of that day.
                return Created.ToShortDateString();
            }
            set
            {
                // Parsing uses the current culture, and a null or unparsable string throws rather
                // than leaving Created unchanged.
                Created = DateTime.Parse(value);
            }
        }
	}
}
