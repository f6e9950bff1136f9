/*
 * Converts a JobInfo to an XML string and back by way of a one-row DataTable whose column names
 * are the string constants below, and converts day and month enum arrays to and from the
 * comma-separated three-letter tokens that JobInfo puts in its cron strings. On the way out, ToXML
 * builds the empty table, FillJobInfoTable copies every property into its single row, and the
 * table is written with its schema. On the way in, FromXML loads the XML into a DataSet and
 * FillJobInfoObj copies the first table's first row back onto an existing JobInfo. Writing and
 * reading index columns by the same constants, so both directions depend on those names staying in
 * step.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;

namespace Talberen.ServerRunner.ServerRunnerInterface
{
    public static class JobInfoXML
    {
        public static string ROOT_TAG = "JobInfo";
        /// <summary>
        /// Each name is both a DataTable column name and, through WriteXml, an XML element name.
        /// Renaming one means XML written before the rename no longer has that column, and the
        /// DataRow indexer in FillJobInfoObj throws when it looks up the new name.
        /// </summary>
        public static string TASK_NAME = "TaskName";
        public static string QRY_FILE_NAME = "QryFileName";
        public static string SAP_CONN_STR = "SapConnStr";
        public static string SQL_CONN_STR = "SqlConnStr";
        public static string AUTH_USER_NAME = "UserName";
        public static string USER_PASS_STR = "UserPasswdStr";
        public static string USER_DOMAIN_NAME = "DomainName";
        public static string UTC_CREATION_TIME = "CreationTime";
        public static string UTC_LAST_RUN_TIME = "LastRunTime";
        public static string UTC_NEXT_RUN_TIME = "NextRunTime";
        public static string CURRENT_UTC_TIME = "CurrentUTCTime";
        public static string TRIGGER_TYPE = "TriggerType";
        public static string CRON_STRING_QTZ = "CronString";
        public static string EMAIL_NOTIFIERS = "EmailNotifiers";
        public static string TASK_STATUS_LAST_RUN = "LastRunStatus";
        public static string TASK_EXCEPTION_LAST_RUN = "LastRunExceptionMessage";
        public static string QUERY_TEXT_FOR_RUN = "SqlTextForRun";
        public static string ISQUERYFILE_WITH_ALF = "IsQueryFileWithAlf";
        public static string QUERY_EXECUTION_TIME = "QryExecTime";
        public static string MAX_NO_OF_REC = "MaxNoofRec";
        public static string NO_LIMIT_NOOF_REC = "NoLimitNoOfRec";
        public static string EXPECTED_CLIENT_VERSION = "ExpectedClientVersion";

        public static string SHARE_POINT_CONN_STR = "SharePointConnStr";
        public static string SHARE_POINT_USER_NAME = "SharePointUserName";
        public static string SHARE_POINT_USER_DOMAIN = "SharePointUserDomain";
        public static string SQLSHUTTLE_LOCATION = "SqlShuttleLocation";

        /// <summary>
        /// This column holds JobInfo.ApplicationCulture even though its name says language.
        /// </summary>
        public static string APPLICATION_LANGUAGE = "ApplicationLanguage";

        public static string PRODUCT_NAME = "ProductName";
        public static string LICENSE_FEATURE = "LicenseFeature";
        public static string LICENSE_EXPIRYDATE = "LicenseExpiryDate";

        public static string WRITE_TRACE = "WriteTrace";

        #region Public Methods

        /// <summary>
        /// Serialises every JobInfo property listed in InitializeJobInfoTable. JobInfo.ToXML is a
        /// thin wrapper over this method.
        /// </summary>
        public static string ToXML(JobInfo pobjJobInfo)
        {
            DataTable dtblJobInfo = null;
            dtblJobInfo = InitializeJobInfoTable();

            FillJobInfoTable(dtblJobInfo, pobjJobInfo);

            StringWriter strWriter = new StringWriter();
            // WriteSchema puts an inline XSD in front of the data, so ReadXml can rebuild the
            // typed DateTime, int and bool columns instead of treating every value as text.
            dtblJobInfo.WriteXml(strWriter, XmlWriteMode.WriteSchema);
            return strWriter.ToString();
        }

        /// <summary>
        /// Fills the caller's object in place and returns that same instance. If no row is found,
        /// the object keeps its earlier values.
        /// </summary>
        public static JobInfo FromXML(JobInfo pobjJobInfo, string pstrJobInfoXml)
        {
            DataSet DS = new DataSet();
            StringReader sr = new StringReader(pstrJobInfoXml);
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing prohibited, XmlReader throws an XmlException on any DOCTYPE
            // instead of processing it. The null resolver means no external resources are fetched
            // while reading.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            DS.ReadXml(XmlReader.Create(sr, settings));
            // Tables[0] assumes the XML produced at least one table. With the inline schema from
            // ToXML, that table is the one named JobInfo.
            FillJobInfoObj(DS.Tables[0], pobjJobInfo);

            return pobjJobInfo;
        }

        #endregion 

        #region XML Helpers

        /// <summary>
        /// Builds the column layout that ToXML writes and that the inline schema carries back to
        /// FromXML. Adding a property to the round trip needs a constant, a column here, and a line
        /// in each of the two fill methods.
        /// </summary>
        public static DataTable InitializeJobInfoTable()
        {
            DataTable resultTable = new DataTable("JobInfo");

            resultTable.Columns.Add(TASK_NAME, typeof(string));
            resultTable.Columns.Add(QRY_FILE_NAME, typeof(string));
            resultTable.Columns.Add(SAP_CONN_STR, typeof(string));
            resultTable.Columns.Add(SQL_CONN_STR, typeof(string));
            resultTable.Columns.Add(AUTH_USER_NAME, typeof(string));
            resultTable.Columns.Add(USER_PASS_STR, typeof(string));
            resultTable.Columns.Add(USER_DOMAIN_NAME, typeof(string));
            resultTable.Columns.Add(UTC_CREATION_TIME, typeof(DateTime));
            resultTable.Columns.Add(UTC_NEXT_RUN_TIME, typeof(DateTime));
            resultTable.Columns.Add(UTC_LAST_RUN_TIME, typeof(DateTime));
            resultTable.Columns.Add(EMAIL_NOTIFIERS, typeof(string));
            resultTable.Columns.Add(TASK_STATUS_LAST_RUN, typeof(string));
            resultTable.Columns.Add(TASK_EXCEPTION_LAST_RUN, typeof(string));
            // This column is typed string, but FillJobInfoTable stores the enum as an int, which
            // the row converts to text. For example, Weekly is stored as 2, saved as "2", and read
            // back by Convert.ToInt32 as 2, which is Weekly again.
            resultTable.Columns.Add(TRIGGER_TYPE, typeof(string));
            resultTable.Columns.Add(CRON_STRING_QTZ, typeof(string));
            resultTable.Columns.Add(QUERY_TEXT_FOR_RUN, typeof(string));
            resultTable.Columns.Add(ISQUERYFILE_WITH_ALF, typeof(bool));
            resultTable.Columns.Add(QUERY_EXECUTION_TIME, typeof(int));
            resultTable.Columns.Add(MAX_NO_OF_REC, typeof(int));
            resultTable.Columns.Add(NO_LIMIT_NOOF_REC, typeof(bool));
            resultTable.Columns.Add(EXPECTED_CLIENT_VERSION, typeof(int));
            resultTable.Columns.Add(CURRENT_UTC_TIME, typeof(DateTime));
            resultTable.Columns.Add(SHARE_POINT_CONN_STR, typeof(string));
            resultTable.Columns.Add(SHARE_POINT_USER_NAME, typeof(string));
            resultTable.Columns.Add(SHARE_POINT_USER_DOMAIN, typeof(string));
            resultTable.Columns.Add(SQLSHUTTLE_LOCATION, typeof(string));
            resultTable.Columns.Add(APPLICATION_LANGUAGE, typeof(string));
            resultTable.Columns.Add(PRODUCT_NAME, typeof(string));
            resultTable.Columns.Add(LICENSE_FEATURE, typeof(string));
            resultTable.Columns.Add(LICENSE_EXPIRYDATE, typeof(DateTime));
            resultTable.Columns.Add(WRITE_TRACE, typeof(bool));

            return resultTable;
        }

        /// <summary>
        /// Clearing first leaves exactly one row, so Rows[0] below is always the row just added,
        /// even when the table is reused.
        /// </summary>
        public static void FillJobInfoTable(DataTable pdtblJobInfo, JobInfo pobjJobInfo)
        {
            pdtblJobInfo.Rows.Clear();
            DataRow dr = pdtblJobInfo.NewRow();
            pdtblJobInfo.Rows.Add(dr);

            pdtblJobInfo.Rows[0][TASK_NAME] = pobjJobInfo.TaskName;
            pdtblJobInfo.Rows[0][QRY_FILE_NAME] = pobjJobInfo.QueryFileName;
            pdtblJobInfo.Rows[0][SAP_CONN_STR] = pobjJobInfo.SapConnStr;
            pdtblJobInfo.Rows[0][SQL_CONN_STR] = pobjJobInfo.SqlConnStr;
            pdtblJobInfo.Rows[0][AUTH_USER_NAME] = pobjJobInfo.UserName;
            pdtblJobInfo.Rows[0][USER_PASS_STR] = pobjJobInfo.UserPasswd;
            pdtblJobInfo.Rows[0][USER_DOMAIN_NAME] = pobjJobInfo.DomainName;
            // Unset dates go out as their field defaults, DateTime.MinValue for the job times and
            // DateTime.MaxValue for the license expiry. They come back as those same values.
            pdtblJobInfo.Rows[0][UTC_CREATION_TIME] = pobjJobInfo.CreationTimeInUTC;
            pdtblJobInfo.Rows[0][UTC_NEXT_RUN_TIME] = pobjJobInfo.NextRunTimeInUTC;
            pdtblJobInfo.Rows[0][UTC_LAST_RUN_TIME] = pobjJobInfo.LastRunTimeInUTC;
            pdtblJobInfo.Rows[0][EMAIL_NOTIFIERS] = pobjJobInfo.EmailAddresses;
            pdtblJobInfo.Rows[0][TASK_STATUS_LAST_RUN] = pobjJobInfo.LastRunStatus;
            pdtblJobInfo.Rows[0][TASK_EXCEPTION_LAST_RUN] = pobjJobInfo.LastRunExceptionMessage;
            pdtblJobInfo.Rows[0][TRIGGER_TYPE] = (int)(pobjJobInfo.TriggerType);
            pdtblJobInfo.Rows[0][CRON_STRING_QTZ] = pobjJobInfo.CronString;
            pdtblJobInfo.Rows[0][QUERY_TEXT_FOR_RUN] = pobjJobInfo.SqlTextForRun;
            pdtblJobInfo.Rows[0][ISQUERYFILE_WITH_ALF] = pobjJobInfo.IsQueryFileWithAlf;
            pdtblJobInfo.Rows[0][QUERY_EXECUTION_TIME] = pobjJobInfo.QryExecTime;
            pdtblJobInfo.Rows[0][MAX_NO_OF_REC] = pobjJobInfo.MaxNoOfRec;
            pdtblJobInfo.Rows[0][NO_LIMIT_NOOF_REC] = pobjJobInfo.NoLimitOnNoOfRec;
            pdtblJobInfo.Rows[0][EXPECTED_CLIENT_VERSION] = pobjJobInfo.ExpectedClientVersion;
            pdtblJobInfo.Rows[0][CURRENT_UTC_TIME] = pobjJobInfo.CurrentUTCTime;
            pdtblJobInfo.Rows[0][SHARE_POINT_CONN_STR] = pobjJobInfo.SPConnStr;
            pdtblJobInfo.Rows[0][SHARE_POINT_USER_NAME] = pobjJobInfo.SPUserName;
            pdtblJobInfo.Rows[0][SHARE_POINT_USER_DOMAIN] = pobjJobInfo.SPDomainName;
            pdtblJobInfo.Rows[0][SQLSHUTTLE_LOCATION] = pobjJobInfo.SqlShuttleLocation;
            pdtblJobInfo.Rows[0][APPLICATION_LANGUAGE] = pobjJobInfo.ApplicationCulture;
            pdtblJobInfo.Rows[0][PRODUCT_NAME] = pobjJobInfo.ProductName;
            pdtblJobInfo.Rows[0][LICENSE_FEATURE] = pobjJobInfo.LicenseFeature;
            pdtblJobInfo.Rows[0][LICENSE_EXPIRYDATE] = pobjJobInfo.LicenseExpiryDateUTC;
            pdtblJobInfo.Rows[0][WRITE_TRACE] = pobjJobInfo.WriteTrace;
        }

        /// <summary>
        /// Reads only the first row and ignores any others. An empty table leaves the object
        /// untouched. ToString turns a DBNull string column into an empty string. A DBNull in a
        /// date, number or flag column makes the Convert call throw instead.
        /// </summary>
        public static void FillJobInfoObj(DataTable pdtblJobInfo, JobInfo pobjJobInfo)
        {
            if (pdtblJobInfo.Rows.Count > 0)
            {   
                pobjJobInfo.TaskName = pdtblJobInfo.Rows[0][TASK_NAME].ToString();
                pobjJobInfo.QueryFileName = pdtblJobInfo.Rows[0][QRY_FILE_NAME].ToString();
                pobjJobInfo.SapConnStr = pdtblJobInfo.Rows[0][SAP_CONN_STR].ToString();
                pobjJobInfo.SqlConnStr = pdtblJobInfo.Rows[0][SQL_CONN_STR].ToString();
                pobjJobInfo.UserName = pdtblJobInfo.Rows[0][AUTH_USER_NAME].ToString();
                pobjJobInfo.UserPasswd = pdtblJobInfo.Rows[0][USER_PASS_STR].ToString();
                pobjJobInfo.DomainName = pdtblJobInfo.Rows[0][USER_DOMAIN_NAME].ToString();
                pobjJobInfo.CreationTimeInUTC = Convert.ToDateTime(pdtblJobInfo.Rows[0][UTC_CREATION_TIME]);
                pobjJobInfo.NextRunTimeInUTC = Convert.ToDateTime(pdtblJobInfo.Rows[0][UTC_NEXT_RUN_TIME]);
                pobjJobInfo.LastRunTimeInUTC = Convert.ToDateTime(pdtblJobInfo.Rows[0][UTC_LAST_RUN_TIME]);
                pobjJobInfo.EmailAddresses = pdtblJobInfo.Rows[0][EMAIL_NOTIFIERS].ToString();
                pobjJobInfo.LastRunStatus = pdtblJobInfo.Rows[0][TASK_STATUS_LAST_RUN].ToString();
                pobjJobInfo.LastRunExceptionMessage = pdtblJobInfo.Rows[0][TASK_EXCEPTION_LAST_RUN].ToString();
                // The cast does not check the range. A number outside 0 to 4 produces a
                // CronTriggerType with no named member, and no case in
                // JobInfo.GetCronTriggerInfoStruct matches it.
                pobjJobInfo.TriggerType = (JobInfo.CronTriggerType)(Convert.ToInt32(pdtblJobInfo.Rows[0][TRIGGER_TYPE]));
                // GetCronTriggerInfoStruct parses this string according to TriggerType, so the two
                // values must be restored as a pair or that parsing reads the wrong fields.
                pobjJobInfo.CronString = pdtblJobInfo.Rows[0][CRON_STRING_QTZ].ToString();
                // The SqlTextForRun setter trims its value, so leading and trailing whitespace in
                // the stored query text is not kept. A DBNull here becomes an empty string before
                // the trim.
                pobjJobInfo.SqlTextForRun = pdtblJobInfo.Rows[0][QUERY_TEXT_FOR_RUN].ToString();
                pobjJobInfo.IsQueryFileWithAlf = Convert.ToBoolean(pdtblJobInfo.Rows[0][ISQUERYFILE_WITH_ALF]);
                pobjJobInfo.QryExecTime = Convert.ToInt32(pdtblJobInfo.Rows[0][QUERY_EXECUTION_TIME]);
                pobjJobInfo.MaxNoOfRec = Convert.ToInt32(pdtblJobInfo.Rows[0][MAX_NO_OF_REC]);
                pobjJobInfo.NoLimitOnNoOfRec = Convert.ToBoolean(pdtblJobInfo.Rows[0][NO_LIMIT_NOOF_REC]);
                pobjJobInfo.ExpectedClientVersion = Convert.ToInt32(pdtblJobInfo.Rows[0][EXPECTED_CLIENT_VERSION]);
                pobjJobInfo.CurrentUTCTime = Convert.ToDateTime(pdtblJobInfo.Rows[0][CURRENT_UTC_TIME]);
                pobjJobInfo.SPConnStr = pdtblJobInfo.Rows[0][SHARE_POINT_CONN_STR].ToString();
                pobjJobInfo.SPUserName = pdtblJobInfo.Rows[0][SHARE_POINT_USER_NAME].ToString();
                pobjJobInfo.SPDomainName = pdtblJobInfo.Rows[0][SHARE_POINT_USER_DOMAIN].ToString();
                pobjJobInfo.SqlShuttleLocation = pdtblJobInfo.Rows[0][SQLSHUTTLE_LOCATION].ToString();
                pobjJobInfo.ApplicationCulture = pdtblJobInfo.Rows[0][APPLICATION_LANGUAGE].ToString();
                pobjJobInfo.ProductName = pdtblJobInfo.Rows[0][PRODUCT_NAME].ToString();
                pobjJobInfo.LicenseFeature = pdtblJobInfo.Rows[0][LICENSE_FEATURE].ToString();
                pobjJobInfo.LicenseExpiryDateUTC = Convert.ToDateTime(pdtblJobInfo.Rows[0][LICENSE_EXPIRYDATE]);
                pobjJobInfo.WriteTrace = Convert.ToBoolean(pdtblJobInfo.Rows[0][WRITE_TRACE]);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps each day to its three-letter token and joins the tokens with commas. Values with no
        /// case add nothing, and an empty array gives an empty string.
        /// </summary>
        public static string ConvertToStringFromDaysOfWeek(DaysOfWeek[] days)
        {
            string ret = string.Empty;
            for (int i = 0; i < days.Length; i++)
            {
                switch (days[i])
                {
                    case DaysOfWeek.Monday:
                        ret += "MON ";
                        break;
                    case DaysOfWeek.Tuesday:
                        ret += "TUE ";
                        break;
                    case DaysOfWeek.Wednesday:
                        ret += "WED ";
                        break;
                    case DaysOfWeek.Thursday:
                        ret += "THU ";
                        break;
                    case DaysOfWeek.Friday:
                        ret += "FRI ";
                        break;
                    case DaysOfWeek.Saturday:
                        ret += "SAT ";
                        break;
                    case DaysOfWeek.Sunday:
                        ret += "SUN ";
                        break;
                }
            }

            // Appending each token with a trailing space, trimming, and then turning spaces into
            // commas avoids a stray separator. For example, [Monday, Friday] becomes "MON FRI "
            // and then "MON,FRI". SetWeeklyCron, with an interval of 2, then rewrites this to "? *
            // MON/14,FRI/14".
            ret = ret.Trim().Replace(" ", ",");
            return ret;
        }

        /// <summary>
        /// Numbers days with Sunday as 0 and Monday to Saturday as 1 to 6, keeping the input order.
        /// A value with no case stays 0, the same as Sunday.
        /// </summary>
        public static int[] ConvertToIntFromDaysOfWeek(DaysOfWeek[] days)
        {
            int[] ints = new int[days.Length];
            for (int i = 0; i < days.Length; i++)
            {
                switch (days[i])
                {
                    case DaysOfWeek.Monday:
                        ints[i] = 1;
                        break;
                    case DaysOfWeek.Tuesday:
                        ints[i] =2;
                        break;
                    case DaysOfWeek.Wednesday:
                        ints[i] = 3;
                        break;
                    case DaysOfWeek.Thursday:
                        ints[i] = 4;
                        break;
                    case DaysOfWeek.Friday:
                        ints[i] = 5;
                        break;
                    case DaysOfWeek.Saturday:
                        ints[i] = 6;
                        break;
                    case DaysOfWeek.Sunday:
                        ints[i] = 0;
                        break;
                }
            }
            return ints;
        }

        /// <summary>
        /// Does the same token building as ConvertToStringFromDaysOfWeek, but for months. For
        /// example, [January, June] gives "JAN,JUN". SetMonthlyCron with day 15 then produces "15
        /// JAN,JUN ?", and GetCronTriggerInfoStruct reads 15 from crons[0] and this list from
        /// crons[1].
        /// </summary>
        public static string ConvertToStringFromMonthsOfTheYear(MonthsOfTheYear[] mos)
        {
            string ret = string.Empty;
            for (int i = 0; i < mos.Length; i++)
            {
                switch (mos[i])
                {
                    case MonthsOfTheYear.January:
                        ret += "JAN ";
                        break;
                    case MonthsOfTheYear.February:
                        ret += "FEB ";
                        break;
                    case MonthsOfTheYear.March:
                        ret += "MAR ";
                        break;
                    case MonthsOfTheYear.April:
                        ret += "APR ";
                        break;
                    case MonthsOfTheYear.May:
                        ret += "MAY ";
                        break;
                    case MonthsOfTheYear.June:
                        ret += "JUN ";
                        break;
                    case MonthsOfTheYear.July:
                        ret += "JUL ";
                        break;
                    case MonthsOfTheYear.August:
                        ret += "AUG ";
                        break;
                    case MonthsOfTheYear.September:
                        ret += "SEP ";
                        break;
                    case MonthsOfTheYear.October:
                        ret += "OCT ";
                        break;
                    case MonthsOfTheYear.November:
                        ret += "NOV ";
                        break;
                    case MonthsOfTheYear.December:
                        ret += "DEC ";
                        break;
                }
            }
            ret = ret.Trim().Replace(" ", ",");
            return ret;
        }

        /// <summary>
        /// Reverses ConvertToStringFromMonthsOfTheYear. The result has one slot per comma-separated
        /// segment.
        /// </summary>
        public static MonthsOfTheYear[] GetMonthsOfYearArrFromString(string pstrMonthlyCron)
        {
            string[] segs = pstrMonthlyCron.Split(new char[] { ',' });
            MonthsOfTheYear[] months = new MonthsOfTheYear[segs.Length];

            for (int i = 0; i < segs.Length; i++)
            {
                // Matching is exact and case sensitive, so "jan" or " JAN" matches no case, and
                // that slot keeps the enum's default value. An empty input splits into a single
                // empty segment, which gives a one-element array holding that default.
                switch (segs[i])
                {
                    case "JAN":
                        months[i] = MonthsOfTheYear.January;
                        break;
                    case "FEB":
                        months[i] = MonthsOfTheYear.February;
                        break;
                    case "MAR":
                        months[i] = MonthsOfTheYear.March;
                        break;
                    case "APR":
                        months[i] = MonthsOfTheYear.April;
                        break;
                    case "MAY":
                        months[i] = MonthsOfTheYear.May;
                        break;
                    case "JUN":
                        months[i] = MonthsOfTheYear.June;
                        break;
                    case "JUL":
                        months[i] = MonthsOfTheYear.July;
                        break;
                    case "AUG":
                        months[i] = MonthsOfTheYear.August;
                        break;
                    case "SEP":
                        months[i] = MonthsOfTheYear.September;
                        break;
                    case "OCT":
                        months[i] = MonthsOfTheYear.October;
                        break;
                    case "NOV":
                        months[i] = MonthsOfTheYear.November;
                        break;
                    case "DEC":
                        months[i] = MonthsOfTheYear.December;
                        break;
                }
            }
            return months;
        }

        /// <summary>
        /// Reverses ConvertToStringFromDaysOfWeek. For a weekly cron, GetCronTriggerInfoStruct
        /// first strips the "/14" suffixes, turning "MON/14,FRI/14" into "MON,FRI". For a
        /// monthly-by-weekday cron such as "? JAN MON,FRI#2", it passes only the part before '#'.
        /// </summary>
        public static DaysOfWeek[] GetDaysOfWeekArrFromString(string pstrWeeklyCron)
        {
            string[] segs = pstrWeeklyCron.Split(new char[] { ',' });
            DaysOfWeek[] days = new DaysOfWeek[segs.Length];

            for (int i = 0; i < segs.Length; i++)
            {
                // Tokens still carrying a suffix such as "MON/14" match no case and leave the
                // enum's default value in their slot. Callers must therefore strip those suffixes
                // first.
                switch (segs[i])
                {
                    case "MON":
                        days[i] = DaysOfWeek.Monday;
                        break;
                    case "TUE":
                        days[i] = DaysOfWeek.Tuesday;
                        break;
                    case "WED":
                        days[i] = DaysOfWeek.Wednesday;
                        break;
                    case "THU":
                        days[i] = DaysOfWeek.Thursday;
                        break;
                    case "FRI":
                        days[i] = DaysOfWeek.Friday;
                        break;
                    case "SAT":
                        days[i] = DaysOfWeek.Saturday;
                        break;
                    case "SUN":
                        days[i] = DaysOfWeek.Sunday;
                        break;
                }
            }
            return days;
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, not just direct children. The first match
        /// in document order wins, and its inner text is returned trimmed.
        /// </summary>
        public static string GetFirstElementValue(XmlElement elemParent, string tagName)
        {
            XmlNodeList listNodes = elemParent.GetElementsByTagName(tagName);
            // Returning null rather than an empty string lets callers tell a missing element apart
            // from an element that is present but empty.
            if (listNodes.Count == 0) 
                return null;
             
            XmlElement elemResult = (XmlElement)listNodes.Item(0);
            return elemResult.InnerText.Trim();
        }

        #endregion

    }
}
