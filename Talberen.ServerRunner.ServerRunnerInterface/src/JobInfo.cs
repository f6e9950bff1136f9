using System;


namespace Talberen.ServerRunner.ServerRunnerInterface
{
    /// <summary>
    /// Class represents job informations in serverrunner daemon.
    /// </summary>
    public class JobInfo
    {
        /// <summary>
        /// Represents the cron trigger types
        /// </summary>
        public enum CronTriggerType
        {
            /// <summary>
            /// The numeric values are stored in the job XML as the TriggerType column and cast back
            /// on load, so renumbering a member changes how saved jobs are read.
            /// </summary>
            Once = 0,
            Daily = 1,
            Weekly = 2,
            Monthly_Day = 3,
            Monthly_DayOfWeek = 4
        }

        /// <summary>
        /// structure represents the cron trigger informations
        /// </summary>
        public struct CronTriggerInfo
        {
            /// <summary>
            /// For Daily this is the day step, for Weekly the week step, for Monthly_Day the day of
            /// the month, and for Monthly_DayOfWeek the nth occurrence of the weekday.
            /// </summary>
            public int IntInterval;
            /// <summary>
            /// Read only by the two monthly trigger types.
            /// </summary>
            public MonthsOfTheYear[] MonthsOfYear;
            /// <summary>
            /// Read only by Weekly and Monthly_DayOfWeek.
            /// </summary>
            public DaysOfWeek[] Weekdays;
            /// <summary>
            /// Once has no case in SetCronTrigger, so it leaves the stored cron string and trigger
            /// type untouched.
            /// </summary>
            public CronTriggerType TriggerType;
        }

        /// <summary>
        /// seperator for email addresses in email address collection
        /// </summary>
        public static char EMAIL_ADDRESS_SEPERATOR = ',';

        #region Members

        //TaskName of the current job
        private string _taskName = string.Empty;

        //QueryFileName of the current job
        private string _queryFileName = string.Empty;
        
        //SAP connection string to connect to SAP after the query runs
        private string _sapConnStr = string.Empty;

        //SQL connection string to connect to the processor SQL database
        private string _sqlConnStr = string.Empty;

        //Authenticating username for 'Sharepoint and Share file' operations.
        private string _userName = string.Empty;

        //Authenticating user password for 'Sharepoint and Share file' operations.
        private string _userPasswd = string.Empty;

        //Authenticating domain name for 'Sharepoint and Share file' operations.
        private string _domainName = string.Empty;

        //The time at which the job has been created.
        private DateTime _creationTimeInUTC = DateTime.MinValue;

        //The time at which the 'current instance' of the job run has started.
        private DateTime _lastRunTimeInUTC = DateTime.MinValue;

        //The time at which the 'current instance' of the job run is scheduled to start, as per the trigger info.
        private DateTime _nextRunTimeInUTC = DateTime.MinValue;

        //The time at which the 'job' is on - UTC.
        private DateTime _currentUTCTime = DateTime.MinValue;

        //Sharepoint connection string to use
        private string _sPConnStr = string.Empty;

        //Sharepoint user name to use
        private string _sPUserName = string.Empty;

        //Sharepoint user-domain name to use
        private string _sPDomainName = string.Empty;

        //SQLShuttle.exe location for the scheduler job to pass
        private string _sqlShuttleLocation = string.Empty;

        //Product Name of the scheduler job
        private string _productName = string.Empty;

        //License Feature of the scheduler job
        private string _licenseFeature = string.Empty;

        //License Expiry date of the scheduler job
        private DateTime _licenseExpiryDateUTC = DateTime.MaxValue;
        
        //CRON expression string for CronTrigger
        private string _cronString = string.Empty;       

        //General email addresses, seperated by comma
        private string _emailAddresses;    

        //Status of the last task run
        private string _lastRunStatus = string.Empty;

        //Exception of the last task run (if any)
        private string _lastRunExceptionMessage = string.Empty;

        //query text for job
        private string _sqlTextForRun = string.Empty;    

        //Indicates whether query information comes from disk or database
        private bool _isQueryFileWithAlf = false;

        //Expected client version in which job is creted
        private int _expectedClientVersion;

        //Application culture in which job is created
        private string _applicationCulture;

        //Timeout specifis before processor aborts running a query.
        private int _qryExecTime;

        //Indicates no limit on records fetched when running a SAP BAPI query
        private bool _noLimitOnNoOfRec = false;

        //No of records fetched when running a SAP BAPI query
        private int _maxNoOfRec;

        //New, Advanced TriggerType - to support multiple rundays, and in addition start from a specific day
        private CronTriggerType _triggerType = CronTriggerType.Once;

