/*
 * Fetches the central document libraries from the server as a list. Each method sends a GET to a
 * fixed route held by BaseService, reads the body as an OdataEntity wrapper and returns its value
 * list. GetDocumentLibs and GetDocumentLibssync share GetLibrariesUrl, while GetLibrariesForSubmit
 * uses GetLibrariesforSubmitUrl. Every exception is logged as an error and then rethrown, so no
 * method returns a partial or default list.
 */
#region Using

using System;
using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

#endregion

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// Doclib services
    /// </summary>
    public class DoclibService : BaseService
    {

        /// <summary>
        /// Gets Document Libraries
        /// </summary>
        /// <returns></returns>
        public async Task<List<CentralDocumentLibraries>> GetDocumentLibs()
        {
            TalberenLogger.Instance.LogInformation("Start GetDocumentLibs");
            // The empty list is only a placeholder: success returns the request's value, and
            // failure rethrows before any return.
            var DocumentLibraries = new List<CentralDocumentLibraries>();
            try
            {
                TalberenLogger.Instance.LogDebug("routeurl : " + GetLibrariesUrl);
                // OData responses wrap the records in a value property; only that inner list
                // reaches the caller.
                DocumentLibraries = this.RequestAs<OdataEntity<List<CentralDocumentLibraries>>>(RequestType.GET, GetLibrariesUrl).value;
                TalberenLogger.Instance.LogInformation("Complete GetDocumentLibs");
                return DocumentLibraries;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception in GetDocumentLibs :", ex);
                throw ex;
            }
            
        }

        /// <summary>
        /// Gets Document Libraries
        /// </summary>
        /// <returns></returns>
        public List<CentralDocumentLibraries> GetDocumentLibssync()
        {
            TalberenLogger.Instance.LogInformation("Start GetDocumentLibssync");
            var DocumentLibraries = new List<CentralDocumentLibraries>();
            try
            {
                TalberenLogger.Instance.LogDebug("routeurl : " + GetLibrariesUrl);
                // Same route and unwrapping as GetDocumentLibs, so both methods return the same
                // libraries.
                DocumentLibraries = this.RequestAs<OdataEntity<List<CentralDocumentLibraries>>>(RequestType.GET, GetLibrariesUrl).value;
                TalberenLogger.Instance.LogInformation("Complete GetDocumentLibssync");
                return DocumentLibraries;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception in GetDocLibSync :", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
           
        }

        /// <summary>
        /// Gets Document Libraries
        /// </summary>
        /// <returns></returns>
        public List<CentralDocumentLibraries> GetLibrariesForSubmit()
        {
            TalberenLogger.Instance.LogInformation("Start GetLibrariesForSubmit");
            var DocumentLibraries = new List<CentralDocumentLibraries>();
            try
            {
                // Only the route differs from the other two methods, and no debug line records the
                // URL here.
                DocumentLibraries = this.RequestAs<OdataEntity<List<CentralDocumentLibraries>>>(RequestType.GET, GetLibrariesforSubmitUrl).value;
                TalberenLogger.Instance.LogInformation("Complete GetLibrariesForSubmit");
                return DocumentLibraries;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception in GetLibrariesForSubmit :", ex);
                throw;
            }
         
        }


    }
}
