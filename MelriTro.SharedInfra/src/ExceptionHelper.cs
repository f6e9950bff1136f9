/*
 * Wraps a message in a plain Exception and stores the HTTP status code in its Data dictionary
 * under the key StatusCode.
 */
using System;
using System.Net;

namespace MelriTro.SharedInfra
{
    public class ExceptionHelper
    {
        public Exception exception;

        public ExceptionHelper(string message, HttpStatusCode httpStatusCode)
        {
            exception = new Exception(message);
            exception.Data.Add("StatusCode", httpStatusCode);
        }
    }
}
