using System.Collections.Generic;

namespace MelriTro.QMS.QueueContracts
{
    /// <summary>
    /// Senders add "MessageId" (a Guid) here, and the receiver reads that key.
    /// </summary>
    public class QueueMessage
    {
        /// <summary>
        /// For custom shareable attributes.
        /// </summary>
        public Dictionary<string, object> MessageProperties = new Dictionary<string, object>();
    }
}
