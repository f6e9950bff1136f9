/*
 * Carries one library's task listing: column maps, combo lists, a task count, row values, sort
 * settings, an IsOOB flag and a process name. Every member is an auto-property with no default, so
 * the dictionaries and lists are null until filled.
 */
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class CentralTaskLibraryCollection : ICentralTaskLibraryCollection
    {
        public string LibraryName { get; set; }
        public Dictionary<string, string> DefaultColumnCollection { get; set; }
        public Dictionary<string, string> AllColumnCollection { get; set; }
        /// <summary>
        /// Set on its own and not derived from DataValues, so the two can differ.
        /// </summary>
        public int TaskCount { get; set; }
        public Dictionary<string, string> ComboListCollection { get; set; }
        /// <summary>
        /// If not paginatiing, List will hold all results.
        /// </summary>
        public List<List<string>> DataValues { get; set; }
        public string SortColumn { get; set; }
        public string SortOrder { get; set; }
        public bool IsOOB { get; set; }
        public string ProcessName { get; set; }

    }
}