        //Boolean - ON/OFF to write a Trace.Csv for every run
        private bool _writeTrace = false;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates ‘name’ of the job task. Also query name will be given as task name.
        /// </summary>
        public string TaskName
        {
            get { return _taskName; }
            set { _taskName = value; }
        }

        /// <summary>
        /// Indicates the query file name , should be full path of the query
        /// </summary>
        public string QueryFileName
        {
            get { return _queryFileName; }
            set { _queryFileName = value; }
        }

        /// <summary>
        /// SAP connection string,
        /// User supplied SAP connection string for BAPI query run
        /// </summary>
        public string SapConnStr
        {
            get { return _sapConnStr; }
            set { _sapConnStr = value; }
        }

        /// <summary>
        /// SQL connection string to connect to SQL server,
        /// User supplied SQL connection string for processor runs
        /// </summary>
        public string SqlConnStr
        {
            get { return _sqlConnStr; }
            set { _sqlConnStr = value; }
        }

        /// <summary>
        /// Impersonation user name
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// impersonation user password
        /// </summary>
        public string UserPasswd
        {
            get { return _userPasswd; }
            set { _userPasswd = value; }
        }

        /// <summary>
        /// impersonation user domain name
        /// </summary>
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        /// <summary>
        /// Time at which query would be killed after run process
        /// </summary>
        public int QryExecTime
        {
            get { return _qryExecTime; }
            set { _qryExecTime = value; }
        }

        /// <summary>
        /// Max no of records return when running BAPI queries
        /// </summary>
        public int MaxNoOfRec
        {
            get { return _maxNoOfRec; }
            set { _maxNoOfRec = value; }
        }

        /// <summary>
        /// Indicates no limit on no of records returned when running BAPI queries
        /// </summary>
        public bool NoLimitOnNoOfRec
        {
            get { return _noLimitOnNoOfRec; }
            set { _noLimitOnNoOfRec = value; }
        }

        /// <summary>
        /// Property to hold job creation time in utc
        /// </summary>
        public DateTime CreationTimeInUTC
        {
            get { return _creationTimeInUTC; }
            set { _creationTimeInUTC = value; }
        }

        /// <summary>
        /// Property to hold list of email notifiers
        /// </summary>
        public string EmailAddresses
        {
            get { return _emailAddresses; }
            set { _emailAddresses = value; }
        }

        /// <summary>
        /// Property to hold last run time of the job ( in utc );
        /// </summary>
        public DateTime LastRunTimeInUTC
        {
            get { return _lastRunTimeInUTC; }
            set { _lastRunTimeInUTC = value; }
        }

        /// <summary>
        /// Property to hold next run time of the job;
        /// </summary>
        public DateTime NextRunTimeInUTC
        {
            get { return _nextRunTimeInUTC; }
            set { _nextRunTimeInUTC = value; }
        }

        /// <summary>
        /// Property to hold the 'current utc time' of the job
        /// </summary>
        public DateTime CurrentUTCTime
        {
            get { return _currentUTCTime; }
            set { _currentUTCTime = value; }
        }

        /// <summary>
        /// Property to hold connection string for Share point. processor uses this connection string to destination share point url
        /// </summary>
        public string SPConnStr
        {
            get { return _sPConnStr; }
            set { _sPConnStr = value; }
        }

        /// <summary>
        /// Property to hold user name for Share point. processor uses this user name to destination share point url
        /// </summary>
        public string SPUserName
        {
            get { return _sPUserName; }
            set { _sPUserName = value; }
        }

        /// <summary>
        /// Property to hold user domain name for Share point. processor uses this user domain name to destination share point url
        /// </summary>
        public string SPDomainName
        {
            get { return _sPDomainName; }
            set { _sPDomainName = value; }
        }

        /// <summary>
        /// SQLShuttle execution exe path
        /// </summary>
        public string SqlShuttleLocation
        {
            get { return _sqlShuttleLocation; }
            set { _sqlShuttleLocation = value; }
        }

        /// <summary>
        /// Product Name of the job
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        /// <summary>
        /// License Feature of the job
        /// </summary>
        public string LicenseFeature
        {
            get { return _licenseFeature; }
            set { _licenseFeature = value; }
        }

        /// <summary>
        /// License Expiry date of the job
        /// </summary>
        public DateTime LicenseExpiryDateUTC
        {
            get { return _licenseExpiryDateUTC; }
            set { _licenseExpiryDateUTC = value; }
        }

        /// <summary>
        /// indicates the trigger type - daily, weekly, monthly_day, monthly_dayofweek
        /// </summary>
        public CronTriggerType TriggerType
        {
            get { return _triggerType; }
            set { _triggerType = value; }
        }

