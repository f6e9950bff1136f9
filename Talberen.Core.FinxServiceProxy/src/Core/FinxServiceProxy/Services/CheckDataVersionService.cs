/*
 * Queries the server for the current version of RFQ data belonging to a library and solution, and
 * asks whether a given version is the latest. Both methods fill a route template inherited from
 * BaseService, prefix FinxBaseUrl and send a GET through RequestAs, returning the deserialized
 * string or bool. FinxClientException and FinxServerException pass through unlogged; any other
 * exception is logged as an error and rethrown with a bare throw, so callers receive the original
 * exception and stack trace.
 */
#region Using
using System;
using Talberen.Core.FinxServiceProxy;
using Talberen.Core.FinxServiceProxy.Data.Exceptions;
using Talberen.Core.FinxServiceProxy.Exception;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

#endregion

namespace Talberen.Core.FinxServiceProxy.Services
{

    /// <summary>
    /// CheckDataVersionService class to check data version of RFQ data on server
    /// </summary>
    public class CheckDataVersionService : BaseService
    {

        #region Public Methods

        /// <summary>
        /// Check latest RFQ data version
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public string GetVersion(string libraryId, string solutionId)
        {
            var response = string.Empty;
            TalberenLogger.Instance.LogInformation("Entering ReferenceData GetVersion");
            try
            {

                TalberenLogger.Instance.LogDebug("routeurl : " + RFQGetDataVersionUrl);

                #region 
                // libraryId fills {0} and solutionId fills {1}; a template with a higher
                // placeholder index makes string.Format throw FormatException, which the general
                // catch logs and rethrows.
                string routeUrl = string.Format(RFQGetDataVersionUrl, libraryId, solutionId);
                // Plain concatenation adds no separator, so the slash between base URL and route
                // must already be in one of the two values.
                string absoluteUri = FinxBaseUrl + routeUrl;

                TalberenLogger.Instance.LogDebug("routeurl : " + absoluteUri);
                #endregion

                response = RequestAs<string>(RequestType.GET, absoluteUri);

            }
            catch (FinxClientException)
            {
                // These catches sit before the System.Exception catch so client and server errors
                // skip its error log.
                throw;
            }
            catch (FinxServerException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception in ReferenceData CheckVersion :", ex);
                throw;
            }
            TalberenLogger.Instance.LogInformation("Exiting ReferenceData GetVersion");
            return response;
        }

        /// <summary>
        /// Check if server has latest version of RFQ data
        /// </summary>
        /// <param name="version"></param>
        /// <param name="libraryId"></param>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public bool CheckVersion(string version, string libraryId, string solutionId)
        {
            TalberenLogger.Instance.LogInformation("Entering ReferenceData CheckVersion");
            Boolean response = false;
            try
            {

                TalberenLogger.Instance.LogDebug("routeurl : " + RFQCheckDataVersionUrl);

                #region
                // The version becomes {2}: with a template of the form a/{0}/{1}/{2}, arguments
                // L1, S1 and 7 give a/L1/S1/7.
                string routeUrl = string.Format(RFQCheckDataVersionUrl, libraryId, solutionId, version);
                string absoluteUri = FinxBaseUrl + routeUrl;

                TalberenLogger.Instance.LogDebug("routeurl : " + absoluteUri);
                TalberenLogger.Instance.LogDebug("routeurl : " + routeUrl);
                #endregion

                response = RequestAs<Boolean>(RequestType.GET, absoluteUri);

            }
            catch (FinxClientException)
            {
                throw;
            }
            catch (FinxServerException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception in ReferenceData CheckVersion :", ex);
                throw;
            }
            TalberenLogger.Instance.LogInformation("Exiting ReferenceData CheckVersion");
            return response;
        }

        #endregion

    }
}
