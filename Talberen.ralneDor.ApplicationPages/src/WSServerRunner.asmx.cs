/*
 * Exposes an ASMX SOAP service for server-side runners. Each web method builds a fresh
 * CentralServerRunnerCofig or QueryScheduling and delegates to it, so calls share no state. The
 * credential and server-detail methods follow one shape: normalize account names through
 * SPCommonFunctions.GetUserAccountName, take a locale id from the CultureInfo query string or the
 * thread's UI culture, then fill a result object. That object's Success and Error fields report
 * failures in place of a SOAP fault. CheckCallBackSuccess, CheckValidLicense and the two auto-post
 * starters instead let exceptions reach the caller.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Web.Services.Protocols;
using System.Security;
using System.Security.Principal;
using Talberen.ralneDor.Logging;
using System.Linq.Expressions;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Only members marked WebMethod are callable over SOAP. AutoPostTransaction and
    /// ValidateTransactionOnServer lack the attribute, so they can only be called from code that
    /// references this class.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSServerRunner : System.Web.Services.WebService
    {
        [WebMethod]
        public int TransactionAutoPostAsync(string siteURL, string dataFileURL, bool validate)
        {
            // Returns the int from AutoPostDataFileWithZenteVex unchanged, with validate passed
            // through as given.
            Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.CentralServerRunnerCofig
                centralServerRunnerCofig = new BusinessAccessLayer.CentralServerRunnerCofig();

            return centralServerRunnerCofig.AutoPostDataFileWithZenteVex(siteURL, dataFileURL, validate);
        }

        [WebMethod]
        public int QueryAutoPostAsync(string siteURL, string queryFileURL, string sapServer, string sapClient)
        {
            // Starts from the request identity name, and uses the SharePoint login name instead
            // when a context, web and current user all exist. The && chain stops at the first
            // null, so a missing SharePoint context cannot throw here.
            string userName = HttpContext.Current.User.Identity.Name;
            if (SPContext.Current != null && SPContext.Current.Web != null && SPContext.Current.Web.CurrentUser != null)
            {
                userName = SPContext.Current.Web.CurrentUser.LoginName;
            }

            // Whatever AddJobInDB returns for the queued job goes back to the caller unchanged.
            BusinessAccessLayer.QueryScheduling queryAutoPost = new BusinessAccessLayer.QueryScheduling();
            return queryAutoPost.AddJobInDB(queryFileURL, siteURL, userName, sapServer, sapClient);
        }

        public string AutoPostTransaction(string siteURL, string shuttleFilePath, string dataFilePath, string sapSystem, string sapClient, string sheetName)
        {
             Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.CentralServerRunnerCofig
                centralServerRunnerCofig = new BusinessAccessLayer.CentralServerRunnerCofig();

            // This is the same call ValidateTransactionOnServer makes, except the last argument is
            // false here and true there.
            return centralServerRunnerCofig.AutoPostDataFile(siteURL, dataFilePath, shuttleFilePath, sapSystem, sapClient, sheetName, false);
        }

        public string ValidateTransactionOnServer(string siteURL, string shuttleFilePath, string dataFilePath, string sapSystem, string sapClient, string sheetName)
        {
            Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.CentralServerRunnerCofig
            centralServerRunnerCofig = new BusinessAccessLayer.CentralServerRunnerCofig();

            return centralServerRunnerCofig.AutoPostDataFile(siteURL, dataFilePath, shuttleFilePath, sapSystem, sapClient, sheetName, true);
        }
        [WebMethod]
        public FileStatus CheckCallBackSuccess(string autoPostId)
        {
            // Pending is both the starting value and the result while the post has not completed.
            FileStatus fileStatus = FileStatus.Pending;
            try
            {
                Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.CentralServerRunnerCofig
                centralServerRunnerCofig = new BusinessAccessLayer.CentralServerRunnerCofig();
                Boolean isCompleted = centralServerRunnerCofig.CheckAutoPostCompleted(autoPostId);
                if (isCompleted)
                {
                    // Errors are checked only for a completed post. Convert.ToInt32 throws
                    // FormatException for a non-numeric id, and the catch below rethrows it to the
                    // caller.
                    bool isErrorOccurFlag = centralServerRunnerCofig.CheckForErrorOccurred(Convert.ToInt32(autoPostId));
                    if (isErrorOccurFlag)
                    {
                        fileStatus = FileStatus.ErrorOccurred;
                    }
                    else
                    {
                        fileStatus = FileStatus.Completed;
                    }
                }
                else
                {
                    fileStatus = FileStatus.Pending;
                }
                return fileStatus;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Numbering starts at 1, so ErrorOccurred is 2, Completed is 3, and zero matches no
        /// member. XML serialization sends SOAP clients the member name.
        /// </summary>
        public enum FileStatus
        {
            Pending = 1,
            ErrorOccurred,
            Completed
        }

        [WebMethod]
        public bool CheckValidLicense(string pstrSiteURL, string pstrCentralUserName)
        {
            bool blnResult = false;
            Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.CentralServerRunnerCofig
                centralServerRunnerCofig = new BusinessAccessLayer.CentralServerRunnerCofig();
            // True only when CheckUserLicense finds a central license for the user on the site;
            // any exception escapes to the caller.
            blnResult = centralServerRunnerCofig.CheckUserLicense(pstrCentralUserName, pstrSiteURL);
            return blnResult;
        }

        [WebMethod]
        public TalberenServerTransaction GetRunnerData(string pstrSiteURL, string pstrCentralUserName, string pstrSapUserName, string pstrSAPSystem, string pstrSAPClient)
        {
            // Both names are normalized against the site before the license check and credential
            // lookup use them.
            pstrCentralUserName = SPCommonFunctions.GetUserAccountName(pstrCentralUserName, pstrSiteURL);
            pstrSapUserName = SPCommonFunctions.GetUserAccountName(pstrSapUserName, pstrSiteURL);
            // The locale id defaults to the thread's UI culture, and a CultureInfo query value
            // such as 1031 overrides it. uint.TryParse sets its out value to 0 on failure, so for
            // "abc" or "-1" the default must be assigned again.
            uint cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out cultureId))
                    cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            }

            var centralServerRunnerCofig = new CentralServerRunnerCofig();
            // Success starts true and is cleared on any of three paths: a credential error
            // message, a missing license, or an exception.
            var returnObj = new TalberenServerTransaction();
            returnObj.Success = true;
            string errMessage = string.Empty;
            try
            {
                if (centralServerRunnerCofig.CheckUserLicense(pstrCentralUserName, pstrSiteURL))
                {
                    Logger.Debug($"Central license found for {pstrCentralUserName} on {pstrSiteURL}");
                    returnObj.IsAuthenticated = true;
                    // The lookup reports problems through errMessage rather than by throwing. Any
                    // non-empty text marks the response unsuccessful, while IsAuthenticated stays
                    // true.
                    returnObj.SAPCredentials = centralServerRunnerCofig.GetSAPCredentialsForServerRunner(pstrSapUserName, pstrSiteURL, pstrSAPSystem, pstrSAPClient, ref errMessage, cultureId);
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        Logger.Debug($"Error while retrieving SAP credentials: {errMessage}");
                        returnObj.Error = errMessage;
                        returnObj.Success = false;
                    }
                }
                else
                {
                    returnObj.IsAuthenticated = false;
                    returnObj.Success = false;
                    // Without a license no credentials are fetched, and Error carries the
                    // localized not-assigned message for the chosen locale.
                    returnObj.Error = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_CentralLicNotAssigned, cultureId);
                }
            }
            catch (Exception exc)
            {
                // Exceptions inside the try become the Error text with Success false, so the
                // caller gets a result object rather than a SOAP fault.
                Logger.Error("Error: ", exc);
                returnObj.Error = exc.Message;
                returnObj.Success = false;
            }
            return returnObj;
        }

        // Get runner data for the system web service dev panel.
        [WebMethod]
        public TalberenServerTransaction GetRunnerDataForSystemWebServiceDev(string pstrSiteURL, string pstrCentralUserName, string pstrSapUserName, string pstrSAPSystem, string pstrSAPClient)
        {
            // Same flow as GetRunnerData; only the credential lookup differs.
            pstrCentralUserName = SPCommonFunctions.GetUserAccountName(pstrCentralUserName, pstrSiteURL);
            pstrSapUserName = SPCommonFunctions.GetUserAccountName(pstrSapUserName, pstrSiteURL);
            uint cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out cultureId))
                    cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            }

            var centralServerRunnerCofig = new CentralServerRunnerCofig();
            var returnObj = new TalberenServerTransaction();
            returnObj.Success = true;
            string errMessage = string.Empty;
            try
            {
                if (centralServerRunnerCofig.CheckUserLicense(pstrCentralUserName, pstrSiteURL))
                {
                    Logger.Debug($"Central license found for {pstrCentralUserName} on {pstrSiteURL}");
                    returnObj.IsAuthenticated = true;
                    // Get all the credentials of the user(since this is run from file system, user is not logged in).
                    returnObj.SAPCredentials = centralServerRunnerCofig.GetSAPCredentialsOfUser(pstrSapUserName, pstrSiteURL, pstrSAPSystem, pstrSAPClient, ref errMessage, cultureId);
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        Logger.Debug($"Error while retrieving SAP credentials: {errMessage}");
                        returnObj.Error = errMessage;
                        returnObj.Success = false;
                    }
                }
                else
                {
                    returnObj.IsAuthenticated = false;
                    returnObj.Success = false;
                    returnObj.Error = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_CentralLicNotAssigned, cultureId);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Error: ", exc);
                returnObj.Error = exc.Message;
                returnObj.Success = false;
            }
            return returnObj;
        }

        [WebMethod]
        public TalberenServerQuery GetRunnerDataForQuery(string pstrSiteURL, string pstrCentralUserName, string pstrSapUserName, string pstrSAPSystem, string pstrSAPClient
            , string pstrQueryScriptUrl, string pstrQueryScriptVersion, string pstrSystemusagelevel)
        {
            pstrCentralUserName = SPCommonFunctions.GetUserAccountName(pstrCentralUserName, pstrSiteURL);
            pstrSapUserName = SPCommonFunctions.GetUserAccountName(pstrSapUserName, pstrSiteURL);
            uint cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out cultureId))
                    cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            }

            var centralServerRunnerCofig = new CentralServerRunnerCofig();
            // SetServerInfoForQuery receives this object itself, so whatever it writes lands
            // directly in the response.
            var returnObj = new TalberenServerQuery();
            returnObj.Success = true;
            string errMessage = string.Empty;
            try
            {
                if (centralServerRunnerCofig.CheckUserLicense(pstrCentralUserName, pstrSiteURL))
                {
                    Logger.Debug($"Central license found for {pstrCentralUserName} on {pstrSiteURL}");
                    returnObj.IsAuthenticated = true;
                    // Query settings are added only when this lookup leaves errMessage empty.
                    // After a credential error the response carries the error but no query
                    // settings.
                    returnObj.SAPCredentials = centralServerRunnerCofig.GetSAPCredentialsOfUser(pstrSapUserName, pstrSiteURL, pstrSAPSystem, pstrSAPClient, ref errMessage, cultureId);
                    if (!string.IsNullOrEmpty(errMessage))
                    {
                        Logger.Debug($"Error while retrieving SAP credentials: {errMessage}");
                        returnObj.Error = errMessage;
                        returnObj.Success = false;
                    }
                    else
                    {
                        // get the query information and update the return object.
                        centralServerRunnerCofig.SetServerInfoForQuery(pstrSiteURL, pstrQueryScriptUrl, pstrQueryScriptVersion, returnObj, pstrSystemusagelevel, cultureId);
                    }
                }
                else
                {
                    returnObj.IsAuthenticated = false;
                    returnObj.Success = false;
                    returnObj.Error = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_CentralLicNotAssigned);
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Error: ", exc);
                returnObj.Error = exc.Message;
                returnObj.Success = false;
            }
            return returnObj;
        }

        [WebMethod]
        public SAPServerInfo GetServerDetails(string pstrSiteURL, string pstrUserName, string pstrSAPSystem, string pstrSAPClient, string pstrSapUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);
            pstrSapUserName = SPCommonFunctions.GetUserAccountName(pstrSapUserName, pstrSiteURL);
            uint cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out cultureId))
                    cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            }
            var centralServerRunnerCofig = new CentralServerRunnerCofig();
            // If GetSAPServerDetails throws, this fresh instance is returned carrying the error.
            // Otherwise its result replaces this instance, including Success, which this method
            // never sets itself.
            var returnObj = new SAPServerInfo();
            try
            {
                returnObj = centralServerRunnerCofig.GetSAPServerDetails(pstrSiteURL, pstrSAPSystem, pstrSAPClient, pstrUserName, pstrSapUserName, cultureId);

            }
            catch (Exception exc)
            {
                Logger.Error("Error: ", exc);
                returnObj.Error = exc.Message;
                returnObj.Success = false;
            }
            return returnObj;
        }

        /// <summary>
        /// Combines the SAP server lookup with the query settings in one response without calling
        /// CheckUserLicense; IsAuthenticated is copied from the server lookup instead.
        /// </summary>
        [WebMethod]
        public SAPServerInfoWithQueryInfo GetServerDetailsWithQueryInfo(string pstrSiteURL, string pstrUserName, string pstrSAPSystem, string pstrSAPClient, string pstrQueryScriptUrl, string pstrQueryScriptVersion, string pstrSystemusagelevel, string pstrSapUserName)
        {
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);
            pstrSapUserName = SPCommonFunctions.GetUserAccountName(pstrSapUserName, pstrSiteURL);
            Logger.Debug($"GetServerDetailsWithQueryInfo started. Parameters : pstrSiteURL: {pstrSiteURL}, pstrUserName: {pstrUserName}, pstrSAPSystem: {pstrSAPSystem}, pstrSAPClient: {pstrSAPClient}, pstrQueryScriptUrl:{pstrQueryScriptUrl}, pstrQueryScriptVersion: {pstrQueryScriptVersion}");

            uint cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            if (Context.Request.QueryString["CultureInfo"] != null)
            {
                if (!uint.TryParse(Context.Request.QueryString["CultureInfo"], out cultureId))
                    cultureId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;
            }

            var centralServerRunnerCofig = new CentralServerRunnerCofig();
            var returnObj = new SAPServerInfoWithQueryInfo();
            // queryInfo is a scratch object for SetServerInfoForQuery. Its Success starts true, so
            // the query side counts as successful unless that call clears it.
            var queryInfo = new TalberenServerQuery();
            var sapServerInfo = new SAPServerInfo();
            // Error starts empty, so a response with no problems carries empty text rather than
            // null.
            returnObj.Error = String.Empty;
            queryInfo.Success = true;
            try
            {
                // get the sap settings.
                sapServerInfo = centralServerRunnerCofig.GetSAPServerDetails(pstrSiteURL, pstrSAPSystem, pstrSAPClient, pstrUserName, pstrSapUserName, cultureId);

                // Only connection and identity fields are copied from the server lookup; its
                // Success and Error are merged separately below.
                returnObj.LogonGroup = sapServerInfo.LogonGroup;
                returnObj.MessageServerHost = sapServerInfo.MessageServerHost;
                returnObj.SystemNumber = sapServerInfo.SystemNumber;
                returnObj.ApplicationServerHost = sapServerInfo.ApplicationServerHost;

                returnObj.IsAuthenticated = sapServerInfo.IsAuthenticated;
                returnObj.SNCPartnerName = sapServerInfo.SNCPartnerName;
                returnObj.SNCQop = sapServerInfo.SNCQop;
                returnObj.EPLogonUrl = sapServerInfo.EPLogonUrl;

                returnObj.SNCMyName = sapServerInfo.SNCMyName;
                returnObj.SAPUserName = sapServerInfo.SAPUserName;

                // A server lookup error does not stop the method: the query settings are still
                // fetched and copied.
                if (!string.IsNullOrEmpty(sapServerInfo.Error))
                {
                    Logger.Debug(sapServerInfo.Error);
                    returnObj.Error = sapServerInfo.Error;
                }
                // get the query information and update the return object.
                centralServerRunnerCofig.SetServerInfoForQuery(pstrSiteURL, pstrQueryScriptUrl, pstrQueryScriptVersion, queryInfo, pstrSystemusagelevel, cultureId);
                // Additional configuration for limiting the number of items extracted by the query.
                returnObj.AuthorizationFieldsInfo = queryInfo.AuthorizationFieldsInfo;
                returnObj.EnableAdaptiveQueryThrottling = queryInfo.EnableAdaptiveQueryThrottling;
                returnObj.AllowUserToManageStringPadding = queryInfo.AllowUserToManageStringPadding;
                returnObj.MaxRecordsToExtract = queryInfo.MaxRecordsToExtract;
                returnObj.TimeOut = queryInfo.TimeOut;
                // A server lookup error is kept, and a query error is used only when no error is
                // set yet. If both report text, the caller sees only the server one.
                if (!string.IsNullOrEmpty(queryInfo.Error) && string.IsNullOrEmpty(returnObj.Error))
                {
                    Logger.Debug(queryInfo.Error);
                    returnObj.Error = queryInfo.Error;
                }

                // Success needs both halves. For example, server Success true with query Success
                // false gives false, whichever error text was kept.
                if (sapServerInfo.Success && queryInfo.Success)
                {
                    returnObj.Success = true;
                }
                else
                {
                    returnObj.Success = false;
                }
            }
            catch (Exception exc)
            {
                // An exception from either lookup keeps any fields already copied, sets Success
                // false and replaces Error with the exception message.
                Logger.Error("Error: ", exc);
                returnObj.Error = exc.Message;
                returnObj.Success = false;
            }
            Logger.Debug("GetServerDetailsWithQueryInfo exiting.");
            return returnObj;
        }
    }
}
