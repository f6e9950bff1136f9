/*
 * Describes one task library as a grid: column maps, combo list values, rows of string cells in
 * DataValues, a task count, and the sort column and order.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralTaskLibraryCollection
    {

        string LibraryName { get; set; }

        Dictionary<string, string> DefaultColumnCollection { get; set; }

        Dictionary<string, string> AllColumnCollection { get; set; }

        int TaskCount { get; set; }

        Dictionary<string, string> ComboListCollection { get; set; }

        List<List<string>> DataValues { get; set; }

        string SortColumn { get; set; }

        string SortOrder { get; set; }

        bool IsOOB { get; set; }

        string ProcessName { get; set; }
    }
}
