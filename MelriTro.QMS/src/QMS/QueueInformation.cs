/*
 * Snapshot of one local private MSMQ queue's name and settings, filled by
 * FinxServiceBus.GetQueuesDetail.
 */
using System.Messaging;
using System.ServiceModel;

namespace MelriTro.QMS
{
    public struct QueueInformation
    {
        public string QueueName;
        public string AccessMode;
        public bool Authenticate;
        public bool CanRead;
        public bool CanWrite;
        public bool UseJournalQueue;
        public bool Transactional;
    }
}
