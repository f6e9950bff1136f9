using Microsoft.SharePoint;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Data;
using Talberen.ralneDor.Logging;
using System.Data.SqlClient;
using System.Web;
using System.DirectoryServices;
using System.Web.UI.WebControls;
using Talberen.ralneDor.Localization;
using System.Collections;
using System.Xml;
using System.Text.RegularExpressions;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Static helpers shared by the pages; only the two permission checks are instance methods, so
    /// callers must create an instance to use them.
    /// </summary>
    public class CommonFunctions
    {
        /// <summary>
        /// Get the Data Review Process by its Name
        /// </summary>
        /// <param name="pstrDataReviewProcess"></param>
        /// <returns></returns>
        public static EnuDataReviewProcess GetDataReviewProcessFromName(string pstrDataReviewProcess)
        {
            // Any name that matches none of the three labels, including an empty one, falls back
            // to DeveloperDefined. A null name throws on Trim.
            EnuDataReviewProcess enuDataReview = EnuDataReviewProcess.DeveloperDefined;
            // Trimming and upper-casing make the match ignore spacing at the ends and letter case,
            // so " no data review process" still matches.
            pstrDataReviewProcess = pstrDataReviewProcess.Trim().ToUpperInvariant();

            if (pstrDataReviewProcess == "NO DATA REVIEW PROCESS")
            {
                enuDataReview = EnuDataReviewProcess.NoDataReview;
            }
            else if (pstrDataReviewProcess == "REVIEW AND POST - ONE STEP")
            {
                enuDataReview = EnuDataReviewProcess.RunAndReviewOneStep;
            }
            else if (pstrDataReviewProcess == "REVIEW AND POST - SEPARATELY")
            {
                enuDataReview = EnuDataReviewProcess.RunAndReviewSeparately;
            }

            return enuDataReview;
        }
        /// <summary>The text with the first occurrence of pstrSearch (if any) replaced by pstrReplace.</summary>
        public static string ReplaceFirst(string pstrText, string pstrSearch, string pstrReplace)
        {
            int intIndex = string.IsNullOrEmpty(pstrSearch) ? -1 : pstrText.IndexOf(pstrSearch, StringComparison.Ordinal);
            return intIndex < 0 ? pstrText : pstrText.Substring(0, intIndex) + pstrReplace + pstrText.Substring(intIndex + pstrSearch.Length);
        }

        /// <summary>
        /// Get the query string  by getting Passed Parameters
        /// </summary>
        /// <param name="pstrQuery"></param>
        /// <param name="pstrParam"></param>
        /// <returns></returns>
        public static string GetQueryString(string pstrQuery, string pstrParam)
        {
            // The Query String Inout will in Format like following,
            // ?FieldList={0}a1aa-11c11-1ad1-a111-0000f80241
            //          &Source=/Admin/Lists/Tasks/Forms/TaskViewForm.aspx&mode=backup

            Logger.Debug("Entering...");
            Logger.Debug("Parameters: pstrQuery : " + pstrQuery + "pstrParam : " + pstrParam);

            // The parameter name should include its "=" or a leading "&", because the first plain
            // substring match wins. If the parameter is missing, IndexOf returns -1 and Remove
            // throws.
            Int32 Index = pstrQuery.IndexOf(pstrParam);

            // Replace removes every copy of the parameter name, including copies inside the value,
            // not just the leading one. For "?a=1&b=2" with "b=", the result is "2".
            string returnValue = pstrQuery.Remove(0, Index).Replace(pstrParam, string.Empty);

            // The value ends at the next '&'. Without one, the value runs to the end of the query.
            Index = returnValue.IndexOf('&');
            if (Index > -1)
                returnValue = returnValue.Remove(Index);

            Logger.Debug("Return Value:  " + returnValue);
            Logger.Debug("Exiting...");

            return returnValue;
        }
        
        /// <summary>
        /// Get the Enum Type of Week Day For Monthly Trigger
        /// </summary>
        /// <param name="pintIndex"></param>
        /// <returns></returns>
        public static DaysOfTheWeek GetWeekDayOfMonth(Int32 pintIndex)
        {
            DaysOfTheWeek weekOfMonthEnum;
            // The integer is cast to TriggerDaysOfWeek, not DaysOfTheWeek, so the two enums may
            // number days differently. Any unmatched value, including out-of-range ones, becomes
            // Sunday.
            switch ((TriggerDaysOfWeek)pintIndex)
            {
                case TriggerDaysOfWeek.Monday:
                    weekOfMonthEnum = DaysOfTheWeek.Monday;
                    break;
                case TriggerDaysOfWeek.Tuesday:
                    weekOfMonthEnum = DaysOfTheWeek.Tuesday;
                    break;
                case TriggerDaysOfWeek.Wednesday:
                    weekOfMonthEnum = DaysOfTheWeek.Wednesday;
                    break;
                case TriggerDaysOfWeek.Thursday:
                    weekOfMonthEnum = DaysOfTheWeek.Thursday;
                    break;
                case TriggerDaysOfWeek.Friday:
                    weekOfMonthEnum = DaysOfTheWeek.Friday;
                    break;
                case TriggerDaysOfWeek.Saturday:
                    weekOfMonthEnum = DaysOfTheWeek.Saturday;
                    break;
                default:
                    weekOfMonthEnum = DaysOfTheWeek.Sunday;
                    break;
            }
            return weekOfMonthEnum;
        }

        /// <summary>
        /// Get the Login Name the Value which is contained in the Tree Node Value in the People Selection Control
        /// </summary>
        /// <param name="pstrSelectedUser"></param>
        /// <returns></returns>
        public static string GetReviewerLoginNameFromTreeNode(string pstrSelectedUser)
        {
            string reviewerLoginName = pstrSelectedUser;

            // Only text containing ")" is parsed. Any other text is returned unchanged as the
            // login name.
            if (pstrSelectedUser.Contains(")"))
            {
                // Any Code that Calls this method will have 
                // the Name appended with Login Name for example,
                // Display Name(domain\login)
                // Hence spliting the LoginName using "(" and ")" 
                Int32 Index1 = pstrSelectedUser.LastIndexOf("(");
                // LastIndexOf is used so a display name that itself contains brackets still yields
                // the final "(domain\login)" part. A ")" with no "(" gives Index1 = -1, and the
                // substring then starts at 0.
                Int32 Index2 = pstrSelectedUser.LastIndexOf(")");

                // Length is Index2 - Index1 - 1, which excludes both brackets. For "Ann
                // (dom\ann)", Index1 is 4, Index2 is 12, and the result is "dom\ann". If ")" comes
                // before "(", the length is negative and Substring throws.
                reviewerLoginName = pstrSelectedUser.Substring(Index1 + 1, Index2 - Index1 - 1);
                reviewerLoginName = reviewerLoginName.Trim();
            }

            return reviewerLoginName;
        }

        /// <summary>
        /// To return the day of the week integer by passing enum value 
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public static int ConvertToIntFromDaysOfWeek(DaysOfTheWeek days)
        {
            // Sunday = 1 through Saturday = 7. Any value outside the seven named cases returns 0.
            int dayof = 0;
            switch (days)
            {
                case DaysOfTheWeek.Monday:
                    dayof = 2;
                    break;
                case DaysOfTheWeek.Tuesday:
                    dayof = 3;
                    break;
                case DaysOfTheWeek.Wednesday:
                    dayof = 4;
                    break;
                case DaysOfTheWeek.Thursday:
                    dayof = 5;
                    break;
                case DaysOfTheWeek.Friday:
                    dayof = 6;
                    break;
                case DaysOfTheWeek.Saturday:
                    dayof = 7;
                    break;
                case DaysOfTheWeek.Sunday:
                    dayof = 1;
                    break;
            }
            return dayof;
        }

        /// <summary>
        /// To return the day of the week integer by passing enum value 
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public static string ConvertToStringFromDaysOfWeek(DaysOfTheWeek days)
        {
            // An unmatched value returns an empty string. The trailing spaces in the labels are
            // always removed by the Trim below.
            string weekof = string.Empty;
            switch (days)
            {
                case DaysOfTheWeek.Monday:
                    weekof = "MON ";
                    break;
                case DaysOfTheWeek.Tuesday:
                    weekof = "TUE ";
                    break;
                case DaysOfTheWeek.Wednesday:
                    weekof = "WED ";
                    break;
                case DaysOfTheWeek.Thursday:
                    weekof = "THU ";
                    break;
                case DaysOfTheWeek.Friday:
                    weekof = "FRI ";
                    break;
                case DaysOfTheWeek.Saturday:
                    weekof = "SAT ";
                    break;
                case DaysOfTheWeek.Sunday:
                    weekof = "SUN ";
                    break;
            }
            return weekof.Trim();
        }

        /// <summary>
        /// Get the User Roles List On a Shuttle File or Query file
        /// </summary>
        /// <param name="pstrCreatedBy"></param>
        /// <param name="pstrReviewer"></param>
        /// <param name="strLoginUser"></param>
        /// <param name="strSPVersion"></param>
        /// <returns></returns>
        public static int GetUserRolesListOnFile(string pstrCreatedBy, string pstrReviewer, string strLoginUser, string strSPVersion)
        {
            // The result is a bit set: Creator and Reviewer can both be set for the same user.
            Int32 userRoles = Convert.ToInt32(EnuUserRolesOnFile.None);
            // This is a substring match ignoring case, so a login that is contained in a longer
            // name also counts as the creator.
            if (pstrCreatedBy.IndexOf(strLoginUser, StringComparison.OrdinalIgnoreCase) >= 0) // if not '-1'
            {
                userRoles = Convert.ToInt32(EnuUserRolesOnFile.Creator);
            }

            string strTemp = pstrReviewer;

            // For a version string starting with "15", the reviewer value is searched as it is.
            // For any other version, it is first reshaped as described below.
            if ((!strSPVersion.StartsWith("15")))
            {
                // If the Value is Blank the below Replace method will return as "," for empty String
                // To avoid that putting the below IF Condition.
                if (strTemp.Length > 0)
                {
                    // The part after the first "#" is kept and wrapped in commas. For
                    // "1;#dom\ann", this gives ",dom\ann,". With no "#", IndexOf returns -1 and
                    // the whole string is kept.
                    strTemp = "," + strTemp.Substring(strTemp.IndexOf("#") + 1) + ",";
                    // Control characters are turned into visible escape text before the login
                    // search.
                    strTemp = CommonFunctions.RemoveEscSeqs(strTemp);
                }
            }

            if (strTemp.IndexOf(strLoginUser, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                userRoles |= Convert.ToInt32(EnuUserRolesOnFile.Reviewer);
            }

            return userRoles;
        }

        /// <summary>
        /// Convert a Dataset into its XML String
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static string DataSet2XmlString(DataSet ds)
        {
            string s = string.Empty;
            if (ds != null)
            {
                StringWriter sw = new StringWriter();
                // IgnoreSchema writes only the data, so reading it back relies on schema inference
                // and column types become strings.
                ds.WriteXml(sw, XmlWriteMode.IgnoreSchema);
                s = sw.ToString();
            }
            // A null DataSet gives an empty string rather than null.
            return s;
        }

        /// <summary>
        /// Convert the Value with a English Rights Definition Name using SharePoint Server Side 
        /// </summary>
        /// <param name="strRoleDefinationName"></param>
        /// <returns></returns>
        public static string GetRolesDefinationResourceIdFromEnglishNameKey(string strRoleDefinationName)
        {
            string rolesResouce = strRoleDefinationName;
            // Only these exact English names, with case and spacing as written, are mapped to a
            // resource property name. Any other name is returned unchanged.
            switch (rolesResouce)
            {
                case "Data Reviewer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_DataReviewers);
                    break;
                case "TRANSACTION Developer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_Developers);
                    break;
                case "CENTRAL License Administrator":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators);
                    break;
                case "CENTRAL Reports Viewer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_RALNEDORReportsViewers);
                    break;
                case "CENTRAL Site Administrator":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators);
                    break;
                case "QUERY Developer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers);
                    break;
                case "QUERY Reviewer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_QueryReviewers);
                    break;
                case "QUERY Runner":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_QueryRunners);
                    break;
                case "TRANSACTION Runner":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_Runners);
                    break;
                case "TRANSACTION Reviewer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_Reviewers);
                    break;
                case "System Web Service Developer":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper);
                    break;
                case "TRANSACTION Access Developers":
                    rolesResouce = SPResources.GetPropertyName(() => Resources.Talberen_Common.RoleDefinationName_AccessDevelopers);
                    break;
            }
            return rolesResouce;
        }

        /// <summary>
        /// Get a Hash Table From a Key Value Pair Data Table
        /// </summary>
        /// <param name="pdtblKeyValuePair"></param>
        /// <returns></returns>
        public static Hashtable GetHashTableFromKeyPairDatatable(DataTable pdtblKeyValuePair)
        {
            // A key that repeats in the first column makes Hashtable.Add throw. A null key also
            // throws.
            Hashtable hash = new Hashtable();
            int count = pdtblKeyValuePair.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                // Only the first two columns are read, as key and value. Any further columns are
                // ignored.
                hash.Add(pdtblKeyValuePair.Rows[i][0], pdtblKeyValuePair.Rows[i][1]);
            }
            return hash;
        }

        /// <summary>
        /// Convert from XML String to DataSet
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static DataSet XmlString2DataSet(string xmlString)
        {
            DataSet ds = null;

            // Null or empty input returns null without trying to parse.
            if (string.IsNullOrEmpty(xmlString))
            {
                return ds;
            }

            try
            {
                using (StringReader reader = new StringReader(xmlString))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    ds = new DataSet();
                    ds.ReadXml(xmlReader);
                }
            }
            catch
            {
                ds = null;
            }
            return ds;
        }

        /// <summary>
        /// Get the Time Span Value in the Manner of Seconds more than 45 will pushup the Minutes to 1 Hour
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static TimeSpan RoundOffTimeSpan(TimeSpan input)
        {
            // Negative spans are rounded by their absolute value and then negated, so the rounding
            // is symmetric around zero.
            if (input < TimeSpan.Zero)
                return -RoundOffTimeSpan(-input);

            int finalMinutes = input.Minutes;

            // More than 30 seconds rounds the minutes up by one. Exactly 30 seconds does not.
            if (input.Seconds > 30)
            {
                finalMinutes = finalMinutes + 1;
            }

            // This truncates toward zero. Days are included because TotalHours is used.
            int inputHours = (int)input.TotalHours;
            // More than 45 minutes after seconds rounding adds an hour. The minutes are then
            // dropped by the check below.
            if (finalMinutes > 45)
                inputHours++;

            // More than 45 minutes after seconds rounding drops the minutes. For 1:45:40, rounding
            // gives 46 minutes, the hour goes to 2, and the result is 2:00.
            // For 1:50:00, the hour goes to 2 and the result is 2:00.
            int totalMinutes = finalMinutes > 45 ? inputHours * 60 : inputHours * 60 + finalMinutes;

            return TimeSpan.FromMinutes(totalMinutes);
        }

        /// <summary>
        /// Validate Transaction for a Job
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool ValidateTransactionsPerJob(string input)
        {
            string strParam = "Parameters: Input: " + input;
            Logger.Debug(strParam);
            bool success = true;
            // An empty or whitespace-only value is invalid.
            if (input.Trim().Length > 0)
            {
                // Input containing "*" is valid only if it is exactly one character long, so "*"
                // passes and " *" fails. Anything else must be all digits.
                if (input.Contains("*"))
                {
                    if (input.Length > 1)
                    {
                        success = false;
                    }
                }
                else
                {
                    success = ValidateNumericInput(input);
                }
            }
            else
            {
                success = false;
            }
            Logger.Debug("Return Value: " + success.ToString());
            return success;
        }

        /// <summary>
        /// Get the New URL by gettting the Source URL
        /// </summary>
        /// <param name="sourceURL"></param>
        /// <param name="targetPage"></param>
        /// <returns></returns>
        public static string ReplaceURL(string sourceURL, string targetPage)
        {
            // Everything after the last '/' is treated as the page name. With no '/', Index is -1
            // and the whole URL counts as the page.
            Int32 Index = sourceURL.LastIndexOf("/");
            string strPageName = sourceURL.Remove(0, Index + 1);
            // Replace changes every occurrence of the page name in the URL, not just the last
            // segment.
            string strRedirect = sourceURL.Replace(strPageName, targetPage);

            return strRedirect;
        }

        /// <summary>
        /// Replaces the target page in source url.
        /// </summary>
        /// <param name="sourceURL">The source URL with old target page.</param>
        /// <param name="targetPage">The target page with new page.</param>
        /// <returns>The replaced target page source url.</returns>
        public static string ReplaceToRootURL(string sourceURL, string targetPage)
        {
            // Removes if there is any extra part after .aspx in the end of the source url.
            // Example: For Activity Log Page it will be http://xyz/site/SitePages/ralneDor/ManageAudit.asx?xyz=a
            // Source URL = http://xyz/site/SitePages/ralneDor/ManageAudit.asx?xyz=a

            string strParam = "Parameters: SourceURL: " + sourceURL + ",TargetPage: " + targetPage;
            Logger.Debug(strParam);

            Int32 sourceIndex = sourceURL.LastIndexOf("/");            
            // The first step removes the last path segment, including its '/' and any query. For
            // ".../ralneDor/ManageAudit.aspx?x=a", this leaves ".../ralneDor".
            string strSourceTempPageName = sourceURL.Remove(0, sourceIndex);
            string strSourceRedirect = sourceURL.Replace(strSourceTempPageName, string.Empty);

            // Remove it.
            Int32 index = strSourceRedirect.LastIndexOf("/");

            // The second step swaps the now-last segment for the target page, so the result sits
            // one folder higher than the source page.
            string strPageName = strSourceRedirect.Remove(0, index+1);
            string strRedirect = strSourceRedirect.Replace(strPageName, targetPage);

            Logger.Debug("Return Value: " + strRedirect);
            return strRedirect;
        }

        /// <summary>
        /// Remove the Special Escape Sequence From a String
        /// </summary>
        /// <param name="pstrValue"></param>
        /// <returns></returns>
        public static string RemoveEscSeqs(string pstrValue)
        {
            // Each control character is replaced by its two-character escape text, such as a tab
            // becoming "\t". Backslashes already in the text are left alone, so this cannot be
            // reversed unambiguously.
            pstrValue = pstrValue.Replace("\x07", @"\a");
            pstrValue = pstrValue.Replace("\x08", @"\b");
            pstrValue = pstrValue.Replace("\x0C", @"\f");
            pstrValue = pstrValue.Replace("\n", @"\n");
            pstrValue = pstrValue.Replace("\r", @"\r");
            pstrValue = pstrValue.Replace("\x09", @"\t");
            pstrValue = pstrValue.Replace("\x0B", @"\v");

            return pstrValue;
        }

        /// <summary>
        /// Remove the Special Escape Sequence From a String
        /// </summary>
        /// <param name="pstrValue"></param>
        /// <returns></returns>
        public static string RemoveSpaces(string pstrValue)
        {
            // Only ordinary spaces are removed. Tabs and other whitespace stay.
            pstrValue = pstrValue.Replace(" ", string.Empty);

            return pstrValue;
        }

        /// <summary>
        /// Check the Value of a Field is Valid or Not
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool ValidateTextInput(string input)
        {
            string strParam = "Parameters: Input: " + input;
            Logger.Debug(strParam);

            bool bolValid = true;
            // Empty or whitespace-only input counts as valid here, unlike the numeric check.
            if (input.Trim().Length > 0)
            {
                // Allows letters, digits, space, colon, parentheses, dot and asterisk only.
                System.Text.RegularExpressions.Regex objRegEx = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9 :().*]+$");
                bolValid = objRegEx.Match(input).Success;
            }
            Logger.Debug("Return Value: " + bolValid.ToString());
            return bolValid;
        }

        /// <summary>
        /// Validate File name against specific characters.
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static bool ValidateFileName(string strInput)
        {
            try
            {
                string strParam = "Parameters: Input: " + strInput;
                Logger.Debug(strParam);

                // Rejects names that start or end with '.', contain "..", or contain any of the
                // listed characters, including '/', '\', '#', '%', '~' and '&'.
                Regex objRegEx = new Regex(@"(^\.|\.$)|(\.\.)|([\*\?\|\\\t/:""'<>#{}%~&])");
                bool blnMatch = objRegEx.Match(strInput).Success;
                if (blnMatch)
                {
                    Logger.Debug("CENTRAL : Validate name of the file Failure.");
                    return false;
                }
                else
                {
                    Logger.Debug("CENTRAL : Validate name of the file Success.");
                    return !blnMatch;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Check the Value of a Field is Valid or Not for a Numeric Field
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool ValidateNumericInput(string input)
        {
            string strParam = "Parameters: Input:" + input;

            //____________ Log The Parameters _________
            Logger.Debug(strParam);

            // ASCII digits only and at least one digit. Signs, separators and the empty string
            // fail, and there is no length limit.
            System.Text.RegularExpressions.Regex objRegEx = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
            bool bolValid = false;
            if (objRegEx.Match(input).Success)
            {
                bolValid = true;
            }
            Logger.Debug("Return Value: " + bolValid.ToString());
            return bolValid;
        }

        /// <summary>
        /// Get Redirect URL for the Error Link
        /// </summary>
        /// <param name="pstrMessage"></param>
        /// <returns></returns>
        public static string GetExceptionURL(string pstrMessage)
        {
            // The message is appended without URL encoding, so characters such as '&' or '#' in it
            // change the query string.
            return "Error.aspx?msg=" + pstrMessage;
        }

        /// <summary>
        /// Navigate to Another Page from a Page
        /// </summary>
        /// <param name="pstrSourceURL"></param>
        /// <param name="pstrTargetPage"></param>
        /// <param name="response"></param>
        /// <param name="server"></param>
        public static void NavigateToPage(string pstrSourceURL, string pstrTargetPage, HttpResponse response, HttpServerUtility server)
        {
            try
            {
                //Redirecting to the Selected page on Success
                string strRedirectPage = ReplaceURL(pstrSourceURL, pstrTargetPage);
                // Passing false means the current request is not ended, so code after the caller
                // keeps running.
                response.Redirect(strRedirectPage, false);
            }
            catch (Exception Ex)
            {
                Logger.Error("Error occured: ", Ex);
                string strRedirectPage = GetExceptionURL(Ex.Message);

                // On failure, the user is sent to the error page within the same request, carrying
                // the exception message.
                server.Transfer(strRedirectPage);
            }
        }

        /// <summary>
        /// To check whether current user is ralneDor Site Owner.
        /// </summary>
        /// <param name="strSite">site.</param>
        /// <returns></returns>
        public bool CheckralneDorSiteOwner(SPWeb site)
        {
            string strParam = "Parameters: site: " + site.Url;
            Logger.Debug(strParam);

            string GUIDString = site.ID.ToString().ToUpper();
            bool isOwner = false;
            SPUser spuser = site.CurrentUser;

            // The contributor check itself tests ManageLists, so both checks here test the same
            // permission.
            bool objAdminAdded = CheckUserForMinimumContributorRole(site, spuser);
            bool blnIsSPAdmin = false;
            if (objAdminAdded)
            {

                // DoesUserHavePermissions checks User for Manage Lists Rights.
                isOwner = site.DoesUserHavePermissions(SPBasePermissions.ManageLists);
                blnIsSPAdmin = isOwner;
            }
            else
            {
                blnIsSPAdmin = false;
            }

            Logger.Debug("Return Value: " + blnIsSPAdmin.ToString());
            return blnIsSPAdmin;
        }

        /// <summary>
        /// Write the Strings to a Physical File
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strContents"></param>
        public static void WriteFileOnLocal(string strName, string strContents)
        {
            // The name is taken as a path under the root of drive C, with ".txt" appended. The
            // file is overwritten if it exists.
            string dir = "c:\\" + strName;
            File.WriteAllText(dir + ".txt", strContents);
        }

        /// <summary>
        /// To check whether current user has Minimum Contributor Role on Ralnedor Server.
        /// </summary>
        /// <param name="strSite">site.</param>
        /// <param name="strUserName">strUserName.</param>
        /// <param name="strSiteCollName">strSiteCollName.</param>
        /// <returns></returns>
        public bool CheckUserForMinimumContributorRole(SPWeb site, string strUserName, SPSite sitecoll)
        {
            string strParam = "Parameters: site: " + site.Url + ",,strUserName: " + strUserName + ",sitecoll: " + sitecoll.Url;
            Logger.Debug(strParam);

            bool blnIsAuthorised = false;

            string strException = string.Empty;

            // Runs with elevated rights so the permission lookup works even when the current user
            // cannot read the site. New SPSite and SPWeb objects are opened inside, because
            // objects created outside keep the caller's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

                string strUrl = sitecoll.Url;

                //Get site name from site collection url.
                string strSiteName = SPCommonFunctions.GetSiteNameFromSiteURL(site.Url.ToString());

                using (SPSite objSPSite = new Microsoft.SharePoint.SPSite(strUrl))
                {
                    using (SPWeb objSPWeb = objSPSite.OpenWeb(strSiteName))
                    {
                        SPUser objSPUser = SPCommonFunctions.GetSPUserFromName(objSPWeb, strUserName);
                        // Rights are tested for the named user, not the current user. If the user
                        // lookup returns null, this throws.
                        blnIsAuthorised = objSPWeb.DoesUserHavePermissions(objSPUser.LoginName, SPBasePermissions.BrowseDirectories);
                    }
                }
            });

            Logger.Debug("Return Value: " + blnIsAuthorised.ToString());

            return blnIsAuthorised;
        }

        /// <summary>
        /// To check whether current user has Minimum Contributor Role on Ralnedor Server.
        /// </summary>
        /// <param name="strSite">site.</param>
        /// <param name="objSPUser">The SP User.</param>
        /// <returns>True/False.</returns>
        public bool CheckUserForMinimumContributorRole(SPWeb site, SPUser objSPUser)
        {
            string strParam = "Parameters: site: " + site.Url + ",objSPUser:" + objSPUser.Name;
            Logger.Debug(strParam);

            bool blnIsAuthorised = false;
            string strException = string.Empty;
            // Only the site's current user is checked, and objSPUser is used for logging only.
            blnIsAuthorised = site.DoesUserHavePermissions(SPBasePermissions.ManageLists);

            Logger.Debug("Return Value: " + blnIsAuthorised.ToString());

            return blnIsAuthorised;
        }

        /// <summary>
        /// Combine URLs.
        /// </summary>
        /// <param name="path1">Source path.</param>
        /// <param name="path2">Target path</param>
        /// <returns>Combined Path.</returns>
        public static string CombineUrl(string path1, string path2)
        {
            // Exactly one '/' is kept at the join. For "a/" and "/b", the result is "a/b".
            return path1.TrimEnd('/') + '/' + path2.TrimStart('/');
        }

        /// <summary>
        /// Get the File Type From the URL
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <returns></returns>
        public static EnuFileType GetFileType(string pstrFileURL)
        {
            EnuFileType enuFileType = EnuFileType.ShuttleFile;
            string strExtension = Path.GetExtension(pstrFileURL);
            string linkURL = string.Empty;

            strExtension = strExtension.Trim().ToUpperInvariant();
            // Any extension that does not contain ".TXR" counts as a data file, including an empty
            // extension. ".TXR" itself keeps the ShuttleFile default.
            if (!strExtension.Contains(".TXR"))
            {
                enuFileType = EnuFileType.DataFile;
            }
            else if (strExtension.Equals(".TXR(MULTI)", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.MultiplralneDorFile;
            }
            else if (strExtension.Equals(".TXR(LINK)", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.LinkedShuttleFile;
            }
            return enuFileType;
        }

        /// <summary>
        /// Get the File Type From the URL
        /// </summary>
        /// <param name="pstrFileURL"></param>
        /// <returns></returns>
        public static EnuFileType GetFileTypeFromExtension(string pstrFileURL)
        {
            EnuFileType enuFileType = EnuFileType.ShuttleFile;
            string strExtension = Path.GetExtension(pstrFileURL);
            string linkURL = string.Empty;

            strExtension = strExtension.Trim().ToUpperInvariant();
            // An extension matching none of the cases, and not starting with ".XL", keeps the
            // ShuttleFile default.
            if (strExtension.Equals(".TXR"))
            {
                enuFileType = EnuFileType.ShuttleFile;
            }
            else if (strExtension.Equals(".TXR(MULTI)", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.MultiplralneDorFile;
            }
            else if (strExtension.Equals(".TXR(LINK)", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.LinkedShuttleFile;
            }
            else if (strExtension.Equals(".QSQ(LINK)", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.LinkedQueryFile;
            }
            else if (strExtension.Equals(".QSQ", StringComparison.InvariantCultureIgnoreCase))
            {
                enuFileType = EnuFileType.QueryFile;
            }
            else if (strExtension.StartsWith(".XL"))
            {
                enuFileType = EnuFileType.DataFile;
            }
            return enuFileType;
        }

        /// <summary>
        /// Copy a Stream from the Copy From Source Stream to a Target Stream
        /// </summary>
        /// <param name="pstreamSource"></param>
        /// <param name="pstreamTarget"></param>
        /// <param name="blnCloseStreams"></param>
        /// <returns></returns>
        public static long CopyStream(Stream pstreamSource, Stream pstreamTarget, bool blnCloseStreams)
        {
            long nTotalBytesCopied = 0;

            Byte[] bufByteBuffer = new Byte[1024];
            // This is assigned back from each Read. After a short read, later reads ask for no
            // more than that count, and a read of 0 ends the loop.
            int nReadBytes = bufByteBuffer.Length;

            while (true)
            {
                nReadBytes = pstreamSource.Read(bufByteBuffer, 0, nReadBytes);

                if (nReadBytes == 0)
                {
                    break;
                }

                pstreamTarget.Write(bufByteBuffer, 0, nReadBytes);
                nTotalBytesCopied += nReadBytes;
            }
            pstreamTarget.Flush();

            // The streams are closed only on request, and only after a successful copy. An
            // exception leaves them open.
            if (blnCloseStreams)
            {
                pstreamSource.Close();
                pstreamTarget.Close();
            }

            return nTotalBytesCopied;
        }

        /// <summary>
        /// Base64Encode
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Base64Encode(string data)
        {
            try
            {
                // This array is replaced straight away by GetBytes, whose length can differ from
                // the character count.
                byte[] encData_byte = new byte[data.Length];
                encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                return Convert.ToBase64String(encData_byte);
            }
            catch (Exception ex)
            {
                // Any failure, including null input, is rethrown as a plain Exception with a
                // localized prefix, and the original stack is lost.
                throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName,() => Resources.Talberen_Common.CommonFunctions_IDM_ErrorIn64Encoded) + ex.Message);
            }
        }

        /// <summary>
        /// Base64Decode 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Base64Decode(string data)
        {
            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                byte[] todecode_byte = Convert.FromBase64String(data);
                // The exact character count is taken first so the buffer has no trailing empty
                // characters.
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);

                string result = new String(decoded_char);

                return result;

            }
            catch (Exception ex)
            {
                throw new Exception(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Resources.Talberen_Common.CommonFunctions_IDM_ErrorIn64Encoded) + ex.Message);
            }
        }

        /// <summary>
        /// Put a Pause for a 'ms' Milli Seconds
        /// </summary>
        /// <param name="ms"></param>
        public static void DelayTime(int ms)
        {

            int i = Environment.TickCount;

            bool bAgain = true;

            while (bAgain)
            {
                // This busy-waits, holding a CPU thread for the whole delay. Subtracting the tick
                // counts stays correct across the TickCount wrap-around.
                if (Environment.TickCount - i >= ms)
                    bAgain = false;
            }
        }

        /// <summary>
        /// Convert a Data Table to a String Delimited by the Delimiter Value Passed
        /// </summary>
        /// <param name="pdtblData"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public static StringBuilder GetDelimitedData(DataTable pdtblData, string delimiter)
        {
            StringBuilder logData = new StringBuilder();

            for (int i = 0; i < pdtblData.Columns.Count; i++)
            {
                logData.Append(pdtblData.Columns[i].ColumnName);
                // The last column ends with a newline and every other column with the delimiter.
                // The header row follows the same rule.
                logData.Append((i < pdtblData.Columns.Count - 1) ? delimiter : Environment.NewLine);
            }

            foreach (DataRow row in pdtblData.Rows)
            {
                for (int i = 0; i < pdtblData.Columns.Count; i++)
                {
                    // Runs of whitespace in a value, including line breaks, collapse to one space
                    // so each row stays on one line. Delimiters inside a value are not escaped.
                    logData.Append(System.Text.RegularExpressions.Regex.Replace(row[i].ToString(), @"\s+", " "));
                    logData.Append((i < pdtblData.Columns.Count - 1) ? delimiter : Environment.NewLine);
                }
            }

            return logData;
        }

        /// <summary>
        /// Take a String in as Date Time String in  EN-US culture info and 
        /// Return Its Current Culture Info Date Time String
        /// </summary>
        /// <param name="pstrDateTime"></param>
        /// <returns></returns>
        public static DateTime GetCurrentCultureDateTime(string pstrDateTime)
        {
            // Parses with US month/day order whatever the server culture is. Unparsable text
            // throws FormatException.
            IFormatProvider cultureProvider = new System.Globalization.CultureInfo("en-US", true);
            return Convert.ToDateTime(pstrDateTime, cultureProvider);
        }

        /// <summary>
        /// To Convert the String to its Enum Value
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static object GetEnumFromString(Type enumType, string strValue)
        {
            object obj = null;
            try
            {
                // Matching ignores case. A bad value is logged and gives null, so callers must
                // check for null.
                obj = Enum.Parse(enumType, strValue, true);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
            return obj;
        }

        /// <summary>
        /// Format a Timespan with Days,Hours,Minutes as Integer and Seconds as String 
        /// to the Display Format Hhh:mm:ss
        /// </summary>
        /// <param name="ptsTime"></param>
        /// <returns></returns>
        public static string FormatDisplayTime(TimeSpan ptsTime)
        {
            // Days are folded into hours, so 1 day 2 hours shows as "26". Negative parts each
            // carry a '-' sign.
            int totalHours = ptsTime.Days * 24 + ptsTime.Hours;
            string strFormatted = totalHours.ToString("00") + ":" + ptsTime.Minutes.ToString("00") + ":" + ptsTime.Seconds.ToString("00");
            if (strFormatted.IndexOf("-") > -1)
            {
                // All minus signs are removed and one is put in front, so -1:30 shows as
                // "-01:30:00".
                strFormatted = "-" + strFormatted.Replace("-", string.Empty);
            }
            return strFormatted;
        }

        /// <summary>
        /// Convert a List of Custom Objects into Data Table Object with its Properties Name as the Column Names and 
        /// its Values as the Column Values
        /// </summary>
        /// <param name="objCustomObject"></param>
        /// <returns></returns>
        public static DataTable GetDataTableFromCustomObject(object objCustomObject)
        {
            var properties = objCustomObject.GetType().GetProperties();
            var table = CreateDataTable(properties);
            FillData(properties, table, objCustomObject);

            return table;
        }

        /// <summary>
        /// Convert a List of Custom Objects into Data Table Object with its Properties Name as the Column Names and 
        /// its Values as the Column Values
        /// </summary>
        /// <param name="objCustomObjectArr"></param>
        /// <returns></returns>
        public static DataTable GetDataTableFromCustomObjectArray(object[] objCustomObjectArr)
        {
            DataTable dt = null;
            // An empty array returns null rather than an empty table.
            if (objCustomObjectArr.Length > 0)
            {
                // Columns come from the first element's type. A later element of a different type
                // that lacks one of those properties makes GetValue throw.
                var properties = objCustomObjectArr[0].GetType().GetProperties();
                dt = CreateDataTable(properties);

                foreach (object o in objCustomObjectArr)
                {
                    FillData(properties, dt, o);
                }
            }
            return dt;
        }

        /// <summary>
        /// Fill the Properties with Values of the Object Passed
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="dt"></param>
        /// <param name="o"></param>
        private static void FillData(System.Reflection.PropertyInfo[] properties, DataTable dt, object o)
        {
            var row = dt.NewRow();
            foreach (var info in properties)
            {
                // A null value is stored as is; DataRow treats it as DBNull.
                row[info.Name] = info.GetValue(o, null);
            }
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Create a Data Table with Column Names as per the Property count of Properties
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        private static DataTable CreateDataTable(System.Reflection.PropertyInfo[] properties)
        {
            var table = new DataTable();

            DataColumn column = null;
            foreach (var info in properties)
            {
                column = new DataColumn();
                column.ColumnName = info.Name;
                // Every column is typed as Object, so values keep their runtime types.
                column.DataType = System.Type.GetType("System.Object");
                table.Columns.Add(column);
            }
            return table;
        }

        /// <summary>
        /// Get the build version (file version) from Ralnedor.ApplicationPages.Common.dll
        /// </summary>
        /// <returns>The build version.</returns>
        public static string GetBuildVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
            string productVersion = info.FileVersion;

            return productVersion;
        }

        /// <summary>
        /// Get the Product Version from Ralnedor.ApplicationPages.Common.dll
        /// </summary>
        /// <returns>The Product version.</returns>
        public static string GetProductVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
            string productVersion = info.ProductVersion;

            return productVersion;
        }

        /// <summary>
        /// Decrypt a Password
        /// </summary>
        /// <param name="pstrEncryptedPassword"></param>
        /// <returns></returns>
        public static string DecryptPassword(string pstrEncryptedPassword)
        {
            Logger.Debug("Entering...");
            Cryptor objCryptor = new Cryptor();
            return objCryptor.Decrypt(pstrEncryptedPassword);
        }

        /// <summary>
        /// Encrypt a Password
        /// </summary>
        /// <param name="pstrPassword"></param>
        /// <returns></returns>
        public static string EncryptPassword(string pstrPassword)
        {
            Logger.Debug("Entering...");
            Cryptor objCryptor = new Cryptor();
            return objCryptor.Encrypt(pstrPassword);
        }

        /// <summary>
        /// Get the Content Type from the Passed File Type
        /// </summary>
        /// <param name="pstrFileTypes"></param>
        /// <returns></returns>
        public static string GetContentTypeForFileType(string pstrFileTypes)
        {
            string contentTypeValue = string.Empty;

            if (pstrFileTypes.Equals("ShuttleFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                contentTypeValue = "ShuttleFileDoc";
            }
            else if (pstrFileTypes.Equals("DataFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                contentTypeValue = "DataFileDoc";
            }
            else if (pstrFileTypes.Equals("DataTemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                contentTypeValue = "DataTemplateDoc";
            }
            else if (pstrFileTypes.Equals("QueryFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                contentTypeValue = "QueryFileDoc";
            }
            else if (pstrFileTypes.Equals("QueryTemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                contentTypeValue = "QueryTemplateDoc";
            }
            return contentTypeValue;
        }

        /// <summary>
        /// Check that the License Type is Enterprise or Not
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static bool IsEnterpriseLicensing(int pid)
        {
            bool bolEnterprise = false;
            // These four product IDs count as enterprise licensing. Any other ID does not.
            switch (pid)
            {
                case 5003:
                case 5004:
                case 5005:
                case 5006:
                    {
                        bolEnterprise = true;
                        break;
                    }
            }
            return bolEnterprise;
        }
    }
}
