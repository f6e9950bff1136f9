/*
 * Reads, adds and deletes SAP server configuration entries on the Finx service through the
 * BaseService request helpers. Get fetches the list and Post sends one configuration as JSON.
 * DeleteById posts a one-name array to a separate delete route. Only Post turns failures into
 * exceptions with the server's error text; Get and DeleteById pass on whatever the helpers return
 * or throw.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Talberen.Common.Logging;
    using Talberen.Core.FinxServiceProxy.Data.Models;
    using Talberen.Core.FinxServiceProxy.Exception;

    public class SapServerConfigurationService : BaseService
    {
        public IEnumerable<FinxSapServerConfiguration> Get(string storrefid)
        {
            TalberenLogger.Instance.LogInformation("start get sap server config");
            // Stays null when RequestAs yields null, so the count is logged only for a non-empty
            // list.
            List<FinxSapServerConfiguration> servers = null;
            // Built from TeamspaceUgurl without FinxBaseUrl. The storrefid argument is not used.
            string routeUrl = TeamspaceUgurl + "/SAP";
            TalberenLogger.Instance.LogDebug("routeurl : " + routeUrl);
            servers = this.RequestAs<List<FinxSapServerConfiguration>>(RequestType.GET, routeUrl, null);
            if (servers != null && servers.Count > 0)
            {
                TalberenLogger.Instance.LogDebug("sap server list count :" + servers.Count);
            }
            TalberenLogger.Instance.LogInformation("complete get sap server config");
            // May return null or an empty list.
            return servers;
        }

        /// <summary>
        /// Returns normally only when the post succeeds; every failure path ends in a thrown
        /// exception.
        /// </summary>
        public async Task Post(FinxSapServerConfiguration sapServerConfiguration)
        {
            try
            {
                TalberenLogger.Instance.LogInformation("start get post sap server config");
                // A null configuration is serialized by Newtonsoft as the text "null" and posted
                // as is.
                string jsonString = JsonConvert.SerializeObject(sapServerConfiguration);
                TalberenLogger.Instance.LogDebug("content for post sap server : " + jsonString);
                var options = new Dictionary<OptionKeys, string>();
                options.Add(OptionKeys.Content, jsonString);
                options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
                // The server configuration is serialized to JSON and posted as a string body.
                HttpResponseMessage httpResponse = Request(RequestType.POST, UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, SapServerUrl), options, true);
                TalberenLogger.Instance.LogDebug("response code : " + httpResponse.IsSuccessStatusCode.ToString());
                // A non-success response becomes a plain Exception whose message is the raw body.
                // The catch below rethrows it unchanged, because it is not a FinxClientException.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    string content = await httpResponse.Content.ReadAsStringAsync();
                    TalberenLogger.Instance.LogError("Exception in posting sap server :" + content);
                    throw new Exception(content);
                }
                TalberenLogger.Instance.LogInformation("complete post sap server config");
            }
            catch (Exception ex)
            {
                // A FinxClientException that carries a response is translated further down;
                // anything else is rethrown with `throw;`, which keeps its original stack trace.
                if ((ex as FinxClientException)?.ResponseMessage == null)
                    throw;
                // Blocks on .Result until the error body has been read as text.
                string content = ((FinxClientException)ex).ResponseMessage.Content.ReadAsStringAsync().Result;
                TalberenLogger.Instance.LogError("Exception in adding server " + content);
                // The error body is expected to be a JSON array; its first entry supplies the
                // error code, with its message as the inner exception. An empty array leaves
                // exceptionModel null.
                ExceptionModel exceptionModel = JsonConvert.DeserializeObject<List<ExceptionModel>>(content).FirstOrDefault();
                // The outer exception's message is the error code, so a caller reads the code from
                // Message and the server's text from InnerException.Message.
                throw new Exception(exceptionModel.ErrorCode, new Exception(exceptionModel.Message));
            }
        }

        public void DeleteById(string connectionName)
        {
            TalberenLogger.Instance.LogInformation("start delete sap server config");
            TalberenLogger.Instance.LogDebug("connection name : " + connectionName);
            // The delete endpoint takes an array of connection names, so the single name is
            // wrapped in a one-element array.
            string[] connectionNames = new string[1];
            connectionNames[0] = connectionName;
            // Unlike Get, this route is combined with FinxBaseUrl.
            string routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, DelelteSapServerUrl);
            // For example, "conn1" is sent as the body ["conn1"].
            string jsonString = JsonConvert.SerializeObject(connectionNames);
            TalberenLogger.Instance.LogDebug("content for delete sap server : " + jsonString);
            var options = new Dictionary<OptionKeys, string>();
            options.Add(OptionKeys.Content, jsonString);
            options.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            TalberenLogger.Instance.LogDebug("routeurl :" + routeUrl);
            // The response is neither checked nor disposed here.
            Request(RequestType.POST, routeUrl, options, true);
            TalberenLogger.Instance.LogInformation("complete delete sap server config");
        }
    }
}
