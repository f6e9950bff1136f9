using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// ConnectException thrown when an issue occurs with the physical connection to the API server.
    /// </summary>
    public class ConnectException : FinxClientException
    {
        //
        // Constructors
        //
        public ConnectException() : base()
        {
        }
        /// <summary>
        /// Used for connection failures where no HTTP response may exist, so ResponseMessage is
        /// null.
        /// </summary>
        public ConnectException(string message) : base(message)
        {
        }

        public ConnectException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// A null response throws in the base constructor.
        /// </summary>
        public ConnectException(HttpResponseMessage responseMessage) : base(responseMessage)
        {
        }
    }
}
