/*
 * Rejects a request with a 400 unless headers h1 and h2 carry a matching handshake. The h2 header
 * is a semicolon-separated list of integers that HandshakeFunc.HandshakeWords turns into words;
 * joined with no separator, they form the key HandshakeFunc.DecryptString uses on h1. The
 * RandomWords value of the decrypted JSON must equal that joined text, ignoring case.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using MelriTro.SharedInfra.Handshake;

namespace MelriTro.SharedInfra.Validators
{
    public class ValidateHandshakeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var headers = HttpContext.Current.Request.Headers;
            // An empty h2 passes this check, but int.Parse then throws on its single empty part.
            if (System.String.IsNullOrEmpty(headers["h1"]) || headers["h2"] == null)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Something is missing :P");
            }
            else if (!System.String.IsNullOrEmpty(headers["h1"]))
            {
                if (!ValidateHeaders(headers["h1"], headers["h2"]))
                {
                    actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Something is wrong :P");
                }
            }
        }

        private bool ValidateHeaders(string message, string series)
        {
            bool result = false;
            var intValues = series.Split(';').ToArray();
            // int.Parse throws on any part that is not an integer, such as the "x" in "1;x";
            // parse, decrypt and deserialize failures are not caught in this filter.
            var values = Array.ConvertAll(intValues, int.Parse);
            var words = HandshakeFunc.HandshakeWords(values);
            string rWord = string.Join("", words.ToArray());
            var decyStr = HandshakeFunc.DecryptString(message, rWord);
            var jObj = JsonConvert.DeserializeObject<HandshakeParams>(decyStr);
            var hParams = jObj;

            if ((string.Compare(hParams.RandomWords, rWord, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                result = true;
            }
            return result;
        }
    }
}
