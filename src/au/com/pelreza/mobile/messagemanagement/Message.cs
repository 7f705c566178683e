/*
 * A serializable data holder for one message, with a numeric id, subject, body, GUID string,
 * creation time and a flag for whether it was answered, each kept in a private field behind a
 * plain get/set property that does no checks.
 */
using System;

namespace au.com.pelreza.mobile.messagemanagement
{
	[Serializable]
	public class Message 
	{
		private int messageId; // int
		private String subject; // java.lang.String
		private String messageBody; // java.lang.String
		private String messageGUID; // java.lang.String
		/// <summary>
		/// Created is a DateTime value, so a message whose time was never set holds
		/// DateTime.MinValue rather than null.
		/// </summary>
		private DateTime created; // java.util.Date
		private bool respondedTo; // boolean

		public int MessageId
		{
			get { return messageId; }
			set { messageId = value; }
		}

		public String Subject
		{
			get { return subject; }
			set { subject = value; }
		}

		public String MessageBody
		{
			get { return messageBody; }
			set { messageBody = value; }
		}

		public String MessageGUID
		{
			get { return messageGUID; }
			set { messageGUID = value; }
		}

		public DateTime Created
		{
			get { return created; }
			set { created = value; }
		}

		public bool RespondedTo
		{
			get { return respondedTo; }
			set { respondedTo = value; }
		}
	}
}
