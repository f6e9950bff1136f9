/*
 * Holds the metadata of a transaction script file and converts it between the central property
 * dictionary that Open reads and the XML element or dictionary that GetMetaInfo and
 * GetMetaInfoDictionary build for the server. Open copies values from the "CENTRALPROPERTIES"
 * sub-dictionary into backing fields and falls back to InitializeDefaultProperties when that
 * dictionary has one entry or none, or when reading it throws. GetFileInfo and GetFileDetails
 * build two small XML fragments, ScriptProps and FileProperties, that go into both outgoing forms
 * and are joined by the ClientData getter; ReadXDoc reads the FileProperties fragment back. Most
 * properties wrap fields that start as empty strings or false, so unset values go out as empty
 * rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.ClientData;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;


namespace Talberen.Core.FinxServiceProxy.Data.SAPUpload
{
    /// <summary>
    /// Data structure to help serialize the Talberen Transaction specific metadata from network model
    /// </summary>
    public class TxScriptDocument : Document
    {

        private int _actions = 0;

        /// <summary>
        /// Number of actions
        /// </summary>
        public int Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }
        /// <summary>
        /// Both outgoing forms send an empty ApprovalDate rather than this value, and Open does not
        /// assign it.
        /// </summary>
        private string _approvalDate = string.Empty;

        public string ApprovalDate
        {
            get { return _approvalDate; }
            set { _approvalDate = value; }
        }
        /// <summary>
        /// Open sets this from "AutoPost". A missing, null or empty value gives false, and text
        /// that Convert.ToBoolean cannot read throws, which sends Open to
        /// InitializeDefaultProperties.
        /// </summary>
        private bool _autoPost = false;

        public bool AutoPost
        {
            get { return _autoPost; }
            set { _autoPost = value; }
        }
        private string _comments = string.Empty;

        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        private string _createdBy = string.Empty;

        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        /// <summary>
        /// Has no access modifier, so it is private. Open fills it through the property after
        /// passing the stored text through UtilityFunctions.RemoveEscapeSequence.
        /// </summary>
        string _createdByDisplayName = string.Empty;
        public string CreatedByDisplayName
        {
            get { return _createdByDisplayName; }
            set { _createdByDisplayName = value; }
        }

        /// <summary>
        /// Null until set. Open may take it from the SolutionType element of the FileInfo XML, and
        /// GetFileInfo writes "Default" in place of null, empty or "Default".
        /// </summary>
        public string SolutionType { get; set; }

        /// <summary>
        /// When Open runs with refill true, this value decides _runnerRequired: "No Data Review
        /// Process", compared without case, gives false, and anything else gives true.
        /// </summary>
        private string _dataReviewProcess = string.Empty;

        public string DataReviewProcess
        {
            get { return _dataReviewProcess; }
            set { _dataReviewProcess = value; }
        }

        private string _dataReviewProcessname = string.Empty;

        public string DataReviewProcessName
        {
            get { return _dataReviewProcessname; }
            set { _dataReviewProcessname = value; }
        }

        /// <summary>
        /// GetMetaInfo and GetMetaInfoDictionary call Equals on this value, so it must stay
        /// non-null. When it equals "XMLForms" ignoring case, both forms send empty
        /// DataTemplatePath and DataTemplateVersion.
        /// </summary>
        private string _dataSourceName = string.Empty;

        public string DataSource
        {
            get { return _dataSourceName; }
            set { _dataSourceName = value; }
        }

        /// <summary>
        /// Open sets this and _serverDataTemplatePath from the same "DataTemplatePath" entry, but
        /// InitializeDefaultProperties clears only this one.
        /// </summary>
        private string _dataTemplatePath = string.Empty;

        public string DataTemplatePath
        {
            get { return _dataTemplatePath; }
            set { _dataTemplatePath = value; }
        }

        private string _serverDataTemplatePath = string.Empty;

        /// <summary>
        /// Get or set server data template path
        /// </summary>
        public string ServerDataTemplatePath
        {
            get { return _serverDataTemplatePath; }
            set { _serverDataTemplatePath = value; }
        }

        private string _dataTemplateVersion = string.Empty;

        public string DataTemplateVersion
        {
            get { return _dataTemplateVersion; }
            set { _dataTemplateVersion = value; }
        }

        private string _dueDate = string.Empty;

        public string DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        private string _filePath = string.Empty;

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        /// <summary>
        /// Open derives this from the Status text through the GetFileStatus extension after reading
        /// "Status", so it tracks whatever _status holds at that point.
        /// </summary>
        private TStatus fileStatus = TStatus.DataRequired;

        /// <summary>
        /// Indicates File current TStatus
        /// </summary>
        public new TStatus FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value; }
        }

        /// <summary>
        /// Open parses the "IsDocumentUploadType" entry with Convert.ToBoolean, which accepts
        /// "True" or "False" in any case and throws on other text.
        /// </summary>
        private bool _isDocumentUploadType = false;

        public bool IsDocumentUploadType
        {
            get { return _isDocumentUploadType; }
            set { _isDocumentUploadType = value; }
        }

        private bool _isMultiple = false;

        public bool IsMultiple
        {
            get { return _isMultiple; }
            set { _isMultiple = value; }
        }
        private bool _isMultiSheetFile = false;

        public bool IsMultiSheetFile
        {
            get { return _isMultiSheetFile; }
            set { _isMultiSheetFile = value; }
        }

        private bool _isServerFile = false;

        public bool IsServerFile
        {
            get { return _isServerFile; }
            set { _isServerFile = value; }
        }

        /// <summary>
        /// Open sets this, and sets IsWorkflowSet to true, whenever the workflow-in-progress key is
        /// present, even if its value is null; Convert.ToBoolean turns null into false.
        /// </summary>
        private bool _isWorkFlowInProgress = false;

        public bool IsWorkFlowInProgress
        {
            get { return _isWorkFlowInProgress; }
            set { _isWorkFlowInProgress = value; }
        }

        private string _lastModified = string.Empty;

        public string LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        private string _localPath = string.Empty;

        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }

        private string _metaInfoFilePath = string.Empty;

        public string MetaInfoFilePath
        {
            get { return _metaInfoFilePath; }
            set { _metaInfoFilePath = value; }
        }

        /// <summary>
        /// Starts false here, but Open sets it to true when "PublishAsWebService" is missing, null
        /// or empty, so opened documents publish unless the entry says otherwise.
        /// </summary>
        private bool _publishAsWebService = false;

        public bool PublishAsWebService
        {
            get { return _publishAsWebService; }
            set { _publishAsWebService = value; }
        }

        /// <summary>
        /// GetFileInfo compares this with "GuiScripting" using ordinal, case-sensitive Equals, so
        /// "guiscripting" falls through to the guiDependency check.
        /// </summary>
        private string _recordingMode = string.Empty;

        public string RecordingMode
        {
            get { return _recordingMode; }
            set { _recordingMode = value; }
        }
        /// <summary>
        /// Fixed value; GetFileInfo writes the same "Transaction" text into the ScriptProps
        /// fragment.
        /// </summary>
        public string ScriptType
        {
            get { return "Transaction"; }
        }

        private string _reviewer = string.Empty;

        public string Reviewer
        {
            get { return _reviewer; }
            set { _reviewer = value; }
        }
        /// <summary>
        /// Get/Set ReviewerId
        /// </summary>
        public Guid ReviewerId { get; set; }

        /// <summary>
        /// Open reads this from the "Runable" key with Convert.ToBoolean;
        /// InitializeDefaultProperties resets it to false.
        /// </summary>
        private bool _runnable = false;

        public bool Runable
        {
            get { return _runnable; }
            set { _runnable = value; }
        }

        /// <summary>
        /// Open takes this from "RunnerRequired" only when refill is false; when refill is true,
        /// the DataReviewProcess rule sets it instead, and only if "DataReviewProcess" is present.
        /// </summary>
        private bool _runnerRequired = false;

        public bool RunnerRequired
        {
            get { return _runnerRequired; }
            set { _runnerRequired = value; }
        }

        /// <summary>
        /// Open sets this only together with _sapSystemID, when a non-null "SAPSystemID" entry
        /// exists.
        /// </summary>
        private string _sapClient = string.Empty;

        public string SAPClient
        {
            get { return _sapClient; }
            set { _sapClient = value; }
        }
        /// <summary>
        /// Fixed extension for transaction script files.
        /// </summary>
        public string FileExtension
        {
            get { return ".txr"; }
        }

        private string _sapObject = string.Empty;

        public string SAPObject
        {
            get { return _sapObject; }
            set { _sapObject = value; }
        }

        private string _sapSystemID = string.Empty;

        public string SAPSystemID
        {
            get { return _sapSystemID; }
            set { _sapSystemID = value; }
        }

        /// <summary>
        /// Open reads "Status" twice, once into this field and once through the Status property,
        /// with the same value each time.
        /// </summary>
        private string _status = string.Empty;

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _inputDocuments = string.Empty;

        public string InputDocuments
        {
            get { return _inputDocuments; }
            set { _inputDocuments = value; }
        }

        private string _inputFilesFolderPath = string.Empty;

        public string InputFilesFolderPath
        {
            get { return _inputFilesFolderPath; }
            set { _inputFilesFolderPath = value; }
        }

        private string _supportingDocuments = string.Empty;

        public string SupportingDocuments
        {
            get { return _supportingDocuments; }
            set { _supportingDocuments = value; }
        }

        private string _supportingDocumentsList = string.Empty;

        /// <summary>
        /// Get Or sets supporting Documents list
        /// </summary>
        public string SupportingDocumentsList
        {
            get { return _supportingDocumentsList; }
            set { _supportingDocumentsList = value; }
        }

        private bool _systemPost = false;

        public bool SystemPost
        {
            get { return _systemPost; }
            set { _systemPost = value; }
        }

        /// <summary>
        /// Filled from the outer "WORKFLOWHISTORY" entry rather than from the central properties,
        /// and only when the central dictionary has more than one entry.
        /// </summary>
        private string _taskLink = string.Empty;

        public string TaskLink
        {
            get { return _taskLink; }
            set { _taskLink = value; }
        }

        private bool _testRun = false;

        public bool TestRun
        {
            get { return _testRun; }
            set { _testRun = value; }
        }

        private string _title = string.Empty;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// Starts at "V1.0" and is replaced by "_UIVersionString" when Open finds it; ToString
        /// accepts both text and integer values.
        /// </summary>
        private string _version = "V1.0";
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// GetFileInfo writes this into ScriptProps as SheetName; Open does not read it back.
        /// </summary>
        private string sheetName = string.Empty;
        /// <summary>
        /// Sheet Name
        /// </summary>
        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; }
        }
        /// <summary>
        /// Open sets this from a LockSheet element in the FileInfo XML, or from ScriptProps inside
        /// ClientData; only the text "true", compared without case, gives true.
        /// </summary>
        private bool lockSheet = false;
        /// <summary>
        /// Lock Sheet
        /// </summary>
        public bool LockSheet
        {
            get { return lockSheet; }
            set { lockSheet = value; }
        }
        /// <summary>
        /// Has no access modifier, so it is private. Open sets it true when the FileInfo
        /// GuiDependency element holds anything other than "None", so both "GuiScripting" and
        /// "LaunchGui" come back as true.
        /// </summary>
        bool guiDependency = false;
        public bool GuiDependency
        {
            get { return guiDependency; }
            set { guiDependency = value; }
        }

        /// <summary>
        /// Open parses this with bool.Parse, which throws on anything but "True" or "False" and
        /// sends Open to InitializeDefaultProperties; empty or null values leave it unchanged.
        /// </summary>
        private bool fileAsAttachment = false;

        /// <summary>
        /// Method returns Scripts file as attachment setting
        /// </summary>
        public bool FileAsAttachment
        {
            get { return fileAsAttachment; }
            set { fileAsAttachment = value; }
        }

        /// <summary>
        /// Round-trips through XML: GetFileDetails writes it into FileProperties, and ReadXDoc,
        /// called from Open with the "FileProps" entry, reads it back.
        /// </summary>
        private bool _passwordProtected = false;

        /// <summary>
        /// Indicates file is password protected
        /// </summary>
        public bool PasswordProtected
        {
            get { return _passwordProtected; }
            set { _passwordProtected = value; }
        }

        /// <summary>
        /// Cache for the ClientData getter, which rebuilds it on each read; nothing else assigns
        /// it.
        /// </summary>
        string clientData;
        /// <summary>
        /// Returns the clientData
        /// </summary>
        public string ClientData
        {
            get
            {
                // Rebuilding on each read means the returned XML always reflects the current
                // property values, not those at the time of Open.
                GetClientData();
                return clientData;
            }
        }

        string dataTemplateStoreRefId; // dt store referenceid
        public string DataTemplateStoreRefId
        {
            get { return dataTemplateStoreRefId; }
            set { dataTemplateStoreRefId = value; }
        }

        string dataTemplateName;
        public string DataTemplateName
        {
            get { return dataTemplateName; }
            set { dataTemplateName = value; }
        }

        /// <summary>
        /// Indicates whether Workflow is set on the source app
        /// </summary>
        public bool IsWorkflowSet { get; set; }
        
        private bool _IsRevisedDoc = false;
        /// <summary>
        /// Indicates whether the doc is DTXTests Parent doc.
        /// </summary>
        public bool IsRevisedDoc
        {
            get { return _IsRevisedDoc; }
            set { _IsRevisedDoc = value; }
        }
        
        /// <summary>
        /// Open sets this from "SapConnectionName" when that key exists.
        /// </summary>
        string connectionName = string.Empty;
        /// <summary>
        /// gets or sets sap connection name for the doc
        /// </summary>
        public string ConnectionName
        {
            get { return connectionName; }
            set { connectionName = value; }
        }
        /// <summary>
        /// Gets the MetaInfo data as an XML fragment that is suitable for passing up to the server
        /// </summary>
        public override XElement GetMetaInfo()
        {
            // Built in a single expression, so any exception leaves nothing partially returned.
            XElement MetaInfo = null;
            try
            {
                // Elements that take a string of XML, such as FileInfo, FileProps and the
                // SolutionProps content, store it as escaped text rather than child elements, so
                // receivers must parse that text again. Boolean values are written as "true" or
                // "false".
                MetaInfo = new XElement("ShuttleFiles",
                       new XElement("Title", Title),
                       new XElement("vti_title", Title),

                       new XElement("LinkFileName", System.IO.Path.GetFileName(FileName)),
                       new XElement("TCode", SAPObject),
                       new XElement("DataSourceName", DataSource),
                       new XElement("Reviewer", Reviewer),
                       new XElement("ApprovalDate", string.Empty),
                       new XElement("TaskDueDate", DueDate),
                       new XElement("Comments", Comments),
                       new XElement("SupportingDocumentsList", SupportingDocumentsList),
                       new XElement("SupportingDocuments", SupportingDocuments),
                       new XElement("DataTemplatePath", (DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : DataTemplatePath)),
                       new XElement("DataTemplateVersion", (DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : DataTemplateVersion)),
                       new XElement("ContentType", "ShuttleFileDoc"),
                       new XElement("Url", FileDestination),
                       new XElement("RecordingMode", RecordingMode),

                       new XElement("Description", FileDescription),
                      new XElement("InputFiles", InputDocuments),
                      new XElement("InputFilesFolderPath", InputFilesFolderPath),
                       new XElement("IsDocumentUploadType", IsDocumentUploadType),
                       new XElement(MetaInfoColumns.Guid, UniqueID),
                       new XElement("PublishAsWebService", PublishAsWebService),
                       new XElement("FileInfo", GetFileInfo()),
                       new XElement("FileProps", GetFileDetails()),
                       new XElement(MetaInfoColumns.SolutionProps,
                        new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType)).ToString())
                       );
            }
            catch (Exception e)
            {
                // Rethrowing as a plain Exception keeps only the message, so callers lose the
                // original exception type and stack trace.
                throw new Exception(e.Message);
            }
            return MetaInfo;
        }

        /// <summary>
        /// Method returns the metainfo content for the backend
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            // Each key is added once; Dictionary.Add would throw on a repeated key, which the
            // catch would turn into a plain Exception.
            Dictionary<string, object> msUpdate = new Dictionary<string, object>();
            try
            {
                // Unlike GetMetaInfo, Title here is the file name with its extension taken from
                // FileName, not the Title property; for "C:\\a\\Post.txr" both Title and
                // LinkFileName are "Post.txr".
                msUpdate.Add("Title", System.IO.Path.GetFileName(FileName));
                msUpdate.Add("LinkFileName", System.IO.Path.GetFileName(FileName));
                msUpdate.Add("TCode", SAPObject);
                msUpdate.Add("Reviewer", Reviewer);
                // Sent empty, as in GetMetaInfo, not taken from the ApprovalDate property.
                msUpdate.Add("ApprovalDate", string.Empty);
                msUpdate.Add("TaskDueDate", DueDate);
                msUpdate.Add("Comments", Comments);
                msUpdate.Add("SupportingDocumentsList", SupportingDocumentsList);
                msUpdate.Add("SupportingDocuments", SupportingDocuments);
                msUpdate.Add(MetaInfoColumns.Guid, UniqueID);
                msUpdate.Add("ContentType", "ShuttleFileDoc");
                msUpdate.Add("Url", FileDestination);
                msUpdate.Add("DataSourceName", DataSource);
                msUpdate.Add("RecordingMode", RecordingMode);
                msUpdate.Add("IsDocumentUploadType", IsDocumentUploadType);
                msUpdate.Add("InputFiles", InputDocuments);
                msUpdate.Add("InputFilesFolderPath", InputFilesFolderPath);
                msUpdate.Add("PublishAsWebService", PublishAsWebService);
                msUpdate.Add("FileInfo", GetFileInfo());
                // This dictionary has no vti_title, Description or SolutionProps entries, unlike
                // the XML form.
                msUpdate.Add("FileProps", GetFileDetails());

                // The data template keys are added last, after this check; for "XMLForms" in any
                // case both go out empty.
                if (DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase))
                {
                    msUpdate.Add("DataTemplatePath", string.Empty);
                    msUpdate.Add("DataTemplateVersion", string.Empty);
                }
                else
                {
                    msUpdate.Add("DataTemplatePath", DataTemplatePath);
                    msUpdate.Add("DataTemplateVersion", DataTemplateVersion);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return msUpdate;
        }

        public override void Open(Dictionary<string, object> fileProperties)
        {
            object val = null;
            // Defaults to false; if the "MetaInfoPropertiesNoRefill" key is missing, TryGetValue
            // sets it to null and refill stays false. Unparsable text also leaves refill false.
            object refillProperties = false;
            object previousTasks = string.Empty;
            object approvalDate = string.Empty;
            Dictionary<string, object> centralProps = null;

            if (fileProperties != null)
            {
                try
                {
                    fileProperties.TryGetValue("FILENAME", out val);
                    fileProperties.TryGetValue("MetaInfoPropertiesNoRefill", out refillProperties);
                    bool refill = false;
                    if (refillProperties != null)
                        bool.TryParse(refillProperties.ToString(), out refill);

                    // If "FILENAME" is missing, val is null and ToString throws; the outer catch
                    // swallows that, so the object is left as it was and no defaults are applied.
                    FileName = val.ToString();
                    _filePath = val.ToString();
                    string extension = System.IO.Path.GetExtension(FileName);

                    try
                    {
                        // val is reused here for the central dictionary, then for each value read
                        // below.
                        fileProperties.TryGetValue("CENTRALPROPERTIES", out val);
                        fileProperties.TryGetValue("WORKFLOWHISTORY", out previousTasks);
                        centralProps = val as Dictionary<string, object>;
                        // When "CENTRALPROPERTIES" is missing or not a Dictionary<string, object>,
                        // Open returns without applying defaults; the finally block still runs.
                        if (centralProps == null)
                            return;



                        // A dictionary with one entry is treated like an empty one and gets
                        // defaults. In the branch below, a key that is missing leaves its field
                        // with its earlier value, because TryGetValue yields null and the
                        // assignment is skipped.
                        if (centralProps.Count > 1)
                        {
                            if (previousTasks != null)
                                TaskLink = previousTasks.ToString();

                            centralProps.TryGetValue("TCode", out val);
                            if (val != null) _sapObject = val.ToString();
                            centralProps.TryGetValue("DataSource", out val);
                            if (val != null)
                                _dataSourceName = val.ToString();
                            centralProps.TryGetValue("IsDocumentUploadType", out val);
                            if (val != null)
                                _isDocumentUploadType = Convert.ToBoolean(val.ToString());

                            //In case of Versioning my source apps updates are not available
                            centralProps.TryGetValue("RunnerRequired", out val);
                            // With refill true, the "RunnerRequired" entry is ignored and the
                            // DataReviewProcess rule below decides the value.
                            if (val != null && !refill)
                                _runnerRequired = Convert.ToBoolean(val.ToString());
                            centralProps.TryGetValue("DataReviewProcess", out val);

                            if (val != null)
                            {
                                _dataReviewProcess = val.ToString();

                                //In case of Versioning my source apps updates are not available
                                if (refill)
                                {
                                    //set runner required based on Data review process
                                    if (DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                                        _runnerRequired = false;
                                    else
                                        _runnerRequired = true;
                                }
                            }
                            centralProps.TryGetValue("DataReviewProcessName", out val);
                            if (val != null) _dataReviewProcessname = val.ToString();

                            if (centralProps.ContainsKey("AutoPost"))
                            {
                                if (centralProps["AutoPost"] != null && centralProps["AutoPost"].ToString().Length > 0)
                                    _autoPost = Convert.ToBoolean(centralProps["AutoPost"].ToString());
                                else
                                    _autoPost = false;
                            }
                            else
                                _autoPost = false;

                            if (centralProps.ContainsKey("SystemPost"))
                            {
                                if (centralProps["SystemPost"] != null && centralProps["SystemPost"].ToString().Length > 0)
                                    _systemPost = Convert.ToBoolean(centralProps["SystemPost"].ToString());
                                else
                                    _systemPost = false;
                            }
                            else
                                _systemPost = false;


                            if (centralProps.ContainsKey("SAPSystemID") && centralProps["SAPSystemID"] != null)
                            {
                                _sapSystemID = centralProps["SAPSystemID"].ToString();
                                // The indexer throws KeyNotFoundException if "SAPSystemID" exists
                                // but "SAPClient" does not; the catch then applies defaults,
                                // keeping values already assigned above.
                                _sapClient = centralProps["SAPClient"] != null ? centralProps["SAPClient"].ToString() : string.Empty;
                            }

                            if (centralProps.ContainsKey("SapConnectionName"))
                            {
                                this.connectionName = centralProps["SapConnectionName"].ToString();
                            }

                            // open file as attachment
                            if (centralProps.ContainsKey(MetaInfoColumns.FileAsAttachment))
                            {
                                if (centralProps[MetaInfoColumns.FileAsAttachment] != null)
                                {
                                    string s = centralProps[MetaInfoColumns.FileAsAttachment].ToString();
                                    // The value is checked for null or empty first, so only
                                    // non-empty text reaches bool.Parse.
                                    if (!string.IsNullOrEmpty(s))
                                        FileAsAttachment = bool.Parse(centralProps[MetaInfoColumns.FileAsAttachment].ToString());
                                }
                            }

                            //Retrieve Workflow State
                            if (centralProps.ContainsKey(MetaInfoColumns.WorkflowInProgress))
                            {
                                // Convert.ToBoolean on the raw object gives false for null and
                                // parses string values.
                                IsWorkFlowInProgress = Convert.ToBoolean(centralProps[MetaInfoColumns.WorkflowInProgress]);
                                IsWorkflowSet = true;
                            }
                            // For post 2016
                            if (centralProps.ContainsKey("FileProps") && centralProps["FileProps"] != null && !string.IsNullOrEmpty(centralProps["FileProps"].ToString()))
                            {
                                // "FileProps" carries the FileProperties XML written by
                                // GetFileDetails; ReadXDoc restores PasswordProtected from it.
                                ReadXDoc(centralProps["FileProps"].ToString());
                            }


                            centralProps.TryGetValue("Runable", out val);
                            if (val != null)
                                _runnable = Convert.ToBoolean(val.ToString());

                            // set webservice option based on runnable and testrun
                            if (centralProps.ContainsKey("PublishAsWebService"))
                            {
                                if (centralProps["PublishAsWebService"] != null && centralProps["PublishAsWebService"].ToString().Length > 0)
                                    _publishAsWebService = Convert.ToBoolean(centralProps["PublishAsWebService"].ToString());
                                else
                                    _publishAsWebService = true;
                            }
                            else
                                _publishAsWebService = true;

                            centralProps.TryGetValue("Status", out val);
                            if (val != null)
                                _status = val.ToString();

                            // Reads _status after the "Status" lookup above, so a missing key
                            // keeps the status text from before the call.
                            fileStatus = _status.GetFileStatus();

                            centralProps.TryGetValue("Comments", out val);
                            if (val != null)
                                _comments = val.ToString();

                            // "Created_x0020_By" wins and is passed through RemoveEscapeSequence;
                            // "CreatedBy" is used raw and only when the first key is absent or
                            // null.
                            centralProps.TryGetValue("Created_x0020_By", out val);
                            if (val != null)
                            {
                                _createdBy = UtilityFunctions.RemoveEscapeSequence(val.ToString());
                            }
                            else
                            {
                                centralProps.TryGetValue("CreatedBy", out val);
                                if (val != null)
                                    _createdBy = val.ToString();
                            }

                            centralProps.TryGetValue("CreatedByDisplayName", out val);
                            if (val != null)
                                CreatedByDisplayName = UtilityFunctions.RemoveEscapeSequence(val.ToString());


                            centralProps.TryGetValue("TaskDueDate", out val);
                            if (val != null)
                                _dueDate = val.ToString();

                            centralProps.TryGetValue("Last_x0020_Modified", out val);
                            if (val != null)
                                _lastModified = val.ToString();

                            centralProps.TryGetValue("Reviewer", out val);
                            if (val != null)
                                _reviewer = val.ToString();

                            centralProps.TryGetValue("Title", out val);
                            if (val != null)
                                _title = val.ToString();

                            centralProps.TryGetValue("SupportingDocuments", out val);
                            if (val != null)
                                _supportingDocuments = val.ToString();


                            centralProps.TryGetValue("SupportingDocumentsList", out val);
                            if (val != null)
                                _supportingDocumentsList = val.ToString();

                            centralProps.TryGetValue("_UIVersionString", out val);
                            // handle older doc, where UIversion has int value
                            if (val != null)
                                _version = val.ToString();

                            centralProps.TryGetValue("Status", out val);
                            if (val != null)
                                this.Status = val.ToString();

                            centralProps.TryGetValue("ParentFileName", out val);
                            if (val != null)
                                ParentFileName = val.ToString();

                            // The server path is set to the same value, so the two paths match
                            // right after Open.
                            centralProps.TryGetValue("DataTemplatePath", out val);
                            if (val != null)
                            {
                                _dataTemplatePath = val.ToString();
                                this.ServerDataTemplatePath = val.ToString(); // no change
                            }

                            // The TryGetValue lookup below reads the same key again and assigns
                            // the same value.
                            if (centralProps.ContainsKey("DataTemplateVersion"))
                            {
                                if (centralProps["DataTemplateVersion"] != null)
                                    _dataTemplateVersion = centralProps["DataTemplateVersion"].ToString();
                            }
                            centralProps.TryGetValue("DataTemplateVersion", out val);
                            if (val != null)
                                _dataTemplateVersion = val.ToString();


                            centralProps.TryGetValue("Description", out val);
                            if (val != null)
                                this.FileDescription = val.ToString();

                            centralProps.TryGetValue(MetaInfoColumns.Guid, out val);
                            // new Guid throws FormatException on text that is not a GUID; the
                            // catch then applies defaults while keeping the fields already read.
                            if (val != null) UniqueID = new Guid(val.ToString());


                            // The parent file id is stored as ScriptId.
                            centralProps.TryGetValue("ParentFileId", out val);
                            if (val != null)
                                ScriptId = val.ToString();

                            centralProps.TryGetValue("StoreRefId", out val);
                            if (val != null)
                                StoreRefId = val.ToString();

                            // input files folder path property will be updated when refreshing input files, so fetch it
                            centralProps.TryGetValue("InputFilesFolderPath", out val);
                            if (val != null)
                                _inputFilesFolderPath = val.ToString();

                            // This local hides the clientData field, so the assignments below
                            // never touch the cached ClientData string.
                            object clientData = null;
                            centralProps.TryGetValue(MetaInfoColumns.FileInfo, out clientData);
                            if (clientData != null)
                            {
                                try
                                {
                                    // Any exception in this parse, including a FileInfo with no
                                    // GuiDependency element, is swallowed, and LockSheet and
                                    // SolutionType are then left unread.
                                    if (!string.IsNullOrEmpty(clientData.ToString()))
                                    {
                                        XDocument docClientData = XDocument.Parse(clientData.ToString());
                                        // For example "LaunchGui" or "GuiScripting" sets
                                        // GuiDependency to true, and "None" in any case sets it
                                        // false.
                                        if (!string.IsNullOrWhiteSpace(docClientData.Root.Element("GuiDependency").Value))
                                            GuiDependency = !docClientData.Root.Element("GuiDependency").Value.Equals("None", StringComparison.OrdinalIgnoreCase);

                                        if (docClientData.Root.Element("LockSheet") != null
                                            && !string.IsNullOrWhiteSpace(docClientData.Root.Element("LockSheet").Value))
                                            LockSheet = docClientData.Root.Element("LockSheet").Value.Equals("true", StringComparison.OrdinalIgnoreCase);

                                        if(docClientData.Root.Element("SolutionType") != null && !string.IsNullOrWhiteSpace(docClientData.Root.Element("SolutionType").Value))
                                        {
                                            this.SolutionType = docClientData.Root.Element("SolutionType").Value;
                                        }
                                    }
                                }
                                catch { }

                            }
                            else
                            {
                                //get it from clientdata property.
                                centralProps.TryGetValue("ClientData", out clientData);
                                if (clientData != null)
                                {
                                    // This parse is outside the inner try, so malformed ClientData
                                    // text reaches the outer catch and triggers
                                    // InitializeDefaultProperties.
                                    XDocument docClientData = XDocument.Parse(clientData.ToString());
                                    if (docClientData != null)
                                    {
                                        try
                                        {
                                            // A missing ScriptProps element throws here, and the
                                            // empty catch ignores it.
                                            XDocument docScriptProps = XDocument.Parse(docClientData.Root.Element("ScriptProps").ToString());
                                            if (docScriptProps.Root.Element("LockSheet") != null
                                                && !string.IsNullOrWhiteSpace(docScriptProps.Root.Element("LockSheet").Value))
                                                LockSheet = docScriptProps.Root.Element("LockSheet").Value.Equals("true", StringComparison.OrdinalIgnoreCase);
                                        }
                                        catch { }
                                    }
                                }

                            }

                        }
                        else
                        {
                            // Reached when the central dictionary holds one entry or none.
                            InitializeDefaultProperties();
                        }
                    }
                    catch (Exception)
                    {
                        // Fields assigned before the failure keep their values unless
                        // InitializeDefaultProperties resets them.
                        InitializeDefaultProperties();
                    }
                    finally
                    {
                        if (centralProps != null) centralProps = null;
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                InitializeDefaultProperties();
            }
        }
        
        /// <summary>
        /// Resets only the text and runner fields listed; SAP values, data source, flags such as
        /// AutoPost, status and version keep their current values.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            _comments = string.Empty;
            _createdBy = string.Empty;
            _createdByDisplayName = string.Empty;
            // The title comes from the stored path without folder or extension;
            // "C:\\Scripts\\Post.txr" gives "Post". An empty _filePath gives an empty title.
            _title = System.IO.Path.GetFileNameWithoutExtension(_filePath);
            _dataReviewProcess = string.Empty;
            _dueDate = string.Empty;
            _lastModified = string.Empty;
            _reviewer = string.Empty;
            _taskLink = string.Empty;
            _supportingDocuments = string.Empty;

            _supportingDocumentsList = string.Empty;
            _dataTemplatePath = string.Empty;
            _runnable = false;
            _runnerRequired = false;

        }

        /// <summary>
        /// Method returns the script properties, including the recording type, as XML
        /// </summary>
        private string GetFileInfo()
        {
            // Chooses the GuiDependency text: "GuiScripting" when RecordingMode is exactly that,
            // otherwise "LaunchGui" when guiDependency is true, otherwise "None". For example,
            // RecordingMode "Manual" with guiDependency false gives "None".
            string recordingType = "None";
            if (!string.IsNullOrEmpty(RecordingMode) && RecordingMode.Equals("GuiScripting"))
            {
                recordingType = RecordingMode;
            }
            else
            {
                if (guiDependency)
                    recordingType = "LaunchGui";
            }
            // Element names for the script type, GUI dependency and script name come from
            // MetaInfoColumns, while SheetName, LockSheet and SolutionType are literal names that
            // Open looks up.
            XElement newShuttleFile = new XElement("ScriptProps",
                             new XElement(MetaInfoColumns.ScriptType, "Transaction"),
                             new XElement(MetaInfoColumns.GuiDependency, recordingType),
                             new XElement("SheetName", SheetName),
                             new XElement(MetaInfoColumns.ScriptName, Title),
                             new XElement("LockSheet", LockSheet),
                             new XElement("SolutionType", !(!string.IsNullOrEmpty(SolutionType) && !SolutionType.Equals("Default")) ? "Default" : SolutionType)
                             );
            return newShuttleFile.ToString();
        }

        /// <summary>
        /// Parses the two fragment strings back into elements so they nest as real children under a
        /// ClientData root, giving ClientData with ScriptProps then FileProperties.
        /// </summary>
        private void GetClientData()
        {
            clientData = new XDocument(
                new XElement("ClientData",
                     XElement.Parse(GetFileInfo()),
                     XElement.Parse(GetFileDetails())
                )
            ).ToString();
        }

        private string GetFileDetails()
        {
            // Holds the single password flag; the element name comes from
            // MetaInfoColumns.PasswordProtected, while ReadXDoc looks for a child literally named
            // "PasswordProtected".
            XElement propsElement = new XElement("FileProperties",
                       new XElement(MetaInfoColumns.PasswordProtected, PasswordProtected)
                    );

            return propsElement.ToString();

        }
        /// <summary>
        /// Empty or null input leaves PasswordProtected unchanged; otherwise it is always assigned.
        /// </summary>
        private void ReadXDoc(string xdocument)
        {
            if (!string.IsNullOrEmpty(xdocument))
            {
                XDocument doc = XDocument.Parse(xdocument);
                // Searches all descendants, so the FileProperties element may sit at the root or
                // deeper, and the first one with a PasswordProtected child is used.
                XElement ele = doc.Descendants("FileProperties").FirstOrDefault(x => x.Element("PasswordProtected") != null);
                bool val;
                // Any text bool.TryParse rejects gives false; "True" gives true and "yes" gives
                // false.
                bool.TryParse(ele.GetValueOfElement<string>("PasswordProtected"), out val);
                this.PasswordProtected = val;
            }
        }
        /// <summary>
        /// Open fills this from the "ParentFileId" entry.
        /// </summary>
        public string ScriptId { get; set; }
        /// <summary>
        /// Only Open assigns this, from "ParentFileName"; it stays null when that key is missing.
        /// </summary>
        public string ParentFileName { get; private set; }

         /// <summary>
        /// Method returns the file type of script files
        /// </summary>
        public override string GetFileType()
        {
            // Fixed category for script files, independent of the file's own properties.
            return "ScriptFiles";
        }
    }
}
