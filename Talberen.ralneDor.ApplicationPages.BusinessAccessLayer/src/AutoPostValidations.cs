/*
 * Runs the permission, SAP credential and license checks that decide whether a user may run a data
 * file or a query file stored in a SharePoint list. CheckValidationsForRun and
 * CheckValidationsForRun_Qs open the site, load the list item for the file, and then call three
 * private checks in turn: an action check against ShuttleServices, a lookup of stored SAP
 * credentials, and a two-step license check. Each private check returns an ArrayList whose element
 * 0 is a bool and element 1 an error string. The run path merges all error texts into one string,
 * while the query path hands each one back through its own ref parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Web;
using System.Web.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using ICSharpCode.SharpZipLib.Zip;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Holds no fields; each public call opens and disposes its own SPSite and SPWeb, so an
    /// instance carries no state from one call to the next.
    /// </summary>
    public class AutoPostValidations
    {
        #region Functions

        /// <summary>
        /// Returns a three-element ArrayList: the overall bool, the merged error text and the
        /// transactions-per-run count. All three checks run even when an earlier one fails, so the
        /// caller sees every reason at once. The count stays 0 unless the action check succeeds.
        /// </summary>
        public ArrayList CheckValidationsForRun(string pstrUsername, string pstrFileURL, string pstrSiteURL, bool pblnIsOutOfBoxWorkflow, bool pblnSystemPost)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrUsername :" + pstrUsername + "pstrFileURL :" + pstrFileURL + "pstrSiteURL :" + pstrSiteURL);

            bool blnIsValidationSuccessful;
            string strCanExecuteActionError;
            int intTransactioperRun = 0;
            

            blnIsValidationSuccessful = false;
            
            // The list item read below belongs to this SPWeb, so every use of it has to stay
            // inside these using blocks.
            using (SPSite cnt_SPSite = new SPSite(pstrSiteURL))
            {
                using (SPWeb SPWeb = cnt_SPSite.OpenWeb())
                {
                    string strSPSiteName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                    SPListItem SPListItem = SPWeb.GetListItem(pstrFileURL);
                    string strDataReviewProcess = string.Empty;
                    // An out-of-box workflow ignores the item's DataReviewProcess field and uses a
                    // fixed process name. Otherwise a missing field leaves the name empty before
                    // CanExecuteAction maps it to a number.
                    if (pblnIsOutOfBoxWorkflow)
                        strDataReviewProcess = "NO DATA REVIEW PROCESS";
                    else if (SPListItem["DataReviewProcess"] != null)
                        strDataReviewProcess = SPListItem["DataReviewProcess"].ToString();
                    
                    Logger.Debug("strDataReviewProcess :" + strDataReviewProcess);

                    ArrayList alCanExecuteAction;
                    bool blnCanExecuteAction;
                    // CanExecuteAction must run before SAPCredentialsExists: it throws when
                    // SAPSystemID or SAPClient is null, and the two-argument SAPCredentialsExists
                    // calls ToString on those fields without checking for null.
                    alCanExecuteAction = CanExecuteAction(pstrUsername, strDataReviewProcess, pstrSiteURL, SPListItem, ref intTransactioperRun, pblnSystemPost, (uint)SPWeb.Locale.LCID);
                    blnCanExecuteAction = Convert.ToBoolean(alCanExecuteAction[0]);
                    strCanExecuteActionError = Convert.ToString(alCanExecuteAction[1]);

                    ArrayList alCredentialsExists;
                    bool blnCredentialsExists;
                    alCredentialsExists = SAPCredentialsExists(pstrUsername, SPListItem);
                    blnCredentialsExists = Convert.ToBoolean(alCredentialsExists[0]);
                    // Appends only non-empty messages, with "; " between them. Example: action
                    // error "A" and credential error "B" give "A; B"; with an empty action error
                    // the result is just "B".
                    if (!string.IsNullOrEmpty(Convert.ToString(alCredentialsExists[1])))
                        strCanExecuteActionError = string.IsNullOrEmpty(strCanExecuteActionError) ? Convert.ToString(alCredentialsExists[1]) : strCanExecuteActionError + "; " + Convert.ToString(alCredentialsExists[1]);

                    ArrayList alShuttleUserExists;
                    bool blnShuttleUserExists;
                    alShuttleUserExists = ShuttleUserExists(pstrUsername, (uint)SPWeb.Locale.LCID);
                    blnShuttleUserExists = Convert.ToBoolean(alShuttleUserExists[0]);
                    if (!string.IsNullOrEmpty(Convert.ToString(alShuttleUserExists[1])))
                        strCanExecuteActionError = string.IsNullOrEmpty(strCanExecuteActionError) ? Convert.ToString(alShuttleUserExists[1]) : strCanExecuteActionError + "; " + Convert.ToString(alShuttleUserExists[1]);

                    // Success needs all three checks; any single false makes the whole run fail.
                    blnIsValidationSuccessful = (blnCanExecuteAction && blnCredentialsExists) && blnShuttleUserExists;

                    Logger.Debug("validation success : " + blnIsValidationSuccessful);
                    ArrayList alResult = new ArrayList();
                    alResult.Add(blnIsValidationSuccessful);
                    alResult.Add(strCanExecuteActionError);
                    alResult.Add(intTransactioperRun);
                    return alResult;
                }
            }
        }

        /// <summary>
        /// Query-file variant: results come back through ref parameters instead of a list, and the
        /// three error messages stay separate. The SAP server and client come from the caller, not
        /// from the list item. intMaxRecords and intQueryTimeOut are filled by
        /// CanExecuteActionForQuery.
        /// </summary>
        public void CheckValidationsForRun_Qs(ref bool blnIsValidationSuccessful, ref string pstrCanExecuteActionError, ref string pstrCredentialsExistsError, ref string pstrShuttleUserExistsError, string pstrUsername, string pstrFileURL, string pstrSiteURL, string pstrSAPServer, string pstrClientId, ref int intMaxRecords, ref int intQueryTimeOut)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrUsername :" + pstrUsername + "pstrFileURL :" + pstrFileURL + "pstrSiteURL :" + pstrSiteURL);            

            using (SPSite cnt_SPSite = new SPSite(pstrSiteURL))
            {
                using (SPWeb SPWeb = cnt_SPSite.OpenWeb())
                {
                    SPListItem SPListItem = SPWeb.GetListItem(pstrFileURL);

                    ArrayList alCanExecuteAction;
                    bool blnCanExecuteAction;
                    // Besides the bool in the list, this call writes pstrCanExecuteActionError,
                    // intMaxRecords and intQueryTimeOut through ref.
                    alCanExecuteAction = CanExecuteActionForQuery(pstrUsername, pstrSiteURL, SPListItem, ref pstrCanExecuteActionError, pstrSAPServer, pstrClientId, ref intMaxRecords, ref intQueryTimeOut, (uint)SPWeb.Locale.LCID);
                    blnCanExecuteAction = Convert.ToBoolean(alCanExecuteAction[0]);
                   
                    ArrayList alCredentialsExists;
                    bool blnCredentialsExists;
                    alCredentialsExists = SAPCredentialsExists(pstrUsername, ref pstrCredentialsExistsError, SPListItem, pstrSAPServer, pstrClientId);
                    blnCredentialsExists = Convert.ToBoolean(alCredentialsExists[0]);
                   
                    ArrayList alShuttleUserExists;
                    bool blnShuttleUserExists;
                    // The query path uses CheckLicense, whose product types differ from the ones
                    // ShuttleUserExists uses on the run path.
                    alShuttleUserExists = CheckLicense(pstrUsername, ref pstrShuttleUserExistsError, (uint)SPWeb.Locale.LCID);
                    blnShuttleUserExists = Convert.ToBoolean(alShuttleUserExists[0]);
                                       
                    if (blnCanExecuteAction && blnCredentialsExists && blnShuttleUserExists)
                    {
                        blnIsValidationSuccessful = true;
                    }
                    else
                    {
                        blnIsValidationSuccessful = false;
                    }
                    Logger.Debug("validation success : " + blnIsValidationSuccessful);
                }
            }
        }

        /// <summary>
        /// Asks ShuttleServices whether the runner may perform the workflow view action on this
        /// item and, if so, how many transactions one job may hold. The SAP system, client and
        /// object name come from the item, and the allowed-users flag comes from the author and
        /// reviewer. It writes the transaction count to pintTransactioperRun only on success.
        /// </summary>
        private ArrayList CanExecuteAction(string pstrRunner, string pstrDataReviewProcess, string strSiteUrl, SPListItem item, ref int pintTransactioperRun, bool pblnIsSystemPost, uint puintLcid)
        {
            Logger.Debug("Entering...");
            string strSapSystemId = string.Empty;
            string strSapClient = string.Empty;
            string strSapObjectName = string.Empty;
            string strCanExecuteActionError = string.Empty;

            // A missing SAPSystemID or SAPClient value aborts the whole validation with a
            // localized exception instead of adding an error entry to the result.
            if (item["SAPSystemID"] != null)
                strSapSystemId = item["SAPSystemID"].ToString();
            else
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () =>  Resources.Talberen_Common._BAL_IDS_MetadataServerID__, puintLcid));

            if (item["SAPClient"] != null)
                strSapClient = item["SAPClient"].ToString();
            else
                throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_MetadataClientID__, puintLcid));
            
            strSapObjectName = SPCommonFunctions.GetTcodeValueForDataFile(strSiteUrl, item, puintLcid);
           
            int intAction_WFView = 4;
            // The review process name, which may be empty or the fixed out-of-box name, is mapped
            // to its numeric code here.
            int intDataReviewProcess = Convert.ToInt32(CommonFunctions.GetDataReviewProcessFromName(pstrDataReviewProcess));
            int intActionState_Active = 3;
            int intActionState_Completed = 2;

            //Author
            string strAuthor = ((SPPrincipal)item.File.Author).LoginName;

            // Stays 0 when the Reviewer field is null or empty; only a set reviewer leads to the
            // roles lookup below.
            int intRunnerIsMemberOfAllowedUsersList = 0;

            Logger.Debug("strSystemId :" + strSapSystemId + "strClient :" + strSapClient + "strSapObjectName :" + strSapObjectName + "intDataReviewProcess :" + intDataReviewProcess + "strAuthor :" + strAuthor);
            intRunnerIsMemberOfAllowedUsersList = 0;
            // Passed to GetUserRolesListOnFile together with the author, reviewer and runner
            // logins.
            string strCentralSPVersion = Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
            if (item["Reviewer"] != null)
            {
                if (!string.IsNullOrEmpty(item["Reviewer"].ToString()))
                {
                    //Get the Reviewer LoginName
                    string strReviewer = ((SPPrincipal)SPCommonFunctions.GetUser(item, item.Fields.GetFieldByInternalName("Reviewer"))).LoginName;
                    intRunnerIsMemberOfAllowedUsersList = CommonFunctions.GetUserRolesListOnFile(strAuthor, strReviewer, pstrRunner, strCentralSPVersion);
                }
            }

            ShuttleServices objShuttleServices = new ShuttleServices();
            DataSet dsCanExecuteAction;
            bool blnCanExecuteAction;

            // The action code and the two state codes are sent as they are; the service decides
            // with them and returns a single-row result.
            dsCanExecuteAction = objShuttleServices.CanExecuteAction_ForWorkflow(strSiteUrl, pstrRunner, strSapSystemId, strSapClient, strSapObjectName, intAction_WFView, intDataReviewProcess, intActionState_Active, intActionState_Completed, intRunnerIsMemberOfAllowedUsersList, pblnIsSystemPost, puintLcid);
            
            // Only the first row of the first table is read. It must carry CanExecuteAction, plus
            // Error when that flag is false or TransactionPerJob when it is true.
            blnCanExecuteAction = Convert.ToBoolean(dsCanExecuteAction.Tables[0].Rows[0]["CanExecuteAction"]);
            if (!blnCanExecuteAction)
            {
                strCanExecuteActionError = dsCanExecuteAction.Tables[0].Rows[0]["Error"].ToString();
            }
            else
            {
                pintTransactioperRun = Convert.ToInt32(dsCanExecuteAction.Tables[0].Rows[0]["TransactionPerJob"]);
                strCanExecuteActionError = string.Empty;
            }
            
            ArrayList alResult = new ArrayList();
            alResult.Add(blnCanExecuteAction);
            alResult.Add(strCanExecuteActionError);
            Logger.Debug("blnCanExecuteAction :" + blnCanExecuteAction + "strCanExecuteActionError :" + strCanExecuteActionError);
            return alResult;
           
        }
        
        /// <summary>
        /// Query counterpart of CanExecuteAction: it gathers the system usage level, the reviewer
        /// relationship and the tables used by the query, fetches the limits for that usage level,
        /// then asks ShuttleServices whether the runner may execute. strRunner holds the file
        /// author's login, while pstrRunner is the calling user. The data review process code is
        /// fixed at 3 for every query.
        /// </summary>
        private ArrayList CanExecuteActionForQuery(string pstrRunner, string strSiteUrl, SPListItem item, ref string strCanExecuteActionError,string pstrSAPServer, string pstrClient, ref int intMaxRecords, ref int intQueryTimeOut, uint puintLcid)
        {
            Logger.Debug("Entering...");
            int intSystemUsageLevel = 0;
            int intDataReviewProcess = 3;
            string strRunner = ((SPPrincipal)item.File.Author).LoginName;
            int intRunnerIsMemberOfAllowedUsersList = 0;
            string strTablesUsed = string.Empty;
            string strCentralSPVersion = Talberen.ralneDor.Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                        
            ShuttleServices objShuttleServices = new ShuttleServices();
            #region scope for query
            // A MultipleQueryDoc item does not hold the query metadata itself. It names a separate
            // meta-info file, and the usage level, reviewer and tables are read from that file
            // instead. The content type comparison ignores case.
            if (item["ContentType"].ToString().Equals("MultipleQueryDoc", StringComparison.InvariantCultureIgnoreCase))
            {
                // The name of the field holding the meta-info file is itself a localized resource
                // string, resolved with the item's web.
                string strPropertyMetaInfoFilePath = SPResources.GetLocalizedString(item.Web, Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.MetaInfoFilePath);
                string strMetaInfoFileName = item[strPropertyMetaInfoFilePath].ToString();
                
                SPListItem itemMetaInfoFile;
                itemMetaInfoFile = SPCommonFunctions.GetSPListItem(strSiteUrl, strMetaInfoFileName);
                if (itemMetaInfoFile["SystemUsageLevel"] != null)
                {
                    string strSystemUsageLevelValue = itemMetaInfoFile["SystemUsageLevel"].ToString();
                    // The text value is parsed into EnuQuerySystemUsageLevel, and its numeric
                    // value is what gets sent; a missing field leaves the level at 0.
                    EnuQuerySystemUsageLevel enuSystemUsageLevel = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), strSystemUsageLevelValue);
                    intSystemUsageLevel = (int)enuSystemUsageLevel;
                }
                if (itemMetaInfoFile["Reviewer"] != null)
                {
                    if (!string.IsNullOrEmpty(itemMetaInfoFile["Reviewer"].ToString()))
                    {
                        //Get the Reviewer LoginName
                        string strReviewer = ((SPPrincipal)SPCommonFunctions.GetUser(itemMetaInfoFile, itemMetaInfoFile.Fields.GetFieldByInternalName("Reviewer"))).LoginName;
                        intRunnerIsMemberOfAllowedUsersList = CommonFunctions.GetUserRolesListOnFile(strRunner, strReviewer, pstrRunner, strCentralSPVersion);
                    }
                }
                // For a linked query the tables are derived from the meta-info file instead of
                // from a TablesUsed field.
                strTablesUsed = SPCommonFunctions.GetTablesForLinkQuery(strSiteUrl, strMetaInfoFileName);

            }
            else//In this case itm is itmMetadataFile
            {
                if (item["SystemUsageLevel"] != null)
                {
                    string strSystemUsageLevelValue = item["SystemUsageLevel"].ToString();
                    EnuQuerySystemUsageLevel enuSystemUsageLevel = (EnuQuerySystemUsageLevel)CommonFunctions.GetEnumFromString(typeof(EnuQuerySystemUsageLevel), strSystemUsageLevelValue);
                    intSystemUsageLevel = (int)enuSystemUsageLevel;
                }
                if (item["Reviewer"] != null)
                {
                    if (!string.IsNullOrEmpty(item["Reviewer"].ToString()))
                    {
                        //Get the Reviewer LoginName
                        string strReviewer = ((SPPrincipal)SPCommonFunctions.GetUser(item, item.Fields.GetFieldByInternalName("Reviewer"))).LoginName;
                        intRunnerIsMemberOfAllowedUsersList = CommonFunctions.GetUserRolesListOnFile(strRunner, strReviewer, pstrRunner, strCentralSPVersion);
                    }
                }
                // A null or empty TablesUsed value leaves strTablesUsed empty.
                if(item["TablesUsed"] != null)
                {
                    if (!string.IsNullOrEmpty(item["TablesUsed"].ToString()))
                    {
                        strTablesUsed = item["TablesUsed"].ToString();
                    }
                }
            }
            #endregion

            // Element 0 is the record limit and element 1 the timeout. Both are written to the ref
            // parameters before the permission call, so the caller gets them even when execution
            // is refused.
            ArrayList alValues = objShuttleServices.GetSystemUsageLevelSettings(strSiteUrl, intSystemUsageLevel);
            intMaxRecords = Convert.ToInt32(alValues[0]);
            intQueryTimeOut = Convert.ToInt32(alValues[1]);
            Logger.Debug("strSystemId :" + pstrSAPServer + "strClient :" + pstrClient);
            DataSet dsCanExecuteAction;
            bool blnCanExecuteAction;

            dsCanExecuteAction = objShuttleServices.CanExecuteAction_Qs(strSiteUrl, pstrRunner, pstrSAPServer, pstrClient, intSystemUsageLevel, intDataReviewProcess, intRunnerIsMemberOfAllowedUsersList, strTablesUsed, puintLcid, DateTime.MinValue, false);
            
            blnCanExecuteAction = Convert.ToBoolean(dsCanExecuteAction.Tables[0].Rows[0]["CanExecuteAction"]);
            if (blnCanExecuteAction)
            {
                // When execution is allowed and the result table has a MaxResultRows column, that
                // value replaces the record limit from the usage level settings; without the
                // column the earlier limit stands.
                if (dsCanExecuteAction.Tables[0].Columns.Contains("MaxResultRows"))
                {
                    intMaxRecords = Convert.ToInt32(dsCanExecuteAction.Tables[0].Rows[0]["MaxResultRows"]);
                }
            }
            // On success the ref error is not written here, so it keeps whatever value the caller
            // passed in.
            if (!blnCanExecuteAction)
            {
                strCanExecuteActionError = dsCanExecuteAction.Tables[0].Rows[0]["Error"].ToString();
            }
            ArrayList alResult = new ArrayList();
            alResult.Add(blnCanExecuteAction);
            alResult.Add(strCanExecuteActionError);
            Logger.Debug("blnCanExecuteAction :" + blnCanExecuteAction + "strCanExecuteActionError :" + strCanExecuteActionError);
            return alResult;

        }
        /// <summary>
        /// Checks whether the user is authenticated for a license.
        /// If the user is not authenticated or has only a central license, the check is repeated for the central license.
        /// A user who is not authenticated or has only a central license fails the check.
        /// </summary>
        private ArrayList CheckLicense(string pstrRunner, ref string strShuttleUserExistsError, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrRunner :" + pstrRunner);

            // A failure's error text comes from the last result set that was read, so once a
            // second lookup runs, the first lookup's error text is no longer used.
            bool blnShuttleUserExists = false;
            // Starts as true, so a result set without an "ralneDorLicenseOnly" column counts as
            // central-only. Such a user fails unless the second lookup returns false for that
            // column.
            bool blnCentralLicOnly = true;
                  
            ArrayList alReturnValues = new ArrayList();
            DataSet dsValidatePermissions = ShuttleServices.ShuttleUserExists(pstrRunner, (int)EnuProductType.xShuttle, puintLcid);
            if (dsValidatePermissions != null)
            {
                blnShuttleUserExists = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["authenticated"].ToString());
                if (dsValidatePermissions.Tables[0].Columns.Contains("ralneDorLicenseOnly"))
                {
                    blnCentralLicOnly = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["ralneDorLicenseOnly"].ToString());
                }
            }
            Logger.Debug("Only central license :" + blnCentralLicOnly);
            //if the user is not a lite user or if it is a lite user and only central license do the same validation for central license
            if (!blnShuttleUserExists || blnCentralLicOnly)
            {
                // The second lookup, for queryShuttle, always overwrites the authenticated flag,
                // but overwrites the central-only flag only if that column is present. Example:
                // the first lookup is authenticated with ralneDorLicenseOnly true, and the second
                // is authenticated without the column; the flag stays true and the user fails with
                // the OnlyCentralLic message.
                dsValidatePermissions = ShuttleServices.ShuttleUserExists(pstrRunner, (int)EnuProductType.queryShuttle, puintLcid);
                if (dsValidatePermissions != null)
                {
                    blnShuttleUserExists = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["authenticated"].ToString());
                    if (dsValidatePermissions.Tables[0].Columns.Contains("ralneDorLicenseOnly"))
                    {
                        blnCentralLicOnly = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["ralneDorLicenseOnly"].ToString());
                    }
                }
            }
            // Three outcomes: not authenticated takes the service's own error text; authenticated
            // but central-only is turned into a failure with a localized message; anything else
            // passes with an empty error. The message is returned in the list and also written to
            // the ref parameter.
            if (!blnShuttleUserExists)
            {
                strShuttleUserExistsError = dsValidatePermissions.Tables[0].Rows[0]["error"].ToString();
            }
            else if (blnCentralLicOnly)
            {
                blnShuttleUserExists = false;
                strShuttleUserExistsError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_OnlyCentralLic__, puintLcid);
            }
            else
            {
                strShuttleUserExistsError = string.Empty;
            }
            alReturnValues.Add(blnShuttleUserExists);
            alReturnValues.Add(strShuttleUserExistsError);
            Logger.Debug("blnShutleUserExists :" + blnShuttleUserExists + "strShuttleUserExistsError :" + strShuttleUserExistsError);

            return alReturnValues;
        }
       
        /// <summary>
        /// Run-path license check with the same two-step logic as CheckLicense, using RunShuttle
        /// for the first lookup and TransactionShuttle for the second. It has no ref error
        /// parameter; the message is returned only in the list.
        /// </summary>
        private ArrayList ShuttleUserExists(string pstrRunner, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrRunner :" + pstrRunner);

            string strShuttleUserExistsError = string.Empty;
            bool blnShuttleUserExists = false;
            // Same default as in CheckLicense: a missing "ralneDorLicenseOnly" column means
            // central-only. The fallback role here is SPDesign; CheckLicense falls back to
            // SPAdmin.
            bool blnCentralLicOnly = true;
            ArrayList alReturnValues = new ArrayList();
            DataSet dsValidatePermissions = ShuttleServices.ShuttleUserExists(pstrRunner, (int)EnuProductType.RunShuttle, puintLcid);
            
            if (dsValidatePermissions != null)
            {
                blnShuttleUserExists = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["authenticated"].ToString());
                if (dsValidatePermissions.Tables[0].Columns.Contains("ralneDorLicenseOnly"))
                {
                    blnCentralLicOnly = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["ralneDorLicenseOnly"].ToString());
                }
            }
            Logger.Debug("Only central license :" + blnCentralLicOnly);
            //if the user is not a lite user or if it is a lite user and only central license do the same validation for central license
            if (!blnShuttleUserExists || blnCentralLicOnly)
            {
                // Runs only when the RunShuttle lookup did not authenticate or reported
                // central-only; a user authenticated there without central-only skips it.
                dsValidatePermissions = ShuttleServices.ShuttleUserExists(pstrRunner, (int)EnuProductType.TransactionShuttle, puintLcid);
                if (dsValidatePermissions != null)
                {
                    blnShuttleUserExists = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["authenticated"].ToString());
                    if (dsValidatePermissions.Tables[0].Columns.Contains("ralneDorLicenseOnly"))
                    {
                        blnCentralLicOnly = Convert.ToBoolean(dsValidatePermissions.Tables[0].Rows[0]["ralneDorLicenseOnly"].ToString());
                    }
                }
            }
            // If the second lookup was skipped, the first result set decides the outcome;
            // otherwise the TransactionShuttle result does.
            if (!blnShuttleUserExists)
            {
                strShuttleUserExistsError = dsValidatePermissions.Tables[0].Rows[0]["error"].ToString();
            }
            else if (blnCentralLicOnly)
            {
                blnShuttleUserExists = false;
                strShuttleUserExistsError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_OnlyCentralLic__, puintLcid);
            }
            else
            {
                strShuttleUserExistsError = string.Empty;
            }
            alReturnValues.Add(blnShuttleUserExists);
            alReturnValues.Add(strShuttleUserExistsError);
            Logger.Debug("blnShutleUserExists :" + blnShuttleUserExists + "strShuttleUserExistsError :" + strShuttleUserExistsError);

            return alReturnValues;
        }

        /// <summary>
        /// Overload used by the query path: the SAP system and client come from the caller instead
        /// of the item, and the message is also written to the ref parameter.
        /// </summary>
        private ArrayList SAPCredentialsExists(string pstrRunner, ref string strCredentialsExistsError, SPListItem item, string strSystemId, string strClient)
        {
            ShuttleServices objShuttleServices = new ShuttleServices();            
            // Looks up stored credentials for the runner under the item's web URL.
            bool blnCredentialsExists = objShuttleServices.SAPCredentialsExists(item.Web.Url, pstrRunner, strSystemId, strClient);

            if (!blnCredentialsExists)
            {
                // The localized template is filled with the system ID, client, runner and web URL,
                // in that order. It uses the locale of the item's site, not the LCID the public
                // methods pass elsewhere.
                strCredentialsExistsError = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPCredsDoNotExist__, (uint)SPCommonFunctions.GetLocaleIDFromSiteUrl(item.Web.Url)), strSystemId, strClient, pstrRunner, item.Web.Url);
            }
            else
            {
                strCredentialsExistsError = string.Empty;
            }

            ArrayList alResult = new ArrayList();
            alResult.Add(blnCredentialsExists);
            alResult.Add(strCredentialsExistsError);
            Logger.Debug("blnCredentialsExists :" + blnCredentialsExists + "strCredentialsExistsError :" + strCredentialsExistsError);
            return alResult;

        }

        /// <summary>
        /// Run-path overload that reads SAPSystemID and SAPClient from the item itself.
        /// CheckValidationsForRun calls it only after CanExecuteAction has made sure both fields
        /// are non-null.
        /// </summary>
        private ArrayList SAPCredentialsExists(string pstrRunner, SPListItem item)
        {
            Logger.Debug("Entering...");
            string strCredentialsExistsError = string.Empty;

            string strSystemId = item["SAPSystemID"].ToString();
            string strClient = item["SAPClient"].ToString();
            ShuttleServices objShuttleServices = new ShuttleServices();
            bool blnCredentialsExists = objShuttleServices.SAPCredentialsExists(item.Web.Url, pstrRunner, strSystemId, strClient);

            if (!blnCredentialsExists)
            {
                // Same message format and locale source as the other overload.
                strCredentialsExistsError = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SAPCredsDoNotExist__, (uint)SPCommonFunctions.GetLocaleIDFromSiteUrl(item.Web.Url)), strSystemId, strClient, pstrRunner, item.Web.Url);
            }
            else
            {
                strCredentialsExistsError = string.Empty;
            }

            ArrayList alResult = new ArrayList();
            alResult.Add(blnCredentialsExists);
            alResult.Add(strCredentialsExistsError);
            Logger.Debug("blnCredentialsExists :" + blnCredentialsExists + "strCredentialsExistsError :" + strCredentialsExistsError);
            return alResult;

        }

        #endregion


    }
}
