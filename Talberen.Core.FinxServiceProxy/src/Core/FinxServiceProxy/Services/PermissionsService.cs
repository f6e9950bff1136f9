/*
 * Reads permission sets from the service. One method reads the current user's permissions from
 * PermissionsURL; the other reads one solution's item permissions, keyed by string. Both methods
 * log a failure and then rethrow with throw;, so the original exception and its stack trace reach
 * the caller.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Exception;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class PermissionsService : BaseService
    {
        public FinxPermissionsSet GetUserPermissions()
        {
            TalberenLogger.Instance.LogInformation("Get UserPermissions Started");
            try
            {
                FinxPermissionsSet retValue = RequestAs<FinxPermissionsSet>(RequestType.GET, PermissionsURL);
                TalberenLogger.Instance.LogInformation("Get UserPermissions completed.");
                return retValue;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error occured during GetUserPermissions" + ex);
                throw;
            }
        }
        public Dictionary<string, FinxItemPermissions> GetSolutionLevelPermissions(string libId, string solId, bool includeLibPermissions)
        {
            try
            {
                TalberenLogger.Instance.LogInformation("Get UserPermissions Started");
                // libId and solId fill the template's first and second placeholders.
                string solutionPermissionsUrl = string.Format(SolutionPermissionsURL, libId, solId);
                if(includeLibPermissions)
                {
                    // The flag is appended with a leading ?, so the formatted template must not
                    // already contain a query string.
                    solutionPermissionsUrl = solutionPermissionsUrl + "?IncludeLibraryPermissions=true";
                }
                // The response body is parsed into a dictionary of FinxItemPermissions keyed by
                // string.
                Dictionary<string, FinxItemPermissions> retValue = RequestAs<Dictionary<string, FinxItemPermissions>>(RequestType.GET, solutionPermissionsUrl);
                TalberenLogger.Instance.LogInformation("Get UserPermissions completed.");
                return retValue;
            }
            catch (System.Exception ex)
            {
             
                TalberenLogger.Instance.LogError("Error occured during GetSolutionLevelPermissions from server" + ex);
                throw;
            }
        }

       
    }
}
