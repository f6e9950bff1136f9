using System.Data;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    // Class used to hold the data returned when required list of Workflow Tasks are fetched from database
    public class CentralDataCollection : ICentralDataCollection
    {
        // DataTable containing the workflow tasks information
        public DataTable centralLibraryTasks { get; set; }
        /// <summary>
        /// Holds the continuation query for the next page. Its value is whatever the fetching code
        /// stores here.
        /// </summary>
        public string nextQueryString { get; set; }
    }
}
