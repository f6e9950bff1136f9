using System;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// Finx server exception: the server answered with a 5xx status
    /// </summary>
    public class ServerException : BadResponseException
    {
        public ServerException(HttpResponseMessage responseMessage) : base(responseMessage)
        {
        }
    }
}
