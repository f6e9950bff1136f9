/*
 * Contract for opening and closing MSMQ-backed receiving hosts per message type and host, and for
 * administering local private queues.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MelriTro.QMS.QueueContracts
{
    public interface IFinxServiceBus
    {
        void CreateSubscription(MessageType subscriptionName);
        void CreateSubscription(MessageType subscriptionName, List<string> NodeNames, string endpoint = null);
        bool IsServiceOpen(MessageType messageType, string host);
        /// <summary>
        /// FinxServiceBus treats the first argument as a bare private queue name, not a full
        /// endpoint.
        /// </summary>
        bool SetPermission(string endpoint, string username);
        List<QueueInformation> GetQueuesDetail(List<string> QueueEndpoints);
        bool UpdateQueueJournaling(string QueueName, bool UseJournalQueue);
        void RemoveSubscription(string subscriptionName, List<string> host);
    }
}
