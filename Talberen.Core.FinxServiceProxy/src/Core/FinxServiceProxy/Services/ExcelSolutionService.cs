/*
 * Reads Excel solution records from the server's GetExcelSolutions OData function. Get returns
 * every record it lists; GetbyId adds a $filter on SolutionName and returns the first match. Both
 * log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// This class uses for Excel Solution.
    /// </summary>
    public class ExcelSolutionService : BaseService
    {

        public IEnumerable<ProcessAndStoreId> Get(string storeid) 
        {
            IEnumerable<ProcessAndStoreId> processAndStoresIdDetails = new List<ProcessAndStoreId>();
            try
            {
                string requestUrl = $"{FinxBaseUrl}/svr/odata/v1/OdataWF/GetExcelSolutions()";
                TalberenLogger.Instance.LogDebug("routeurl : " + requestUrl);
                // The OData value list is returned as it arrives, with no filtering.
                processAndStoresIdDetails = RequestAs<OdataEntity<List<ProcessAndStoreId>>>(RequestType.GET, requestUrl).value;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError(string.Format("Error occurred while getting solutions.", ex));
                throw;
            }
            return processAndStoresIdDetails;
        }

        public ProcessAndStoreId GetbyId(string[] id)
        {
            ProcessAndStoreId fileprop = new ProcessAndStoreId();
            try
            {
                // Doubling single quotes escapes them inside the OData string literal, so A'B is
                // sent as 'A''B'; only id[0] is read, and a null id[0] becomes an empty literal.
                string requestUrl = $"{FinxBaseUrl}/svr/odata/v1/OdataWF/GetExcelSolutions()?$filter=SolutionName eq '" + id[0]?.Replace("'", "''") + "'";
                TalberenLogger.Instance.LogDebug("routeurl : " + requestUrl);
                // FirstOrDefault yields null when nothing matches, replacing the placeholder
                // created above.
                fileprop = RequestAs<OdataEntity<List<ProcessAndStoreId>>>(RequestType.GET, requestUrl).value.FirstOrDefault();
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError(string.Format("Error occurred while getting solution.", ex));
                throw;
            }
            return fileprop;
        }

    }
}
