/*
 * Works out which access policies apply to a user at a given moment, and also gathers report users
 * and reads a site's list-account setting. GetPolicyByUserName fetches policy rows per product
 * type, and AppendServerColToDataTable adds the SAPServer and IsProduction columns that
 * GetPoliciesBySapServerType reads, so those columns have to exist before that filter runs.
 * GetPoliciesForToday keeps rows whose weekday, month or day-of-month bitmask matches the moment
 * in each row's own time zone, using GetScheduledDay to map weekdays, while the two CheckSchedule
 * overloads test a row's time-of-day window in that same zone. The filters copy qualifying rows
 * into new single-table DataSets and leave the input table untouched. GetUsersList flattens
 * SharePoint groups, single users, local machine groups and domain groups into one user table,
 * MinRecordsAllowedtoExtractInAllPolicy finds the smallest nonzero RECORDSPERRUN, and
 * GetSPListAccountSetting parses the XML site configuration.
 */
#region Namespace Declaration

using System;
using System.Data;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

using Microsoft.SharePoint;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.DirectoryServices;
using Talberen.ralneDor.Configuration;
using System.ServiceModel;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;
using System.Web.UI;
using Talberen.ralneDor.ApplicationPages.Common;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Talberen.UtilityFunctions;
using System.Runtime.ExceptionServices;

#endregion

#region ALF New NameSpaces
using Talberen.ralneDor.ALFManagement;