        /// <summary>
        /// Holds cron expression for job's schedule
        /// </summary>
        public string CronString
        {
            get { return _cronString; }
            set { _cronString = value; }
        }

        /// <summary>
        /// On/Off the switch to write a trace
        /// </summary>
        public bool WriteTrace
        {
            get { return _writeTrace; }
            set { _writeTrace = value; }
        }

        /// <summary>
        /// Task status of the previous run.
        /// </summary>
        public string LastRunStatus
        {
            get { return _lastRunStatus; }
            set { _lastRunStatus = value; }
        }

        /// <summary>
        /// Task exception message of the previous run if there is any error
        /// </summary>
        public string LastRunExceptionMessage
        {
            get { return _lastRunExceptionMessage; }
            set { _lastRunExceptionMessage = value; }
        }

        /// <summary>
        /// query text to send to processor, contains actual query
        /// </summary>
        public string SqlTextForRun
        {
            get { return _sqlTextForRun; }
            // Trim rejects a null value, so callers must assign at least an empty string;
            // FillJobInfoObj does this because DBNull.ToString() gives an empty string.
            set { _sqlTextForRun = value.Trim(); }
        }

        /// <summary>
        /// Indicates whether query information comes from disk or database
        /// </summary>
        public bool IsQueryFileWithAlf
        {
            get { return _isQueryFileWithAlf; }
            set { _isQueryFileWithAlf = value; }
        }

        /// <summary>
        /// Expected client version in which job is creted
        /// </summary>
        public int ExpectedClientVersion
        {
            get { return _expectedClientVersion; }
            set {_expectedClientVersion = value;}
        }

