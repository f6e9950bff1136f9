/*
 * Sends and reads data for a library and solution pair through the RFQ submit and get routes.
 * SubmitData posts a JSON string supplied by the caller as the body, with the JSON content type.
 * It returns true whenever Request returns. GetData fetches the stored value and unwraps it from
 * its JSON string encoding.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Talberen.Core.FinxServiceProxy.Data;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class RFQDataService : BaseService
    {
        public bool SubmitData(string jsonResult, string libraryId, string solutionId)
        {
            TalberenLogger.Instance.LogInformation("Start UpdateJobStatus");
            
            HttpContent content = new StringContent(jsonResult, Encoding.UTF8,
            contenttype_applicationJson);

            // The submit route is appended to FinxBaseUrl by plain concatenation, while GetData
            // joins with CombineUrl. Here the base URL and template together must supply exactly
            // one separating slash.
            string formattedSubmitUrl = String.Format(RFQSubmitDataUrl, libraryId, solutionId);
            string route = FinxBaseUrl + formattedSubmitUrl;
            TalberenLogger.Instance.LogDebug("routeurl : " + route);
            TalberenLogger.Instance.LogDebug("content : " + content.ToString());
            Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
            opt.Add(OptionKeys.Content, jsonResult);
            opt.Add(OptionKeys.Contenttype, contenttype_applicationJson);
            Request(RequestType.POST, route, opt, true);
            TalberenLogger.Instance.LogInformation("Complete UpdateJobStatus");
            // The result is true whenever Request returns. A failed request shows up only if
            // Request throws.
            return (true);
        }


        public string GetData(string libraryId, string solutionId)
        {
            TalberenLogger.Instance.LogInformation("Start RFQ GetData");

            string retvalue = null;
            try
            {
                TalberenLogger.Instance.LogDebug("routeurl : " + GetLibrariesUrl);
                string formattedGetUrl = string.Format(RFQGetDataUrl, libraryId, solutionId);
                // CombineUrl joins the base URL and the formatted route.
                string route = UtilityFunctions.CombineUrl(FinxBaseUrl, formattedGetUrl);
                TalberenLogger.Instance.LogDebug("routeurl : " + route);
                retvalue = RequestAs<string>(RequestType.GET, route);
                // The string from RequestAs is decoded once more as a JSON string literal, so the
                // text "abc", quotes included, becomes abc.
                retvalue = JsonConvert.DeserializeObject<string>(retvalue);
                TalberenLogger.Instance.LogInformation("Complete Get App defaults");
                return (retvalue);
            }
            catch (System.Exception ex)
            {
                // The failure is logged before the exception is rethrown to the caller.
                TalberenLogger.Instance.LogError("Exception in GetDocumentLibs :" ,ex);
                throw ex;
            }
        }


    }
}
