/*
 * Pairs a settable nextQueryString with a DataTable of task rows.
 */
using System.Data;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralDataCollection
    {
        string nextQueryString { get; set; }
        DataTable centralLibraryTasks { get; set; }
    }
}
