/*
 * Fetches the custom column properties for a library and solution pair through the inherited GET
 * helper and keeps the last result in instance fields. GetCustomColumnPropertiesList calls
 * FetchCustomProperties, which sends a request only when either id differs, ignoring case, from
 * the pair fetched last. Repeated calls for the same pair return the held list without a network
 * call.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
namespace Talberen.Core.FinxServiceProxy.Services
{
    public class CustomColumnPropertiesService : BaseService
    {
        
        /// <summary>
        /// Holds the list from the last fetch and is null until a request has completed.
        /// </summary>
        List<CustomColumnProperties> CustomColumnProperties = null;
        string CurrentlibraId = string.Empty;
        string CurrentsolutionId = string.Empty;
        

        public CustomColumnPropertiesService() { }

        public List<CustomColumnProperties> GetCustomColumnPropertiesList(string LibraryId, string SolutionId)
        {
            TalberenLogger.Instance.LogDebug("CustomColumnPropertiesService GetCustomColumnSync started.");

            FetchCustomProperties(LibraryId, SolutionId);

            TalberenLogger.Instance.LogInformation("CustomColumnPropertiesService completed.");
            return (CustomColumnProperties);
        }
        public void FetchCustomProperties(string LibraryId, string SolutionId)
        {
            // The comparison ignores case, so "LibA" followed by "liba" reuses the held list
            // instead of sending a request.
            if (!CurrentlibraId.Equals(LibraryId, StringComparison.InvariantCultureIgnoreCase) || !CurrentsolutionId.Equals(SolutionId, StringComparison.InvariantCultureIgnoreCase))
            {
                String customColumnPropertiesUrl = string.Format(CustomColumnPropertiesUrl, LibraryId, SolutionId);
                TalberenLogger.Instance.LogDebug("Custom Column Property Url : " + customColumnPropertiesUrl);
                CustomColumnProperties = RequestAs<List<CustomColumnProperties>>(RequestType.GET, customColumnPropertiesUrl);
                // The ids are stored only after RequestAs returns. If it throws, the previous pair
                // and list stay in place and the next call tries again.
                CurrentlibraId = LibraryId;
                CurrentsolutionId = SolutionId;
            }
        }


    }
}
