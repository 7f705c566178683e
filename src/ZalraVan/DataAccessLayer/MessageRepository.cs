/*
 * Static data access for Message records, with each method opening its own Catnap unit of work for
 * a single session call. GetMessageByGUID builds a MessageCriteria equality filter on messageGUID
 * and returns the first match or null. MessageCriteria's filter methods add one equality test each
 * and return the same instance for chaining.
 */
using Catnap;
using au.com.pelreza.mobile.drivermanagement;
using au.com.pelreza.mobile.messagemanagement;
using System.Collections.Generic;
using Catnap.Citeria.Conditions;
using Catnap.Citeria;

namespace ZalraVan.DataAccessLayer
{
	public class MessageRepository : Repository<Message>
    {
		public static IList<Message> Find ()
        {
			IList<Message> messageList = null;
            using (var scope = UnitOfWork.Start()) {
				messageList = scope.Session.List<Message>();
            }
			return messageList;
        }

	
		public static Message GetMessage(int messageId) 
        {
			Message message = null;

			using (var scope = UnitOfWork.Start()) {
				message = scope.Session.Get<Message>( messageId);
			}
			return message;
		}

		public static Message GetMessageByGUID(string MessageGUID) 
		{
			List<Message> messageList = null;
			using (var scope = UnitOfWork.Start()) {
				var criteria = new MessageCriteria ().ByMessageGUID(MessageGUID);
				messageList = (List<Message>)scope.Session.List <Message>(criteria);
			}

			// If several rows share the GUID, the first one returned wins; if none match, the
			// method returns null rather than throwing.
			if (messageList.Count > 0)
				return messageList [0];

			return null;
		}

		public static void Save(Message message) {
			using (var scope = UnitOfWork.Start()) {
				// SaveOrUpdate covers both a new message and one already stored.
				scope.Session.SaveOrUpdate(message);
			}
		}

        public static void Delete(int messageId) 
        {
			using (var scope = UnitOfWork.Start())
			{
				// This deletes by key alone, so the Message does not have to be loaded first.
				scope.Session.Delete<Message>(messageId);
			}
        }
    }

    public class MessageCriteria : Criteria<Message> {

		public MessageCriteria MessageByID(int messageId)
		{
			Equal ("ID", messageId);
			return this;
		}

		public MessageCriteria BySubject(string subject)
		{
			Equal ("subject", subject);
			return this;
		}

		public MessageCriteria ByMessageGUID(string MessageGUID)
		{
			Equal ("messageGUID", MessageGUID);
			return this;
		}

		public MessageCriteria Display()
		{
			return this;
		}
	}
}
