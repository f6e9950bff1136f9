/*
 * Decides whether a user may run SAP actions or queries, and gathers a user's policy,
 * allowed-access and role data for a SharePoint site. CheckPolicy narrows the user's policy
 * headers in stages: first to the user, then to the server, then to today, then to the schedule.
 * It then tests each semicolon-separated SAP object in two CheckTxn passes and writes the verdict
 * and any localized error into a DataRow the caller supplies. The CanExecuteAction_Qs overloads
 * build a result row, classify the server as production or non-production, and may check file
 * status and role before handing off to CheckPolicy_Qs. The remaining members wrap SharePoint and
 * data-layer calls; most of them log exceptions and return a default value instead of rethrowing.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Mail;
using System.Security;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using System.Linq.Expressions;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {
        /// <summary>
        /// Reports only through pdrow, which must already have the columns CanExecuteAction, Error
        /// and TransactionPerJob. Each rejection writes Error and returns early. CanExecuteAction
        /// becomes true and TransactionPerJob is written only when every object passes both
        /// CheckTxn passes. An exception is logged and not rethrown, so the row keeps whatever was
        /// written before the failure.
        /// </summary>
        public void CheckPolicy(string pstrSiteUrl, string pstrUserName, string pstrServerName, string pstrClient, EnuSapServerType penuSapServerType, string pstrSapObjectName, DateTime objDateTime, ref DataRow pdrow, uint puintLcid)
        {
            string strError = string.Empty;
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUserName: " + pstrUserName + ",pstrServerName: " + pstrServerName + ",pstrClient: " + pstrClient + ",penuSapServerType: " + penuSapServerType.ToString() + ",pstrSapObjectName: " + pstrSapObjectName + ",pdrow");
                bool blnCanExecuteAction = false;
                strError = string.Empty;
                // Writing false up front means every early return below leaves the row denying the
                // action, with only Error added.
                pdrow["CanExecuteAction"] = blnCanExecuteAction;
                // Loads the header items of all the user's policies for the enterprise product,
                // before any server or time filtering; the first table of the result is the only
                // one read.
                DataSet objFullPolicyHeader = GetFullPolicy(pstrSiteUrl, pstrUserName, PolicyAccessType.PolicyHeaderItems, EnuProductType.ralneDorServerEnterprise);
                DataTable dtFullPolicyHeader = objFullPolicyHeader.Tables[0];
                // An empty set here means the user has no policy at all; the user name is the
                // format argument of the message.
                if (dtFullPolicyHeader.Rows.Count == 0)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyForUser__, puintLcid), pstrUserName);
                    return;
                }
                // Keeps only headers that match this server name, client and server type; the
                // error message is formatted with type, server and client in that order.
                objFullPolicyHeader = GetPoliciesBySapServerType(dtFullPolicyHeader, pstrServerName, pstrClient, penuSapServerType);
                dtFullPolicyHeader = objFullPolicyHeader.Tables[0];
                if (dtFullPolicyHeader.Rows.Count == 0)
                {
                    pdrow["Error"] = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyDefinedOnServer__, puintLcid), penuSapServerType.ToString(), pstrServerName, pstrClient);
                    return;
                }
                // Filters by the date of objDateTime. This check and the schedule check below use
                // the same NotAllowedThisTime message, so the caller cannot tell which stage
                // refused.
                objFullPolicyHeader = GetPoliciesForToday(dtFullPolicyHeader, objDateTime);
                DataTable dtFullPolicyHeaderOfToday = objFullPolicyHeader.Tables[0];
                if (dtFullPolicyHeaderOfToday.Rows.Count == 0)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLcid);
                    return;
                }

                // Holds the row indexes, as boxed ints, of today's policies whose schedule allows
                // objDateTime; CheckTxn receives this list with the table so only these rows are
                // considered. With three rows today where only rows 0 and 2 pass the schedule, the
                // list holds 0 and 2.
                ArrayList intPolicyList = new ArrayList();
                int intPolicyCount = dtFullPolicyHeaderOfToday.Rows.Count;
                for (int intPolicyIndex = 0; intPolicyIndex < intPolicyCount; intPolicyIndex++)
                {
                    // The flag is overwritten on each iteration, so after the loop only the list
                    // decides whether any policy matched.
                    blnCanExecuteAction = CheckSchedule(dtFullPolicyHeaderOfToday.Rows[intPolicyIndex], objDateTime);
                    if (blnCanExecuteAction)
                    {
                        intPolicyList.Add(intPolicyIndex);
                    }
                }
                if (intPolicyList.Count == 0)
                {
                    pdrow["Error"] = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedThisTime__, puintLcid);
                    return;
                }
                // "SE16;VA01" yields two objects tested in order. Split always returns at least
                // one element, so an empty name is tested as a single empty string, and a trailing
                // semicolon adds an empty entry that is checked like any other.
                string[] strTxns = pstrSapObjectName.Split(';');
                Logger.Debug("No of tcode to test for policy: " + strTxns.Length);
                ArrayList lstResults = null;
                string strTransactionIndex = string.Empty;
                string strPolicyName = string.Empty;

                // First pass, with true passed to CheckTxn. The returned list is read as [0] the
                // verdict, [1] the per-job count and [2] text that follows the RestrictPolicyName
                // label in the error. The first denied object stops the whole check, and later
                // objects are not examined.
                foreach (string strTransaction in strTxns)
                {
                    lstResults = CheckTxn(dtFullPolicyHeaderOfToday, intPolicyList, strTransaction, true);
                    blnCanExecuteAction = Convert.ToBoolean(lstResults[0]);
                    strTransactionIndex = lstResults[2].ToString();
                    if (!blnCanExecuteAction)
                    {
                        Logger.Debug("Tcode not allowed in policy: " + strTransaction);
                        pdrow["Error"] = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLcid), strTransaction) + Environment.NewLine + SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_RestrictPolicyName__, puintLcid) + " " + strTransactionIndex;
                        return;
                    }
                }

                // Second pass over the same objects with false. A refusal here uses the
                // NoPolicyAllowThis message and adds no text from element 2.
                foreach (string strTransaction in strTxns)
                {
                    lstResults = CheckTxn(dtFullPolicyHeaderOfToday, intPolicyList, strTransaction, false);
                    blnCanExecuteAction = Convert.ToBoolean(lstResults[0]);
                    strTransactionIndex += lstResults[2].ToString();
                    if (!blnCanExecuteAction)
                    {
                        Logger.Debug("Tcode not allowed in policy: " + strTransaction);
                        pdrow["Error"] = string.Format(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NotAllowedOnSapObject__, puintLcid), strTransaction) + Environment.NewLine + SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_NoPolicyAllowThis__, puintLcid);
                        return;
                    }
                }
                // Reached only after both passes accept every object. lstResults then holds the
                // second-pass result for the last object, so TransactionPerJob comes from that
                // call. For "A;B" it is element 1 returned for B.
                pdrow["CanExecuteAction"] = blnCanExecuteAction;
                pdrow["TransactionPerJob"] = Convert.ToInt32(lstResults[1]);
            }
            catch (Exception objEx)
            {
                // The exception is logged and swallowed; nothing rethrows it, so callers must rely
                // on the row contents alone.
                Logger.Error("Error occured: ", objEx);
                strError = objEx.Message;
            }
            finally
            {
                Logger.Debug("Exiting...");
            }
        }

        #region User details by site
        /// <summary>
        /// Returns a new DataSet with three tables, named PolicyHeaders, PolicyAllowedAccess and
        /// Roles in that order, each copied from the first table of a helper's result. Unlike most
        /// members here, failures are rethrown.
        /// </summary>
        public DataSet GetUserDetailBySite(string pstrSiteUrl, string pstrUsername, EnuProductType penuProductType, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUsername: " + pstrUsername + ",penuProductType: " + penuProductType.ToString());

            DataSet dset = null;
            //Add this line of code for web services over static web service call
            ShuttleServices clsShuttleServices = null;
            //Create the dataset and table for returning as output
            DataSet dsetPolicyHeaders = null;
            DataSet dsetAllowedAccess = null;
            DataSet dsetRoles = null;
            DataTable dtblPolicyHeaders = null;
            DataTable dtblAllowedAccess = null;
            DataTable dtblRoles = null;

            SPSite site = null;
            // Site User Check performance improvement code
            string strSiteID = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteUrl);
            // The site and web are opened inside the try and released in finally, the web before
            // the site it was opened from.
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteUrl);
                // Site User Check performance improvement code
                web = site.OpenWeb(strSiteID);

                dset = new DataSet();
                // GetFullPolicy runs on this separate instance, while the time zone, access-table
                // and role helpers run on the current one.
                clsShuttleServices = new ShuttleServices();
                dsetPolicyHeaders = new DataSet();
                // The ActivePolicyHeader access type selects header rows; the empty DataSet
                // created on the line above is replaced at once.
                dsetPolicyHeaders = clsShuttleServices.GetFullPolicy(pstrSiteUrl, pstrUsername, PolicyAccessType.ActivePolicyHeader, penuProductType);

                // Time zone details are added to the header set before its table is copied, so the
                // PolicyHeaders table carries them.
                dsetPolicyHeaders = GetTimeZoneInformation(dsetPolicyHeaders);
                // A DataTable can belong to only one DataSet, so the table is copied before it is
                // added to dset; the source set is then disposed.
                dtblPolicyHeaders = dsetPolicyHeaders.Tables[0].Copy();
                dtblPolicyHeaders.TableName = "PolicyHeaders";
                dset.Tables.Add(dtblPolicyHeaders);
                dset.AcceptChanges();

                dsetPolicyHeaders.Dispose();

                dsetAllowedAccess = new DataSet();
                dsetAllowedAccess = clsShuttleServices.GetFullPolicy(pstrSiteUrl, pstrUsername, PolicyAccessType.PolicyAllowedDayAccess, penuProductType);

                // The raw allowed-day rows are first reshaped into a table localized for
                // puintLcid, and the next step converts their times from GMT to each policy's
                // zone.
                dsetAllowedAccess = GetAllowedAccessTable(dsetAllowedAccess, puintLcid);

                dsetAllowedAccess = ConvertDayAccessFromGmtToPolicyZone(dsetAllowedAccess);

                dtblAllowedAccess = dsetAllowedAccess.Tables[0].Copy();
                dtblAllowedAccess.TableName = "PolicyAllowedAccess";
                dset.Tables.Add(dtblAllowedAccess);
                dset.AcceptChanges();
                dsetAllowedAccess.Dispose();

                // Roles come straight from GetRoles on this instance with the same user and
                // product.
                dsetRoles = GetRoles(pstrSiteUrl, pstrUsername, penuProductType);
                dtblRoles = dsetRoles.Tables[0].Copy();
                dtblRoles.TableName = "Roles";
                dset.Tables.Add(dtblRoles);
                dset.AcceptChanges();
                dsetRoles.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // The exception is logged and passed on, so a caller gets either all three tables
                // or an exception.
                throw ex;
            }
            finally
            {
                // Site User Check performance improvement code
                if (web != null)
                {
                    // The web is released before the site it was opened from.
                    web.Dispose();
                }
                if (site != null)
                {
                    site.Dispose();
                }

                clsShuttleServices = null;
                if (dtblPolicyHeaders != null)
                {
                    dtblPolicyHeaders.Dispose();
                }
                if (dtblRoles != null)
                {
                    dtblRoles.Dispose();
                }
            }
            Logger.Debug("Exiting...");
            return dset;
        }
        #endregion User details by site

        #region Client Features

        /// <summary>
        /// This function is used to get client features by site URL
        /// </summary>
        /// <param name="pstrSiteURL">Site URL</param>
        /// <returns>Returns all the client features of the site</returns>
        public DataSet GetClientFeturesValuesBySite(string pstrSiteURL)
        {
            // Resolves the URL to a site ID, then the site ID to a site configuration ID, then
            // loads that configuration's client features.
            ClientFeatures objclsClientFeatures = null;
            DataSet objDsetClientFeatures = null;
            SiteConfiguration objclsSiteConfiguration = null;
            int intSiteconfigId = 0;
            string strSiteID = string.Empty;
            try
            {
                Logger.Debug("Entering...");
                objclsClientFeatures = new ClientFeatures();
                objclsSiteConfiguration = new SiteConfiguration();
                // Site User Check performance improvement code
                strSiteID = SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteURL);
                // The features are keyed by this configuration ID, not by the site ID string.
                intSiteconfigId = objclsSiteConfiguration.GetSiteConfigIDBySiteID(strSiteID);
                objDsetClientFeatures = objclsClientFeatures.GetListOfCLientFeaturesBySiteId(intSiteconfigId);
            }
            catch (Exception objex)
            {
                // Errors are logged and not rethrown, so a failed lookup makes the method return
                // null.
                Logger.Error("Error occured: ", objex);
                string strError = objex.Message;
            }
            finally
            {
                objclsClientFeatures = null;
                objclsSiteConfiguration = null;
            }
            Logger.Debug("Exiting...");
            return objDsetClientFeatures;
        }
        /// <summary>
        /// This function is used to update user selected client features by site config ID
        /// </summary>
        /// <param name="pintSiteConfigId">SIte config ID</param>
        /// <param name="pintClientFeatureId">Cliect feature ID</param>
        /// <param name="pblnControlledByServer">Controlled by server</param>
        /// <param name="pstrDefaultValue">Default value</param>
        /// <param name="pstrModifiedBy">Modified by information</param>
        /// <param name="pstrModifiedOn">Modified on information</param>
        public void UpdateClientFeatureBySiteConfigId(int pintSiteConfigId, int pintClientFeatureId, bool pblnControlledByServer, string pstrDefaultValue, string pstrModifiedBy, string pstrModifiedOn)
        {
            // Passes every argument unchanged to the data layer; the modification details arrive
            // as caller-supplied strings.
            ClientFeatures objclsClientFeatures = null;
            try
            {
                Logger.Debug("Entering...");
                objclsClientFeatures = new ClientFeatures();
                objclsClientFeatures.UpdateClientFeatureBySiteConfigId(pintSiteConfigId, pintClientFeatureId, pblnControlledByServer, pstrDefaultValue, pstrModifiedBy, pstrModifiedOn);
            }
            catch (Exception objex)
            {
                // A failed update is only logged, and the caller gets no signal that it failed.
                Logger.Error("Error occured: ", objex);
                string strError = objex.Message;
            }
            Logger.Debug("Exiting...");
        }

        #endregion Client Features

        #region USERROLE
        public bool UpdateUploaedFileAccessInformation(string pstrSiteURL, string pstrUserName, string pstrFileURL, bool pblnCanCheckOut, bool pblnIsFileCheckedOut)
        {
            bool blnIsUpdated = false;
            try
            {
                Logger.Debug("Entering...");

                // Sets item-level permissions on the file for the user through SPCommonFunctions;
                // only pblnCanCheckOut is passed on.
                SPCommonFunctions.UpdateItemLevelPermissions(pstrSiteURL, pstrUserName, pstrFileURL, pblnCanCheckOut);
            }
            catch (Exception objex)
            {
                // Exceptions are logged and swallowed here.
                Logger.Error("Error occured: ", objex);
                string strError = objex.Message;
            }
            Logger.Debug("Exiting...");
            return blnIsUpdated;
        }

        public bool IsFileCheckedOutByUser(string pstrSiteURL, string pstrFileURL, string pstrUserName)
        {
            bool blnStatus = false;
            try
            {
                Logger.Debug("Entering...");

                // The result is false both when the file is not checked out by the user and when
                // the lookup throws.
                blnStatus = SPCommonFunctions.IsFileCheckedOutByUser(pstrSiteURL, pstrFileURL, pstrUserName);
            }
            catch (Exception objex)
            {
                Logger.Error("Error occured: ", objex);
                string strError = objex.Message;
            }
            Logger.Debug("Exiting...");
            return blnStatus;
        }

        /// <summary>
        /// Returns a arraylist to identify whether the user can execute action.
        /// </summary>
        /// <param name="pstrUserName">UserName</param>
        /// <param name="pID">Site User ID</param>
        /// <param name="strSystemID">The SAP system ID</param>
        /// <param name="puintLCID">SP_LCID</param>
        public static ArrayList CheckConnectionV104(string pstrUserName, int pID, String strSystemID, uint puintLCID)
        {
            // Returns a two-element list: [0] true only when a license exists and the checkout is
            // verified, and [1] the error text. An unauthenticated user yields [false, the "error"
            // column]. An authenticated user whose checkout fails yields [false, SignOut message].
            // Both checks passing yields [true, empty string].
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrUserName " + pstrUserName + " pID " + pID + " strSystemID " + strSystemID + " puintLCID " + puintLCID); 
            ArrayList arrList = new ArrayList(2);
            DataSet dsetTemp = ShuttleUserExists(pstrUserName, pID, puintLCID);
            string strError = string.Empty;
            // Reads the first row of ShuttleUserExists' first table. Convert.ToBoolean on a string
            // accepts only "True" or "False" in any case, and other text throws. Nothing here
            // catches, so that error, or a missing row, reaches the caller.
            bool blnLicenseExist = Convert.ToBoolean(dsetTemp.Tables[0].Rows[0]["authenticated"].ToString());
            Logger.Debug("blnLicenseExist " + blnLicenseExist);
            bool blnCheckOut = true;

            // Without a license the checkout is not checked, and blnCheckOut stays true so the
            // license error is not replaced by the sign-out message.
            if (!blnLicenseExist)
            {
                strError = dsetTemp.Tables[0].Rows[0]["error"].ToString();
                Logger.Error("strError " + strError);
            }
            else
            {
                LicenseAssignment licAssignment = new LicenseAssignment();
                // The V104 checkout check receives the user name, site user ID and SAP system ID.
                blnCheckOut = licAssignment.VerifyCheckOutV104(pstrUserName, pID, strSystemID);
                Logger.Debug("blnCheckOut " + blnCheckOut);
                licAssignment = null;
            }

            // A failed checkout overwrites any earlier error text with the localized sign-out
            // message.
            if (!blnCheckOut)
            {
                strError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SignOut__, puintLCID);
            }

            arrList.Add(blnCheckOut && blnLicenseExist);
            arrList.Add(strError);
            Logger.Debug("Exiting...");
            return arrList;
        }

        /// <summary>
        /// Returns a arraylist to identify whether the user can execute action.
        /// </summary>
        /// <param name="pstrUserName">UserName</param>
        /// <param name="pID">Site User ID</param>
        /// <param name="strSystemID">The SAP system ID</param>
        /// <param name="puintLCID">SP_LCID</param>
        public static ArrayList CheckConnection(string pstrUserName, int pID, String strSystemID,uint puintLCID)
        {
            // Same decision and return shape as CheckConnectionV104, but it calls VerifyCheckOut
            // and logs less detail.
            Logger.Debug("Entering...");
            ArrayList arrList = new ArrayList(2);
            DataSet dsetTemp = ShuttleUserExists(pstrUserName, pID, puintLCID);
            string strError = string.Empty;
            // The same string conversion applies here: text other than "True" or "False", or an
            // empty table, throws to the caller.
            bool blnLicenseExist = Convert.ToBoolean(dsetTemp.Tables[0].Rows[0]["authenticated"].ToString());
            bool blnCheckOut = true;

            if (!blnLicenseExist)
            {
                strError = dsetTemp.Tables[0].Rows[0]["error"].ToString();
            }
            else
            {
                LicenseAssignment licAssignment = new LicenseAssignment();
                blnCheckOut = licAssignment.VerifyCheckOut(pstrUserName, pID, strSystemID);
                licAssignment = null;
            }

            // Reached with blnCheckOut false only when a license existed, so the sign-out text
            // replaces an empty error.
            if (!blnCheckOut)
            {
                strError = SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_SignOut__, puintLCID);
            }
            
            //#131
            arrList.Add(blnCheckOut && blnLicenseExist);
            arrList.Add(strError);
            Logger.Debug("Exiting...");
            return arrList;
        }
        //#767 - Update and Download request should look up the user and the session table to allow or deny access.
        /// <summary>
        /// Gets the user name based on user id.
        /// </summary>
        public static string GetUserNameByID(int pintUserID, string pstrSiteUrl)
        {
            // Returns the ID, then ";#", then the login name, so ID 7 gives "7;#" followed by that
            // user's login. On any failure, such as an unknown ID, the empty string is returned.
            string strUserName = string.Empty;
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pintUserID: " + pintUserID.ToString() + ",pstrSiteUrl: " + pstrSiteUrl);
                //#1015
                using (SPSite site = new SPSite(pstrSiteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The lookup uses AllUsers of the web that the URL addresses; the site and
                        // web are released by the using blocks whether or not the lookup throws.
                        strUserName = pintUserID.ToString() + ";#" + web.AllUsers.GetByID(pintUserID).LoginName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are logged only, which is why callers can receive an empty string.
                Logger.Error("Error occured: ", ex);
            }
            Logger.Debug("Return Value: " + strUserName);
            Logger.Debug("Exiting...");
            return strUserName;
        }

        #region Query execution

        #region Wrapper for query execution

        /// <summary>
        /// Fills the first row of a fresh result set and returns it. A file-status or role denial
        /// is thrown as an exception carrying the denial text, and every exception is logged and
        /// rethrown.
        /// </summary>
        public DataSet CanExecuteAction_Qs(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient, 
                                           int pintQuerySystemUsageLevel, int pintFileStatus, int pintUserRoleOnFile, 
                                           string pstrTablesUsed, uint puintLCID, DateTime objDateTime)
        {
            ArrayList alist = new ArrayList();
            DataSet dset = null;
            DataRow drow = null;
            bool blnIsAllowed = false;
            EnuSapServerType penuSapServerType = EnuSapServerType.None;

            try
            {
                Logger.Debug("Entering...");
                dset = new DataSet();
                // CreateCanExecuteActionDset_Qs is expected to return a set whose first table
                // already has one row; that row is filled in by reference below.
                dset = CreateCanExecuteActionDset_Qs();
                drow = dset.Tables[0].Rows[0];
                EnuFileStatus enFileStatus = (EnuFileStatus)pintFileStatus;

                // Production is tested first, so a system that matches both checks counts as
                // production; a system that matches neither stays None.
                if (CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.Production;
                }
                else if (CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.NonProduction;
                }

                // penuSapServerType is an out argument, so this call replaces the type found
                // above, and CheckPolicy_Qs and the SapServerType column get the value this call
                // returns.
                alist = CheckFileStatus_Role_ServerType_Qs(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, enFileStatus, pintUserRoleOnFile, out penuSapServerType, puintLCID);
                blnIsAllowed = Convert.ToBoolean(alist[0]);
                if (!blnIsAllowed)
                {
                    // The denial text from element 1 becomes the exception message, which the
                    // catch below logs before rethrowing.
                    throw new Exception(alist[1].ToString());
                }
                else
                {
                    // The query usage level, tables used and objDateTime go to CheckPolicy_Qs,
                    // which writes its verdict into the same row.
                    CheckPolicy_Qs(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, pintQuerySystemUsageLevel, pstrTablesUsed, penuSapServerType, ref drow, puintLCID, objDateTime);
                    //#497 - Display Server Type in the UI.
                    drow["SapServerType"] = penuSapServerType.ToString();
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with a bare throw keeps the original stack trace for the caller.
                Logger.Error("Error occured: ", ex);
                throw;
            }
            finally
            {
                Logger.Debug("Exiting...");
            }
            return dset;
        }

        /// <summary>
        /// Works like the overload above, except that a file-status or role denial is returned in
        /// the row instead of being thrown.
        /// </summary>
        public DataSet CanExecuteAction_Qs(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient, 
                                           int pintQuerySystemUsageLevel, int pintFileStatus, int pintUserRoleOnFile, 
                                           string pstrTablesUsed, uint puintLCID, DateTime objDateTime, bool pblnIsCalledFromClient)
        {
            ArrayList alist = new ArrayList();
            DataSet dset = null;
            DataRow drow = null;
            bool blnIsAllowed = false;
            EnuSapServerType penuSapServerType = EnuSapServerType.None;

            try
            {
                Logger.Debug("Entering...");
                dset = new DataSet();
                dset = CreateCanExecuteActionDset_Qs();
                drow = dset.Tables[0].Rows[0];
                EnuFileStatus enFileStatus = (EnuFileStatus)pintFileStatus;

                if (CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.Production;
                }
                else if (CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.NonProduction;
                }
                // As above, the out argument replaces the server type computed just before.
                alist = CheckFileStatus_Role_ServerType_Qs(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, enFileStatus, pintUserRoleOnFile, out penuSapServerType, puintLCID);
                blnIsAllowed = Convert.ToBoolean(alist[0]);
                if (!blnIsAllowed)
                {
                    // The denial is recorded in the row and returned; the finally block still logs
                    // the exit.
                    drow["CanExecuteAction"] = false;
                    drow["Error"] = alist[1].ToString();
                    return dset;
                }
                else
                {
                    // Only requests that pass the file and role check reach the policy check.
                    CheckPolicy_Qs(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, pintQuerySystemUsageLevel, pstrTablesUsed, penuSapServerType, ref drow, puintLCID, objDateTime);
                    //#497 - Display Server Type in the UI.
                    drow["SapServerType"] = penuSapServerType.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw;
            }
            finally
            {
                Logger.Debug("Exiting...");
            }
            return dset;
        }

        /// <summary>
        /// Skips the file-status and role check and calls CheckPolicy_Qs without a DateTime.
        /// Exceptions are logged and not rethrown, so a partly filled set can be returned.
        /// </summary>
        public DataSet CanExecuteAction_Qs(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient, 
                                           int pintQuerySystemUsageLevel, int pintFileStatus, int pintUserRoleOnFile, 
                                           string pstrTablesUsed, uint puintLCID)
        {
            ArrayList alist = new ArrayList();
            DataSet dset = null;
            DataRow drow = null;

            EnuSapServerType penuSapServerType = EnuSapServerType.None;

            try
            {
                Logger.Debug("Entering...");
                dset = new DataSet();
                // If building the result set throws, the empty DataSet created just before is what
                // the method returns.
                dset = CreateCanExecuteActionDset_Qs();
                drow = dset.Tables[0].Rows[0];
                EnuFileStatus enFileStatus = (EnuFileStatus)pintFileStatus;

                // Here the server type is never overwritten, so CheckPolicy_Qs receives
                // Production, NonProduction or None exactly as these two checks decide.
                if (CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.Production;
                }
                else if (CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient))
                {
                    penuSapServerType = EnuSapServerType.NonProduction;
                }

                CheckPolicy_Qs(pstrSiteUrl, pstrUsername, pstrSystemId, pstrClient, pintQuerySystemUsageLevel, pstrTablesUsed, penuSapServerType, ref drow, puintLCID);
                //#497 - Display Server Type in the UI.
                drow["SapServerType"] = penuSapServerType.ToString();
            }
            catch (Exception ex)
            {
                // Errors are only logged, unlike in the other two overloads, which rethrow.
                Logger.Error("Error occured: ", ex);
            }
            finally
            {
                Logger.Debug("Exiting...");
            }
            return dset;
        }

        #endregion Wrapper for query execution

        #endregion Query execution
        #endregion
    }
}