#endregion

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public partial class ShuttleServices
    {

        #region Private Methods
        /// <summary>
        /// Checks whether schedule time is valid for the calling computer for access check
        /// </summary>
        /// <param name="drowSchedule" type="DataRow">
        /// <para>
        /// Schedule to be checked.
        /// </para>
        /// </param>
        /// <returns>
        /// returns boolean indicating whether the schedule is applicable
        /// </returns>
        private bool CheckSchedule(DataRow drowSchedule)
        {
            Logger.Debug("Entering...");

            bool blnIsApplicable = false;
            // ACCESSTYPE picks the rule: Standard and Monthly rows pass without any time check,
            // Weekly rows are tested against their window, and any other value falls through every
            // case and leaves the result false.
            switch ((EnuSAPAccessType)System.Convert.ToInt32(drowSchedule["ACCESSTYPE"]))
            {
                // Monthly rows count as applicable at any time of day here; their calendar match
                // (month and day bitmask) is done separately in GetPoliciesForToday.
                case EnuSAPAccessType.Standard:
                case EnuSAPAccessType.Monthly:
                    blnIsApplicable = true;
                    break;

                case EnuSAPAccessType.Weekly:
                    {
                        short sint16ScheduledDay = System.Convert.ToInt16(DateTime.Now.DayOfWeek);
                        //convert DayOfWeek to our Enumeration
                        sint16ScheduledDay = GetScheduledDay(sint16ScheduledDay);

                        // The server's current local time is turned into UTC and then into the
                        // row's TIMEZONEID zone, so the window is judged on that zone's wall clock
                        // rather than the server's.
                        DateTime objNow = DateTime.Now;
                        //Get the Universal Time, then the Timezone time to be compared
                        DateTime objUTZ = objNow.ToUniversalTime();

                        string strTimeZoneID = System.Convert.ToString(drowSchedule["TIMEZONEID"]);
                        DateTime objLTZ = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objUTZ);

                        //Now get Hours and Day value. This will be useful when From and To is of different Day values  and compared
                        TimeSpan objCurTime = new TimeSpan(objLTZ.Hour, objLTZ.Minute, 0);
                        int intCurDay = objLTZ.Day;

                        //Get the From and To time in the above Timezone
                        DateTime objFrom = System.Convert.ToDateTime(drowSchedule["TIMEFROM"]);
                        DateTime objTo = System.Convert.ToDateTime(drowSchedule["TIMETO"]);

                        // The stored TIMEFROM and TIMETO values go through the same zone
                        // conversion as the current time, so all three times share one clock; only
                        // their hour and minute are used afterwards, and the date part and seconds
                        // drop out.
                        objFrom = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objFrom);
                        objTo = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objTo);

                        int intDayDiff = System.Convert.ToInt32(objTo.Day) - System.Convert.ToInt32(objFrom.Day);

                        //Now get Hours and Day value. This will be useful when From and To is of different Day values  and compared
                        TimeSpan objFromTime = new TimeSpan(objFrom.Hour, objFrom.Minute, 0);
                        TimeSpan objToTime = new TimeSpan(objTo.Hour, objTo.Minute, 0);

                        TimeSpan xTimeSpan = new TimeSpan(0, 0, 0);

                        // Three cases follow: equal bounds, a same-day window where From is
                        // earlier than To, and an overnight window where From is later than To.
                        if (objFromTime == objToTime)
                        {
                            //{3/19/2009}	{(HH:MM)} (EXCELL-46)
                            if (objFromTime.Hours == 0 && objFromTime.Minutes == 0 && objToTime.Hours == 0 && objToTime.Minutes == 0)
                            {
                                // Both bounds at 00:00 means no time restriction, so the row
                                // applies all day.
                                blnIsApplicable = true;
                            }
                            else if (objCurTime >= objFromTime && objCurTime <= objToTime)
                            {
                                // With equal bounds other than midnight both comparisons hold only
                                // at that exact minute: From = To = 09:15 applies from 09:15:00 to
                                // 09:15:59 and at no other time.
                                blnIsApplicable = true;
                            }
                        }
                        else if ((objFromTime < objToTime && objCurTime.Subtract(objFromTime) >= xTimeSpan && objToTime.Subtract(objCurTime) >= xTimeSpan)
                            || (objFromTime > objToTime && (objCurTime.Subtract(objFromTime) >= xTimeSpan || objToTime.Subtract(objCurTime) >= xTimeSpan)))
                        {
                            // A same-day window is inclusive at both ends, so 08:00 to 17:00
                            // accepts 08:00 through 17:00. An overnight window accepts anything at
                            // or after From or at or before To: 22:00 to 06:00 accepts 23:30 and
                            // 05:45 but rejects 12:00.
                            blnIsApplicable = true;
                        }

                        break;
                    }
            }

            Logger.Debug("Return Value: " + blnIsApplicable.ToString());

            Logger.Debug("Exiting...");

            return blnIsApplicable;
        }

        /// <summary>
        /// Checks whether schedule time is valid
        /// </summary>
        /// <param name="drowSchedule" type="DataRow">
        /// <para>
        /// Schedule to be checked.
        /// </para>
        /// </param>
        /// <param name="dateTime" type="DateTime">
        /// <para>
        /// Date Time is the extraction run date and time provided by the client
        /// </para>
        /// </param>
        /// <returns>
        /// returns boolean indicating whether the schedule is applicable
        /// </returns>
        private bool CheckSchedule(DataRow drowSchedule, DateTime objDateTime)
        {
            Logger.Debug("Entering...");

            bool blnIsApplicable = false;
            // Same decision as the parameterless overload, except that the moment tested is
            // objDateTime, the client's run time, with DateTime.MinValue standing for the current
            // time.
            EnuSAPAccessType enuAccessType = (EnuSAPAccessType)System.Convert.ToInt32(drowSchedule["ACCESSTYPE"]);

            // The row must carry a NAME column; indexing a missing column throws before any
            // schedule logic runs.
            string sScheduleName = drowSchedule["NAME"].ToString();

            switch (enuAccessType)
            {
                case EnuSAPAccessType.Standard:
                case EnuSAPAccessType.Monthly:
                    blnIsApplicable = true;
                    break;

                case EnuSAPAccessType.Weekly:
                    {
                        short sint16ScheduledDay = 0;

                        // DateTime.MinValue is the sentinel for no run time supplied; both the
                        // weekday here and the instant below fall back to DateTime.Now in that
                        // case.
                        if (objDateTime == DateTime.MinValue)
                        {
                            sint16ScheduledDay = System.Convert.ToInt16(DateTime.Now.DayOfWeek);
                        }
                        else
                        {
                            sint16ScheduledDay = System.Convert.ToInt16(objDateTime.DayOfWeek);
                        }
                        //convert DayOfWeek to our Enumeration
                        sint16ScheduledDay = GetScheduledDay(sint16ScheduledDay);

                        DateTime dtValues = DateTime.MinValue;
                        if (objDateTime == DateTime.MinValue)
                        {
                            dtValues = DateTime.Now;
                        }
                        else
                        {
                            // ToUniversalTime treats a value whose Kind is Unspecified as local
                            // time, so a client time without a Kind is read in the server's zone
                            // before it is moved into the row's zone.
                            dtValues = objDateTime;
                        }

                        //Get the Universal Time, then the Timezone time to be compared
                        DateTime objUTZ = dtValues.ToUniversalTime();

                        string strTimeZoneID = System.Convert.ToString(drowSchedule["TIMEZONEID"]);
                        DateTime objLTZ = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objUTZ);

                        //Now get Hours and Day value. This will be useful when From and To is of different Day values  and compared
                        TimeSpan objCurTime = new TimeSpan(objLTZ.Hour, objLTZ.Minute, 0);
                        int intCurDay = objLTZ.Day;

                        //Get the From and To time in the above Timezone
                        DateTime objFrom = System.Convert.ToDateTime(drowSchedule["TIMEFROM"]);
                        DateTime objTo = System.Convert.ToDateTime(drowSchedule["TIMETO"]);

                        objFrom = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objFrom);
                        objTo = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objTo);

                        int intDayDiff = System.Convert.ToInt32(objTo.Day) - System.Convert.ToInt32(objFrom.Day);

                        //Now get Hours and Day value. This will be useful when From and To is of different Day values  and compared
                        TimeSpan objFromTime = new TimeSpan(objFrom.Hour, objFrom.Minute, 0);
                        TimeSpan objToTime = new TimeSpan(objTo.Hour, objTo.Minute, 0);

                        TimeSpan xTimeSpan = new TimeSpan(0, 0, 0);

                        // The window rules are the same as in the other overload: 00:00 to 00:00
                        // always applies, other equal bounds apply for a single minute, and
                        // unequal bounds form an inclusive window that wraps past midnight when
                        // From is later.
                        if (objFromTime == objToTime)
                        {
                            /**************************************************
                              1. Always  if FROM == TO == 00:00:00 
                              2. {3/19/2009}	{(HH:MM)} (EXCELL-46)
                             **************************************************/
                            if (objFromTime.Hours == 0 && objFromTime.Minutes == 0 && objToTime.Hours == 0 && objToTime.Minutes == 0)
                            {
                                blnIsApplicable = true;
                            }
                            else if (objCurTime >= objFromTime && objCurTime <= objToTime)
                            {
                                blnIsApplicable = true;
                            }
                        }
                        else if ((objFromTime < objToTime && objCurTime.Subtract(objFromTime) >= xTimeSpan && objToTime.Subtract(objCurTime) >= xTimeSpan)
                            || (objFromTime > objToTime && (objCurTime.Subtract(objFromTime) >= xTimeSpan || objToTime.Subtract(objCurTime) >= xTimeSpan)))
                        {
                            // For From 22:00, To 06:00 and a run time that lands at 02:10 in the
                            // row's zone, the first test of the second clause fails but the second
                            // holds, because 06:00 minus 02:10 is positive, so the row applies.
                            blnIsApplicable = true;
                        }

                        break;
                    }
            }

            Logger.Debug("Return Value: " + blnIsApplicable.ToString());

            Logger.Debug("Exiting...");

            return blnIsApplicable;
        }

        /// <summary>
        /// Gets the scheduled day from DayOfWeek (.NEt's Framework Enum)
        /// to our Custom DaysOfTheWeek enum
        /// </summary>
        /// <param name="day" type="int">
        /// <para>
        /// Day Number
        /// </para>
        /// </param>
        /// <returns>
        /// returns Short the Day Number
        /// </returns>
        private Int16 GetScheduledDay(int pintDay)
        {
            Logger.Debug("Entering...");

            Logger.Debug("Parameters: pintDay: " + pintDay.ToString());

            // Starts at the enum's zero value, so an input outside DayOfWeek's 0 to 6 range falls
            // through every case and 0 is returned; in GetPoliciesForToday a DAY of 0 is the
            // any-day value.
            Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek scheduledDay = (Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek)0;

            // Maps member by member rather than by number, so the result does not depend on
            // DaysOfTheWeek using the same numbers as DayOfWeek.
            switch (pintDay)
            {
                case (int)DayOfWeek.Sunday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Sunday;
                    break;
                case (int)DayOfWeek.Monday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Monday;
                    break;
                case (int)DayOfWeek.Tuesday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Tuesday;
                    break;
                case (int)DayOfWeek.Wednesday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Wednesday;
                    break;
                case (int)DayOfWeek.Thursday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Thursday;
                    break;
                case (int)DayOfWeek.Friday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Friday;
                    break;
                case (int)DayOfWeek.Saturday:
                    scheduledDay = Talberen.ralneDor.ApplicationPages.Common.DaysOfTheWeek.Saturday;
                    break;
            }

            Logger.Debug("Return Value: " + System.Convert.ToInt16(scheduledDay).ToString());

            Logger.Debug("Exiting...");

            return System.Convert.ToInt16(scheduledDay);
        }

        /// <summary>
        /// Gets the policy by user login name
        /// </summary>
        /// <param name="pobjPolicy" type="Policy">
        /// <para>
        /// Policy object
        /// </para>
        /// </param>
        /// <param name="pstrUserName" type="string">
        /// <para>
        /// string User Name
        /// </para>
        /// </param>
        /// <param name="pintSiteConfigId" type="int">
        /// <para>
        /// SiteID 
        /// </para>
        /// </param>
        /// <param name="pobjPolicyAccessType" type="Policy">
        /// <para>
        /// Policy Access type
        /// </para>
        /// </param>
        /// <param name="penuProductType" type="EnuProductType">
        /// <para>
        /// Product type to check whether the product is Qstart or Excell
        /// </para>
        /// </param>
        /// <returns>
        /// returns the datatable after filtered by SP Group and the current user name
        /// </returns>
        private DataTable GetPolicyByUserName(Policy pobjPolicy, string pstrUserName, int pintSiteConfigId, PolicyAccessType pobjPolicyAccessType, EnuProductType penuProductType)
        {
            Logger.Debug("Entering...");

            // pobjPolicy must not be null: this debug line calls ToString on it before any work is
            // done.
            Logger.Debug("Parameters:  pobjPolicy: " + pobjPolicy.ToString() + ",pstrUserName: " + pstrUserName + ",pintSiteConfigId: " + pintSiteConfigId.ToString() + ",pobjPolicyAccessType: " + pobjPolicyAccessType.ToString() + ",penuProductType: " + penuProductType.ToString());

            DataTable dtblPolicy = new DataTable();

            // TransactionShuttle and queryShuttle read through different Policy methods; any other
            // product type returns the empty table created above, which has no rows and no
            // columns.
            if (penuProductType == EnuProductType.TransactionShuttle)
            {
                //Retrieve the policies assigned to the users currently logged in directly or through SP Groups  
                dtblPolicy = pobjPolicy.GetPolicyByUserName(pstrUserName, pintSiteConfigId, pobjPolicyAccessType);
            }
            else if (penuProductType == EnuProductType.queryShuttle)
            {
                dtblPolicy = pobjPolicy.GetPolicyByUserName_Qs(pstrUserName, pintSiteConfigId, pobjPolicyAccessType);
            }

            Logger.Debug("Exiting...");

            return dtblPolicy;
        }

        /// <summary>
        /// Inserts the server name to the datatable after filtering by SPGRoup and current user name
        /// </summary>
        /// <param name="pstrSiteIdentifier" type="string">
        /// <para>
        /// string Site Identifier
        /// </para>
        /// </param>
        /// <param name="dtblPolicy" type="DataTable">
        /// <para>
        /// datatable which should include sap server column
        /// </para>
        /// </param>
        private void AppendServerColToDataTable(string pstrSiteIdentifier, ref DataTable dtblPolicy)
        {
            Logger.Debug("Entering...");

            //Get the sap server configuration list
            SapServersConfiguration objUserSapServer = new SapServersConfiguration();
            // Both lookup tables are read once up front and then scanned for every policy row, so
            // the work grows with policy rows times lookup rows.
            DataTable dtblSapServer = objUserSapServer.GetSapServerConfigurationListBySiteId(pstrSiteIdentifier);

            //Get the server type configuration list
            ServerTypes objServerTypes = new ServerTypes();
            DataTable dtblServerTypes = objServerTypes.GetServerTypeList();

            //Insert the server name to data table
            dtblPolicy.Columns.Add("SAPServer");
            // Columns added without a type hold strings, so the 1 and 0 stored below read back as
            // "1" and "0", which is the text GetPoliciesBySapServerType compares against; adding
            // these names to a table that already has them throws DuplicateNameException, so this
            // runs once per table.
            dtblPolicy.Columns.Add("IsProduction");

            foreach (DataRow DRrowExistingPolicy in dtblPolicy.Rows)
            {
                // Rows whose SERVERTYPE text is "True" are tied to a server type rather than one
                // server, so their SAPSERVERCONFIGID is matched against SERVERTYPEID in the server
                // type list and the type's DESCRIPTION becomes the server name.
                if (DRrowExistingPolicy["SERVERTYPE"].ToString().Equals("True"))
                {
                    foreach (DataRow DRrowServer in dtblServerTypes.Rows)
                    {
                        if (DRrowExistingPolicy["SAPSERVERCONFIGID"].ToString() == DRrowServer["SERVERTYPEID"].ToString())
                        {
                            DRrowExistingPolicy["SAPServer"] = DRrowServer["DESCRIPTION"].ToString();
                            // Server type id "1" marks production; every other id is treated as
                            // non-production.
                            if (DRrowServer["SERVERTYPEID"].ToString() == "1")
                            {
                                DRrowExistingPolicy["IsProduction"] = 1;
                            }
                            else
                            {
                                DRrowExistingPolicy["IsProduction"] = 0;
                            }

                            // Stops at the first match; a row with no matching server type keeps
                            // DBNull in both new columns.
                            break;
                        }
                    }
                }
                else
                {
                    foreach (DataRow DRrowServer in dtblSapServer.Rows)
                    {
                        // Other rows match SAPSERVERCONFIGID against the ID of the site's SAP
                        // server configurations, copy that configuration's SAPServer text, and
                        // take production from its SERVERTYPEID.
                        if (DRrowExistingPolicy["SAPSERVERCONFIGID"].ToString() == DRrowServer["ID"].ToString())
                        {
                            DRrowExistingPolicy["SAPServer"] = DRrowServer["SAPServer"].ToString();
                            if (DRrowServer["SERVERTYPEID"].ToString() == "1")
                            {
                                DRrowExistingPolicy["IsProduction"] = 1;
                            }
                            else
                            {
                                DRrowExistingPolicy["IsProduction"] = 0;
                            }

                            // Unmatched rows keep DBNull here too; GetPoliciesBySapServerType
                            // reads that as empty text, which never equals "1".
                            break;
                        }
                    }
                }
            }

            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Get Policies corresponding to SAP Server type.
        /// </summary>
        /// <param name="pdtblPolicy" type="DataTable">
        /// <para>
        /// Policy which has be filtered according to dates, days and months
        /// </para>
        /// </param>
        /// <param name="pstrServerName" type="string">
        /// <para>
        /// User's SAP Server Name
        /// </para>
        /// </param>
        /// <param name="pstrClient" type="string">
        /// <para>
        /// Client number
        /// </para>
        /// </param>
        /// <returns>DataSet</returns>
        private DataSet GetPoliciesBySapServerType(DataTable pdtblPolicy, string pstrServerName, string pstrClient, EnuSapServerType penuSapServerType)
        {
            Logger.Debug("Entering...");

            Logger.Debug("Parameters:  pdtblPolicy: pdtblPolicy,pstrServerName: " + pstrServerName + ",pstrClient: " + pstrClient);

            // Clone copies only the schema, so the result starts empty and ImportRow copies each
            // qualifying row with its values into it.
            DataTable dtblServerPolicies = pdtblPolicy.Clone();
            try
            {
                foreach (DataRow dtRowCurrent in pdtblPolicy.Rows)
                {
                    if (dtRowCurrent["SERVERTYPE"].ToString().Equals("True"))
                    {
                        // && binds tighter than ||, so a row passes when it is production and
                        // production was asked for, or non-production and non-production was asked
                        // for; a row whose IsProduction is DBNull matches neither.
                        if (penuSapServerType == EnuSapServerType.Production && dtRowCurrent["IsProduction"].ToString() == "1"
                            || penuSapServerType == EnuSapServerType.NonProduction && dtRowCurrent["IsProduction"].ToString() == "0")
                        {
                            dtblServerPolicies.ImportRow(dtRowCurrent);
                        }
                    }
                    else
                    {
                        // For server-specific rows the requested server type is not consulted; an
                        // expected label is built from the row's own IsProduction and the caller's
                        // server and client, so server SRV01, client 100 and IsProduction "1" give
                        // "Production: SRV01-100", and the row is kept only when its SAPServer
                        // text equals that label ignoring case.
                        string strFilterByName = ": " + pstrServerName + "-" + pstrClient;
                        if (dtRowCurrent["IsProduction"].ToString() == "1")
                        {
                            strFilterByName = "Production" + strFilterByName;
                        }
                        else
                        {
                            // Any IsProduction other than "1", including the empty text of an
                            // unmatched row, gets the Non Production prefix.
                            strFilterByName = "Non Production" + strFilterByName;
                        }

                        if (dtRowCurrent["SAPServer"].ToString().Equals(strFilterByName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            dtblServerPolicies.ImportRow(dtRowCurrent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the scan; rows already imported are still returned, so the
                // result can be partial.
                Logger.Error("Error occured: ", e);
                string strException = e.Message;
            }

            DataSet dsPoliciesBySapServer = new DataSet();
            dsPoliciesBySapServer.Tables.Add(dtblServerPolicies);
            // AcceptChanges marks the imported rows Unchanged; the filtered rows are Tables[0] of
            // the returned set.
            dsPoliciesBySapServer.AcceptChanges();

            Logger.Debug("Exiting...");

            return dsPoliciesBySapServer;
        }

        /// <summary>
        /// Get Policies which are valid for today
        /// </summary>
        /// <param name="pdtblPolicy" type="DataTable">
        /// <para>
        /// All policies which has to be filtered corresponding to server type 
        /// </para>
        /// </param>
        /// <param name="dateTime" type="DateTime">
        /// <para>
        /// extraction run date and time from the client
        /// </para>
        /// </param>
        /// <returns>DataSet</returns>
        private DataSet GetPoliciesForToday(DataTable pdtblPolicy, DateTime objDateTime)
        {
            Logger.Debug("Entering...");
            string strTimeZoneID = string.Empty;
            DataTable dtblPoliciesForToday = pdtblPolicy.Clone();
            try
            {
                foreach (DataRow drowCurPolicy in pdtblPolicy.Rows)
                {
                    EnuSAPAccessType enuAccessType = (EnuSAPAccessType)System.Convert.ToInt32(drowCurPolicy["ACCESSTYPE"]);

                    strTimeZoneID = System.Convert.ToString(drowCurPolicy["TIMEZONEID"]);
                    DateTime dtValues = DateTime.MinValue;
                    // DateTime.MinValue again means use the current time; the instant is converted
                    // per row because each policy carries its own TIMEZONEID.
                    if (objDateTime == DateTime.MinValue)
                    {
                        dtValues = DateTime.Now;
                    }
                    else
                    {
                        dtValues = objDateTime;
                    }
                    DateTime objUTZ = dtValues.ToUniversalTime();

                    // Rows whose access type matches none of the three cases are not copied and
                    // drop out of the result.
                    switch (enuAccessType)
                    {
                        //ALWAYS... just add as it is
                        case EnuSAPAccessType.Standard:
                            dtblPoliciesForToday.ImportRow(drowCurPolicy);

                            break;

                        //ANY DAY... has constant ACCESSTYPE value (2)
                        case EnuSAPAccessType.Weekly:
                            {
                                DateTime objLTZ = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objUTZ);
                                // The weekday is taken in the policy's zone, so close to midnight
                                // it can differ from the server's weekday.
                                int intScheduledDay = GetScheduledDay(System.Convert.ToInt32(objLTZ.DayOfWeek));

                                // DAY 0 means every day; otherwise DAY must equal the weekday as
                                // mapped by GetScheduledDay.
                                if (System.Convert.ToInt32(drowCurPolicy["DAY"]) == 0 || System.Convert.ToInt32(drowCurPolicy["DAY"]) == intScheduledDay)
                                {
                                    dtblPoliciesForToday.ImportRow(drowCurPolicy);
                                }

                                break;
                            }

                        //ANY Month... has constant ACCESSTYPE value (3)... match month and day of month
                        case EnuSAPAccessType.Monthly:
                            {
                                DateTime objLTZ = TimeZoneInformation.FromUniversalTime(strTimeZoneID, objUTZ);
                                int intScheduledMonth = objLTZ.Month;

                                // MONTH 0 means every month; otherwise it must equal the month
                                // number, 1 to 12, in the policy's zone.
                                if (System.Convert.ToInt32(drowCurPolicy["MONTH"]) == 0 || System.Convert.ToInt32(drowCurPolicy["MONTH"]) == intScheduledMonth)
                                {
                                    // DAY is a bitmask of days of the month, bit n-1 for day n: on
                                    // the 5th the mask is 2^4 = 16, so a DAY of 20 (16 + 4)
                                    // matches the 5th and the 3rd; the 31st gives 2^30, which
                                    // still fits an int.
                                    int intDay = System.Convert.ToInt32(System.Math.Pow(2, objLTZ.Day - 1));

                                    long intcolDay = System.Convert.ToInt64(drowCurPolicy["DAY"]);
                                    // The int mask widens to long for the AND, so any of the 31
                                    // day bits stored in DAY can be tested.
                                    if ((intcolDay & intDay) > 0)
                                    {
                                        dtblPoliciesForToday.ImportRow(drowCurPolicy);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                // As in the server filter, an exception ends the loop and the rows imported so far
                // are still returned.
                Logger.Error("Error occured: ", e);
                string strException = e.Message;
            }
            finally
            {
                strTimeZoneID = string.Empty;
            }

            DataSet dsPoliciesForToday = new DataSet();
            dsPoliciesForToday.Tables.Add(dtblPoliciesForToday);
            dsPoliciesForToday.AcceptChanges();

            Logger.Debug("Exiting...");

            return dsPoliciesForToday;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handling Reports - Get the list of users from the groups defined in the Shuttle Site.
        /// </summary>
        /// <returns>
        /// DataTable.
        /// </returns>
        private static DataTable GetUsersList(string pstrSiteUrl, int pintSiteConfigID, DataTable dtGroups)
        {
            // If opening the site throws, the outer catch logs and this table comes back with no
            // columns; otherwise it holds whatever rows were collected.
            DataTable dtbUsers = new DataTable();
            try
            {
                Logger.Debug("Entering...");

                Logger.Debug("Parameters: pstrSiteUrl: " + pstrSiteUrl + ",pintSiteConfigID: " + pintSiteConfigID);

                bool blnAccessDenied = false;
                SitePrefrences objSitePrefrences = new SitePrefrences();
                // This domain-group preference decides whether members of domain groups other than
                // local machine groups are expanded at all; with it off such entries add no rows.
                bool blnIsDom = objSitePrefrences.GetDomainGroupPreference(pintSiteConfigID);
                objSitePrefrences = null;

                // SPSite and SPWeb are disposed when these using blocks end, so no SharePoint
                // object read here may be used after the method returns.
                using (SPSite objSiteMaster = new SPSite(pstrSiteUrl))
                {
                    // Instead of reading all the groups ever created, read only the ones that are required...
                    using (SPWeb objWeb = objSiteMaster.OpenWeb())
                    {

                        dtbUsers = new DataTable();
                        dtbUsers.Columns.Add("UserId");
                        dtbUsers.Columns.Add("UserName");
                        dtbUsers.Columns.Add("Role");
                        dtbUsers.Columns.Add("Group");
                        dtbUsers.Columns.Add("GroupType");

                        // Each dtGroups row names either a SharePoint group or a single user in
                        // SHUTTLEUSERNAME, and its RoleDefinition is copied onto every user row
                        // produced from it.
                        for (int i = 0; i < dtGroups.Rows.Count; i++)
                        {
                            string strGroupName = dtGroups.Rows[i]["SHUTTLEUSERNAME"].ToString();
                            string role = dtGroups.Rows[i]["RoleDefinition"].ToString();

                            // CheckGroupName decides which lookup is used: site groups when it
                            // returns true, site users otherwise.
                            if (SPCommonFunctions.CheckGroupName(strGroupName, objWeb))
                            {
                                try
                                {
                                    // A failing lookup or member read lands in the catch below,
                                    // which logs and moves on to the next dtGroups row.
                                    SPGroup objSPGroup = objWeb.SiteGroups[strGroupName];

                                    blnAccessDenied = true;
                                    // Groups whose membership is visible only to their members are
                                    // passed over and add no rows.
                                    if (!objSPGroup.OnlyAllowMembersViewMembership)
                                    {
                                        foreach (SPUser objSPUser in objSPGroup.Users)
                                        {
                                            // Ordinary users give one row each; a member that is
                                            // itself a domain group is expanded instead of being
                                            // listed.
                                            if (!objSPUser.IsDomainGroup)
                                            {
                                                DataRow dtRowUser = dtbUsers.NewRow();
                                                dtRowUser["UserId"] = objSPUser.LoginName;
                                                dtRowUser["UserName"] = objSPUser.Name;
                                                dtRowUser["Role"] = role;
                                                dtRowUser["Group"] = objSPGroup.Name;
                                                dtRowUser["GroupType"] = "SharePoint Group";
                                                dtbUsers.Rows.Add(dtRowUser);
                                            }
                                            else
                                            {
                                                //add new field for displaying the actual windows accounts.
                                                string strUserLoginName = objSPUser.LoginName;

                                                // The login is split at the first backslash into
                                                // domain and name; a login with no backslash leaves
                                                // the domain empty, which never equals the machine
                                                // name, so it goes to the domain branch.
                                                int intSlash = strUserLoginName.IndexOf("\\");
                                                string strUserName = string.Empty;
                                                string strUserDomainName = string.Empty;
                                                if (intSlash >= 0)
                                                {
                                                    strUserName = strUserLoginName.Substring(intSlash + 1);
                                                    strUserDomainName = strUserLoginName.Substring(0, intSlash);
                                                }
                                                string strMachineName = System.Environment.MachineName.ToString();

                                                // Multiple users with same login id - in SP group and local machine group definition
                                                if (strMachineName.Equals(strUserDomainName, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    blnAccessDenied = true;
                                                    // A domain part equal to this server's machine name
                                                    // marks a local machine group, whose members come
                                                    // from Win32API.GetUsersFromCompGroup.
                                                    DataTable dtServerLogins = Win32API.GetUsersFromCompGroup(objSPUser, role);
                                                    // dtbUsers has no primary key, so Merge appends
                                                    // rather than matches rows, and a user reached
                                                    // through two entries is listed twice.
                                                    dtbUsers.Merge(dtServerLogins);
                                                }
                                                else
                                                {
                                                    //Add AD Users 
                                                    //once the user is validated from AD it is allowed for downloading.
                                                    if (blnIsDom)
                                                    {
                                                        string strUserLogin = objSPUser.LoginName;

                                                        // Invalid domain user groups inside members are handled differently on SharePoint 15
                                                        string sSPVer = Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                        // The CentralSPVersion setting picks the expansion
                                                        // routine: a value starting with "15" uses
                                                        // AddDomainUsersv15, which also takes the site URL,
                                                        // and other values use AddDomainUsers; both add to
                                                        // dtbUsers through ref.
                                                        if (sSPVer.StartsWith("15"))
                                                            AddDomainUsersv15(ref dtbUsers, blnAccessDenied, strUserLogin, role, pstrSiteUrl);
                                                        else
                                                            AddDomainUsers(ref dtbUsers, blnAccessDenied, strUserLogin, role);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    // continue moves to the next dtGroups row, so one unreadable
                                    // group does not stop the report.
                                    continue;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Indexing SiteUsers with a name that is not a site user
                                    // throws; the catch below logs and skips the entry.
                                    SPUser objSPUser = objWeb.SiteUsers[strGroupName];

                                    if (!objSPUser.IsDomainGroup)
                                    {
                                        DataRow dtRowUser = dtbUsers.NewRow();
                                        dtRowUser["UserId"] = objSPUser.LoginName;
                                        dtRowUser["UserName"] = objSPUser.Name;
                                        dtRowUser["Role"] = role;
                                        // A directly assigned user belongs to no group, so Group
                                        // is left empty and GroupType marks the row as a
                                        // SharePoint User.
                                        dtRowUser["Group"] = string.Empty;
                                        dtRowUser["GroupType"] = "SharePoint User";
                                        dtbUsers.Rows.Add(dtRowUser);
                                        blnAccessDenied = true;
                                    }
                                    else
                                    {
                                        //add new field for displaying the actual windows accounts.
                                        string strUserLoginName = objSPUser.LoginName;

                                        int intSlash = strUserLoginName.IndexOf("\\");
                                        string strUserName = string.Empty;
                                        string strUserDomainName = string.Empty;
                                        if (intSlash >= 0)
                                        {
                                            strUserName = strUserLoginName.Substring(intSlash + 1);
                                            strUserDomainName = strUserLoginName.Substring(0, intSlash);
                                        }
                                        string strMachineName = System.Environment.MachineName.ToString();

                                        // Multiple users with same login id - in SP group and local machine group definition
                                        if (strMachineName.Equals(strUserDomainName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Same machine-versus-domain split as in the group
                                            // branch above; local group members are merged in the
                                            // same way.
                                            blnAccessDenied = true;

                                            DataTable dtServerLogins = Win32API.GetUsersFromCompGroup(objSPUser, role);
                                            dtbUsers.Merge(dtServerLogins);
                                        }
                                        else
                                        {
                                            //Add AD Users 
                                            //once the user is validated from AD it is allowed for downloading.
                                            if (blnIsDom)
                                            {
                                                blnAccessDenied = true;
                                                string strDomainUser = objSPUser.LoginName;

                                                // Invalid domain user groups inside members are handled differently on SharePoint 15
                                                string sSPVer = Configuration.ConfigurationSettings.AppSettings["CentralSPVersion"].ToString();
                                                if (sSPVer.StartsWith("15"))
                                                    AddDomainUsersv15(ref dtbUsers, blnAccessDenied, strDomainUser, role, pstrSiteUrl);
                                                else
                                                    AddDomainUsers(ref dtbUsers, blnAccessDenied, strDomainUser, role);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    continue;
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Exceptions not caught per entry end the whole scan here; rows already added are
                // kept and returned.
                Logger.Error("Error occured: ", ex);
            }

            Logger.Debug("Exiting...");
            return dtbUsers;
        }

        /// <summary>
        /// Gets Minimum Records Allowed to Extract in All Policy
        /// </summary>
        /// <param name="dtblAllApplicablePolicies">Policy details to check</param>
        /// <returns>Minimum Records Allowed to Extract</returns>
        private int MinRecordsAllowedtoExtractInAllPolicy(DataTable dtblAllApplicablePolicies)
        {
            // -1 signals that the table has no RECORDSPERRUN column at all, distinct from 0, which
            // means every row holds 0.
            int intMinRecord = -1;
            if (dtblAllApplicablePolicies.Columns.Contains("RECORDSPERRUN"))
            {
                // With the column present the table needs at least one row, or Rows[0] throws;
                // values are read through ToString, so a DBNull becomes empty text and
                // Convert.ToInt32 throws FormatException.
                intMinRecord = Convert.ToInt32(dtblAllApplicablePolicies.Rows[0]["RECORDSPERRUN"].ToString());

                int intRecords;
                foreach (DataRow drow in dtblAllApplicablePolicies.Rows)
                {
                    intRecords = (Convert.ToInt32(drow["RECORDSPERRUN"].ToString()));

                    // A RECORDSPERRUN of 0 is skipped, so it never becomes the minimum; for rows
                    // 0, 500 and 200 the result is 200. It is 0 only when every row is 0.
                    if (intRecords != 0)
                    {
                        // The intMinRecord == 0 test lets the first nonzero value replace a zero
                        // seed taken from row 0.
                        if (intRecords < intMinRecord || intMinRecord == 0)
                        {
                            intMinRecord = intRecords;
                        }
                    }
                }
            }
            return intMinRecord;
        }

        #endregion

        #region Settings_SpList

        // To save in site level configuration SpListAccountSetting
        public Common.SpListAccountSettingReturn GetSPListAccountSetting(string pstrSiteUrl)
        {
            // Reads the site-level configuration entry named SpListAccountSetting for the given
            // site URL; when it does not exist the application pool account defaults below apply.
            SiteLevelConfiguration custSLC = new SiteLevelConfiguration(pstrSiteUrl, "SpListAccountSetting");
            Common.SpListAccountSettingReturn LSAS = new Common.SpListAccountSettingReturn();
            string strUserName = string.Empty;
            string strPassWord = string.Empty;
            string strDBpswd = string.Empty;

            if (custSLC.Exists)
            {
                XmlDocument dom = new XmlDocument();

                // The stored value is parsed as XML with a forward-only reader; every node named
                // AccountType, in any letter case, is examined, and a later one overwrites what an
                // earlier one set.
                using (XmlReader r = XmlReader.Create(new StringReader(custSLC.Value)))
                {
                    while (r.Read())
                    {
                        if (r.Name.Equals("AccountType", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // GetAttribute returns null on an end tag such as the closing
                            // AccountType tag, so closing tags are passed over by the null check.
                            string strValue = r.GetAttribute("Value");
                            if (strValue != null)
                            {
                                // int.Parse throws FormatException on non-numeric text, and
                                // nothing in this method catches it, so the exception reaches the
                                // caller.
                                LSAS.accountType = (Common.SplistAccountType)int.Parse(strValue);
                                // Only a Value of "1" reads credentials; for other account types
                                // CredentialExist is not set here.
                                if (strValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    strUserName = r.GetAttribute("UserName");
                                    strPassWord = r.GetAttribute("Password");
                                    // Credentials count as present only when both UserName and
                                    // Password are non-empty; only this flag goes into the result,
                                    // not the values themselves.
                                    if (!string.IsNullOrEmpty(strUserName) && !string.IsNullOrEmpty(strPassWord))
                                    {
                                        LSAS.CredentialExist = true;
                                    }
                                    else
                                    {
                                        LSAS.CredentialExist = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no stored setting the site falls back to the application pool account and
                // reports no credentials.
                LSAS.accountType = Common.SplistAccountType.SiteApplicationPoolAccount;
                LSAS.CredentialExist = false;
            }

            return LSAS;
        }

        #endregion
    }
}
