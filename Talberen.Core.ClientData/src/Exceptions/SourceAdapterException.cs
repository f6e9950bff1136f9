using System;

namespace Talberen.Core.ClientData.Exceptions
{
    /// <summary>
    /// Exception raised by source adapters that carries a notification id next to the message.
    /// </summary>
    public class SourceAdapterException : System.Exception
    {
        private string guid;

        /// <summary>
        /// Gets the notification id.
        /// </summary>
        /// <value>The notification id.</value>
        public string Guid
        {
            get { return this.guid; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceAdapterException" /> class.
        /// </summary>
        /// <param name="guid">The notification id.</param>
        /// <param name="message">The message.</param>
        public SourceAdapterException(string guid, string message)
            : base(message)
        {
            // The id is stored as given and can only be read back through Guid.
            this.guid = guid;
        }
    }
}
