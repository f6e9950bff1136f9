using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// This is used to communicate all exceptions happening in contacting Talberen Cloud server
    /// </summary>
    [Serializable]
    public class FinxClientException : System.Exception
    {
        /// <summary>
        /// The HttpResponseMessage is not serializable, so this field is lost if the exception is
        /// serialized.
        /// </summary>
        private HttpResponseMessage responseMessage;
        //
        // Constructors
        //
        /// <summary>
        /// default
        /// </summary>
        public FinxClientException()
            : base()
        {
        }

        /// <summary>
        /// With message 
        /// </summary>
        /// <param name="message">message to be sent</param>
        public FinxClientException(string message) : base(message)
        {
        }

        /// <summary>
        /// with inner exception
        /// </summary>
        /// <param name="message">message to be sent</param>
        /// <param name="inner">Inner exception to be sent</param>
        public FinxClientException(string message, System.Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// with http response 
        /// </summary>
        /// <param name="responseMessage">Http response message</param>
        public FinxClientException(HttpResponseMessage responseMessage) : base(responseMessage.ReasonPhrase)
        {
            // The response is held by reference, so disposing it elsewhere affects what
            // ResponseMessage returns.
            this.responseMessage = responseMessage;
        }

        /// <summary>
        /// Attached http response message
        /// </summary>
        public HttpResponseMessage ResponseMessage
        {
            get
            {
                return responseMessage;
            }
        }
    }
}
