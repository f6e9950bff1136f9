/*
 * Requests a list of strings from the review process endpoint. The URL is built by joining
 * FinxBaseUrl and ReviewProcessUrl with UtilityFunctions.CombineUrl, and the body is parsed
 * through RequestAs.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class GetReviewProcessService : BaseService
    {


        public List<string> GetbyId(string[] id)
        {
            TalberenLogger.Instance.LogInformation( "Start GetReviewProcessService getbyID");
            String route = UtilityFunctions.CombineUrl(FinxBaseUrl, ReviewProcessUrl);

            List<string> retValue = null;
            TalberenLogger.Instance.LogInformation("url : " + route);
            retValue = RequestAs<List<string>>(RequestType.GET, route);
            TalberenLogger.Instance.LogInformation("Complete GetReviewProcessService getbyID");
            return retValue;
        }
    }
}
