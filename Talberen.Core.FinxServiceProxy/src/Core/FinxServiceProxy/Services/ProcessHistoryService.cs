/*
 * Gets the process history of one file. A HistoryByFileId query is filled with a store id and a
 * file id taken from the caller's array and requested as a list of ProcessHistory records. The
 * fixed IncludeChild=False is part of every query.
 */
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class ProcessHistoryService : BaseService
    {


        public List<ProcessHistory> GetbyId(string[] id)
        {
            TalberenLogger.Instance.LogInformation("ProcessHistoryService GetById start");
            List<ProcessHistory> retValue = new List<ProcessHistory>();
            string definition = string.Empty;
            string processHistoryUrlt = UtilityFunctions.CombineUrl(ProcessHistoryUrl, "HistoryByFileId?StoreId={0}&FileId={1}&IncludeChild=False");
            // A three-element array is read from positions 1 and 2: {"x","S1","F9"} gives
            // StoreId=S1&FileId=F9. Any other length uses positions 0 and 1, so an array with
            // fewer than two elements throws IndexOutOfRangeException.
            if (id.Length == 3)
            {
                processHistoryUrlt = string.Format(processHistoryUrlt, id[1], id[2]);
            }
            else
            {
                processHistoryUrlt = string.Format(processHistoryUrlt, id[0], id[1]);
            }
            TalberenLogger.Instance.LogDebug("routeurl : " + processHistoryUrlt);
            // The list built above is replaced by the parsed response.
            retValue = RequestAs<List<ProcessHistory>>(RequestType.GET, processHistoryUrlt);
            TalberenLogger.Instance.LogInformation("ProcessHistoryService GetById  complete");
            return retValue;
        }

    }
}
