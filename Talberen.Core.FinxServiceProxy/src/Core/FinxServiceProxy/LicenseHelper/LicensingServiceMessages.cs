using System;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Holds the messages returned by our licensing service
    /// </summary>
    public class LicensingServiceMessages
    {
        /// <summary>
        /// Date time
        /// </summary>
        public DateTimeOffset CreationDateTimeOffset { get; set; }
        /// <summary>
        /// Entire message
        /// </summary>
        public string MessagesText { get; set; }
        /// <summary>
        /// Type of message : Information, Warning, Exception
        /// </summary>
        public LicensingServiceMessagesTypes MessageType { get; set; }
    }
}
