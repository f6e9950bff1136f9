/*
 * Provides read-only queries for queued job history, error codes and product names. Each method
 * first maps the site URL to a site config ID through SiteConfiguration and then delegates to
 * QueuedJobLog. The history query takes its admin flag from the caller. The other two compute that
 * flag themselves, by checking whether the user holds the site administrators role whose name is
 * resolved for that URL.
 */
#region + Using Directives

using System;
using System.Data;
using Talberen.ralneDor.Logging;               // Logger
using Talberen.ralneDor.Localization;          // SPResources
using Talberen.ralneDor.Localization.Resources;// "Talberen_Common"

using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;

#endregion




namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class QueuedJobLogManager
    {
        /// <summary>
        /// Null or empty file names pass through unchanged; otherwise each * becomes %, so
        /// "Report*.xlsx" is sent on as "Report%.xlsx". The history lookup is a static call, unlike
        /// the instance calls used below.
        /// </summary>
        public DataTable GetTimerJobHistoryView(string pstrSiteUrl, bool blnIsAdmin, string pstrCurrentUser, int pintProductId, string pstrOperation, string pstrFileName, string pstrUserName)
        {
            Logger.Debug("Entering...");
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            if (!string.IsNullOrEmpty(pstrFileName))
            {
                pstrFileName = pstrFileName.Replace('*', '%'); // replace the wildcard(*) with %
            }
            Logger.Debug("file name" + pstrFileName);
            DataTable dtblQueuedJobLog = QueuedJobLog.GetTimerJobHistory(intSiteConfigId, blnIsAdmin, pstrCurrentUser, pintProductId, pstrOperation, pstrFileName, pstrUserName);
            Logger.Debug("Exiting...");

            return dtblQueuedJobLog;
        }

        public DataTable GetErrorCodes(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            // The role name is resolved per site URL before the membership check, and the result
            // decides the admin flag passed on to the query.
            bool blnIsSiteAdmin = RoleDefinition.CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators));
            QueuedJobLog objQueuedJobLog = new QueuedJobLog();
            DataTable dtblErrorCodes = objQueuedJobLog.GetErrorCodesList(intSiteConfigId, blnIsSiteAdmin, pstrUserName);
            Logger.Debug("Exiting...");
            return dtblErrorCodes;
        }

        public DataTable GetProductsList(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteUrl : " + pstrSiteUrl + " pstrUserName : " + pstrUserName);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            // The same administrator check as in GetErrorCodes, repeated here so the product list
            // is scoped by the user's role.
            bool blnIsSiteAdmin = RoleDefinition.CheckRole(pstrSiteUrl, pstrUserName, SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteUrl, () => Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators));
            QueuedJobLog objQueuedJobLog = new QueuedJobLog();
            DataTable dtblProductNames = objQueuedJobLog.GetProductNamesList(intSiteConfigId, blnIsSiteAdmin, pstrUserName);
            Logger.Debug("Exiting...");
            return dtblProductNames;
        }
    }
}
