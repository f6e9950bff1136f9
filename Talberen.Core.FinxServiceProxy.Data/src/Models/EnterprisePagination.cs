using System;
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Pagination parameters needed to communicate between the services, the 'optional' ones can be defaulted to null.
    /// </summary>
    public class EnterprisePagination
    {
        /// <summary>
        /// Query string which resulted in the current search (can be null)
        /// </summary>
        public string PreviousQueryString { get; set; }

        /// <summary>
        /// Used by the client to record the query string used to fetch the current search results
        /// </summary>
        public string CurrentQueryString { get; set; }
        
        /// <summary>
        /// Query string of the next search (or null if this is the end)
        /// </summary>
        public string NextQueryString { get; set; }

        /// <summary>
        /// The number of records to be returned
        /// </summary>
        public int PageRecordCount { get; set; }

        /// <summary>
        /// Filter by this product name (contains is used so * is not required)
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Sort by this field
        /// </summary>
        public string SortBy { get; set; }
        
        /// <summary>
        /// Sort by ascending order?
        /// </summary>
        public bool SortByAsc { get; set; }

        /// <summary>
        /// The start index of the current search results, not the first index of the next page (see the previous query string)
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Filter by content type if not null
        /// </summary>
        public List<string> ContentType { get; set; }

        /// <summary>
        /// Filter by Solution Type if not null
        /// </summary>
        public List<string> SolutionTypes { get; set; }

        /// <summary>
        /// Indicates whether to fetch only folder or folder and document both
        /// </summary>
        public bool OnlyFolder { get; set; }

        /// <summary>
        /// Indicates file type to fetch
        /// </summary>
        public string FileType { get; set; }
    }
}
