/*
 * Wraps the task endpoints of a remote service. Each method builds a URL by joining
 * BaseService.FinxBaseUrl with a route template inherited from BaseService, then calls the
 * inherited RequestAs for reads or Request for writes. Some reads unwrap an OData response from
 * its value property, and others return the raw response string. Writes serialize the supplied
 * object to JSON and pass it, with its content type, in an options dictionary. Post and Put handle
 * errors the same way: a FinxClientException that carries a response becomes a plain exception
 * holding the first error message the server returned.
 */
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Exception;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Talberen.Core.FinxServiceProxy.Models;
using System;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// Task Services  : Provides methods to manage Tasks
    /// </summary>
    public class TaskService : BaseService
    {
        /// <summary>
        /// Retrieves all the Tasks in finx.
        /// <para>
        /// If the filter is EMPTY, the files get all Tasks
        /// </para>
        /// or you can filter the tasks by passing an odata filter, which is appended to the tasks url.
        /// </summary>
        /// <param name="filter">odata filter</param>
        /// <returns>IEnumerable of FinxWorkflowTaskData</returns>
        public IEnumerable<FinxWorkflowTaskData> Get(string filter)
        {
            TalberenLogger.Instance.LogInformation("Start Get Task");
            // The filter is appended verbatim with no separator, so the caller must supply any
            // leading "?" or path segment; an empty filter requests the whole task list.
            var routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, GetTaskUrl);
            routeUrl += filter;

            TalberenLogger.Instance.LogInformation("url for get task :" + routeUrl);

            OdataEntity<List< FinxWorkflowTaskData>> centralDefaults = null;
            centralDefaults = RequestAs<OdataEntity<List<FinxWorkflowTaskData>>>(RequestType.GET, routeUrl, null);

            if (centralDefaults != null)
            {
                TalberenLogger.Instance.LogDebug("centralDefaults.value : " + centralDefaults.value);
            }
            TalberenLogger.Instance.LogInformation("Complete Get Task");


            return centralDefaults.value;
        }

        /// <summary>
        /// Retrieves a Task based on the passed ID.
        /// </summary>
        /// <param name="id">Task Id</param>
        /// <returns>FinxWorkflowTaskData</returns>
        public FinxWorkflowTaskData GetbyId(string[] id)
        {
            TalberenLogger.Instance.LogInformation("Start Get Task by Id ");
            // Only the first element of id is used, appended directly after the by-id route; an
            // empty array throws IndexOutOfRangeException here.
            var routeurl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, GetByIdTaskUrl) + id[0];

            TalberenLogger.Instance.LogInformation("url for get task :" + routeurl);

            OdataEntity<List< FinxWorkflowTaskData>> centralDefaults = null;
            centralDefaults = RequestAs<OdataEntity<List< FinxWorkflowTaskData>>>(RequestType.GET, routeurl, null);

            if (centralDefaults != null)
            {
                TalberenLogger.Instance.LogDebug("centralDefaults.value : " + centralDefaults.value.FirstOrDefault());
            }
            TalberenLogger.Instance.LogInformation("Complete get task by ID");

            // The response is still an OData list, so its first entry is returned, or null when
            // the list is empty.
            return centralDefaults.value.FirstOrDefault();
        }
        /// <summary>
        /// Posts (creates)a new Task in FINX
        /// </summary>
        /// <param name="task">Task json</param>
        public async Task Post(object task)
        {
            TalberenLogger.Instance.LogInformation("Start post task");

            // The task object is serialized with Json.NET as it stands, so its property names
            // become the JSON field names sent to the server.
            var jsonString = JsonConvert.SerializeObject(task);

            TalberenLogger.Instance.LogDebug("post task content : " + jsonString);

            // Request takes the body and its content type from this options dictionary rather than
            // from separate parameters.
            Dictionary<OptionKeys, string> options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());

            try
            {


                var httpResponse = Request(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, CompleteTaskUrl), options, true);
            }
            catch (System.Exception ex)
            {

                // Only a FinxClientException carrying a response is read here; any other
                // failure is passed on unchanged.
                if ((ex as FinxClientException)?.ResponseMessage == null)
                    throw;
                // The error body is read synchronously through Result and is expected to be a JSON
                // array of ExceptionModel.
                var error = ((FinxClientException)ex).ResponseMessage.Content.ReadAsStringAsync().Result;

                TalberenLogger.Instance.LogError("Exception in posting task " + error);

                var exError = JsonConvert.DeserializeObject<List<ExceptionModel>>(error).FirstOrDefault();

                // Only the first error's message survives, used as both the outer and the inner
                // exception message; the original exception and any further errors are dropped.
                throw new System.Exception(exError.Message, new System.Exception(exError.Message));

            }


            TalberenLogger.Instance.LogInformation("Complete post task");
        }
        /// <summary>
        /// Updates the task
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public async Task Put(string[] id, object task)
        {
            TalberenLogger.Instance.LogInformation("Start put task ");

            var jsonString = JsonConvert.SerializeObject(task);

            TalberenLogger.Instance.LogDebug("post task content : " + jsonString);

            String url = string.Empty;

            Dictionary<OptionKeys, string> options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);

            // The id array doubles as a mode switch. For example, ["SetReviewDate", "42"] formats
            // 42 into the review-date route and sends no string content type, so id needs at least
            // two entries in that case. A null id, or any other first entry, goes to the generic
            // update route with string content.
            if (id != null && id[0] != null && id[0].Equals("SetReviewDate"))
            {
                url = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, String.Format(SetReviewDateTaskUrl,id[1]));
                options.Add(OptionKeys.Contenttype, Contenttype.None.ToString());
            }
            else
            {
                url = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, UpdateTaskUrl);
                options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
                
            }
            try
            {
                
                
                // Both the review-date update and the generic update are sent as POST, not PUT.
                var httpResponse = Request(RequestType.POST, url, options, true);
            }
            catch (System.Exception ex)
            {

                if ((ex as FinxClientException)?.ResponseMessage == null)
                    throw;
                // Same error translation as in Post: the body of the server's response is parsed
                // and its first message is rethrown.
                var error = ((FinxClientException)ex).ResponseMessage.Content.ReadAsStringAsync().Result;

                TalberenLogger.Instance.LogError("Exception in posting task " + error);

                var exError = JsonConvert.DeserializeObject<List<ExceptionModel>>(error).FirstOrDefault();

                throw new System.Exception(exError.Message, new System.Exception(exError.Message));

            }


            TalberenLogger.Instance.LogInformation("Complete put task");
        }
        /// <summary>
        /// Get all solutions that has non-null task assigned to current user
        /// </summary>
        public IEnumerable<AppSolutions> GetAllSolutionsWithTasks()
        {
            var routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, GetAllSolutionsWithTasksURL);

            OdataEntity<List<AppSolutions>> AllSolutionsWithTasks = null;
            // The solutions arrive wrapped in an OData entity, and only its value list is
            // returned.
            AllSolutionsWithTasks = RequestAs<OdataEntity<List<AppSolutions>>>(RequestType.GET, routeUrl, null);

            if (AllSolutionsWithTasks != null)
            {
                TalberenLogger.Instance.LogDebug("AllSolutionsWithTasks.values : " + AllSolutionsWithTasks.value);
            }
            TalberenLogger.Instance.LogInformation("Complete GetAllSolutionsWithTasks");

            return AllSolutionsWithTasks.value;
        }
        public IEnumerable<CustomField> GetCustomFields(string SolutionID, string LibId)
        {
            List<CustomField> result = null;
            var routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, String.Format(GetSolutionSpecificCustomFields,SolutionID,LibId));

            // This endpoint is read as a bare JSON list, not an OData wrapper. A null result is
            // replaced by an empty list so callers can enumerate it without a check.
            result = RequestAs<List<CustomField>>(RequestType.GET, routeUrl, null);

            if (result == null)
            {
                result =  new List<CustomField>();
            }
            return result;
        }
        public String GetCustomSolutionTasks(string SolutionID, string LibId, string filter="")
        {
            string result = "";
            var routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, String.Format(GetTaskWithCustomFields, SolutionID));
            
            // This method adds the "?" itself, so callers pass the query without one; with the
            // default empty filter the URL ends in a bare "?".
            routeUrl = routeUrl + "?" + filter;

            // The response body is returned as a raw string, and parsing it is left to the caller.
            result = RequestAs<String>(RequestType.GET, routeUrl, null);

            return result;
        }
        public string GetOOBSolutionTasks(string SolutionID = "", string LibId = "",string filter="")
        {
            string result = "";
            List<string>processType = new List<string>(){"4"};
            // When no filter is supplied, a default OData query is built: the five most recently
            // created tasks whose ProcessDataItemType is in processType, with a total count
            // included.
            if (string.IsNullOrWhiteSpace(filter)) 
            {
                filter += "$top=" + 5;
                filter += "&$orderby=CreatedDate desc";
                filter += "&$filter=";
                filter += "ProcessDataItemType in (";
                foreach (var item in processType)
                {
                    filter = filter + item + ", ";
                }
                filter.Trim();
                // Each type is followed by ", ", so the last two characters are cut before the
                // list is closed. With the single entry "4", the result is
                // "$top=5&$orderby=CreatedDate desc&$filter=ProcessDataItemType in
                // (4)&$count=true".
                filter = filter.Substring(0, filter.Length - 2);
                filter += ")";
                filter += "&$count=true";
            }
            OdataEntity<List<object>> MyTasks = null;

            var routeUrl = string.Empty;

            if (!string.IsNullOrWhiteSpace(filter))
            {

                routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, GetTaskUrl);


                routeUrl = routeUrl + "?" + filter;
            }
            else
            {

                routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, GetAllMyTasksURL);
                                                                            
            }
            // When both SolutionID and LibId are given, the solution-specific route replaces the
            // route chosen above, and the same filter is appended after "?".
            if (!string.IsNullOrWhiteSpace(SolutionID) && !string.IsNullOrWhiteSpace(LibId))
            {
                routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, String.Format( GetAllMySolutionTasksURL,SolutionID,LibId));
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    routeUrl = routeUrl + "?" + filter;
                }

            }
           

            // As in GetCustomSolutionTasks, the raw response string is returned unparsed.
            result = RequestAs<string>(RequestType.GET, routeUrl, null);

            if (MyTasks != null)
            {
                TalberenLogger.Instance.LogDebug("MyTasks.values : " + MyTasks.value);
            }
            TalberenLogger.Instance.LogInformation("Complete GetMyAppTasks");


            return result;
        }

        
    }
}
