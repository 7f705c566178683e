using System;

namespace Mivoza.Runtime.DataAccessLayer
{
	/// <summary>
	/// Server update queue record.
	/// </summary>
	public class ServerUpdateQueueRecord
	{
		/// <summary>
		/// Gets or sets the server update queue record identifier.
		/// </summary>
		/// <value>The server update queue record identifier.</value>
		public int ServerUpdateQueueRecordId { get; set; }

		/// <summary>
		/// Gets or sets the name of the queue.
		/// </summary>
		/// <value>The name of the queue.</value>
		public string QueueName { get; set; }

		/// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName { get; set; }

		/// <summary>
		/// Gets or sets the arguments.
		/// </summary>
		/// <value>The arguments.</value>
		public byte[] Args { get; set; }

		/// <summary>
		/// Gets or sets the queue item created date.
		/// </summary>
		/// <value>The queue item created date.</value>
		public DateTime Created { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerUpdateQueueRecord"/> class.
        /// </summary>
        public ServerUpdateQueueRecord()
        {
        }

        /// <summary>
        /// Gets or sets the created string.
        /// </summary>
        /// <value>The created string.</value>
		public string CreatedStr
        {
            get
            {
                // Only the date survives, formatted for the current culture; setting it back
                // parses with the same culture and yields midnight of that day.
                return Created.ToShortDateString();
            }
            set
            {
                Created = DateTime.Parse(value);
            }
        }

        /// <summary>
        /// Gets or sets the arguments string.
        /// </summary>
        /// <value>The arguments string.</value>
        public string ArgsStr
        {
            get
            {
                if (Args == null)
                {
                    return null;
                }
                // Args is read as raw UTF-16 units, two bytes per char; an odd length drops the
                // last byte, so 7 bytes give 3 chars.
                char[] chars = new char[Args.Length / sizeof(char)];
                System.Buffer.BlockCopy(Args, 0, chars, 0, chars.Length * sizeof(char));
                return new string(chars);
            }
            set
            {
                // value must not be null, even though the getter returns null for null Args; "ab"
                // becomes 4 bytes.
                byte[] bytes = new byte[value.Length * sizeof(char)];
                System.Buffer.BlockCopy(value.ToCharArray(), 0, bytes, 0, bytes.Length);
                Args = bytes;
            }
        }
	}
}
