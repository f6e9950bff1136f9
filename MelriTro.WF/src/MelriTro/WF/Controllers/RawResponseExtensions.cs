using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Http.Results;
using MelriTro.SharedInfra;

namespace MelriTro.WF.Controllers
{
    /// <summary>
    /// Replies with a served file (form script, style sheet) as it is, rather than as JSON.
    /// </summary>
    public static class RawResponseExtensions
    {
        /// <summary>
        /// On success the content goes out with its content type and may be cached for cacheDays
        /// days (0: not cached); otherwise the errors go out with 400 Bad Request.
        /// </summary>
        public static IHttpActionResult GetRawResponse(this ApiController controller, string content, string contentType, int cacheDays, bool success, List<ErrorModel> errors)
        {
            HttpResponseMessage message;
            if (success)
            {
                message = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(content ?? string.Empty, Encoding.UTF8, string.IsNullOrEmpty(contentType) ? "text/plain" : contentType)
                };
                message.Headers.CacheControl = cacheDays > 0
                    ? new CacheControlHeaderValue { Public = true, MaxAge = TimeSpan.FromDays(cacheDays) }
                    : new CacheControlHeaderValue { NoCache = true };
            }
            else
            {
                message = controller.Request.CreateResponse(HttpStatusCode.BadRequest, errors);
            }
            return new ResponseMessageResult(message);
        }
    }
}
