using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// BadResponseException thrown when a request is received but fails for some reason
    /// </summary>
    public class BadResponseException : FinxClientException
    {
        //
        // Constructors
        //
        public BadResponseException()
            : base()
        {
        }

        /// <summary>
        /// Passes the message to FinxClientException, and ResponseMessage stays null.
        /// </summary>
        public BadResponseException(string message): base(message)
        {
        }

        public BadResponseException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Keeps the HTTP response and uses its reason phrase as the message.
        /// </summary>
        public BadResponseException(HttpResponseMessage responseMessage) : base(responseMessage)
        {
        }
    }
}
