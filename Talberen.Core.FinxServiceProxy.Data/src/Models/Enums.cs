/*
 * Plain data-holder classes carry solution, script, workflow, permission and SAP connection
 * details between the proxy and its callers, and they hold almost no logic. Most properties are
 * plain get/set pairs, and their defaults vary: some backing fields start as empty strings, while
 * auto-properties and reference fields start null. The few derived members are
 * `FinxUserInfo.ToString` and `DisplayLoginName`, and `ProcessData.IsOOBWorkFlow`, which is
 * computed from `ProcessType`. Several classes use Newtonsoft.Json attributes to control null
 * handling or to map a JSON key. Nested shapes such as `ProcessHistory.ChildProcesses` and
 * `FinxPermissionsSet`'s per-item permissions must be filled in by the code that builds them.
 */
using System;
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    #region Proxy Models  

    /// <summary>
    /// Pairs a solution name with its library and solution Guids and a task count; nothing here
    /// checks or derives any value, so an unset Guid reads `Guid.Empty` and an unset count reads 0.
    /// </summary>
    public class AppSolutions
    {
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId { get; set; }
        public int TaskCount { get; set; }
    }

    /// <summary>
    /// The lowercase property names are serialized exactly as declared by Newtonsoft's default
    /// naming. `maxLength` is held as a string, not a number, so callers parse it themselves if
    /// they need a limit.
    /// </summary>
    public class CustomField
    {
        public bool required { get; set; }
        public ComposerDataType dataType { get; set; }
        public string name { get; set; }
        public string maxLength { get; set; }
        /// <summary>
        /// Because `value` is `dynamic`, it can hold any type, and member access or operators on it
        /// are bound at runtime. A mismatch therefore surfaces as a `RuntimeBinderException` when
        /// used, not as a compile error.
        /// </summary>
        public dynamic value { get; set; }
        public string RuntimeId { get; set; }
        public bool displayContent { get; set; }

        public bool displayTask { get; set; }

        public bool sync { get; set; }
    }

    /// <summary>
    /// The string-backed properties start as `String.Empty`, so a new instance returns "" for them.
    /// `LogonType`, `SncMode`, `UseAuthType` and `AuthType` are auto-properties and return null
    /// until set.
    /// </summary>
    public class FinxSapServerConfiguration
    {
        String client = String.Empty;
        String description = String.Empty;
        String systemId = String.Empty;
        String scopeId = String.Empty;
        String scopeRefId = String.Empty;
        String serverTypeId = String.Empty;
        String connectionName = String.Empty;
        /// <summary>
        /// Neither option object is created here, so `LogonOptions` and `AuthOptions` are null on a
        /// new instance and must be assigned before their members are read.
        /// </summary>
        LogonOption logonOptions;
        AuthOption authOptions;

        public string Client
        {
            set { client = value; }
            get { return client; }
        }
        public string Description
        {
            set { description = value; }
            get { return description; }
        }
        public string SystemId
        {
            set { systemId = value; }
            get { return systemId; }
        }
        /// <summary>
        /// These four auto-properties have no initializer, unlike their neighbours, so they default
        /// to null rather than "".
        /// </summary>
        public string LogonType { get; set; }
        public string SncMode { get; set; }
        public string UseAuthType { get; set; }
        public string AuthType { get; set; }
        public string ScopeId
        {
            set { scopeId = value; }
            get { return scopeId; }
        }
        public string ScopeRefId
        {
            set { scopeRefId = value; }
            get { return scopeRefId; }
        }
        public string ServerTypeId
        {
            set { serverTypeId = value; }
            get { return serverTypeId; }
        }
        public string ConnectionName
        {
            set { connectionName = value; }
            get { return connectionName; }
        }
        public LogonOption LogonOptions
        {
            set { logonOptions = value; }
            get { return logonOptions; }
        }
        public AuthOption AuthOptions
        {
            set { authOptions = value; }
            get { return authOptions; }
        }
    }

    /// <summary>
    /// Every field starts as "", and each property ignores nulls in Newtonsoft. An untouched
    /// property is therefore still written as "", and only an explicit null assignment drops it
    /// from the JSON. On reading, a JSON null is skipped and the field keeps "".
    /// </summary>
    public class LogonOption
    {
        string applicationServerHost = string.Empty;
        string instanceNo = string.Empty;
        string routerString = string.Empty;
        string logonGroup = string.Empty;
        string messageServerHost = string.Empty;
        string messageServerPort = string.Empty;
        
        /// <summary>
        /// `NullValueHandling.Ignore` acts in both directions: null is omitted on write, and a JSON
        /// null leaves the current value (initially "") in place on read. The same attribute
        /// repeats on the five properties below.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationServerHost
        {
            set { applicationServerHost = value; }
            get { return applicationServerHost; }
        }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string InstanceNo
        {
            set { instanceNo = value; }
            get { return instanceNo; }
        }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RouterString
        {
            set { routerString = value; }
            get { return routerString; }
        }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LogonGroup
        {
            set { logonGroup = value; }
            get { return logonGroup; }
        }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MessageServerHost
        {
            set { messageServerHost = value; }
            get { return messageServerHost; }
        }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MessageServerPort
        {
            set { messageServerPort = value; }
            get { return messageServerPort; }
        }
    }

    /// <summary>
    /// All nine fields start as "" and carry no JSON attributes, so every property is written even
    /// when empty and none reads as null unless explicitly set to null.
    /// </summary>
    public class AuthOption
    {
        string _SNCName = string.Empty;
        string _User = string.Empty;
        string _SNCQOP = string.Empty;
        string _SNC_logon_with_user_password = string.Empty;
        string _EPURL = string.Empty;
        string _EP_Logon_Using = string.Empty;
        string _SMURL = string.Empty;
        string _Partner = string.Empty;
        string _SystemUser = string.Empty;

        public string SNCName
        {
            set { _SNCName = value; }
            get { return _SNCName; }
        }
        public string User
        {
            set { _User = value; }
            get { return _User; }
        }
        public string SNCQOP
        {
            set { _SNCQOP = value; }
            get { return _SNCQOP; }
        }
        public string SNC_logon_with_user_password
        {
            set { _SNC_logon_with_user_password = value; }
            get { return _SNC_logon_with_user_password; }
        }
        public string EPURL
        {
            set { _EPURL = value; }
            get { return _EPURL; }
        }
        public string EP_Logon_Using
        {
            set { _EP_Logon_Using = value; }
            get { return _EP_Logon_Using; }
        }
        public string SMURL
        {
            set { _SMURL = value; }
            get { return _SMURL; }
        }

        public string Partner
        {
            set { _Partner = value; }
            get { return _Partner; }
        }

        public string SystemUser
        {
            set { _SystemUser = value; }
            get { return _SystemUser; }
        }
    }

    /// <summary>
    /// Six independent flags for one kind of item; all default to false, so a freshly constructed
    /// instance grants none of them.
    /// </summary>
    public class FinxItemPermissions
    {
        public bool Create { get; set; }
        public bool Review { get; set; }
        public bool View { get; set; }
        public bool Abort { get; set; }
        public bool Manage { get; set; }
        public bool AccessContent { get; set; }
    }

    /// <summary>
    /// The top-level flags default to false. The five per-item `FinxItemPermissions` properties
    /// start null, so reading `Transaction.Create` on a new instance throws a
    /// `NullReferenceException` until each is assigned.
    /// </summary>
    public class FinxPermissionsSet
    {
        public bool ManageUserAndGroups { get; set; }
        public bool ViewUserAndGroups { get; set; }
        public bool ManageTenant { get; set; }
        public bool AccessTenant { get; set; }
        public bool AccessTeamspace { get; set; }
        public bool ManageTeamspaceConfiguration { get; set; }
        public bool ViewTeamspaceConfiguration { get; set; }
        public bool ViewUsageReports { get; set; }
        public bool ViewLicenseReport { get; set; }
        public bool ManageLicense { get; set; }
        public bool SystemPostDesigner { get; set; }
        public bool QueryDDA { get; set; }
        public FinxItemPermissions Transaction { get; set; }
        public FinxItemPermissions Query { get; set; }
        public FinxItemPermissions Excel { get; set; }
        public FinxItemPermissions ReferenceData { get; set; }
        public FinxItemPermissions Form { get; set; }
    }

    /// <summary>
    /// `UserName` is stored in `_loginname` and `FirstName` in `_name`; `LastName` and `UserId` are
    /// separate auto-properties.
    /// </summary>
    public class FinxUserInfo
    {
        private string _loginname;
        private string _name;

        public string UserName
        {
            get { return _loginname; }
            set { _loginname = value; }
        }

        public string FirstName
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Read-only alias with no storage of its own; it always returns the current `UserName`,
        /// including null.
        /// </summary>
        public string DisplayLoginName { get { return UserName; } }

        /// <summary>
        /// Concatenating null yields an empty piece, so FirstName "A" and UserName "u1" give "A -
        /// u1", while both unset give " - ". `LastName` is not included.
        /// </summary>
        public override string ToString()
        {
            return FirstName + " - " + UserName;
        }
        public Guid UserId { get; set; }

        public string LastName { get; set; }
    }

    /// <summary>
    /// `AllowAction`, `CommentRequirement`, `StatusType` and `TaskType` are raw ints whose meanings
    /// are not defined here. The nullable dates and `FileId` stay null when the source supplies
    /// none, while the enum-typed properties default to their zero value.
    /// </summary>
    public class FinxWorkflowTaskData
    {
        public int AllowAction { get; set; }
        public bool AllowTeamAddition { get; set; }
        public bool AllowReassignment { get; set; }
        public bool AllowReplacement { get; set; }
        public string AssignedTo { get; set; }
        public int CommentRequirement { get; set; }
        public string Comments { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        public Guid Id { get; set; }
        public Guid ListId { get; set; }
        public bool RequireReview { get; set; }
        /// <summary>
        /// `Nullable&lt;DateTime&gt;` is the same type as `DateTime?`; both spellings behave
        /// identically.
        /// </summary>
        public Nullable<DateTime> ReviewDate { get; set; }
        public int StatusType { get; set; }
        public int TaskType { get; set; }
        public string Title { get; set; }
        public Guid UniqueId { get; set; }
        public string WorkflowLink { get; set; }
        public Guid ProcessId { get; set; }
        public string ScriptName { get; set; }
        public string DefName { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? AssignedDate { get; set; }
        public WFActivityType AssignmentType { get; set; }
        public LibraryType ProcessDataItemType { get; set; }
        public bool SystemWorkflow { get; set; }
        public Guid SolutionLibraryId { get; set; }
    }

    /// <summary>
    /// The first ten properties wrap private fields one-to-one and start at null, false or
    /// `Guid.Empty`. The dictionary and list properties start null, so callers create them before
    /// adding entries.
    /// </summary>
    public class MultiScriptStructure
    {
        private string filePath;
        private string fileName;
        private string fileVersion;
        private string linkFileName;
        private string tCode;
        private string dataReviewProcess;
        private string localPath;
        private string recoringMode;
        private bool isDocumentUploadType;
        private Guid fileId;
        /// <summary>
        /// `multiinformation` is a public field rather than a property; Newtonsoft serializes
        /// public fields by default, so it appears in JSON under this lowercase name. It starts
        /// null.
        /// </summary>
        public Dictionary<string, dynamic> multiinformation;

        /// <summary>
        ///  File path where the uploaded file is located
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// Name of the uploaded file
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// Product version of the uploaded file
        /// </summary>
     public   string FileVersion
        {
            get
            {
                return fileVersion;
            }
            set
            {
                fileVersion = value;
            }
        }

        /// <summary>
        /// In case of document uploader, uploaded document will be linked to the uploaded script. LinkFileName will hold the name of the script
        /// </summary>
        public string LinkFileName
        {
            get
            {
                return linkFileName;
            }
            set
            {
                linkFileName = value;
            }
        }

        public string TCode {
            get
            {
                return tCode;
            }
            set
            {
                tCode = value;
            }
        }

        public string DataReviewProcess
        {
            get
            {
                return dataReviewProcess;
            }
            set
            {
                dataReviewProcess = value;
            }
        }

        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        /// <summary>
        /// Reads and writes the field `recoringMode`; the property name and the field name differ
        /// in spelling, which matters when searching for uses.
        /// </summary>
        public string RecordingMode
        {
            get
            {
                return recoringMode;
            }
            set
            {
                recoringMode = value;
            }
        }

        public bool IsDocumentUploadType {
            get
            {
                return isDocumentUploadType;
            }
            set
            {
                isDocumentUploadType = value;
            }
        }

        /// <summary>
        /// Unset, this returns `Guid.Empty`, not null, so callers cannot tell an unassigned id from
        /// an empty one by a null check.
        /// </summary>
        public Guid FileId
        {
            get
            {
                return fileId;
            }
            set
            {
                fileId = value;
            }
        }

        /// <summary>
        /// Values are `dynamic`, so each entry's type is decided by whoever fills the dictionary
        /// and is checked only when used.
        /// </summary>
        public Dictionary<string, dynamic> DocumentProperties { get; set; }

        public Guid ParentScriptGuid { get; set; }
        public Dictionary<string, dynamic> DataFileProp { get; set; }
        public string DataTemplateContent { get; set; }
        public string DataTemplatePath { get; set; }
        public List<Dictionary<string, dynamic>> InputFileList { get; set; }
    }

    /// <summary>
    /// All identifiers are kept as strings, not Guids, so no format check happens on assignment and
    /// parsing is left to the consumer.
    /// </summary>
    public class ProcessAndStoreId
    {
        public string SolutionName { get; set; }

        public string DataFileLibraryId { get; set; }

        public string DataFileLibraryName { get; set; }

        public string SolutionId { get; set; }

    }
    /// <summary>
    /// Implements `ICentralSapCredential` by holding a connection string, server configuration,
    /// login name and ids. `sapCredentialID` has no initializer and so starts null, while the other
    /// string fields start as "".
    /// </summary>
    public class SapCredsConfiguration : Talberen.Core.FinxServiceProxy.Data.Interfaces.ICentralSapCredential
    {
        string connectionString = string.Empty;
        /// <summary>
        /// Starts null; `SapServerConfiguration` must be assigned before its members are read.
        /// </summary>
        private SapServerConfiguration sapServerConfiguration = null;
        string userloginName = string.Empty;
        private string sapCredentialID;
        private string userCredsId = string.Empty;

        public string ConnectionString
        {
            set { connectionString = value; }
            get { return connectionString; }
        }
        public SapServerConfiguration SapServerConfiguration
        {
            set { sapServerConfiguration = value; }
            get { return sapServerConfiguration; }
        }

        public string UserLoginName
        {
            set { userloginName = value; }
            get { return userloginName; }
        }
        public string SapCredentialID
        {
            set { sapCredentialID = value; }
            get { return sapCredentialID; }
        }
        public string UserCredsId
        {
            set { userCredsId = value; }
            get { return userCredsId; }
        }

        public string ConnectionName { get; set; }

        public ConnectionDetail ConnectionDetail { get; set; }

        /// <summary>
        /// With nothing assigned, this holds the enum's zero value.
        /// </summary>
        public SapCredsType ConnectionType { get; set; }
    }
    /// <summary>
    /// Holds two separate user/password pairs plus domain and language as plain strings; every
    /// property starts null.
    /// </summary>
    public class ConnectionDetail
    {
        public string SAPUserName { get; set; }
        public string SAPPassWord { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string Domain { get; set; }

        public string Language { get; set; }
    }
    /// <summary>
    /// Implements `ICentralServerConfiguration`. Properties backed by explicit fields start as "",
    /// while auto-properties start null, or 0, false and `DateTime.MinValue` for value types.
    /// </summary>
    public class SapServerConfiguration : Talberen.Core.FinxServiceProxy.Data.Interfaces.ICentralServerConfiguration
    {
        string client = String.Empty;
        string description = String.Empty;
        string systemId = String.Empty;
        string systemName = String.Empty;
        string systemNumber = String.Empty;
        string _SncPartnerName = String.Empty;
        private string connectionName = String.Empty;
        string _msgServerAddress = String.Empty;
        private string serverDisplayName = string.Empty;
        string scopeId = String.Empty;

        public string Client
        {
            set { client = value; }
            get { return client; }
        }
        public string Description
        {
            set { description = value; }
            get { return description; }
        }
        public string SystemId
        {
            set { systemId = value; }
            get { return systemId; }
        }

        public string SystemName
        {
            get
            {
                return systemName;
            }
            set
            {
                systemName = value;
            }
        }
        public string SystemNumber
        {
            get
            {
                return systemNumber;
            }
            set
            {
                systemNumber = value;
            }
        }
        public string AppServerAddress { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// `CreatedOn` and `ModifiedOn` are non-nullable, so an unset value reads as
        /// `DateTime.MinValue` rather than null.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        public int EpLogonUsing { get; set; }

        public string EpUrl { get; set; }

        public string LogonType { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string MsgServerAddress
        {
            get
            {
                return _msgServerAddress;
            }
            set
            {
                _msgServerAddress = value;
            }
        }
        public string MsgServerPort { get; set; }

        public string MsgServerGroup { get; set; }

        public string RouterString { get; set; }

        public int SapServerConfigurationId { get; set; }

        public Talberen.Core.FinxServiceProxy.Data.Interfaces.CentralServerType ServerTypeMaster { get; set; }

        public Guid SiteIdentifier { get; set; }

        public string SMURL { get; set; }

        public string SncLib { get; set; }

        /// <summary>
        /// `SncMode` is a bool here but a string on `FinxSapServerConfiguration`, so copying
        /// between the two types needs an explicit conversion.
        /// </summary>
        public bool SncMode { get; set; }

        public bool SncUserPassword { get; set; }

        public string SncMyName { get; set; }

        public string SncPartnerName
        {
            get
            {
                return _SncPartnerName;
            }
            set
            {
                _SncPartnerName = value;
            }
        }

        /// <summary>
        /// `SncQop` and `SncQop_X509` are ints here, while `AuthOption.SNCQOP` is a string, so
        /// moving values between them needs parsing.
        /// </summary>
        public int SncQop { get; set; }

        public string SncPartnerName_X509 { get; set; }

        public int SncQop_X509 { get; set; }

        public string EpAuthScheme { get; set; }

        public string ConfigurationUrl { get; set; }

        public int ServerConfigurationId { get; set; }

        public String ConnectionName
        {
            get
            {
                return connectionName;
            }
            set
            {
                connectionName = value;
            }
        }

        public string ServerDisplayName
        {
            get
            {
                return serverDisplayName;
            }

            set
            {
                serverDisplayName = value;
            }
        }

        public string ScopeId
        {
            get
            {
                return scopeId;
            }

            set
            {
                scopeId = value;
            }
        }
    }

    /// <summary>
    /// Implements `IProcessDataCentral`; both history arrays are typed by interface and start null.
    /// </summary>
    public class ProcessData : Talberen.Core.FinxServiceProxy.Data.Interfaces.IProcessDataCentral
    {
        public Talberen.Core.FinxServiceProxy.Data.Interfaces.IAssignmentHistoryEntry[] WFAssignmentHistoryEntries { get; set; }
        public Talberen.Core.FinxServiceProxy.Data.Interfaces.IItemWorkFlowHistoryInfo[] OOBTaskHistoryEntries { get; set; }
        public WFProcessCompletionStatus ProcessCompletionStatus { get; set; }
        public int ChildCount { get; set; }
        public string ProcessCompletionDate { get; set; }
        public string ProcessCreationDate { get; set; }
        public string ProcessDefinationName { get; set; }
        /// <summary>
        /// The process id is a `long` here, whereas `ProcessHistory.ID` is a Guid.
        /// </summary>
        public long ProcessId { get; set; }
        public WorkflowProcessType ProcessType { get; set; }
        /// <summary>
        /// Computed from `ProcessType`: `WorkflowProcessType.CentralWorkFlow` gives true and any
        /// other value gives false. The setter is empty, so any assignment, including one made
        /// during deserialization, is discarded.
        /// </summary>
        public bool IsOOBWorkFlow
        {
            get { return ProcessType == WorkflowProcessType.CentralWorkFlow; }
            set { }
        }
        public string TaskItemTitle { get; set; }
        public string ProcessComments { get; set; }
    }

    /// <summary>
    /// Forms a tree through `ChildProcesses`, each node of the same type. `ChildCount` is a
    /// separate stored int and is not computed from that list, so the two can differ. Both lists
    /// start null, and `ParentProcessId` reads `Guid.Empty` when unset.
    /// </summary>
    public class ProcessHistory
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// `Type` is a raw byte and `Status` a raw int; their meanings are not defined here.
        /// </summary>
        public byte Type { get; set; }
        public string TaskItemTitle { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }
        public bool SystemWorkflow { get; set; }
        public Guid ParentProcessId { get; set; }
        public int ChildCount { get; set; }
        public List<AssignmentHistoryModel> Assignments { get; set; }
        public List<ProcessHistory> ChildProcesses { get; set; }
    }

    /// <summary>
    /// One assignment inside a process. All dates are nullable, so an assignment not yet reviewed
    /// or completed keeps null there.
    /// </summary>
    public class AssignmentHistoryModel
    {
        public Guid ID { get; set; }
        public string Assignee { get; set; }
        public string AssigneeUserName { get; set; }
        public string ActivityName { get; set; }
        public DateTime? AssignedDate { get; set; }
        public DateTime? ReviewDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public int Status { get; set; }
        public string Comments { get; set; }
        public bool LockedTask { get; set; }
        public string LockedByUser { get; set; }
    }

    /// <summary>
    /// Extends `CentralDetails` with recording and script fields. Ids and versions such as
    /// `ScriptGuid` and `ScriptVersion` are strings, so they are not validated as Guids or numbers.
    /// </summary>
    public class RfqCentralDetails : CentralDetails
    {
        public string RecordingMode { get; set; }
        public string TcodeUsed { get; set; }
        public string DataReviewProcess { get; set; }
        public bool GuiDependency { get; set; }
        public string SolutionType { get; set; }
        public string AllowedActions { get; set; }
        public string ScriptGuid { get; set; }
        public string ScriptStorerefid { get; set; }
        public string ScriptVersion { get; set; }

    }

    /// <summary>
    /// Extends `CentralDetails` with query-specific data; `TablesUsed` is a single string, not a
    /// collection.
    /// </summary>
    public class QueryCentralDetails : CentralDetails
    {
        public string TablesUsed { get; set; }

        public EnuQuerySystemUsageLevel UsageLevel { get; set; }

        public bool IsCurrentDataSetUsedForInput { get; set; }
    }

    /// <summary>
    /// All ids and the SAP system and client are strings. `CronString` and `RunInfoXML` are held as
    /// text and not parsed here. `AutoRunTime` is non-nullable and reads `DateTime.MinValue` when
    /// unset.
    /// </summary>
    public class ScheduleJobDetail
    {
        public string ScriptVersion { get; set; }
        public string ScriptStoreId { get; set; }
        public string ScriptId { get; set; }
        public string SAPSystemID { get; set; }
        public string SAPConnectionName { get; set; }
        public string RunInfoXML { get; set; }
        public ProductType ProductType { get; set; }
        public RunJobType JobType { get; set; }
        public string FileStoreRefId { get; set; }
        public string DataFileId { get; set; }
        public string CronString { get; set; }
        public DateTime AutoRunTime { get; set; }
        public string SAPClient { get; set; }
        /// <summary>
        /// `SystemUsageLevel` is a string here, while `ScriptFile` uses a `byte?` and `PublishInfo`
        /// an int for the usage level.
        /// </summary>
        public string SystemUsageLevel { get; set; }
        public string ScriptFileName { get; set; }
        public string DataFileName { get; set; }
        public string AssignmentId { get; set; }
        public string DataTemplateId { get; set; }
    }

    /// <summary>
    /// Inherits every `ScriptFile` field and adds library and display details. `SupportingDocs`,
    /// `InputFiles`, `LinkedScriptFiles` and `SAPObjects` are each one string rather than a list.
    /// The lowercase `libraryType` is serialized under that exact name.
    /// </summary>
    public class SolutionInfo : ScriptFile
    {
        public string LibraryName { get; set; }
        public LibraryType libraryType { get; set; }

        public string CreatedByDisplayName { get; set; }
        public string ModifiedByDisplayName { get; set; }
        public string SupportingDocs { get; set; }
        public string InputFiles { get; set; }
        public string LinkedScriptFiles { get; set; }
        public string SAPObjects { get; set; }
        public Guid? ComposerPkgID { get; set; }
        public int TaskCount { get; set; }

    }

    /// <summary>
    /// Many flags and codes are nullable, so "not supplied" (null) is distinct from false or 0.
    /// `Version` and `IsLatest` are not nullable and default to 0 and false.
    /// </summary>
    public class ScriptFile
    {
        public Guid TeamspaceId { get; set; }
        public Guid FileId { get; set; }
        public Guid TenantId { get; set; }
        public Guid StoreId { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public string Title { get; set; }
        public Guid? DataTemplateStoreId { get; set; }
        public string DataTemplateName { get; set; }
        public byte ScriptType { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool? FileAsAttachment { get; set; }
        public string DataReviewProcess { get; set; }
        public string DataReviewProcessName { get; set; }
        public bool? PublishAsWebService { get; set; }
        public Guid? ReviewerId { get; set; }
        public byte? SystemUsageLevel { get; set; }
        public bool? Autorun { get; set; }
        public string SapSystemId { get; set; }
        public string SapConnectionName { get; set; }
        public string SapClient { get; set; }
        public string Category { get; set; }
        public bool? SystemPost { get; set; }
        public bool? Runnable { get; set; }
        public bool? RunnerRequired { get; set; }
        public byte? Status { get; set; }
        public bool? Locked { get; set; }
        public short Version { get; set; }
        public bool IsLatest { get; set; }
        public Guid? DataTemplateID { get; set; }
        public short? DataTemplateVersion { get; set; }
        public byte? MultipleScriptType { get; set; }
        public byte? ReferenceSchemaType { get; set; }
    }

    public class InfraServiceDetails
    {
        public string ServiceAccount { get; set; }

        public string NodeName { get; set; }
    }

    public class InfraServiceStatus
    {
        public Guid ServiceId { get; set; }
        public Guid NodeId { get; set; }
        public EnumInfraState NodeState { get; set; }
        public EnumInfraState ServiceState { get; set; }
    }

    public class OdataEntity<T>
    {
        [Newtonsoft.Json.JsonProperty("@odata.count")]
        public int count { get; set; }

        public T value { get; set; }
    }

    /// <summary>
    /// Implements `IPublishInfo`. The backing fields are declared after the properties, but C# runs
    /// field initializers before any constructor body regardless of position. `sapServerInfo`,
    /// `shuttleFileName` and `fileInfo` have no initializer and start null.
    /// </summary>
    public class PublishInfo : Talberen.Core.FinxServiceProxy.Data.Interfaces.IPublishInfo
    {
        private Talberen.Core.FinxServiceProxy.Data.Interfaces.ICentralServerConfiguration sapServerInfo;
        private string shuttleFileName;
        private bool guiDependency;
        private byte[] fileInfo;

        public Talberen.Core.FinxServiceProxy.Data.Interfaces.ICentralServerConfiguration SapServerInfo
        {
            set { sapServerInfo = value; }
            get { return sapServerInfo; }
        }

        public string ServiceName
        {
            set { serviceName = value; }
            get { return serviceName; }
        }

        public string SystemPostUserName
        {
            set { systemPostUserName = value; }
            get { return systemPostUserName; }
        }

        public string ServiceDescription
        {
            set { serviceDescription = value; }
            get { return serviceDescription; }
        }

        public string ShuttleFileName
        {
            set { shuttleFileName = value; }
            get { return shuttleFileName; }
        }

        public bool GUIDependency
        {
            set { guiDependency = value; }
            get { return guiDependency; }
        }

        public bool CacheEnabled
        {
            set { cacheEnabled = value; }
            get { return cacheEnabled; }
        }

        public int CacheTimeOut
        {
            set { cacheTimeOut = value; }
            get { return cacheTimeOut; }
        }

        public bool OverwriteWebservice
        {
            set { overWriteWebService = value; }
            get { return overWriteWebService; }
        }

        public byte[] FileInfo
        {
            set { fileInfo = value; }
            get { return fileInfo; }
        }

        public bool GenerateAsync
        {
            set { generateAsync = value; }
            get { return generateAsync; }
        }

        public string ERPObject
        {
            set { erpObject = value; }
            get { return erpObject; }
        }

        public string ScriptUrl 
        {
            set { scriptUrl = value; }
            get { return scriptUrl; }
        }

        /// <summary>
        /// `ProductType` is a string here, whereas `ScheduleJobDetail.ProductType` is an enum, so
        /// transfers between them need a conversion.
        /// </summary>
        public string ProductType 
        {
            set { productType = value; }
            get { return productType; }
        }

        public int SystemUsageLevelID
        {
            set { systemUsageLevelID = value; }
            get { return systemUsageLevelID; }
        }

        public bool CanValidate
        {
            set { canValidate = value; }
            get { return canValidate; }
        }

        public string ScriptProps
        {
           set { scriptProps = value; }
           get { return scriptProps; }

        }

        string serviceName = string.Empty;
        string systemPostUserName = string.Empty;
        string serviceDescription = string.Empty;
        bool cacheEnabled = false;
        /// <summary>
        /// Starts at `Int32.MinValue`, so a never-assigned `CacheTimeOut` reads -2147483648 rather
        /// than 0.
        /// </summary>
        int cacheTimeOut = Int32.MinValue;
        bool overWriteWebService = false;
        bool generateAsync = false;
        string erpObject = string.Empty;
        string scriptUrl = string.Empty;
        string productType = string.Empty;
        int systemUsageLevelID = 0;
        bool canValidate = false;
        string scriptProps = string.Empty;
    }

    /// <summary>
    /// Only `RecordingMode` is omitted from JSON when null; the other reference properties are
    /// written as null. `FileId` is nullable, so a missing id stays null instead of `Guid.Empty`.
    /// </summary>
    public class ScriptFiles
    {
        public string Title { get; set; }
        public Guid? FileId { get; set; }
        public string SAPObject { get; set; }
        public string ClientData { get; set; }
        public DatasourceType DataSource { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RecordingMode { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
       
       }


    /// <summary>
    /// Implements `IItemWorkFlowHistoryInfo`, the element type of
    /// `ProcessData.OOBTaskHistoryEntries`. Every field, including `UserId` and `DateOccurred`, is
    /// a string, so no id or date parsing happens here.
    /// </summary>
    public class ItemWorkFlowHistoryInfo : Talberen.Core.FinxServiceProxy.Data.Interfaces.IItemWorkFlowHistoryInfo
    {
        public string OutCome { get; set; }

        public string EventType { get; set; }


        public string UserId { get; set; }

        public string Description { get; set; }


        public string DateOccurred { get; set; }
    }
    #endregion Proxy Models  
}
