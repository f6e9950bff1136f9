/*
 * Registers one scheduled job with the Finx service by posting it as JSON. The work runs
 * synchronously, and the method returns an already completed Task.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Talberen.Common.Logging;
    using Talberen.Core.FinxServiceProxy.Data.Models;

    public class ScheduleJobService : BaseService
    {
        public Task Post(ScheduleJobDetail obj)
        {
            TalberenLogger.Instance.LogInformation("Start post for schedule job");
            // The single job is wrapped in a list, so the body is a JSON array with one element.
            var jobs = new List<ScheduleJobDetail>();
            jobs.Add(obj);
            string jsonString = JsonConvert.SerializeObject(jobs);
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            HttpResponseMessage response = Request(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, ScheduleJobUrl), options, true);
            TalberenLogger.Instance.LogDebug("content for posting schedule job : " + jsonString);
            // The response's success flag is only logged; a failed status does not throw or change
            // what is returned.
            TalberenLogger.Instance.LogDebug("response :" + response.IsSuccessStatusCode.ToString());
            TalberenLogger.Instance.LogInformation("Completed post for schedule job");
            return Task.CompletedTask;
        }
    }
}
