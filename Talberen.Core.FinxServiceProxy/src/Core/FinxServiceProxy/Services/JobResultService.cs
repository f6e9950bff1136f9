/*
 * Reports a job result by serializing any object to JSON with Json.NET and posting it to the job
 * management route with the JSON content type. The boolean returned by the service becomes the
 * method's result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Talberen.Core.FinxServiceProxy.Data;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class JobResultService : BaseService
    {
        public bool UpdateJobStatus(Object jobResult)
        {
            bool status = true;
            TalberenLogger.Instance.LogInformation("Start UpdateJobStatus");
            // Json.NET default settings apply, so the property names in the body follow the
            // runtime type of jobResult.
            string content = JsonConvert.SerializeObject(jobResult);
            Dictionary<OptionKeys, String> extraParameters = new Dictionary<OptionKeys, String>();
            extraParameters.Add(OptionKeys.Content, content);
            extraParameters.Add(OptionKeys.Contenttype, contenttype_applicationJson);
            string route = FinxBaseUrl + JobManagementUrl;
            TalberenLogger.Instance.LogDebug("routeurl : " + route);
            // The initial true is always overwritten here by the parsed reply.
            status = RequestAs<bool>(RequestType.POST, route, extraParameters);
            TalberenLogger.Instance.LogInformation("Complete UpdateJobStatus");
            return (status);
        }

    }
}
