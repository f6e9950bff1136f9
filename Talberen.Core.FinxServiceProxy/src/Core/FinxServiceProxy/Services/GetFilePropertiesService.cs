/*
 * Reads file properties from the service as loosely typed dictionaries. GetDataFileProperties
 * fills a three-placeholder URL template with the library, solution and data item ids and returns
 * the response as parsed by RequestAs. GetScriptFileProperties lists a library's solutions through
 * an OData filter on FileId and keeps only the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class GetFilePropertiesService : BaseService
    {

        public GetFilePropertiesService() { }

        public Dictionary<string, dynamic> GetDataFileProperties(string libraryId, string solutionId, string dataItemId)
        {
            TalberenLogger.Instance.LogInformation("GetDataFileProperties started.");

            String dataFilePropertiesUrl = String.Empty;
            Dictionary<string, dynamic> retValue = null;

            // libraryId, solutionId and dataItemId fill the template's placeholders in that order.
            dataFilePropertiesUrl = String.Format(GetDataFilePropertiesUrl, libraryId, solutionId, dataItemId);
            TalberenLogger.Instance.LogDebug("Route Url : " + dataFilePropertiesUrl);
            retValue = RequestAs<Dictionary<string, dynamic>>(RequestType.GET, dataFilePropertiesUrl);
            TalberenLogger.Instance.LogInformation("GetDataFileProperties completed.");
            return retValue;
        }
        public Dictionary<string, dynamic> GetScriptFileProperties(string libraryId, string solutionId)
        {
            TalberenLogger.Instance.LogInformation("GetScriptFileProperties started.");

            String scriptFilePropertiesUrl = String.Empty;
            Dictionary<string, dynamic> retValue = null;

            // The solution id goes into the filter unquoted. For solutionId 42 the query ends with
            // ?$filter=FileId eq 42.
            scriptFilePropertiesUrl = String.Format(TeamspaceGetAllSolutionurl, libraryId) + "?$filter=FileId eq " + solutionId;
            TalberenLogger.Instance.LogDebug("Route Url : " + scriptFilePropertiesUrl);
            // The response is an OData envelope, and its value property holds the matching rows.
            var returnVal = RequestAs<OdataEntity<List<Dictionary<string, dynamic>>>>(RequestType.GET, scriptFilePropertiesUrl);
            // FirstOrDefault yields null when the filter matches nothing, so an unknown id gives
            // the caller null rather than an exception.
            retValue = returnVal.value.FirstOrDefault();
            TalberenLogger.Instance.LogInformation("GetScriptFileProperties completed.");
            return retValue;
        }
    }
}
