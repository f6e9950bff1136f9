/*
 * Business-layer methods for the query product: a policy gate that decides whether a user may run
 * a query and how many rows it may return, plus thin wrappers over data-access classes for
 * usage-level settings, reviewers, authorization, server lookups, logs, stored server credentials,
 * user defaults and developer metadata. Most wrappers first turn the site URL into a site
 * configuration id (directly by URL, or by site id and then config id) and the user name into a
 * user id, then hand those ids to a data-access class. The policy gate narrows the user's policies
 * stage by stage and reports its outcome by writing into a DataRow the caller supplies, not by
 * returning a value.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using Talberen.ralneDor;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.UtilityFunctions;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {
        #region "Query - methods"
        /// <summary>
        /// Writes its verdict into pdrow: CanExecuteAction, Error (localized through puintLCID) and
        /// MaxResultRows. Each stage narrows the policies from the previous one, and the first
        /// stage that leaves nothing writes Error and returns. pdrow must already have these
        /// columns and is changed in place, so the ref only lets the caller see a replaced row,
        /// which this method never does.
        /// </summary>
        public void CheckPolicy_Qs(string pstrSiteUrl, string pstrUserName, string
            pstrServerName, string pstrClient, int pintQuerySystemUsageLevel,
            string pstrTablesUsed,
            EnuSapServerType penuSapServerType,
            ref DataRow pdrow, uint puintLCID, DateTime objDateTime)
        {
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ".pstrUserName: " + pstrUserName + ",pstrServerName: " + pstrServerName + ",pstrClient: " + pstrClient + ",pintQuerySystemUsageLevel: " + pintQuerySystemUsageLevel.ToString() + ",penuSapServerType: " + penuSapServerType.ToString() + ",pdrow");
                bool blnAction = false;
                string strErrorMessage = string.Empty;
                // Written first, so every early return, and any exception thrown after this line,
                // leaves the row denying execution.
                pdrow["CanExecuteAction"] = blnAction;

                // Starting set: every policy reached through group membership for the query
                // product; each later stage works only on the previous stage's Tables[0].
                DataSet dsetPolicy = GetFullPolicy(pstrSiteUrl, pstrUserName,
                    PolicyAccessType.GroupMembership, EnuProductType.Query);
                DataTable dtblPolicy = dsetPolicy.Tables[0];
                if (dtblPolicy.Rows.Count == 0)
                {
                    // On this and every later early return, MaxResultRows is left untouched, so
                    // callers should read it only when CanExecuteAction is true.
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyForUser__, puintLCID), pstrUserName);
                    return;
                }
                // Keeps only the policies for this server type, server name and client; the error
                // text is formatted with those three values in that order.
                dsetPolicy = GetPoliciesBySapServerType(dtblPolicy, pstrServerName,
                    pstrClient, penuSapServerType);
                dtblPolicy = dsetPolicy.Tables[0];
                if (dtblPolicy.Rows.Count == 0)
                {
                    pdrow["Error"] =
                        string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyDefinedOnServer__, puintLCID),
                     penuSapServerType.ToString(), pstrServerName, pstrClient);
                    return;
                }

                // Date filter, using the time passed in by the caller.
                dsetPolicy = GetPoliciesForToday(dtblPolicy, objDateTime);
                DataTable dtPolicyIDsValidToday = dsetPolicy.Tables[0];
                if (dtPolicyIDsValidToday.Rows.Count == 0)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLCID);
                    return;
                }

                // Holds row positions in dtPolicyIDsValidToday, not policy ids; for example, if
                // rows 0 and 2 pass CheckSchedule the list is [0, 2], and the usage-level and
                // table checks receive both the table and this list.
                ArrayList alstPolicyIndexesForUsageLevelsAllowed = new ArrayList();
                int iCntPoliciesToBeChecked = dtPolicyIDsValidToday.Rows.Count;
                for (int iIndex = 0; iIndex < iCntPoliciesToBeChecked; iIndex++)
                {
                    // blnAction is reused here, but the usage-level step overwrites it, so the
                    // loop's last value does not carry forward.
                    blnAction = CheckSchedule(dtPolicyIDsValidToday.Rows[iIndex]);
                    if (blnAction)
                        alstPolicyIndexesForUsageLevelsAllowed.Add(iIndex);
                }
                // Uses the same message as the date filter, so the caller cannot tell a failed
                // date from a failed schedule.
                if (alstPolicyIndexesForUsageLevelsAllowed.Count == 0)
                {
                    pdrow["Error"] =
                    SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLCID);
                    return;
                }

                // The int is cast with no range check. Only NotDefined skips the usage-level
                // evaluation; any other value, including one outside the enum, goes to
                // CheckQuerySystemUsageLevel.
                EnuQuerySystemUsageLevel enuQuerySystemUsageLevel = (EnuQuerySystemUsageLevel)pintQuerySystemUsageLevel;
                if (enuQuerySystemUsageLevel == EnuQuerySystemUsageLevel.NotDefined)
                {
                    blnAction = true; //In case Usage Level is 0, then do not evaluate
                }
                else
                {
                    blnAction = CheckQuerySystemUsageLevel(
                        dtPolicyIDsValidToday, alstPolicyIndexesForUsageLevelsAllowed, enuQuerySystemUsageLevel);
                }
                if (!blnAction)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SystemUsageLevelNotAllowed__, puintLCID);
                    return;
                }

                // The disallow pass runs before the allowed pass, so a table that is explicitly
                // disallowed is reported even if the allowed pass would also fail. The result list
                // carries a pass/fail value convertible to bool at [0] and, at [1], the object
                // name put into the message.
                ArrayList alstCheckTableRestrictionResult = CheckTableRestrictAccess_CheckDisallow_Qs(
                    dtPolicyIDsValidToday, alstPolicyIndexesForUsageLevelsAllowed, pstrTablesUsed, true);
                blnAction = Convert.ToBoolean(alstCheckTableRestrictionResult[0]);
                if (!blnAction)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLCID),
                        alstCheckTableRestrictionResult[1].ToString());
                    return;
                }

                // Second pass with the flag set to false; it uses the same message resource as the
                // disallow pass, so the caller sees the same kind of text from either pass.
                alstCheckTableRestrictionResult = CheckTableRestrictAccess_CheckAllowed_QS(
                    dtPolicyIDsValidToday, alstPolicyIndexesForUsageLevelsAllowed, pstrTablesUsed, false);
                blnAction = Convert.ToBoolean(alstCheckTableRestrictionResult[0]);
                if (!blnAction)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLCID),
                        alstCheckTableRestrictionResult[1].ToString());
                    return;
                }

                // Check Usage Level Results Restriction
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // This site configuration id is used only for the usage-level row-limit lookup
                // below.
                int iSiteId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

                // -1 means no limit came from the usage level; it stays -1 when the level is 0 or
                // less or when the settings table has no rows.
                int iQueryResultsRestriction = -1;
                int iResultsRestrictionToBeApplied = -1;
                int iMinRecordsAllowedtoExtractInAllPolicy = -1;
                if (pintQuerySystemUsageLevel > 0)
                {
                    QsSystemUsage objSystemUsageLevel = new QsSystemUsage();
                    DataTable dtblSystemUsage = objSystemUsageLevel.GetSystemUsageLevelSettings(
                        iSiteId, pintQuerySystemUsageLevel);
                    if (dtblSystemUsage.Rows.Count > 0)
                    {
                        // Only the first settings row is read. A DBNull becomes an empty string
                        // here, and Convert.ToInt32 on that throws FormatException, which lands in
                        // the catch below.
                        iQueryResultsRestriction = Convert.ToInt32(dtblSystemUsage.Rows[0]["MAXRESULTROWS"].ToString());
                    }
                }


                // Computed over every row of dtPolicyIDsValidToday, not only the rows whose
                // positions passed CheckSchedule.
                iMinRecordsAllowedtoExtractInAllPolicy = MinRecordsAllowedtoExtractInAllPolicy(dtPolicyIDsValidToday);
                // Merges the two limits, treating 0 in either as giving way to the other. Usage
                // 500 with policy 200 gives 200, and usage 100 with policy 300 gives 100. Usage 0
                // with policy 200 gives 200, usage 500 with policy 0 gives 500, and both 0 gives 0
                // through the second branch. Usage -1 takes the policy value as it is.
                if (iQueryResultsRestriction != -1)
                {
                    if (iMinRecordsAllowedtoExtractInAllPolicy != 0 && iQueryResultsRestriction != 0)
                    {
                        iResultsRestrictionToBeApplied = iQueryResultsRestriction > iMinRecordsAllowedtoExtractInAllPolicy ? iMinRecordsAllowedtoExtractInAllPolicy : iQueryResultsRestriction;
                    }
                    else if (iQueryResultsRestriction == 0)
                    {
                        iResultsRestrictionToBeApplied = iMinRecordsAllowedtoExtractInAllPolicy;
                    }
                    else if (iMinRecordsAllowedtoExtractInAllPolicy == 0)
                    {
                        iResultsRestrictionToBeApplied = iQueryResultsRestriction;
                    }
                }
                else
                {
                    iResultsRestrictionToBeApplied = iMinRecordsAllowedtoExtractInAllPolicy;
                }
                pdrow["MaxResultRows"] = iResultsRestrictionToBeApplied;

                // Reached only after every check has passed, so blnAction is true at this point.
                pdrow["CanExecuteAction"] = blnAction; //Success
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. The caller gets no Error text from this
                // handler, and CanExecuteAction stays false if the first write to it succeeded.
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message;
            }
            finally
            {
                // The finally block also runs on each early return, so every exit path logs.
                Logger.Debug("Exiting...");
            }

        }

        /// <summary>
        /// CheckPolicy_Qs called directly from WSA so, now not passing date time from there as input param
        /// </summary>
        public void CheckPolicy_Qs(string pstrSiteUrl, string pstrUserName, string
            pstrServerName, string pstrClient, int pintQuerySystemUsageLevel,
            string pstrTablesUsed,
            EnuSapServerType penuSapServerType,
            ref DataRow pdrow, uint puintLCID)
        {
            // Follows the same stages, messages and row-limit merge as the overload that takes a
            // DateTime; the only difference is the value handed to the date filter.
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ".pstrUserName: " + pstrUserName + ",pstrServerName: " + pstrServerName + ",pstrClient: " + pstrClient + ",pintQuerySystemUsageLevel: " + pintQuerySystemUsageLevel.ToString() + ",penuSapServerType: " + penuSapServerType.ToString() + ",pdrow");
                bool blnAction = false;
                string strErrorMessage = string.Empty;
                pdrow["CanExecuteAction"] = blnAction;

                DataSet dsetPolicy = GetFullPolicy(pstrSiteUrl, pstrUserName,
                    PolicyAccessType.GroupMembership, EnuProductType.Query);
                DataTable dtblPolicy = dsetPolicy.Tables[0];
                if (dtblPolicy.Rows.Count == 0)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyForUser__, puintLCID), pstrUserName);
                    return;
                }
                dsetPolicy = GetPoliciesBySapServerType(dtblPolicy, pstrServerName,
                    pstrClient, penuSapServerType);
                dtblPolicy = dsetPolicy.Tables[0];
                if (dtblPolicy.Rows.Count == 0)
                {
                    pdrow["Error"] =
                        string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyDefinedOnServer__, puintLCID),
                     penuSapServerType.ToString(), pstrServerName, pstrClient);
                    return;
                }

                // Passes DateTime.MinValue where the other overload passes the caller's time; how
                // that value is treated is decided inside GetPoliciesForToday.
                dsetPolicy = GetPoliciesForToday(dtblPolicy, DateTime.MinValue);
                DataTable dtPolicyIDsValidToday = dsetPolicy.Tables[0];
                if (dtPolicyIDsValidToday.Rows.Count == 0)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLCID);
                    return;
                }

                // Plays the same role as the index list in the other overload: row positions in
                // dtPolicyIDsValidToday that passed CheckSchedule.
                ArrayList alstPolicyIndexesToBeChecked = new ArrayList();
                int iCntPoliciesToBeChecked = dtPolicyIDsValidToday.Rows.Count;
                for (int iIndex = 0; iIndex < iCntPoliciesToBeChecked; iIndex++)
                {
                    blnAction = CheckSchedule(dtPolicyIDsValidToday.Rows[iIndex]);
                    if (blnAction)
                        alstPolicyIndexesToBeChecked.Add(iIndex);
                }
                if (alstPolicyIndexesToBeChecked.Count == 0)
                {
                    pdrow["Error"] =
                    SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLCID);
                    return;
                }
                EnuQuerySystemUsageLevel enuQuerySystemUsageLevel = (EnuQuerySystemUsageLevel)pintQuerySystemUsageLevel;
                if (enuQuerySystemUsageLevel == EnuQuerySystemUsageLevel.NotDefined)
                {
                    blnAction = true; //In case Usage Level is 0, then do not evaluate
                }
                else
                {
                    blnAction = CheckQuerySystemUsageLevel(
                        dtPolicyIDsValidToday, alstPolicyIndexesToBeChecked, enuQuerySystemUsageLevel);
                }
                if (!blnAction)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SystemUsageLevelNotAllowed__, puintLCID);
                    return;
                }

                ArrayList alstCheckTableRestrictionResult = CheckTableRestrictAccess_CheckDisallow_Qs(
                    dtPolicyIDsValidToday, alstPolicyIndexesToBeChecked, pstrTablesUsed, true);
                blnAction = Convert.ToBoolean(alstCheckTableRestrictionResult[0]);
                if (!blnAction)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLCID),
                        alstCheckTableRestrictionResult[1].ToString());
                    return;
                }

                alstCheckTableRestrictionResult = CheckTableRestrictAccess_CheckAllowed_QS(
                    dtPolicyIDsValidToday, alstPolicyIndexesToBeChecked, pstrTablesUsed, false);
                blnAction = Convert.ToBoolean(alstCheckTableRestrictionResult[0]);
                if (!blnAction)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLCID),
                        alstCheckTableRestrictionResult[1].ToString());
                    return;
                }

                // Check Usage Level Results Restriction
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                int iSiteId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

                int iQueryResultsRestriction = -1;
                int iResultsRestrictionToBeApplied = -1;
                int iMinRecordsAllowedtoExtractInAllPolicy = -1;
                if (pintQuerySystemUsageLevel > 0)
                {
                    QsSystemUsage objSystemUsageLevel = new QsSystemUsage();
                    DataTable dtblSystemUsage = objSystemUsageLevel.GetSystemUsageLevelSettings(
                        iSiteId, pintQuerySystemUsageLevel);
                    if (dtblSystemUsage.Rows.Count > 0)
                    {
                        iQueryResultsRestriction = Convert.ToInt32(dtblSystemUsage.Rows[0]["MAXRESULTROWS"].ToString());
                    }
                }


                // As in the other overload, the minimum is taken over every row valid today, and
                // the merge below gives 0 only when both limits are 0.
                iMinRecordsAllowedtoExtractInAllPolicy = MinRecordsAllowedtoExtractInAllPolicy(dtPolicyIDsValidToday);
                if (iQueryResultsRestriction != -1)
                {
                    if (iMinRecordsAllowedtoExtractInAllPolicy != 0 && iQueryResultsRestriction != 0)
                    {
                        iResultsRestrictionToBeApplied = iQueryResultsRestriction > iMinRecordsAllowedtoExtractInAllPolicy ? iMinRecordsAllowedtoExtractInAllPolicy : iQueryResultsRestriction;
                    }
                    else if (iQueryResultsRestriction == 0)
                    {
                        iResultsRestrictionToBeApplied = iMinRecordsAllowedtoExtractInAllPolicy;
                    }
                    else if (iMinRecordsAllowedtoExtractInAllPolicy == 0)
                    {
                        iResultsRestrictionToBeApplied = iQueryResultsRestriction;
                    }
                }
                else
                {
                    iResultsRestrictionToBeApplied = iMinRecordsAllowedtoExtractInAllPolicy;
                }
                pdrow["MaxResultRows"] = iResultsRestrictionToBeApplied;

                pdrow["CanExecuteAction"] = blnAction; //Success
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message;
            }
            finally
            {
                Logger.Debug("Exiting...");
            }
        }

        /// <summary>
        /// Function used to get the System Usage Level setting from site prerequisites on the basis
        /// of the usage level setted by developer from the entitlements wizard
        /// </summary>
        public ArrayList GetSystemUsageLevelSettings(string pstrSiteUrl, int pintQuerySystemUsageLevel)
        {
            Logger.Debug("Entering...");
            // Resolves the config id in two steps (URL to site id, then site id to config id),
            // unlike CheckPolicy_Qs, which resolves it by URL in one call.
            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int SiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
            QsSystemUsage objSystemUsageLevel = new QsSystemUsage();
            DataTable dt = objSystemUsageLevel.GetSystemUsageLevelSettings(SiteConfigID, pintQuerySystemUsageLevel);
            ArrayList alst = new ArrayList();
            // Returns the first two columns of the first settings row, in column order. The list
            // is empty when the table is null or has no rows, so callers must check Count before
            // indexing.
            if (dt != null && dt.Rows.Count > 0)
            {
                alst.Add(dt.Rows[0][0]);
                alst.Add(dt.Rows[0][1]);
            }
            Logger.Debug("Exiting...");
            return alst;
        }

        /// <summary>
        /// Static, with no try block, so lookup failures reach the caller; it combines the full
        /// reviewer list with the site's self-approval setting before building the result.
        /// </summary>
        public static DataSet GetQueryReviewers(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            SitePrefrences objSitePrefrence = new SitePrefrences();
            int SiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
            DataSet dsetReviewersAll = RoleDefinition.GetQueryReviewers(pstrSiteUrl);
            DataSet dsetReviewersWithComments = null;
            // The self-approval flag is read per site configuration and passed to GetReviewersList
            // together with the requesting user name, so the list can be built around whether that
            // user may review their own query.
            bool bSelfApproval = objSitePrefrence.GetSelfApprovalBySiteConfigID_QS(SiteConfigId);
            dsetReviewersWithComments = GetReviewersList(pstrSiteUrl, SiteConfigId,
                dsetReviewersAll, pstrUserName, bSelfApproval);
            // AcceptChanges marks every row Unchanged, so the returned DataSet reports no pending
            // changes to a caller that checks row state or calls GetChanges.
            dsetReviewersWithComments.AcceptChanges();
            objSiteConfiguration = null;
            Logger.Debug("Exiting...");
            return dsetReviewersWithComments;
        }

        /// <summary>
        /// This function returns a dtblAuthorization with a newly formed group concept
        /// </summary>
        public DataSet GetAuthorizationTable(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            Qs_Security objAuthorization = new Qs_Security();
            // Returns the data-access DataSet as it is, with no copy or filtering.
            DataSet spsDataset = objAuthorization.GetAuthorizationTableBySiteUrl(pstrSiteUrl);

            Logger.Debug("Exiting...");
            return spsDataset;
        }
        public bool SAPApplicationServerExists(
            string pstrSiteUrl, string pstrSystemId, string pstrClient)
        {
            Logger.Debug("Entering...");
            SapServersConfiguration objSapServer =
                new SapServersConfiguration();
            // Exiting is logged before the lookup runs, and there is no try block, so an exception
            // from the lookup propagates after the exit message has already been written.
            Logger.Debug("Exiting...");
            return objSapServer.
                ApplicationServerExistsForSite(pstrSiteUrl,
                pstrSystemId, pstrClient);
        }

        public bool WriteLog(string pstrLog, string pstrUnattendedLog)
        {
            Logger.Debug("Entering...");
            // Returns the data layer's result directly; nothing is caught here.
            QS_Log objQsLog = new QS_Log();
            Logger.Debug("Exiting...");
            return objQsLog.WriteLog(pstrLog, pstrUnattendedLog);
        }

        public DataSet ReadLog(string pstrSiteUrl, string pstrUserName)
        {
            Logger.Debug("Entering...");
            // Passes the site URL and user name straight through, so any filtering of log entries
            // happens in the data layer.
            QS_Log objQsLog = new QS_Log();
            Logger.Debug("Exiting...");
            return objQsLog.ReadLog(pstrSiteUrl, pstrUserName);
        }
        #endregion
        #region "Map sap server with user"
        public bool SetSAPCredentials(
            string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient,
            string pstrConnectionString)
        {
            string strSiteId = string.Empty;
            SiteConfiguration objSiteConfiguration = null;
            SAPCredentials objSAPCredentials = null;
            ShuttleUsers objShuttleUsers = null;
            int iConfigID = -1;
            int iUserID = -1;
            bool blnReturnResult = false;
            try
            {
                Logger.Debug("Entering...");
                // Resolves the site configuration id and the user id before checking the server.
                strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
                objSiteConfiguration = new SiteConfiguration();
                iConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
                objShuttleUsers = new ShuttleUsers();
                iUserID = objShuttleUsers.GetUserIdByUsername(pstrUserName);
                // Goes through this class's own existence check, which creates its own
                // SapServersConfiguration, before a second instance is created to fetch the server
                // config id.
                bool blnSAPServerExists = SAPApplicationServerExists(
                    pstrSiteUrl, pstrServerID, pstrClient);
                if (blnSAPServerExists)
                {
                    SapServersConfiguration objSapServerConfiguration = new SapServersConfiguration();
                    int iServerConfigId = objSapServerConfiguration.GetSAPServerConfigID(
                        pstrSiteUrl, pstrServerID, pstrClient);
                    objSAPCredentials = new SAPCredentials();
                    if (iConfigID != -1 && iUserID != -1)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message;
            }
            Logger.Debug("Exiting...");
            return blnReturnResult;
        }

        public bool UpdateSAPCredentials(
           string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient,
           string pstrConnectionString)
        {
            string strSiteId = string.Empty;
            SiteConfiguration objSiteConfiguration = null;
            SAPCredentials objSAPCredentials = null;
            ShuttleUsers objShuttleUsers = null;
            int iConfigID = -1;
            int iUserID = -1;
            bool blnReturnResult = false;
            try
            {
                Logger.Debug("Entering...");
                // Resolves the same two ids as SetSAPCredentials, but with no server existence
                // check.
                strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
                objSiteConfiguration = new SiteConfiguration();
                iConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
                objShuttleUsers = new ShuttleUsers();
                iUserID = objShuttleUsers.GetUserIdByUsername(pstrUserName);
                objSAPCredentials = new SAPCredentials();
                if (iConfigID != -1 && iUserID != -1)
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message;
            }
            Logger.Debug("Exiting...");
            return blnReturnResult;
        }

        public bool SAPCredentialsExists(
            string pstrSiteUrl, string pstrUserName, string pstrServerID, string pstrClient)
        {
            string strSiteId = string.Empty;
            SiteConfiguration objSiteConfiguration = null;
            SAPCredentials objSAPCredentials = null;
            ShuttleUsers objShuttleUsers = null;
            int iConfigID = -1;
            int iUserID = -1;
            bool blnReturnResult = false;
            try
            {
                Logger.Debug("Entering...");
                // Resolves the site configuration id from the URL by way of the site id, then the
                // user id from the name.
                strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
                objSiteConfiguration = new SiteConfiguration();
                iConfigID = objSiteConfiguration.GetSiteConfigIDBySiteID(strSiteId);
                objShuttleUsers = new ShuttleUsers();
                iUserID = objShuttleUsers.GetUserIdByUsername(pstrUserName);
                objSAPCredentials = new SAPCredentials();
                // -1 in either id skips the lookup. A false result therefore covers no stored
                // credentials, an id of -1 and any exception caught below, without telling them
                // apart.
                if (iConfigID != -1 && iUserID != -1)
                {
                    blnReturnResult = objSAPCredentials.Exists(iConfigID, pstrServerID, pstrClient, iUserID);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                string strErrorMessage = ex.Message;
            }
            Logger.Debug("Exiting...");
            return blnReturnResult;
        }

        /// <summary>
        /// No try block and no -1 check: the resolved ids go to the data layer as they are.
        /// </summary>
        public DataTable GetSapServerListWithSAPCredentials(string pstrSiteURL, string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",pstrUserName: " + pstrUserName);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            ShuttleUsers objShuttleUsers = new ShuttleUsers();
            SAPCredentials objSapCredentialConfiguration = new SAPCredentials();
            int iSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteURL);
            int iUserId = objShuttleUsers.GetUserIdByUsername(pstrUserName);
            return objSapCredentialConfiguration.GetSapServerListBySiteIdAndUserID(iSiteConfigId, iUserId);
        }
        #endregion

        public DataSet GetSapServers(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            SapServersConfiguration objSapServerConfiguration = new SapServersConfiguration();
            string strSiteId = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl);
            DataSet dsSapServerConfiguration = new DataSet();
            DataTable dtblServerInfo = objSapServerConfiguration.GetSapServerConfigurationListBySiteIdWithDetails(strSiteId);
            // Copy gives a table that belongs to no DataSet, because Tables.Add throws if a table
            // already belongs to another DataSet.
            dsSapServerConfiguration.Tables.Add(dtblServerInfo.Copy());
            Logger.Debug("Exiting...");
            return dsSapServerConfiguration;
        }

        /// <summary>
        /// Gets Item level permission preference for given site URL
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static bool GetItemLevelPermissionPreference(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            // The config id comes straight from the URL, and the stored preference is returned as
            // it is.
            int iSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
            SitePrefrences objPrefrences = new SitePrefrences();
            Logger.Debug("Exiting...");
            return objPrefrences.GetItemLevelPermissionPrefernce(iSiteConfigID);
        }

        public static void SaveUserDefaults(string pstrUserName, string pstrSiteUrl, DataTable pdtblUserDefaults, int pintProductType)
        {
            // The int is cast to EnuProductType with no range check, so any value reaches
            // UserDefaults.
            EnuProductType productType = (EnuProductType)pintProductType;
            UserDefaults.SaveUserDefaults(pstrUserName, pstrSiteUrl, pdtblUserDefaults, productType);
        }

        public static DataSet GetUserDefaults(string pstrUserName, string pstrSiteUrl, int pintProductType)
        {
            EnuProductType productType = (EnuProductType)pintProductType;
            DataSet dsUserDefaults = UserDefaults.GetUserDefaults(pstrUserName, pstrSiteUrl, productType);

            // Stays null when the loaded DataSet has no tables, and CheckPermissions then receives
            // null.
            DataTable dtUserDefaults = null;

            if (dsUserDefaults.Tables.Count > 0)
            {
                dtUserDefaults = dsUserDefaults.Tables[0];
            }

            bool deleted = false;
            // CheckPermissions sets deleted through the ref parameter and returns the table it
            // checked, which is the one saved and appended below.
            DataTable deletedUserTable = CheckPermissions(pstrSiteUrl, dtUserDefaults, ref deleted, pstrUserName);

            if (deleted)
            {
                // When entries were removed, the trimmed table is saved back before returning, so
                // the stored defaults match what the caller receives.
                SaveUserDefaults(pstrUserName, pstrSiteUrl, deletedUserTable, pintProductType);
            }
            // The checked table is appended after the tables that were loaded. With one loaded
            // table, the checked one is Tables[1], while Tables[0] still holds the defaults as
            // they were stored.
            dsUserDefaults.Tables.Add(deletedUserTable);
            return dsUserDefaults;
        }
        public static DataTable GetQsDevelopersListWithMetaData(string pstrSiteUrl)
        {
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl);
            // Delegates to RoleDefinition and returns its table as it is.
            DataTable dataTabledtblUserMetaData = RoleDefinition.GetQsDevelopersListWithMetaData(pstrSiteUrl);
            Logger.Debug("Exiting...");
            return dataTabledtblUserMetaData;
        }

        public static void UpdateQsDeveloperMetaDataList(string pstrSiteUrl,
            DataTable pdtQsDeveloperMetadata, DataTable pdtOldQsDeveloperMetadata,
            string pstrSiteAdminName)
        {
            Logger.Debug("Entering...");
            // Passes both the new and the old metadata tables, along with the admin name, so
            // RoleDefinition receives the before and after states of the list.
            RoleDefinition.UpdateQsDeveloperMetaDataList(pstrSiteUrl, pdtQsDeveloperMetadata, pdtOldQsDeveloperMetadata, pstrSiteAdminName);
            Logger.Debug("Exiting...");
        }

        public static bool CheckSystemPostDesignerRole(string pstrSiteUrl, string pstrUserName)
        {
            // Delegates directly, with no logging and no exception handling.
            return RoleDefinition.CheckSystemPostDesignerRole(pstrSiteUrl, pstrUserName);
        }
    }
}
