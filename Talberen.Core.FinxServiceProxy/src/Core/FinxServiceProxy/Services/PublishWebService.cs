/*
 * Publishes a web service and checks a service name. Post serializes the publish entity with
 * Json.NET, posts it to the publish route under FinxBaseUrl and returns only the PublishUrl from
 * the response. CheckServiceName sends a HEAD request for the name and derives its result from
 * whether that request succeeds or fails with a ClientException.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Exception;
using Talberen.Core.FinxServiceProxy.Data;
using Newtonsoft.Json;
using System.Net.Http;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class PublishWebService : BaseService
    {

        public string Post(PublishEntity publishEntity)
        {
            TalberenLogger.Instance.LogInformation("Start post Publish webservice");
            String content = JsonConvert.SerializeObject(publishEntity);
            string route = PublishUrl;
            TalberenLogger.Instance.LogDebug("routeurl : " + route);
            Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
            opt.Add(OptionKeys.Content, content);
            opt.Add(OptionKeys.Contenttype, Contenttype.String.ToString());

            TalberenLogger.Instance.LogInformation("Complete post Publish");
            // The response is parsed as a PublishResponseEntity, and only its PublishUrl is
            // returned; ServiceId is dropped.
            PublishResponseEntity entity = RequestAs<PublishResponseEntity>(RequestType.POST, UtilityFunctions.CombineUrl(FinxBaseUrl, route), opt);
            return (entity.PublishUrl);
        }

        public bool CheckServiceName(string serviceName)
        {
            bool retvalue = true, status = false;
            try
            {
                TalberenLogger.Instance.LogInformation("Start post CheckServiceName");

                string route = string.Format(CheckServiceNameUrl, serviceName);
                TalberenLogger.Instance.LogDebug("routeurl : " + route);
                // If this HEAD request returns without throwing, the method returns true.
                Request(RequestType.HEAD, UtilityFunctions.CombineUrl(FinxBaseUrl, route), null, true);
                status = true;
            }
            catch (ClientException exc)
            {
                // if status code is 404 return false
                if (exc.ResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                    retvalue = false;
            }
            // Outcomes: success gives true, and a ClientException with status 404 gives false. A
            // ClientException with any other status leaves retvalue true. Exceptions of other
            // types are not caught and reach the caller.
            if (status)
            {
                return true;
            }
            TalberenLogger.Instance.LogInformation("Complete post CheckServiceName");
            return retvalue;
        }


    }
}
