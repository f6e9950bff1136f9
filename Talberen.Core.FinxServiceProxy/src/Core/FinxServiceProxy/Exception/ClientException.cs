/*
 * Exception for a failed Finx response, adding nothing to BadResponseException; each constructor
 * forwards to the matching base constructor, and the response form keeps the response and uses its
 * reason phrase as the message.
 */
using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// Finx client exception
    /// </summary>
    public class ClientException : BadResponseException
    {
        //
        // Constructors
        //
        public ClientException() : base()
        {
        }
        public ClientException(string message) : base(message)
        {
        }
        public ClientException(string message, System.Exception inner) : base(message, inner)
        {
        }
        public ClientException(HttpResponseMessage responseMessage) : base(responseMessage)
        {
        }
    }
}
