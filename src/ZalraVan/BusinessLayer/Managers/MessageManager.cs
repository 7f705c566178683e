/*
 * Stores server messages locally, keyed by MessageGUID, and sends acknowledgements and message
 * fetches through task queue objects. SaveMessage is the single save path and merges with any
 * existing row.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.DataAccessLayer;

namespace ZalraVan.BusinessLayer.Managers
{
    // The driver's messages: kept in Messages (one row per MessageGUID), fetched and acknowledged through the queue.
    public static class MessageManager
    {
        public static void SaveServerMessages(List<Message> messages)
        {
            foreach (var message in messages)
                SaveMessage(message);
        }

        public static void SaveMessage(Message message)
        {
            // When the GUID is already stored, the incoming copy takes the local row's id and
            // RespondedTo flag. A re-sent message then updates that row and keeps an
            // acknowledgement made on the device.
            var existing = MessageRepository.GetMessageByGUID(message.MessageGUID);
            if (existing != null)
            {
                message.MessageId = existing.MessageId;
                message.RespondedTo = existing.RespondedTo;
            }
            MessageRepository.Save(message);
        }

        public static IList<Message> GetMessages()
        {
            return MessageRepository.Find();
        }

        public static void DeleteMessage(int messageId)
        {
            MessageRepository.Delete(messageId);
        }

        public static void AcknowledgeMessage(string messageGUID)
        {
            var message = MessageRepository.GetMessageByGUID(messageGUID);
            if (message != null)
            {
                message.RespondedTo = true;
                MessageRepository.Save(message);
            }
            // The acknowledgement is queued for the server even when no local message has that
            // GUID.
            new TaskQueueAcknowledgeMessage(messageGUID, ZalraVan.Settings.IOS.Settings.DeviceID).Enqueue();
        }

        public static void GetMessageFromServer(string messageGUID, Action done, bool invoke)
        {
            // With invoke true the fetch runs now; with false it is queued.
            var task = new TaskQueueGetMessage(messageGUID, done);
            if (invoke)
                task.Invoke();
            else
                task.Enqueue();
        }
    }
}
