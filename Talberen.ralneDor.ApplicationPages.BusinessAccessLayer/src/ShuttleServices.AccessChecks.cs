/*
 * Decides whether a user may run a file or query against an SAP system, and checks transaction and
 * table names against policy rows. The two role checks combine how the server is classified, the
 * user's server roles, the file status and the user's file-role bit mask. They return an ArrayList
 * holding a verdict and a message, and report the server type through an out parameter. Three
 * helpers add or rewrite columns in the first table of a passed DataSet in place, and one builds
 * the single-row result set. The name checks walk policy rows picked by an index list, in allow or
 * disallow mode, and return their findings by position in an ArrayList.
 */
using Talberen.ralneDor.ApplicationPages.Common;
using System.Data;
using System.Collections;
using System.Web;
using System.Runtime.Remoting;
using Talberen.ralneDor.Logging;
using System.Resources;
using System.Linq.Expressions;
using System;
using Talberen.UtilityFunctions;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ALFManagement;
using System.Timers;
using System.ServiceModel;
using System.Linq;
using System.Security.Cryptography;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {
        #region "Function Added to Handle Bulk Checking"
        /// <summary>
        /// Returns [0] a bool saying whether the query may run and [1] a message. On a production
        /// server the file status and server roles decide. When they refuse but the system is also
        /// classified non-production, the run is allowed there instead, and penuSapServerType tells
        /// the caller which server type was chosen. The message keeps the diagnostic summary unless
        /// a branch replaces it, so a message is returned even on success.
        /// </summary>
        private ArrayList CheckFileStatus_Role_ServerType_Qs(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient, EnuFileStatus penuFileStatus, int pintUserRolesOnFile, out EnuSapServerType penuSapServerType, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUsername: " + pstrUsername + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient + ",penuFileStatus: " + penuFileStatus.ToString() + ",pintUserRolesOnFile: " + pintUserRolesOnFile.ToString() + "penuSapServerType");
            bool blnIsServerProduction = false;
            bool blnIsServerNonProduction = false;
            bool blnIsInQueryRunnerRole = false;
            bool blnIsInQueryReviewRole = false;
            bool blnIsInWQueryRunnerRole;
            // Holds the verdict. It stays false until a production rule grants the run or the
            // non-production fallback sets it.
            bool blnRetunValue = false;
            ArrayList objIsExecutionAllowed = new ArrayList();
            string pstrReturnMessage = SPCommonFunctions.GetRoleNamefromRoleID(pstrSiteUrl, (int)EnuUserRolesOnServer.QueryShuttleRunner);
            blnIsServerProduction = CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient);
            blnIsServerNonProduction = CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient);
            // CheckRoleByRoleId returns a list whose first element is the yes/no answer; only that
            // element is read here.
            blnIsInQueryReviewRole = Convert.ToBoolean(CheckRoleByRoleId(pstrSiteUrl, pstrUsername, (int)EnuUserRolesOnServer.QueryShuttleReviewer, puintLcid)[0]);
            blnIsInQueryRunnerRole = Convert.ToBoolean(CheckRoleByRoleId(pstrSiteUrl, pstrUsername, (int)EnuUserRolesOnServer.QueryShuttleRunner, puintLcid)[0]);
            blnIsInWQueryRunnerRole = RoleDefinition.CheckRole(pstrSiteUrl, pstrUsername, pstrReturnMessage);
            // The out value must be assigned on every path. None stays only when neither server
            // branch grants the run.
            penuSapServerType = EnuSapServerType.None;

            // Starts as a plain-text summary of the inputs and server flags. The caller gets this
            // text whenever no branch below sets a localized message, for example a production
            // server with a file status outside the four handled cases.
            string pstrErrorMessage = " SAP System Name " + pstrSystemId + ":" + pstrClient + System.Environment.NewLine +
                         "File Status " + penuFileStatus + System.Environment.NewLine +
                         "User Role On File " + pintUserRolesOnFile + System.Environment.NewLine +
                         "Is SAP Server Production " + blnIsServerProduction + System.Environment.NewLine +
                         "Is SAP Server Non Production " + blnIsServerNonProduction + System.Environment.NewLine;
            // Neither classification matched, so the message becomes the localized not-found text
            // formatted with site URL, system id and client. The verdict stays false because both
            // later branches need one of the flags.
            if (!blnIsServerNonProduction && !blnIsServerProduction)
            {
                pstrErrorMessage = string.Format(SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_ServerNotFound__", puintLcid),
                                                pstrSiteUrl, pstrSystemId, pstrClient);
            }
            // Only a production server goes through the status rules. A server flagged only
            // non-production skips straight to the fallback below.
            if (blnIsServerProduction)
            {
                // Statuses other than the four cases leave the verdict false and the summary text
                // as the message.
                switch (penuFileStatus)
                {
                    // Denied and work-in-progress files are refused on production whatever the
                    // roles, but the non-production fallback below can still allow them.
                    case EnuFileStatus.ApprovalDenied:
                        {
                            pstrErrorMessage = SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_CannotRunApprovalDeniedQuery__", puintLcid);
                            break;
                        }
                    // Production files need the query runner server role; no file-role bit is
                    // checked here.
                    case EnuFileStatus.Production:
                        {
                            if (blnIsInQueryRunnerRole)
                            {
                                blnRetunValue = true;
                            }
                            else
                            {
                                pstrErrorMessage = SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_QueryRunnerRoleRequiredToRun__", puintLcid);
                            }
                            break;
                        }
                    // Review files need both the query reviewer server role and the Reviewer bit
                    // in the file-role mask. A user who holds the server role but whose mask has
                    // that bit clear gets the reviewer message.
                    case EnuFileStatus.Review:
                        {
                            if (blnIsInQueryReviewRole)
                            {
                                // The mask can carry several file roles at once, so a bitwise AND
                                // isolates the Reviewer flag and any non-zero result counts.
                                if ((pintUserRolesOnFile & Convert.ToInt32(EnuUserRolesOnFile.Reviewer)) > 0)
                                    blnRetunValue = true;
                                else
                                    pstrErrorMessage = SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_ShouldBeReviewerToRunReviewQuery__", puintLcid);
                            }
                            else
                            {
                                pstrErrorMessage = SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_QueryReviewRoleRequiredToRunReviewQuery__", puintLcid);
                            }
                            break;
                        }
                    case EnuFileStatus.Work_in_Progress:
                        {
                            pstrErrorMessage = SPResources.GetLocalizedString("Talberen.Common", "_BAL_IDS_CannotRunWIPQuery__", puintLcid);
                            break;
                        }
                }
            }
            // A production grant wins. Otherwise a system also flagged non-production is allowed
            // as non-production, even when a production rule above refused. In that case [0] is
            // true while the refusal text stays in [1].
            if (blnRetunValue)
            {
                penuSapServerType = EnuSapServerType.Production;
            }
            else
            {
                if (blnIsServerNonProduction)
                {
                    penuSapServerType = EnuSapServerType.NonProduction;
                    blnRetunValue = true;
                }
            }
            // Callers read the result by position: index 0 is the bool and index 1 the string.
            objIsExecutionAllowed.Add(blnRetunValue);
            objIsExecutionAllowed.Add(pstrErrorMessage);
            Logger.Debug("Exiting...");
            return objIsExecutionAllowed;
        }

        /// <summary>
        /// Adds a TIMEZONEINFORMATION text column to the first table and fills it for each row from
        /// that row's TIMEZONEID. Calling it twice on the same set fails, because
        /// DataColumnCollection.Add throws when a column of that name already exists.
        /// </summary>
        private DataSet GetTimeZoneInformation(DataSet pdset)
        {
            Logger.Debug("Entering...");
            DataTable tbl = pdset.Tables[0];
            string strTimeZoneId = string.Empty;

            // Adding TimeZoneinformationcolumn
            tbl.Columns.Add("TIMEZONEINFORMATION");

            // TimeZoneinformation columns to be added
            TimeZoneInformation objTimeZoneInformation = null;

            // Getting the TimeZoneid
            foreach (DataRow drow in tbl.Rows)
            {
                // Convert.ToString turns DBNull into an empty string, so a row with no id goes to
                // FromStandardName rather than to the -1 current-zone branch.
                strTimeZoneId = Convert.ToString(drow["TIMEZONEID"]);



                if (strTimeZoneId.Equals("-1", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Standardname is Current TimeZone
                    objTimeZoneInformation = TimeZoneInformation.CurrentTimeZone;
                }
                else
                {   // extract TimezoneInformation from TimeZoneId
                    objTimeZoneInformation = TimeZoneInformation.FromStandardName(strTimeZoneId);
                }
                // The text form of the zone object is stored, so later readers of the column get a
                // string and not the object.
                drow["TIMEZONEINFORMATION"] = objTimeZoneInformation.ToString();
            }
            Logger.Debug("Exiting...");
            // The table came from pdset, so tbl.DataSet is the same object the caller passed in,
            // now carrying the extra column.
            return tbl.DataSet;
        }

        /// <summary>
        /// Adds MONTHNAME, DAYNAME and DAYLIST columns to the first table and fills them for each
        /// row according to ACCESSTYPE, changing the passed set in place. Type 1 rows keep all
        /// three empty. Type 2 gets a localized day name. Type 3 gets a localized month name plus a
        /// readable list of days decoded from a bit mask. Any other type value leaves the row
        /// untouched.
        /// </summary>
        private DataSet GetAllowedAccessTable(DataSet pdset, uint puintLcid)
        {

            Logger.Debug("Entering...");
            DataTable tbl = pdset.Tables[0];

            // Adding MonthName column
            tbl.Columns.Add("MONTHNAME");
            // Adding DayName Column
            tbl.Columns.Add("DAYNAME");
            // Adding DayList Column
            tbl.Columns.Add("DAYLIST");

            int intAccessTypeId = 0;
            AllowedAccess objAllowedAccess = new AllowedAccess();
            // Lookup tables that map the numeric DAY and MONTH values to names. Each name is
            // passed through ReplaceIdsWithLocalizedString for the language in puintLcid before it
            // is stored.
            DataTable tbldayNameList = objAllowedAccess.GetDayNameList();
            DataTable tblweekdayNameList = objAllowedAccess.GetMonthNameList();


            DataRow[] selectdayrow = null;
            string pstrTimezoneid = string.Empty;
            DateTime pdatToday = DateTime.Now;

            foreach (DataRow drow in tbl.Rows)
            {

                // Convert.ToInt32 throws on DBNull, so every row needs an ACCESSTYPE value.
                intAccessTypeId = Convert.ToInt32(drow["ACCESSTYPE"]);
                switch (intAccessTypeId)
                {
                    case 1:
                        //No action required
                        break;

                    case 2:
                        pstrTimezoneid = Convert.ToString(drow["TIMEZONEID"]);
                        // The filter is built by appending the row's day value, so that value must
                        // be numeric for the expression to parse. The first matching row is used,
                        // and a day with no match would make the [0] index throw.
                        selectdayrow = tbldayNameList.Select("DAY = " + drow["Day"].ToString());
                        drow["DAYNAME"] = SPResources.ReplaceIdsWithLocalizedString(selectdayrow[0]["DAYNAME"].ToString(), Resources.Talberen_Common.ResourceManager.BaseName, puintLcid);
                        break;
                    case 3:
                        // Same lookup keyed on MONTH, against the table returned by
                        // GetMonthNameList; it also needs a matching row.
                        selectdayrow = tblweekdayNameList.Select("MONTH =" + drow["MONTH"].ToString());
                        drow["MONTHNAME"] = SPResources.ReplaceIdsWithLocalizedString(selectdayrow[0]["MONTHNAME"].ToString(), Resources.Talberen_Common.ResourceManager.BaseName, puintLcid);
                        string strdaylist = string.Empty;
                        // For type 3 rows, DAY is a mask of days of the month where bit n set
                        // means day n+1. DAY = 5 has bits 0 and 2 set and yields "1, 3", and DAY =
                        // 1073741824 (2^30) yields "31". Bits above 30 are not examined.
                        long longDay = Convert.ToInt64(drow["DAY"]);
                        long longTemp = -1;
                        for (int intday = 0; intday <= 30; intday++)
                        {
                            // Math.Pow returns a double, which converts exactly to long for every
                            // power up to 2^30.
                            longTemp = (Convert.ToInt64(Math.Pow(2, intday)));
                            // Assuming day value to be 1,2,4,8,16...2^30
                            if ((longDay & longTemp) > 0)
                            {
                                // The first day found is written without a separator, so the list
                                // reads "1, 3" rather than ", 1, 3".
                                if (strdaylist.Length == 0)
                                    strdaylist = (intday + 1).ToString();
                                else
                                    strdaylist = strdaylist + ", " + (intday + 1).ToString();
                            }
                        }
                        // A mask of 0 sets no day and stores an empty list.
                        drow["DAYLIST"] = strdaylist;
                        break;
                }
            }
            Logger.Debug("Exiting...");
            return tbl.DataSet;
        }

        /// <summary>
        /// Rewrites TIMEFROM and TIMETO in place, converting each from universal time into the
        /// row's policy zone with TimeZoneInformation.FromUniversalTime and the row's TIMEZONEID.
        /// Rows whose id is -1 keep their stored values. The passed DataSet itself is returned.
        /// </summary>
        private DataSet ConvertDayAccessFromGmtToPolicyZone(DataSet pdset)
        {

            Logger.Debug("Entering...");
            DataTable tbl = pdset.Tables[0];
            string strTimeZoneId = "-1";

            DateTime dFromPolicyTimeZone;
            DateTime dToPolicyTimeZone;

            foreach (DataRow drow in tbl.Rows)
            {

                strTimeZoneId = drow["TIMEZONEID"].ToString();
                // Only rows with a named zone are converted. A -1 row passes through with its
                // times exactly as stored.
                if (!strTimeZoneId.Equals("-1", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The values go through ToString and Convert.ToDateTime, so they are parsed
                    // with the current culture. A DBNull becomes an empty string, which does not
                    // parse.
                    dFromPolicyTimeZone = Convert.ToDateTime(drow["TIMEFROM"].ToString());
                    dToPolicyTimeZone = Convert.ToDateTime(drow["TIMETO"].ToString());
                    // The converted times are written back into the same columns. These rows no
                    // longer hold universal times afterwards, so the set must not be passed
                    // through this method a second time.
                    drow["TIMEFROM"] = TimeZoneInformation.FromUniversalTime(strTimeZoneId, dFromPolicyTimeZone);
                    drow["TIMETO"] = TimeZoneInformation.FromUniversalTime(strTimeZoneId, dToPolicyTimeZone);
                }
            }

            Logger.Debug("Exiting...");
            return tbl.DataSet;
        }
        /// <summary>
        /// Builds the result set that callers fill in: one table with a single row whose columns
        /// all start as DBNull. CanExecuteAction and IsServerExist are typed bool and
        /// TransactionPerJob int, so values assigned later must convert to those types. Error is
        /// given no type and so is a string column.
        /// </summary>
        private DataSet CreateCanExecuteActionDset()
        {
            Logger.Debug("Entering...");
            DataTable tbl = new DataTable();
            tbl.Columns.Add("CanExecuteAction", typeof(bool));
            tbl.Columns.Add("IsServerExist", typeof(bool));
            tbl.Columns.Add("SapServerType", typeof(string));
            tbl.Columns.Add("TransactionPerJob", typeof(int));
            tbl.Columns.Add("Error");
            // NewRow only creates the row; Rows.Add attaches it, so callers can write straight to
            // Rows[0].
            tbl.Rows.Add(tbl.NewRow());
            DataSet ds = new DataSet();
            ds.Tables.Add(tbl);
            Logger.Debug("Exiting...");
            return ds;
        }

        #endregion
        #region "These functions are used to Check whether the Object Has the Roles to do the work"

        /// <summary>
        /// Same decision shape as the query check but keyed on file type. It returns [0] whether
        /// the run is allowed and [1] a message, and reports the chosen server type through
        /// penuSapServerType. On a production server, eSe16Transaction and eSE16Embedded files each
        /// have their own rules. Other file types hit no case, stay refused there and keep the
        /// diagnostic text. A refusal on production still falls back to a non-production run when
        /// the system is flagged as such.
        /// </summary>
        private ArrayList CheckFileStatus_Role_ServerType(string pstrSiteUrl, string pstrUsername, string pstrSystemId, string pstrClient, EnuFileStatus penuFileStatus, EnuDataReviewProcess penuDataReviewProcess, EnuFileStatus penuScriptStatus, EnuFileType penuFileType, int pintUserRolesOnFile, out EnuSapServerType penuSapServerType, bool pblnIsSytemPost, uint puintLcid)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pstrUsername: " + pstrUsername + ",pstrSystemId: " + pstrSystemId + ",pstrClient: " + pstrClient + ",penuFileStatus: " + penuFileStatus.ToString() + ",penuDataReviewProcess: " + penuDataReviewProcess.ToString() + ",penuScriptStatus: " + penuScriptStatus.ToString() + ",penuFileType: " + penuFileType.ToString() + ",pintUserRolesOnFile: " + pintUserRolesOnFile.ToString() + ",penuSapServerType");
            bool blnIsServerProduction = false;
            bool blnIsServerNonProduction = false;
            bool blnIsInRunnerRole = false;
            bool blnIsInReviewRole = false;
            bool blnRetunValue = false;
            ArrayList objIsExecutionAllowed = new ArrayList();
            blnIsServerProduction = CheckServerProduction(pstrSiteUrl, pstrSystemId, pstrClient);
            blnIsServerNonProduction = CheckServerNonProduction(pstrSiteUrl, pstrSystemId, pstrClient);
            blnIsInReviewRole = Convert.ToBoolean(CheckRoleByRoleId(pstrSiteUrl, pstrUsername, (int)EnuUserRolesOnServer.ShuttleReviewer, puintLcid)[0]);
            // Runner here is the general server role, not the query runner role that the query
            // variant above checks.
            blnIsInRunnerRole = Convert.ToBoolean(CheckRoleByRoleId(pstrSiteUrl, pstrUsername, (int)EnuUserRolesOnServer.Runner, puintLcid)[0]);
            penuSapServerType = EnuSapServerType.None;

            // As in the query check, this summary stays the message unless a branch below replaces
            // it.
            string pstrErrorMessage = " SAP System Name " + pstrSystemId + ":" + pstrClient + System.Environment.NewLine + " File Type "
                + penuFileType + System.Environment.NewLine + "File Status " + penuFileStatus + System.Environment.NewLine + "Data Review Process " + penuDataReviewProcess + System.Environment.NewLine +
                "Script Status " + penuScriptStatus + System.Environment.NewLine + "User Role On File " + pintUserRolesOnFile + System.Environment.NewLine +
                "Is SAP Server Production " + blnIsServerProduction + System.Environment.NewLine +
                "Is SAP Server Non Production " + blnIsServerNonProduction + System.Environment.NewLine;

            if (!blnIsServerNonProduction && !blnIsServerProduction)
            {
                // With both flags false, the not-found text is formatted with site URL, system id
                // and client, and the verdict stays false with server type None.
                pstrErrorMessage = string.Format(SPResources.GetLocalizedString<string>
                                    (Resources.Talberen_Common.ResourceManager.BaseName,
                         () => Resources.Talberen_Common._BAL_IDS_ServerNotFound__, puintLcid), pstrSiteUrl, pstrSystemId, pstrClient);
            }
            if (blnIsServerProduction)
            {
                switch (penuFileType)
                {
                    // A transaction file needs three things, checked in turn: the Runner role,
                    // file status Production and the NoDataReview process. The first one missing
                    // decides the message. A Runner with a Production file that uses a review
                    // process gets the no-data-review-only text.
                    case EnuFileType.eSe16Transaction:
                        {
                            if (blnIsInRunnerRole)
                            {
                                if (penuFileStatus == EnuFileStatus.Production)
                                {
                                    if (penuDataReviewProcess == EnuDataReviewProcess.NoDataReview)
                                        blnRetunValue = true;
                                    else
                                        pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CanRunNDRTxrOnly__, puintLcid);
                                }
                                else
                                    pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CanRunProductionTxrOnly__, puintLcid);
                            }
                            else
                            {
                                pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_RunnerRoleRequiredToRun__, puintLcid);
                            }
                            break;
                        }
                    // Embedded files are judged by the script status first. The Runner role and a
                    // Production script are both required before the data file's own status is
                    // looked at.
                    case EnuFileType.eSE16Embedded:
                        {
                            if (blnIsInRunnerRole && penuScriptStatus == EnuFileStatus.Production)
                            {
                                // A file without data review, or a system post, is allowed at
                                // once, whatever the data file status.
                                if (penuDataReviewProcess == EnuDataReviewProcess.NoDataReview || pblnIsSytemPost)
                                    blnRetunValue = true;
                                else if (penuFileStatus == EnuFileStatus.DataFileReadyForReview || penuFileStatus == EnuFileStatus.DataFileInProgress)
                                {
                                    // With review, the data file must be ready for review or in
                                    // progress. The review process then decides which file role
                                    // the user needs. A process that is neither one-step nor
                                    // separate sets no message and stays refused.
                                    if (penuDataReviewProcess == EnuDataReviewProcess.RunAndReviewOneStep)
                                    {
                                        // One-step run-and-review needs the Reviewer bit in the
                                        // file-role mask.
                                        if ((pintUserRolesOnFile & Convert.ToInt32(EnuUserRolesOnFile.Reviewer)) > 0)
                                            blnRetunValue = true;
                                        else
                                            pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_OnlyReviewerOfDFinOneStep__, puintLcid);
                                    }
                                    else if (penuDataReviewProcess == EnuDataReviewProcess.RunAndReviewSeparately)
                                    {
                                        // Separate run and review needs the Creator bit instead,
                                        // so only a user flagged as the file's creator may run it
                                        // at this stage.
                                        if ((pintUserRolesOnFile & Convert.ToInt32(EnuUserRolesOnFile.Creator)) > 0)
                                            blnRetunValue = true;
                                        else
                                            pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_OnlyCreatorOfDFinTwoStep__, puintLcid);
                                    }
                                }
                                else
                                    pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CanRunReadyOrInProgressDfOnly__, puintLcid);
                            }
                            else
                            {
                                // This branch is reached when either requirement failed. A
                                // Production script means the Runner role was missing; otherwise
                                // the script status itself is what is reported.
                                if (penuScriptStatus == EnuFileStatus.Production)
                                    pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_ShouldHaveRunnerRoleOnProd__, puintLcid);
                                else
                                    pstrErrorMessage = SPResources.GetLocalizedString<string>(Resources.Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common._BAL_IDS_CanRunProdEmbeddedDfOnly__, puintLcid);
                            }
                            break;
                        }

                }
            }
            // Same fallback as the query check: a production grant wins, otherwise a system
            // flagged non-production is allowed and any refusal text stays in [1].
            if (blnRetunValue)
            {
                penuSapServerType = EnuSapServerType.Production;
            }
            else
            {
                if (blnIsServerNonProduction)
                {
                    penuSapServerType = EnuSapServerType.NonProduction;
                    blnRetunValue = true;
                }
            }
            objIsExecutionAllowed.Add(blnRetunValue);
            objIsExecutionAllowed.Add(pstrErrorMessage);
            Logger.Debug("Exiting...");
            return objIsExecutionAllowed;
        }
        #endregion
        #region "These functions are to Restrict the Access of the TimeDisalowed Transaction"

        /// <summary>
        /// This method is used to check each transaction in the policy having atleast one transaction is allowed or not allowed
        /// If Check Allowed is true then the cheking should be with the allow transaction and if false then it should be disallowed transaction
        /// </summary>
        /// <param name="pdtblPolicies"></param>
        /// <param name="pobjDaysAllowed"></param>
        /// <param name="pstrSapObjectName"></param>
        /// <param name="blnCheckDisAllowed"></param>
        /// <returns></returns>

        private ArrayList CheckTxn(DataTable pdtblPolicies, ArrayList pobjDaysAllowed, string pstrSapObjectName, bool blnCheckDisAllowed)
        {
            // Returns three items. In allow mode (blnCheckDisAllowed false), [0] is true when at
            // least one selected policy lists the object. [1] is the smallest non-zero
            // TRANSACTIONPERJOB among the listing policies, 0 if all of them hold 0, or -1 if none
            // list it, and [2] stays empty. In disallow mode, [0] is false when any selected
            // policy lists the object, [1] stays -1, and [2] names those policies, separated by
            // commas.
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pdtblPolicies: pdtblPolicies,pobjDaysAllowed: pobjDaysAllowed,pstrSapObjectName: " + pstrSapObjectName + ",blnCheckDisAllowed: " + blnCheckDisAllowed.ToString());
            ArrayList objReturnValue = new ArrayList();
            bool blnIsTranactionRestricted = blnCheckDisAllowed;
            int intTransactionPerJob = 0;
            // pobjDaysAllowed holds row indexes into pdtblPolicies, and each must convert to an
            // int within the row range. An empty list skips the loop and returns
            // blnCheckDisAllowed, -1 and an empty string.
            int intDayAllowed = pobjDaysAllowed.Count;
            int intStart = 0;
            string pstrTransactionListedInPolicy = string.Empty;
            string pstrTransactionListedInAnyPolicy = string.Empty;
            int intFinalValueOfTransactionPerJob = -1;
            bool blnRetcheckNotPreveolous = true;
            // Policies are visited from the last index to the first, so [2] lists names in reverse
            // index order and the per-job limit is built in that order.
            intStart = intDayAllowed - 1;
            for (; intStart >= 0; intStart--)
            {
                DataRow dRow = pdtblPolicies.Rows[Convert.ToInt32(pobjDaysAllowed[intStart])];
                // Reset for each policy. A match flips it to the opposite of blnCheckDisAllowed,
                // which is how the test after the inner loop tells a match from a miss.
                blnIsTranactionRestricted = blnCheckDisAllowed;
                intTransactionPerJob = Convert.ToInt32(dRow["TRANSACTIONPERJOB"]);
                if (blnCheckDisAllowed)
                {
                    pstrTransactionListedInPolicy = dRow["DISALLOWTRANSACTION"].ToString();
                }
                else
                {
                    pstrTransactionListedInPolicy = dRow["ALLOWTRANSACTION"].ToString();
                }
                //Converting it in uppercase so that if the transaction name is mentioned in lower case also it should be restricted
                pstrSapObjectName = pstrSapObjectName.ToUpper().Trim();
                // Entries are separated by semicolons and normalized to trimmed upper case. A
                // trailing semicolon yields an empty entry, which matches only an empty object
                // name.
                string[] arrSAPObjects = pstrTransactionListedInPolicy.Split(new Char[] { ';' });
                for (int intStart1 = 0, intArrayLength = arrSAPObjects.Length; intStart1 < intArrayLength; intStart1++)
                {
                    // Converting it in uppercase to avoid case sensitivity

                    arrSAPObjects[intStart1] = arrSAPObjects[intStart1].Trim().ToUpper();
                    // A trailing * turns the entry into a prefix, so "ZF*" matches "ZFI01" and a
                    // lone "*" matches every object. Other entries need an exact match.
                    if (arrSAPObjects[intStart1].EndsWith("*"))
                    {
                        string pstrTrimmedTransactionName = arrSAPObjects[intStart1].Substring(0, arrSAPObjects[intStart1].Length - 1);
                        if (pstrSapObjectName.StartsWith(pstrTrimmedTransactionName))
                        {
                            blnIsTranactionRestricted = !blnCheckDisAllowed;
                            // Stops at the first matching entry; later entries of this policy
                            // cannot change the outcome.
                            break;
                        }
                    }
                    else
                    {
                        if (pstrSapObjectName.Equals(arrSAPObjects[intStart1]))
                        {
                            blnIsTranactionRestricted = !blnCheckDisAllowed;
                            break;
                        }
                    }
                }
                // True only when this policy listed the object.
                if (blnIsTranactionRestricted == !blnCheckDisAllowed)
                {
                    // If Transaction has not been found to be present in policy then the Policy transaction would be Unavailabe.
                    if (!blnIsTranactionRestricted)
                    {
                        // Reached only in disallow mode, where a match leaves the flag false. The
                        // policy name is recorded, blnRetcheckNotPreveolous marks that some policy
                        // disallows the object, and the flag is set back to true. The final
                        // verdict comes from blnRetcheckNotPreveolous after the loop.
                        blnRetcheckNotPreveolous = false;
                        if (string.IsNullOrEmpty(pstrTransactionListedInAnyPolicy))
                        {
                            pstrTransactionListedInAnyPolicy = dRow["NAME"].ToString();
                        }
                        else
                        {
                            pstrTransactionListedInAnyPolicy += ", ";
                            pstrTransactionListedInAnyPolicy += dRow["NAME"].ToString();
                        }

                        blnIsTranactionRestricted = true;
                    }

                    if (blnCheckDisAllowed)
                    {
                        // Do nothing
                        continue;
                    }
                    else
                    {
                        // Allow mode keeps the tightest non-zero TRANSACTIONPERJOB among the
                        // listing policies, treating 0 as no limit. The first listing policy sets
                        // the value even if it is 0; a later non-zero value replaces a 0 or a
                        // larger value. Values 0, 50 and 20 in visit order move the result through
                        // -1, 0, 50 and 20.
                        if (intFinalValueOfTransactionPerJob == -1)
                        {
                            intFinalValueOfTransactionPerJob = intTransactionPerJob;
                        }
                        else
                        {
                            if (intTransactionPerJob != 0)
                            {
                                if (intFinalValueOfTransactionPerJob != 0)
                                {
                                    if (intFinalValueOfTransactionPerJob > intTransactionPerJob)
                                    {
                                        // In the middle of iteration this can be done for further resstriction of records
                                        intFinalValueOfTransactionPerJob = intTransactionPerJob;
                                    }
                                }
                                else
                                {
                                    // In the middle of iteration this can be done for further resstriction of records
                                    intFinalValueOfTransactionPerJob = intTransactionPerJob;
                                }
                            }
                        }
                    }

                }

            }
            // In allow mode, any recorded limit means some policy listed the object. This covers
            // the case where the last policy visited, index 0, did not list it and left the flag
            // false.
            if (!blnCheckDisAllowed)
            {
                if (intFinalValueOfTransactionPerJob != -1)
                {
                    blnIsTranactionRestricted = true;
                }
            }
            // Any disallowing policy overrides the result. In disallow mode this is the only way
            // [0] becomes false.
            if (!blnRetcheckNotPreveolous)
            {
                blnIsTranactionRestricted = false;
            }
            objReturnValue.Add(blnIsTranactionRestricted);
            objReturnValue.Add(intFinalValueOfTransactionPerJob);
            objReturnValue.Add(pstrTransactionListedInAnyPolicy);
            Logger.Debug("Exiting...");
            return objReturnValue;
        }

        /// <summary>
        /// Checks a comma-separated list of tables used by a query against the selected policies'
        /// DISALLOWTABLE or ALLOWTABLE lists, and returns [0] a flag and [1] a table name. On the
        /// first used table that matches any entry, it returns at once with [0] =
        /// !blnCheckDisAllowed and that table. Without a match, [0] keeps blnCheckDisAllowed. An
        /// empty table list gives [0] true in either mode.
        /// </summary>
        private ArrayList CheckTableRestrictAccess_CheckDisallow_Qs(DataTable pdtblPolicies, ArrayList pobjDaysAllowed, string pstrAllSapTablesUsedinQuery, bool blnCheckDisAllowed)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pdtblPolicies: pdtblPolicies,pobjDaysAllowed: pobjDaysAllowed,pstrSapObjectName: " + pstrAllSapTablesUsedinQuery + ",blnCheckDisAllowed: " + blnCheckDisAllowed.ToString());
            ArrayList objReturnValue = new ArrayList();
            bool blnIsTableRestricted = blnCheckDisAllowed;
            int intRecordsizePerRun = 0;
            int intDayAllowed = pobjDaysAllowed.Count;
            int intStart = 0;
            string pstrTablesListedInPolicy = string.Empty;
            string pstrTableListed = string.Empty;
            // Equals against string.Empty works as a plain emptiness test here; the list must not
            // be null.
            if (!pstrAllSapTablesUsedinQuery.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))
            {

                // Only the whole string is trimmed and upper-cased before splitting, so each name
                // is compared exactly as it sits between the commas. Names must therefore be
                // written without spaces around the commas to match a policy entry.
                pstrAllSapTablesUsedinQuery = pstrAllSapTablesUsedinQuery.ToUpper().Trim();
                string[] arrTablesUsed = pstrAllSapTablesUsedinQuery.Split(',');
                int intArrayLengthUsedTables = arrTablesUsed.Length;
                string pstrTableNameUsed = string.Empty;
                intStart = intDayAllowed - 1;
                for (; intStart >= 0; intStart--)
                {
                    DataRow dRow = pdtblPolicies.Rows[Convert.ToInt32(pobjDaysAllowed[intStart])];
                    intRecordsizePerRun = Convert.ToInt32(dRow["RECORDSPERRUN"]);

                    if (blnCheckDisAllowed)
                    {
                        pstrTablesListedInPolicy = dRow["DISALLOWTABLE"].ToString();
                    }
                    else
                    {
                        pstrTablesListedInPolicy = dRow["ALLOWTABLE"].ToString();
                    }

                    // Policy entries are semicolon-separated and normalized one by one; a trailing
                    // * makes a prefix match, as in CheckTxn.
                    string[] arrTablesAllowed = pstrTablesListedInPolicy.Split(';');
                    int intArrayLengthAllowedTables = arrTablesAllowed.Length;
                    for (int intStart1 = 0; intStart1 < intArrayLengthAllowedTables; intStart1++)
                    {

                        arrTablesAllowed[intStart1] = arrTablesAllowed[intStart1].Trim().ToUpper();
                        if (arrTablesAllowed[intStart1].EndsWith("*"))
                        {
                            // For a prefix entry, the first used table that starts with the prefix
                            // is reported. An entry "VB*" against used tables "MARA,VBAK,VBAP"
                            // returns VBAK.
                            string pstrTableName = arrTablesAllowed[intStart1].Substring(0, arrTablesAllowed[intStart1].Length - 1);
                            for (int intStart2 = 0; intStart2 < intArrayLengthUsedTables; intStart2++)
                            {
                                pstrTableNameUsed = arrTablesUsed[intStart2];
                                if (pstrTableNameUsed.StartsWith(pstrTableName))
                                {
                                    pstrTableListed = pstrTableNameUsed;
                                    blnIsTableRestricted = !blnCheckDisAllowed;
                                    objReturnValue.Clear();
                                    objReturnValue.Add(blnIsTableRestricted);
                                    objReturnValue.Add(pstrTableListed);
                                    return objReturnValue;
                                }
                            }
                        }
                        else
                        {
                            for (int intStart2 = 0; intStart2 < intArrayLengthUsedTables; intStart2++)
                            {
                                pstrTableNameUsed = arrTablesUsed[intStart2];
                                // Set before the comparison. When nothing matches, it ends as the
                                // last used table checked against the last exact entry, or stays
                                // empty if no exact entry was ever checked.
                                pstrTableListed = pstrTableNameUsed;
                                if (pstrTableNameUsed.Equals(arrTablesAllowed[intStart1]))
                                {
                                    blnIsTableRestricted = !blnCheckDisAllowed;
                                    objReturnValue.Clear();
                                    objReturnValue.Add(blnIsTableRestricted);
                                    objReturnValue.Add(pstrTableListed);
                                    return objReturnValue;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // if no table is used or user has not given query
                blnIsTableRestricted = true;
            }
            // No match in any policy: [0] is still blnCheckDisAllowed, or true for an empty table
            // list.
            objReturnValue.Clear();
            objReturnValue.Add(blnIsTableRestricted);
            objReturnValue.Add(pstrTableListed);
            Logger.Debug("Exiting...");
            return objReturnValue;
        }
        /// <summary>
        /// Asks CheckTableAllowed whether each selected policy's list covers all of the query's
        /// tables, and returns [0] a flag and [1] the table that call last reported. In allow mode
        /// [0] is true once any policy covers all used tables. In disallow mode [0] is true only if
        /// every visited policy covers them, since the loop stops at the first that does not. An
        /// empty table list gives true; no selected policies give blnCheckDisAllowed.
        /// </summary>
        private ArrayList CheckTableRestrictAccess_CheckAllowed_QS(DataTable pdtblPolicies, ArrayList pobjDaysAllowed, string pstrSapTablesUsedinQuery, bool blnCheckDisAllowed)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pdtblPolicies: pdtblPolicies,pobjDaysAllowed: pobjDaysAllowed,pstrSapObjectName: " + pstrSapTablesUsedinQuery + ",blnCheckDisAllowed: " + blnCheckDisAllowed.ToString());
            ArrayList objReturnValue = new ArrayList();
            bool blnIsTableRestricted = blnCheckDisAllowed;
            int intRecordsizePerRun = 0;
            int intDayAllowed = pobjDaysAllowed.Count;
            int intStart = 0;
            string pstrTablesListedInPolicy = string.Empty;
            string pstrTableListed = string.Empty;
            int intFinalValueOfRowsToBeFetchedPerRun = -1;
            if (!pstrSapTablesUsedinQuery.Equals(string.Empty, StringComparison.InvariantCultureIgnoreCase))
            {
                intStart = intDayAllowed - 1;
                for (; intStart >= 0; intStart--)
                {
                    DataRow dRow = pdtblPolicies.Rows[Convert.ToInt32(pobjDaysAllowed[intStart])];
                    intRecordsizePerRun = Convert.ToInt32(dRow["RECORDSPERRUN"]);
                    if (blnCheckDisAllowed)
                    {
                        pstrTablesListedInPolicy = dRow["DISALLOWTABLE"].ToString();
                    }
                    else
                    {
                        pstrTablesListedInPolicy = dRow["ALLOWTABLE"].ToString();
                    }
                    //Converting it in uppercase so that if the Tables name are mentioned is upper case it should be restricted
                    pstrSapTablesUsedinQuery = pstrSapTablesUsedinQuery.ToUpper().Trim();
                    string[] arrTablesAllowed = pstrTablesListedInPolicy.Split(new Char[] { ';' });
                    // CheckTableAllowed trims and upper-cases the policy array in place; both
                    // arrays are rebuilt for each policy from the row and the query string.
                    string[] arrTablesUsed = pstrSapTablesUsedinQuery.Split(new Char[] { ',' });
                    // The result is computed for each policy. In allow mode, once any policy
                    // allows all used tables, the flag stays set.
                    bool blnIsAllowedByPolicy = CheckTableAllowed(arrTablesUsed, arrTablesAllowed, ref pstrTableListed);
                    blnIsTableRestricted = blnIsAllowedByPolicy || (!blnCheckDisAllowed && blnIsTableRestricted);
                    // Matches when this policy's result either ends the search, in disallow mode
                    // when the tables are not covered, or counts toward allow mode, when they are.
                    if (blnIsAllowedByPolicy == !blnCheckDisAllowed)
                    {
                        if (blnCheckDisAllowed)
                        {
                            break;
                        }
                        else
                        {

                            if (intFinalValueOfRowsToBeFetchedPerRun == -1)
                            {
                                intFinalValueOfRowsToBeFetchedPerRun = intRecordsizePerRun;
                            }
                            else
                            {
                                if (intRecordsizePerRun != 0)
                                {
                                    if (intFinalValueOfRowsToBeFetchedPerRun != 0)
                                    {
                                        if (intFinalValueOfRowsToBeFetchedPerRun > intRecordsizePerRun)
                                        {
                                            // In the middle of iteration this can be done for further resstriction of records
                                            intFinalValueOfRowsToBeFetchedPerRun = intRecordsizePerRun;
                                        }
                                    }
                                    else
                                    {
                                        // In the middle of iteration this can be done for further resstriction of records
                                        intFinalValueOfRowsToBeFetchedPerRun = intRecordsizePerRun;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                // if no table is used or user has not given query
                blnIsTableRestricted = true;
            }
            // [1] comes from the last CheckTableAllowed call: the first used table that no entry
            // matched, or the last used table when all matched.
            objReturnValue.Add(blnIsTableRestricted);
            objReturnValue.Add(pstrTableListed);
            Logger.Debug("Exiting...");
            return objReturnValue;
        }

        /// <summary>
        /// Returns true when every used table matches at least one entry of arrAllowedTables,
        /// either exactly or by a * prefix, and false at the first table that matches none.
        /// strNotAllowedTable ends as that failing table, or as the last used table on success. The
        /// allowed entries are trimmed and upper-cased in place, which changes the caller's array;
        /// used names are compared as given.
        /// </summary>
        private bool CheckTableAllowed(string[] arrTablesUsed, string[] arrAllowedTables, ref string strNotAllowedTable)
        {
            // An empty used list passes at once.
            if (arrTablesUsed.Length != 0)
            {
                for (int intStart = 0; intStart < arrTablesUsed.Length; intStart++)
                {
                    string strTableBeingExecuted = arrTablesUsed[intStart];
                    strNotAllowedTable = strTableBeingExecuted;

                    // With an empty allowed array this loop never runs, so each table passes.
                    // String.Split never returns an empty array, so the caller in this class
                    // always supplies at least one entry.
                    for (int intStart2 = 0; intStart2 < arrAllowedTables.Length; intStart2++)
                    {
                        // To Avoid Case Sensitivity
                        arrAllowedTables[intStart2] = arrAllowedTables[intStart2].Trim().ToUpper();
                        if (arrAllowedTables[intStart2].EndsWith("*"))
                        {
                            string strAllowedTable = arrAllowedTables[intStart2].Substring(0, arrAllowedTables[intStart2].Length - 1);
                            if (strTableBeingExecuted.StartsWith(strAllowedTable))
                            {
                                break;
                            }
                            else
                            {
                                // A table fails only when the entry at the last index misses too.
                                // With used {"TAB1","TAB2"} and allowed {"TAB1","X*"}, TAB1
                                // matches entry 0 and breaks out of the loop. TAB2 misses entry 0,
                                // then misses X* at the last index, so the method returns false
                                // with strNotAllowedTable set to TAB2.
                                if (intStart2 + 1 == arrAllowedTables.Length)
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // Exact entries compare with Equals, which is case-sensitive, so this
                            // only matches reliably because both sides were upper-cased
                            // beforehand.
                            if (strTableBeingExecuted.Equals(arrAllowedTables[intStart2]))
                            {
                                break;
                            }
                            else
                            {
                                if (intStart2 + 1 == arrAllowedTables.Length)
                                {
                                    return false;
                                }
                            }
                        }

                    }
                }
            }
            else
            {
                return true;
            }
            return true;
        }
        #endregion
    }
}
