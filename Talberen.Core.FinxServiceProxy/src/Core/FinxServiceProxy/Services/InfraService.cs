/*
 * Calls the infrastructure management endpoints to list active nodes, register a service, read a
 * service's status and update its running status. Each method builds its route by concatenating
 * FinxBaseUrl with a configured path and, where needed, the caller's names or id, then passes it
 * to RequestAs. The register and update calls send the caller's string unchanged as the request
 * body, with the content type taken from Contenttype.String. Every method is virtual.
 */
using System;
using System.Collections.Generic;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// One node entry as it appears inside an ActiveHosts response.
    /// </summary>
    public class NodeDetails
    {
        public string ServiceAccount { get; set; }
        public string NodeName { get; set; }
    }
    /// <summary>
    /// Response shape of GetAllActiveNodes: the node list together with an endpoint string, both
    /// filled when RequestAs deserializes the response.
    /// </summary>
    public class ActiveHosts
    {
        public List<NodeDetails> Nodes { get; set; }
        public string Endpoint { get; set; }
    }
    public class InfraService : BaseService
    {
        public virtual ActiveHosts GetAllActiveNodes()
        {
            TalberenLogger.Instance.LogInformation("Starting GetAllActiveNodes ");
            String route = FinxBaseUrl + InfraServiceURl;
            TalberenLogger.Instance.LogInformation("routeurl :" + route);
            ActiveHosts retvalue = RequestAs<ActiveHosts>(RequestType.GET, route);
            TalberenLogger.Instance.LogInformation("Complete GetAllActiveNodes ");
            return retvalue;
        }
        /// <summary>
        /// Posts servicedetails unchanged to the /service/register route and returns the response
        /// read as a string. Exceptions from the request are passed on to the caller.
        /// </summary>
        public virtual string RegisterService(string servicedetails, string h1, string h2)
        {
            try
            {

                TalberenLogger.Instance.LogInformation("Starting RegisterWorker ");
                String route = FinxBaseUrl + InfraManagementUrl + "/service/register";
                TalberenLogger.Instance.LogInformation("routeurl :" + route);

                Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
                opt.Add(OptionKeys.Content, servicedetails);
                opt.Add(OptionKeys.Contenttype, Contenttype.String.ToString());

                var retvalue = RequestAs<string>(RequestType.POST, route, opt);
                TalberenLogger.Instance.LogInformation("Complete RegisterWorker ");
                return (retvalue);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        public virtual InfraServiceStatus GetServiceStatus(string machineName, string workerName)
        {
            TalberenLogger.Instance.LogInformation("Starting Get Service Details ");
            // The names are joined into the path as given: machine "M1" and worker "W1" give
            // .../service/get/M1/W1.
            String route = FinxBaseUrl + InfraManagementUrl + "/service/get/" + machineName + "/" + workerName;
            TalberenLogger.Instance.LogInformation("routeurl :" + route);
            InfraServiceStatus retvalue = RequestAs<InfraServiceStatus>(RequestType.GET, route);
            TalberenLogger.Instance.LogInformation("Complete RegisterWorker ");
            return retvalue;
        }


        public virtual bool UpdateServiceRunningStatus(Guid id, string servicedetails)
        {
            TalberenLogger.Instance.LogInformation("Update Service Status ");
            // The Guid is formatted with its default ToString, which puts the hyphenated
            // 36-character form into the path.
            String route = FinxBaseUrl + InfraManagementUrl + "/service/" + id + "/updatestatus";
            TalberenLogger.Instance.LogInformation("routeurl :" + route);
            Dictionary<OptionKeys, String> opt = new Dictionary<OptionKeys, string>();
            opt.Add(OptionKeys.Content, servicedetails);
            opt.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
            // The service's reply is parsed as a boolean and returned unchanged.
            var retvalue = RequestAs<bool>(RequestType.POST, route, opt);
            return (retvalue);

        }
    }
}