        /// <summary>
        /// Application culture in which job is created
        /// </summary>
        public string ApplicationCulture
        {
            get { return _applicationCulture; }
            set { _applicationCulture = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// returns string array of send notification email addresses.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllEmailAddressesToBeNotified()
        {
            // EmailAddresses has no default, unlike the other string fields, so it must be set
            // before this call. An empty string yields an array with one empty entry, and spaces
            // after a comma stay in the entries.
            return EmailAddresses.Split(EMAIL_ADDRESS_SEPERATOR);
        }

        /// <summary>
        /// Returns JobInfoXML 
        /// </summary>
        /// <returns></returns>
        public string ToXML()
        {
            return JobInfoXML.ToXML(this);
        }

        /// <summary>
        /// inits JobInfoXML
        /// </summary>
        /// <param name="xmlStr"></param>
        public void FromXML(string xmlStr)
        {
            JobInfoXML.FromXML(this, xmlStr);            
        }

        /// <summary>
        /// sets cron trigger for a job
        /// </summary>
        /// <param name="pstructTriggerInfo"></param>
        public void SetCronTrigger(CronTriggerInfo pstructTriggerInfo)
        {
            // The trigger type is recorded together with the cron string because
            // GetCronTriggerInfoStruct picks its parsing layout from _triggerType. The two values
            // must always be set as a pair.
            switch (pstructTriggerInfo.TriggerType)
            {
                case CronTriggerType.Daily:
                    _triggerType = CronTriggerType.Daily;
                    // The daily expression takes its start day from NextRunTimeInUTC, so that
                    // property must be set before this call.
                    SetDailyCron(pstructTriggerInfo.IntInterval);
                    break;
                case CronTriggerType.Weekly:
                    _triggerType = CronTriggerType.Weekly;
                    SetWeeklyCron(pstructTriggerInfo.Weekdays, pstructTriggerInfo.IntInterval);
                    break;
                case CronTriggerType.Monthly_Day:
                    _triggerType = CronTriggerType.Monthly_Day;
                    SetMonthlyCron(pstructTriggerInfo.MonthsOfYear, pstructTriggerInfo.IntInterval);
                    break;
                case CronTriggerType.Monthly_DayOfWeek:
                    _triggerType = CronTriggerType.Monthly_DayOfWeek;
                    SetMonthlyCron(pstructTriggerInfo.MonthsOfYear, pstructTriggerInfo.IntInterval, pstructTriggerInfo.Weekdays);
                    break;
            }
        }

        /// <summary>
        /// Get the trigger info
        /// </summary>
        /// <returns></returns>
        public CronTriggerInfo GetCronTriggerInfoStruct()
        {
            // Each branch parses the exact layout written by the matching Set*Cron helper. For
            // Once, and for any type with no case here, the default struct is returned:
            // TriggerType Once, IntInterval 0, null arrays.
            CronTriggerInfo structTriggerInfo = new CronTriggerInfo();
            string cron = _cronString;
            string[] crons = cron.Split(new char[]{' '});

            switch (_triggerType)
            {
                case CronTriggerType.Daily:
                    structTriggerInfo.TriggerType = CronTriggerType.Daily;

                    string secondLevel1 = crons[0];
                    string[] secondLevel2 = secondLevel1.Split(new char[] { '/' });
                    // The daily string is "day/interval * ?". For "12/3 * ?", crons[0] is "12/3"
                    // and the interval is 3.
                    structTriggerInfo.IntInterval = Convert.ToInt32(secondLevel2[1]);
                    break;

                case CronTriggerType.Weekly:
                    structTriggerInfo.TriggerType = CronTriggerType.Weekly;
                    string strWeeklyCron = crons[2];
                    string[] weekDaysStrArr = strWeeklyCron.Split(new char[] { ',' });

                    // Every weekday carries the same "/n" suffix, so the step is read from the
                    // first one. All copies are then stripped so that only the day names reach
                    // GetDaysOfWeekArrFromString.
                    string dayNum = weekDaysStrArr[0].Split(new char[] { '/' })[1];
                    strWeeklyCron = strWeeklyCron.Replace("/" + dayNum, string.Empty);

                    // The stored step is in days, so dividing by 7 gives weeks back. For
                    // "MON/14,WED/14" the step is 14, the interval is 2, and the days are MON,WED.
                    structTriggerInfo.IntInterval = Convert.ToInt32(dayNum) / 7;
                    structTriggerInfo.Weekdays = JobInfoXML.GetDaysOfWeekArrFromString(strWeeklyCron);
                    break;

                case CronTriggerType.Monthly_Day:
                    structTriggerInfo.TriggerType = CronTriggerType.Monthly_Day;
                    // The layout is "day months ?". For "15 JAN,JUL ?", the interval is 15 and the
                    // months are January and July.
                    structTriggerInfo.IntInterval = Convert.ToInt32(crons[0]);
                    structTriggerInfo.MonthsOfYear = JobInfoXML.GetMonthsOfYearArrFromString(crons[1]);
                    break;

                case CronTriggerType.Monthly_DayOfWeek:
                    structTriggerInfo.TriggerType = CronTriggerType.Monthly_DayOfWeek;
                    structTriggerInfo.MonthsOfYear = JobInfoXML.GetMonthsOfYearArrFromString(crons[1]);

                    // The layout is "? months days#n". For "? MAR MON,FRI#2", the days are MON and
                    // FRI and the interval is 2. The "#n" is attached only after the last day
                    // name, so splitting on '#' separates it.
                    string[] arrMonthly = crons[2].Split(new char[]{'#'});
                    structTriggerInfo.IntInterval = Convert.ToInt32(arrMonthly[1]);
                    structTriggerInfo.Weekdays = JobInfoXML.GetDaysOfWeekArrFromString(arrMonthly[0]);
                    break;
            }

            return structTriggerInfo;
        }

        #endregion

        #region Private Helpers

        private void SetDailyCron(int dailyInterval)
        {
            // Example: with NextRunTimeInUTC on the 12th and an interval of 3, the result is "12/3
            // * ?". The day and interval are both read back from the first field.
            _cronString = NextRunTimeInUTC.Day + "/" + dailyInterval + " * ?";
        }

        private void SetWeeklyCron(DaysOfWeek[] days, int weeklyInterval)
        {
            // The week step is turned into days and attached to every weekday. For days MON,WED
            // with interval 2, "MON,WED" becomes "MON/14,WED", and the trailing "/14" gives "? *
            // MON/14,WED/14".
            _cronString = "? * " + JobInfoXML.ConvertToStringFromDaysOfWeek(days).Replace(",", "/" + weeklyInterval * 7 + ",") + "/" + weeklyInterval * 7 + String.Empty;
        }

        private void SetMonthlyCron(MonthsOfTheYear[] mos, int dayOfMonth)
        {
            // Example: day 15 with January and July gives "15 JAN,JUL ?". The months field has to
            // stay second, because the parser reads it from crons[1].
            _cronString = dayOfMonth + " " + JobInfoXML.ConvertToStringFromMonthsOfTheYear(mos) + " ?";
        }

        private void SetMonthlyCron(MonthsOfTheYear[] mos, int nthDay, DaysOfWeek[] weekdays)
        {
            // Example: months MAR, weekdays MON,FRI and nthDay 2 give "? MAR MON,FRI#2". The "#n"
            // is appended once, at the end of the day list.
            _cronString = "? " + JobInfoXML.ConvertToStringFromMonthsOfTheYear(mos) + " " + JobInfoXML.ConvertToStringFromDaysOfWeek(weekdays) + "#" + nthDay;
        }
        #endregion

    }
}
