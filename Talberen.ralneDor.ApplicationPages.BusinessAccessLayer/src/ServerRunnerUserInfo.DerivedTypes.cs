namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// SAP server credentials - all fields that can be passed to an RFCConnection.
    /// </summary>
    public class SAPServerInfo : ServerRunnerUserInfo
    {
        /// <summary>
        /// Holds the same nine connection fields as SAPServerInfoWithQueryInfo, which cannot
        /// inherit them because it derives from TalberenServerQuery instead; a field added here
        /// must be added there too.
        /// </summary>
        private string _appHost = null;
        private string _sysNumber = null;
        private string _msgHost = null;
        private string _logonGroup = null;
        private string _sncPartnerName = null;
        private string _sncQop = null;
        private string _epLogonUrl = null;
        private string _sncMyName = null;
        /// <summary>
        /// The SAP user name is kept apart from the logon fields of the ServerRunnerUserInfo base
        /// class, so both can be carried on one object.
        /// </summary>
        private string _sapUserName = null;

        public string ApplicationServerHost
        {
            get { return _appHost; }
            set { _appHost = value; }
        }

        public string SystemNumber
        {
            get { return _sysNumber; }
            set { _sysNumber = value; }
        }

        public string MessageServerHost
        {
            get { return _msgHost; }
            set { _msgHost = value; }
        }

        public string LogonGroup
        {
            get { return _logonGroup; }
            set { _logonGroup = value; }
        }

        public string SNCPartnerName
        {
            get { return _sncPartnerName; }
            set { _sncPartnerName = value; }
        }

        public string SNCQop
        {
            get { return _sncQop; }
            set { _sncQop = value; }
        }

        public string EPLogonUrl
        {
            get { return _epLogonUrl; }
            set { _epLogonUrl = value; }
        }

        public string SNCMyName
        {
            get { return _sncMyName; }
            set { _sncMyName = value; }
        }

        public string SAPUserName
        {
            get { return _sapUserName; }
            set { _sapUserName = value; }
        }
    }

    /// <summary>
    /// Contains fields needed for a SAP Logon for posting transaction
    /// </summary>
    public class TalberenServerTransaction : ServerRunnerUserInfo
    {

    }

    /// <summary>
    /// Contains fields needed for a SAP Logon and some controls for query
    /// </summary>
    public class TalberenServerQuery : ServerRunnerUserInfo
    {
        /// <summary>
        /// No range is enforced here; zero or negative values pass through unchanged to whatever
        /// applies the query limits.
        /// </summary>
        private int _timeOut;
        private int _maxRecords;
        /// <summary>
        /// Defaults to false, so adaptive throttling stays off unless a caller sets it.
        /// </summary>
        private bool _enableAQT;
        private bool _allowUserToManageStringPadding;
        /// <summary>
        /// May be null when never assigned; readers must check before iterating.
        /// </summary>
        private QueryAuthorizationFields[] _authorizationFieldsInfo;

        /// <summary>
        /// The maximum number of seconds to allow for a query to run.
        /// </summary>
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        /// <summary>
        /// The maximum number of records that should be returned from a query.
        /// </summary>
        public int MaxRecordsToExtract
        {
            get { return _maxRecords; }
            set { _maxRecords = value; }
        }

        public bool EnableAdaptiveQueryThrottling
        {
            get { return _enableAQT; }
            set { _enableAQT = value; }
        }
        
        /// <summary>
        /// If true, a user is allowed to move front and/or back zeros.
        /// </summary>
        public bool AllowUserToManageStringPadding
        {
            get { return _allowUserToManageStringPadding; }
            set { _allowUserToManageStringPadding = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by a caller to its elements are seen by
        /// every holder of this object.
        /// </summary>
        public QueryAuthorizationFields[] AuthorizationFieldsInfo
        {
            get { return _authorizationFieldsInfo; }
            set { _authorizationFieldsInfo = value; }
        }

    }
    
    /// <summary>
    /// Repeats the connection fields of SAPServerInfo because C# allows only one base class and
    /// this type needs the query limits from TalberenServerQuery.
    /// </summary>
    public class SAPServerInfoWithQueryInfo : TalberenServerQuery
    {
        private string _appHost = null;
        private string _sysNumber = null;
        private string _msgHost = null;
        private string _logonGroup = null;
        private string _sncPartnerName = null;
        private string _sncQop = null;
        private string _epLogonUrl = null;
        private string _sncMyName = null;
        private string _sapUserName = null;

        public string ApplicationServerHost
        {
            get { return _appHost; }
            set { _appHost = value; }
        }

        public string SystemNumber
        {
            get { return _sysNumber; }
            set { _sysNumber = value; }
        }

        public string MessageServerHost
        {
            get { return _msgHost; }
            set { _msgHost = value; }
        }

        public string LogonGroup
        {
            get { return _logonGroup; }
            set { _logonGroup = value; }
        }

        public string SNCPartnerName
        {
            get { return _sncPartnerName; }
            set { _sncPartnerName = value; }
        }

        public string SNCQop
        {
            get { return _sncQop; }
            set { _sncQop = value; }
        }

        public string EPLogonUrl
        {
            get { return _epLogonUrl; }
            set { _epLogonUrl = value; }
        }

        public string SNCMyName
        {
            get { return _sncMyName; }
            set { _sncMyName = value; }
        }
     
        public string SAPUserName
        {
            get { return _sapUserName; }
            set { _sapUserName = value; }
        }
    }
}
