using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Class used to hold the list of Data Fileserver Task and the next query string that will be used for pagination.
    /// </summary>
    public class CentralTaskCollection : ICentralTaskCollection
    {
        /// <summary>
        /// Specifies the Next Query String
        /// </summary>
        private string nextQueryString = string.Empty;

        /// <summary>
        /// Never null by default. An empty string marks a collection whose next page has not been
        /// set.
        /// </summary>
        public String NextQueryString
        {
            get { return nextQueryString; }
            set { nextQueryString = value; }
        }

        /// <summary>
        /// List of tasks
        /// </summary>
        private List<ICentralTaskData> _taskList;

        /// <summary>
        /// Starts as null, not as an empty list.
        /// </summary>
        public List<ICentralTaskData> TaskList
        {
            get { return _taskList; }
            set { _taskList = value; }
        }
    }
}
