/*
 * Exception for business-rule failures, declared without an access modifier and so internal to its
 * assembly; its four constructors only forward to FinxClientException, whose response constructor
 * stores the response and takes its reason phrase as the message.
 */
using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// Thrown when logical business exceptions occur
    /// </summary>
    class FinxBusinessException : FinxClientException
    {
        //
        // Constructors
        //
        public FinxBusinessException()
            : base()
        {
        }

        public FinxBusinessException(string message): base(message)
        {
        }

        public FinxBusinessException(string message, System.Exception inner) : base(message, inner)
        {
        }

        public FinxBusinessException(HttpResponseMessage responseMessage) : base(responseMessage)
        {
        }
    }
}
