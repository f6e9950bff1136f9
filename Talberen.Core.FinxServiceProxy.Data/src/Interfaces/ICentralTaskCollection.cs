/*
 * Pairs a list of ICentralTaskData with a NextQueryString; GetCurrentUserTasks returns this type.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralTaskCollection
    {
        string NextQueryString { get; set; }
        List<ICentralTaskData> TaskList { get; set; }
    }
}
