/*
 * Fetches policies for the type and connection name held in the public policyType and
 * connectionName fields and returns them as an XML document. Both fields fill SAPPolicyURL, so
 * they must be set before Get is called. The JSON response is wrapped in a Policies object and
 * converted with Json.NET's DeserializeXNode. An empty response or any exception gives an empty
 * Policies list instead of an error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;


namespace Talberen.Core.FinxServiceProxy.Services
{
    public class PolicyService : BaseService
    {
        /// <summary>
        /// Second placeholder of SAPPolicyURL. It stays empty unless the caller sets it.
        /// </summary>
        public string connectionName = string.Empty;
        /// <summary>
        /// First placeholder of SAPPolicyURL. It stays empty unless the caller sets it.
        /// </summary>
        public string policyType = string.Empty;

        public PolicyService() {
            
        }
        public XDocument Get(string policyGUID)
        {
            TalberenLogger.Instance.LogInformation("Get Policy Started");
            string json = string.Empty;
            try
            {
                String policiesUrl = string.Format(SAPPolicyURL, policyType, connectionName);
                // policyGUID only decides here whether the URL is logged.
                if (!string.IsNullOrWhiteSpace(policyGUID))
                {
                    TalberenLogger.Instance.LogDebug("Getting policy url: " + policiesUrl);
                }

                if (!string.IsNullOrWhiteSpace(connectionName))
                {
                    TalberenLogger.Instance.LogDebug("Getting policy for connection name: " + connectionName);
                }

                if (!string.IsNullOrWhiteSpace(policyType))
                {
                    TalberenLogger.Instance.LogDebug("Getting policy of type: " + policyType);
                }
                Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
                json = RequestAs<string>(RequestType.GET, policiesUrl, opt);

                if (string.IsNullOrWhiteSpace(json))
                {
                    json = "[]";
                }
                // Wrapping gives the converter a single named property. A response of [{"a":1}]
                // becomes {"Policies":[{"a":1}]}, and an empty response becomes {"Policies":[]}.
                json = "{\"Policies\":" + json + "}";
                TalberenLogger.Instance.LogDebug("Policies : " + json);
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in Get Policy : " , ex);
                // Any failure is replaced by the empty form, so callers get a document rather than
                // the exception.
                json = "{\"Policies\":[]}";
            }
            TalberenLogger.Instance.LogInformation("Get Policy completed");
            // The second argument names the XML root element.
            return JsonConvert.DeserializeXNode(json, "Policies");

        }

    }
}
