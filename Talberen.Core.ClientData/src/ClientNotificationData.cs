namespace Talberen.Core.ClientData
{
    /// <summary>
    /// Payload carried by a client notification: a message text and whether the reported operation
    /// succeeded.
    /// </summary>
    public class ClientNotificationData
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClientNotificationData"/> is success.
        /// </summary>
        /// <value>
        ///   <c>true</c> if success; otherwise, <c>false</c>.
        /// </value>
        public bool Success { get; set; }
    }
}
