using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy;
using Talberen.Core.FinxServiceProxy.Data.Models;
using System.Collections.Generic;
using System.Net.Http;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// SQL Connection service : provides methods to manage (get, save)  SQL connection in FINX.
    /// </summary>
    public class SQLConnectionService : BaseService
    {
        /// <summary>
        ///  Gets all the SQL Connections available for the user.
        /// </summary>
        public IEnumerable<SqlDatabaseConnection> Get()
        {
            TalberenLogger.Instance.LogInformation("start get sql connection service");
            OdataEntity<List<SqlDatabaseConnection>> sqlConnections = null;


            // Used as is, without combining with FinxBaseUrl as the task routes do.
            var routeurl = SqlConnectionUrl;

            TalberenLogger.Instance.LogDebug("routeurl : " + routeurl);

            sqlConnections = RequestAs<OdataEntity<List<SqlDatabaseConnection>>>(RequestType.GET, routeurl, null);

            if (sqlConnections != null)
            {
                TalberenLogger.Instance.LogDebug("sql connection list :" + sqlConnections.value);
            }

            TalberenLogger.Instance.LogInformation("complete get sql connection service");

            // RequestAs may return null, and the null check above only guards the log line, so a
            // null response throws here instead of returning an empty list.
            return sqlConnections.value; 
        }
    }
}
