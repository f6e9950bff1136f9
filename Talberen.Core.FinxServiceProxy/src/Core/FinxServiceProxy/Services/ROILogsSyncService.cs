/*
 * Sends a block of log text to the ROI log endpoint on the Finx service and reports the outcome as
 * a boolean instead of throwing. The route is picked from the log category, joined to the Finx
 * base URL, and posted as string content through the shared BaseService request helper.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;
    using Talberen.Core.FinxServiceProxy.Exception;

    public class ROILogsSyncService : BaseService
    {
        public async Task<bool> Post(string logs, string logcategory)
        {
            TalberenLogger.Instance.LogInformation("Start ROI Logs sync");
            TalberenLogger.Instance.LogDebug("ROI Logs content : " + logs);
            string routeUrl = string.Empty;
            // This is a case-sensitive substring test: a category such as "UserTransactionLog"
            // goes to /transaction, and anything else, including a lowercase "transaction", goes
            // to /query. A null category throws here, before the try, so it is not turned into
            // false.
            if (logcategory.Contains("Transaction"))
            {
                routeUrl = ROILogURL + "/transaction";
            }
            else
            {
                routeUrl = ROILogURL + "/query";
            }
            TalberenLogger.Instance.LogDebug("ROI Logs url : " + routeUrl);
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, logs);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            try
            {
                Request(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, routeUrl), options, true);
            }
            catch (Exception ex)
            {
                // A FinxClientException with a response is logged with its response content; any
                // other exception is logged with its message.
                string content = ex is FinxClientException clientEx && clientEx.ResponseMessage != null ? clientEx.ResponseMessage.Content.ReadAsStringAsync().Result : ex.Message;
                TalberenLogger.Instance.LogError("Exception in posting ROI Logs " + content);
                return false;
            }
            TalberenLogger.Instance.LogInformation("Completed ROI Logs sync");
            return true;
        }
    }
}
