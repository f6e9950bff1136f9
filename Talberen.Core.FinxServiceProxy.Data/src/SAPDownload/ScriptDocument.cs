/*
 * Holds the metadata of one query script (extension .qsq) as a Document subclass and moves it
 * between several forms. Open reads a property dictionary, GetMetaInfo and GetMetaInfoDictionary
 * write an XML element or a dictionary, and ClientData builds a client-data XML string on demand.
 * Open takes the FILENAME entry for the paths and copies the keys it recognises from the nested
 * CENTRALPROPERTIES dictionary into the backing fields; if any read throws, it resets part of the
 * state through InitializeDefaultProperties. CanRunFile turns an XDocument of server, role and
 * workflow facts into a RESULT document holding a CANRUN flag and any error text, and it also
 * stores the workflow flag on the instance. On a production server CanRunFile consults Runnable,
 * which is filled by Open or by its setter, so that value should be loaded before the check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.FinxServiceProxy.Data.Models;

using IO = System.IO;

namespace Talberen.Core.FinxServiceProxy.Data.SapDownload
{
    public class ScriptDocument : Document
    {
        /// <summary>
        /// These fields default to empty strings, false, zero or NotDefined, so an instance that
        /// was never opened still returns non-null values for most of its metadata. The exceptions
        /// are _inputDocumentsList, the two data-template fields, clientData and sapObject, which
        /// start as null.
        /// </summary>
        private bool _allowClusterPoolJoins = false;
        private bool _allowJoinsCreationDeletion = false;
        private bool _allowManualJoinMismatchField = false;
        private string _approvalDate = string.Empty;
        private string _comments = string.Empty;
        private string _createdBy = string.Empty;
        private string _createdByDisplayName = string.Empty;
        private string _sheetname = string.Empty;
        private string _dataSource = string.Empty;
        private string _dueDate = string.Empty;
        /// <summary>
        /// The only flag that starts as true. Inside this class only its property setter changes
        /// it.
        /// </summary>
        private bool _enableAdaptiveQueryThrottling = true;
        private bool _enableLeftOuterJoin = false;
        private bool _enableQueryCreationOnInfoset = false;
        private string _filePath = string.Empty;
        private string _inputDocuments = string.Empty;
        /// <summary>
        /// Has no initializer, so InputDocumentsList returns null until a caller assigns it.
        /// Neither Open nor InitializeDefaultProperties touches it.
        /// </summary>
        private string _inputDocumentsList;
        private string _inputFilesFolderPath = string.Empty;
        private bool _isDDALoggedIn = false;
        private bool _isFMPresent = false;
        private bool _isMultiple = false;
        private bool _isPublishAsWebServiceSupported = false;
        private bool _isWorkFlowInProgress = false;
        private string _lastModified = string.Empty;
        private string _localPath = string.Empty;
        private int _maxResultRows = 0;
        private int _maxTablesInQB = 0;
        private string _metaInfoFilePath = string.Empty;
        private bool _publishAsWebService = false;
        private string _queryTemplatePath = string.Empty;
        private string _queryTemplateVersion = string.Empty;
        private string _reviewerid = string.Empty;
        private bool _runAsConsole = false;
        private bool _runByScheduler = false;
        private bool _runnable = false;
        private string _status = string.Empty;
        private string _supportingDocuments = string.Empty;
        private string _supportingDocumentsList = string.Empty;
        /// <summary>
        /// Open overwrites this from the SystemUsageLevel key, and InitializeDefaultProperties puts
        /// it back to NotDefined.
        /// </summary>
        private EnuQuerySystemUsageLevel _systemUsageLevel = EnuQuerySystemUsageLevel.NotDefined;
        private string _tablesUsed = string.Empty;
        private string _taskLink = string.Empty;
        private int _timeOut = 0;
        private string _title = string.Empty;
        private string _uploadSourcePath = string.Empty;
        /// <summary>
        /// Stays at this default until Open finds a _UIVersionString entry in the central
        /// properties. InitializeDefaultProperties does not reset it.
        /// </summary>
        private string _version = "V1.0";
        /// <summary>
        /// Starts as DataRequired, and Open recomputes it from Status. InitializeDefaultProperties
        /// leaves it alone.
        /// </summary>
        private TStatus fileStatus = TStatus.DataRequired;

        private string dataTemplateStoreRefId;
        private string dataTemplateName;
        private string clientData;
        private string sapObject;

        public ScriptDocument() {}

        #region properties

        /// <summary>
        /// A fixed value with no setter, so every instance reports the same extension whatever
        /// FilePath holds.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return ".qsq";
            }
            
        }
        public bool AllowClusterPoolJoins
        {
            get
            {
                return _allowClusterPoolJoins;
            }
            set
            {
                _allowClusterPoolJoins = value;
            }
        }

        public bool AllowJoinsCreationDeletion
        {
            get
            {
                return _allowJoinsCreationDeletion;
            }
            set
            {
                _allowJoinsCreationDeletion = value;
            }
        }
        public bool AllowManualJoinMismatchField
        {
            get
            {
                return _allowManualJoinMismatchField;
            }
            set
            {
                _allowManualJoinMismatchField = value;
            }
        }
        public string ApprovalDate
        {
            get
            {
                return _approvalDate;
            }
            set
            {
                _approvalDate = value;
            }
        }
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
            }
        }
        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                _createdBy = value;
            }
        }
        public string CreatedByDisplayName
        {
            get
            {
                return _createdByDisplayName;
            }
            set
            {
                _createdByDisplayName = value;
            }
        }

        public string SheetName 
        {
            get 
            {
                return _sheetname;
            }
            set
            {
                _sheetname = value;
            }
        }
        public string DataSource
        {
            get 
            { 
                return _dataSource; 
            }
            set 
            {
                _dataSource = value;
            }
        }

        public string DueDate
        {
            get
            {
                return _dueDate;
            }
            set
            {
                _dueDate = value;
            }
        }
        public bool EnableAdaptiveQueryThrottling
        {
            get
            {
                return _enableAdaptiveQueryThrottling;
            }
            set
            {
                _enableAdaptiveQueryThrottling = value;
            }
        }

        public bool EnableLeftOuterJoin
        {
            get
            {
                return _enableLeftOuterJoin;
            }
            set
            {
                _enableLeftOuterJoin = value;
            }
        }
        public bool EnableQueryCreationOnInfoset
        {
            get
            {
                return _enableQueryCreationOnInfoset;
            }
            set
            {
                _enableQueryCreationOnInfoset = value;
            }
        }
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }
        public TStatus FileStatus 
        {
            get
            {
                return fileStatus;
            }
            set
            {
                fileStatus = value;
            }
        }

        public string InputDocuments
        {
            get
            {
                return _inputDocuments;
            }
            set
            {
                _inputDocuments = value;
            }
        }
        public string InputDocumentsList
        {
            get
            {
                return _inputDocumentsList;
            }
            set
            {
                _inputDocumentsList = value;
            }
        }
        public string InputFilesFolderPath
        {
            get
            {
                return _inputFilesFolderPath;
            }
            set
            {
                _inputFilesFolderPath = value;
            }
        }
        public bool IsDDALoggedIn
        {
            get
            {
                return _isDDALoggedIn;
            }
            set
            {
                _isDDALoggedIn = value;
            }
        }
        public bool IsFMPresent
        {
            get
            {
                return _isFMPresent;
            }
            set
            {
                _isFMPresent = value;
            }
        }
        public bool IsMultiple 
        {
            get
            {
                return _isMultiple;
            }
            set
            {
                _isMultiple = value;
            }
        }
        public bool IsPublishAsWebServiceSupported
        {
            get
            {
                return _isPublishAsWebServiceSupported;
            }
            set
            {
                _isPublishAsWebServiceSupported = value;
            }
        } 
        public bool IsWorkFlowInProgress
        {
            get
            {
                return _isWorkFlowInProgress;
            }
            set
            {
                _isWorkFlowInProgress = value;
            }
        }
        public string LastModified
        {
            get
            {
                return _lastModified;
            }
            set
            {
                _lastModified = value;
            }
        }
        public string LocalPath
        {
            get
            {
                return _localPath;
            }
            set
            {
                _localPath = value;
            }
        }

        public int MaxResultRows
        {
            get
            {
                return _maxResultRows;
            }
            set
            {
                _maxResultRows = value;
            }
        }
        public int MaxTablesInQB
        {
            get
            {
                return _maxTablesInQB;
            }
            set
            {
                _maxTablesInQB = value;
            }
        }
        public string MetaInfoFilePath
        {
            get
            {
                return _metaInfoFilePath;
            }
            set
            {
                _metaInfoFilePath = value;
            }
        }
        public bool PublishAsWebService
        {
            get
            {
                return _publishAsWebService;
            }
            set
            {
                _publishAsWebService = value;
            }
        }

        /// <summary>
        /// Built anew on each read from SheetName and FileDestination, with the fixed values
        /// ScriptType Query, GuiDependency None and SolutionType Default. Unlike GetFileInfo, it
        /// includes SolutionType. A null SheetName produces an empty SheetName element rather than
        /// an error.
        /// </summary>
        public string FileInfo
        {
            get
            {
                XElement xe = new XElement("ScriptProps",
                       new XElement(MetaInfoColumns.ScriptType, "Query"),
                       new XElement(MetaInfoColumns.GuiDependency, "None"),
                       new XElement("SheetName", SheetName),
                       new XElement(MetaInfoColumns.ScriptName, FileDestination),
                       new XElement("SolutionType", "Default")
                           );
                return xe.ToString();
            }
        }

        public string QueryTemplatePath
        {
            get
            {
                return _queryTemplatePath;
            }
            set
            {
                _queryTemplatePath = value;
            }
        }
        public string QueryTemplateVersion
        {
            get
            {
                return _queryTemplateVersion;
            }
            set
            {
                _queryTemplateVersion = value;
            }
        }
        public string ReviewerId
        {
            get
            {
                return _reviewerid;
            }
            set
            {
                _reviewerid = value;
            }
        }
        public bool RunAsConsole
        {
            get
            {
                return _runAsConsole;
            }
            set
            {
                _runAsConsole = value;
            }
        }
        public bool RunByScheduler
        {
            get
            {
                return _runByScheduler;
            }
            set
            {
                _runByScheduler = value;
            }
        }
        public bool Runnable
        {
            get
            {
                return _runnable;
            }
            set
            {
                _runnable = value;
            }
        }
        public string Status
        {
            get
            {
                return _status;
            }
            set 
            {
                _status = value;
            }
        }
        public string SupportingDocuments
        {
            get
            {
                return _supportingDocuments;
            }
            set
            {
                _supportingDocuments = value;
            }
        }
        public string SupportingDocumentsList
        {
            get
            {
                return _supportingDocumentsList;
            }
            set
            {
                _supportingDocumentsList = value;
            }
        }
        public EnuQuerySystemUsageLevel SystemUsageLevel
        {
            get
            {
                return _systemUsageLevel;
            }
            set
            {
                _systemUsageLevel = value;
            }
        }
        public string TablesUsed
        {
            get
            {
                return _tablesUsed;
            }
            set
            {
                _tablesUsed = value;
            }
        }
        public string TaskLink
        {
            get
            {
                return _taskLink;
            }
            set
            {
                _taskLink = value;
            }
        }
        public int TimeOut
        {
            get
            {
                return _timeOut;
            }
            set
            {
                _timeOut = value;
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        public string UploadSourcePath
        {
            get
            {
                return _uploadSourcePath;
            }
            set
            {
                _uploadSourcePath = value;
            }
        }
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public string DataTemplateStoreRefId
        {
            get { return dataTemplateStoreRefId; }
            set { dataTemplateStoreRefId = value; }
        }

        public string DataTemplateName
        {
            get { return dataTemplateName; }
            set { dataTemplateName = value; }
        }

        public string ClientData
        {
            // Every read first calls GetClientData, which rebuilds clientData from SheetName and
            // FileDestination. A value assigned through the setter is therefore replaced before
            // any read returns it.
            get { GetClientData(); return clientData; }
            set { clientData = value; }
        }

        public string SAPObject
        {
            // Reads return TablesUsed. The setter writes sapObject, which the getter does not
            // read, so assigning SAPObject does not change what it returns.
            get { return TablesUsed; }
            set { sapObject = value; }
        }


        public string ScriptType
        {
            get { return "Query"; }
        }

        public dynamic ServerDataTemplatePath { get; set; }

        /// <summary>
        /// Shares _queryTemplatePath with QueryTemplatePath, so a change through either property
        /// shows up in both.
        /// </summary>
        public dynamic DataTemplatePath
        {
            get
            {
                return _queryTemplatePath;
            }
            set
            {

                // The value is dynamic, so the conversion to string is checked only at run time.
                // Assigning anything that is not a string throws when this setter runs.
                this._queryTemplatePath = value;

            }
        }

        public string ScriptId
        {
            get;
            set;
        }

        /// <summary>
        /// Only Open sets this, from the ParentFileName key in the central properties.
        /// </summary>
        public string ParentFileName { get; private set; }

        #endregion

        /// <summary>
        /// Decides whether the script may run, starting from true and switching to false through
        /// the server check, then through the policy check. On a server that is not production the
        /// result stays true. On a production server it stays true only if Runnable is set, or if a
        /// workflow is in progress, REVIEWER is true and the reviewer id equals the creator id. For
        /// example, SERVERDEFINED true, ISPRODUCTIONSERVER true, Runnable false, WORKFLOWINPROGRESS
        /// true, REVIEWER true, reviewer "Abc" and creator "ABC" gives CANRUN true, as long as
        /// POLICYDEFINED exists.
        /// </summary>
        public XDocument CanRunFile(XDocument documentProperties)
        {
            XDocument output = new XDocument(new XElement("RESULT"));

            XElement policyDefined = documentProperties.Root.Element("POLICYDEFINED");
            XElement reviewerNcreator = documentProperties.Root.Element("REVIEWERANDCREATOR");
            XElement tablesUsed = documentProperties.Root.Element("TABLESUSED");

            XElement recordsInscript = documentProperties.Root.Element("RECORDSINSCRIPT");
            XElement systemUsageLevel = documentProperties.Root.Element("SYSTEMUSAGELEVELRECORDS");
            XElement fileStatus = documentProperties.Root.Element("FILESTATUS");
            XElement result = null;

            // These flags come from child elements of the root. The REVIEWERANDCREATOR element is
            // read further down only when the workflow branch runs.
            bool productionServer = documentProperties.Root.GetValueOfElement<bool>("ISPRODUCTIONSERVER");
            bool serverDefined = documentProperties.Root.GetValueOfElement<bool>("SERVERDEFINED");
            bool isreviewer = documentProperties.Root.GetValueOfElement<bool>("REVIEWER");
            bool isRunner = documentProperties.Root.GetValueOfElement<bool>("RUNNER");
            // Stored on the instance, not just used locally, so IsWorkFlowInProgress reflects the
            // last document checked even after this call returns.
            this._isWorkFlowInProgress = documentProperties.Root.GetValueOfElement<bool>("WORKFLOWINPROGRESS");

            StringBuilder sbErrorMessages = new StringBuilder();
            // The default is permissive. Every rejecting branch below sets false and adds a line
            // to sbErrorMessages, so each false from the server check comes with an explanation.
            result = new XElement("CANRUN", true);

            if (serverDefined)
            {
                if (productionServer)
                {
                    // Runnable wins over everything else on a production server, so the workflow
                    // and reviewer checks run only when it is false.
                    if (this.Runnable)
                    {
                        result.SetValue(true);
                    }
                    else if (this._isWorkFlowInProgress)
                    {
                        string reviewerId = reviewerNcreator.GetValueOfElement<string>("REVIEWER");
                        string createrId = reviewerNcreator.GetValueOfElement<string>("CREATOR");
                        if (isreviewer)
                        {
                            // The ids are compared with the invariant culture ignoring case, so
                            // "Abc" and "ABC" count as a match and the run is allowed.
                            if (reviewerId.Equals(createrId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                result.SetValue(true);
                            }
                            else
                            {
                                sbErrorMessages.AppendLine("You must be reviewer of file to run on production server.");
                                result.SetValue(false);
                            }
                        }
                        else
                        {
                            result.SetValue(false);
                            sbErrorMessages.AppendLine("Reviewer role required to run file in production server.");
                        }
                    }
                    else
                    {
                        result.SetValue(false);
                        sbErrorMessages.AppendLine("Sap server is production server");
                    }
                }
            }
            else
            {
                result.SetValue(false);
                sbErrorMessages.AppendLine("Sap Server is not defined on CENTRAL");
            }

            // The policy check runs whatever the server outcome. It can turn an earlier true into
            // false, and its message is appended after any server message.
            if (policyDefined != null)
            {
            }
            else
            {
                result.SetValue(false);
                sbErrorMessages.AppendLine("No policy is defined for current user.");
            }

            // ERRORMESSAGE is added only when at least one message exists, and before CANRUN, so
            // it comes first in RESULT. An undefined server together with a missing policy gives
            // false and two newline-separated lines.
            if (!string.IsNullOrEmpty(sbErrorMessages.ToString()))
            {
                output.Root.Add(new XElement("ERRORMESSAGE", sbErrorMessages.ToString()));
            }
            output.Root.Add(result);

            return output;
        }
        /// <summary>
        /// Builds the QueryFiles element that describes this script, using the current property
        /// values plus fixed values for ContentType and the ScriptProps block. Any exception while
        /// the element is being built is swallowed and the method returns null, because metaInfo is
        /// assigned only after construction finishes.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfo = null;
            try
            {
                XElement xeFileInfo = new XElement("ScriptProps",
              new XElement(MetaInfoColumns.ScriptType, "Query"),
              new XElement(MetaInfoColumns.GuiDependency, "None"),
              new XElement("SheetName", SheetName),
              new XElement(MetaInfoColumns.ScriptName, FileDestination),
              new XElement("SolutionType", "Default")
                  );


                // Title, vti_title and LinkFileName all take the bare file name from FileName. For
                // example, folder\Sales.qsq becomes Sales.qsq in all three.
                metaInfo = new XElement("QueryFiles",
                                        new XElement("Title", IO.Path.GetFileName(this.FileName)), 
                                        new XElement("vti_title", IO.Path.GetFileName(this.FileName)),
                                        new XElement("LinkFileName", IO.Path.GetFileName(this.FileName)),
                                        new XElement("SystemUsageLevel", this.SystemUsageLevel.ToString()),
                                        new XElement("Reviewer", this.ReviewerId),
                                        new XElement("TaskDueDate", this.DueDate),
                                        new XElement("Comments", this.Comments),
                                        new XElement("SupportingDocumentsList", this.SupportingDocumentsList),
                                        new XElement("SupportingDocuments", this.SupportingDocuments),
                                        new XElement("QueryTemplatePath", this.QueryTemplatePath),
                                        new XElement("QueryTemplateVersion", this.QueryTemplateVersion),
                                        new XElement("ContentType", "QueryFileDoc"),
                                        new XElement("Url", this.FileDestination),
                                        new XElement("InputFiles", this.InputDocuments),
                                        new XElement("InputFilesFolderPath", this.InputFilesFolderPath),
                                        new XElement(MetaInfoColumns.Guid, this.UniqueID.ToString()),
                                        new XElement("TablesUsed", this.TablesUsed),
                                        new XElement("DataSourceName", this.DataSource),
                                        new XElement("PublishAsWebService", this.PublishAsWebService),
                                        new XElement("FileInfo", xeFileInfo.ToString()));
                
            }
            catch
            {
            }
            return metaInfo;
        }
        /// <summary>
        /// Produces the same keys as GetMetaInfo with a few differences. Title and vti_title come
        /// from the Title property rather than the file name. The Guid is stored as a Guid value
        /// instead of a string. The ScriptProps block has no SolutionType.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfo = null;
            try
            {
                XElement xeFileInfo = new XElement("ScriptProps",
              new XElement(MetaInfoColumns.ScriptType, "Query"),
              new XElement(MetaInfoColumns.GuiDependency, "None"),
              new XElement("SheetName", SheetName),
              new XElement(MetaInfoColumns.ScriptName, FileDestination));


                // The dictionary is assigned before any Add call. If an Add throws, for example
                // because a key repeats, the catch returns the partly filled dictionary, not null.
                metaInfo = new Dictionary<string, object>();
                metaInfo.Add("Title", Title);
                metaInfo.Add("vti_title", Title);
                metaInfo.Add("LinkFileName", IO.Path.GetFileName(this.FileName));
                metaInfo.Add("SystemUsageLevel", this.SystemUsageLevel.ToString());
                metaInfo.Add("Reviewer", this.ReviewerId);
                metaInfo.Add("TaskDueDate", DueDate);
                metaInfo.Add("Comments", this.Comments);
                metaInfo.Add("SupportingDocumentsList", this.SupportingDocumentsList);
                metaInfo.Add("SupportingDocuments", this.SupportingDocuments);
                metaInfo.Add("QueryTemplatePath", this.QueryTemplatePath);
                metaInfo.Add("QueryTemplateVersion", this.QueryTemplateVersion);
                metaInfo.Add("ContentType", "QueryFileDoc");
                metaInfo.Add("Url", this.FileDestination);
                metaInfo.Add("InputFiles", this.InputDocuments);
                metaInfo.Add("InputFilesFolderPath", this.InputFilesFolderPath);
                metaInfo.Add(MetaInfoColumns.Guid, this.UniqueID);
                metaInfo.Add("TablesUsed", this.TablesUsed);
                metaInfo.Add("DataSourceName", this.DataSource);
                metaInfo.Add("PublishAsWebService", this.PublishAsWebService);
                metaInfo.Add("FileInfo", xeFileInfo.ToString());
                
            }
            catch
            {
            }
            return metaInfo;
        }
        /// <summary>
        /// Fills the fields from fileProperties. FILENAME supplies FilePath and UploadSourcePath,
        /// CENTRALPROPERTIES supplies the metadata and WORKFLOWHISTORY supplies the first TaskLink.
        /// Each central key is read with TryGetValue, and an absent or null entry leaves the
        /// field's previous value. Any exception jumps to the catch, which resets only some fields.
        /// </summary>
        public override void Open(Dictionary<string, object> fileProperties)
        {
            object fileSystemProperties = string.Empty;
            object workFlowHistory = string.Empty;
            object fileData = string.Empty;
            Dictionary<string, object> centralProperties = null;
            try
            {
                // If FILENAME is absent, the out value is null and the ToString call that follows
                // throws, which sends control straight to the catch.
                fileProperties.TryGetValue("FILENAME", out fileSystemProperties);
                this._filePath = fileSystemProperties.ToString();
                this._uploadSourcePath = fileSystemProperties.ToString();

                Guid parentGuid = Guid.Empty;

                if (centralProperties == null)
                {
                    centralProperties = fileProperties;
                }

                // fileSystemProperties is reused here to carry the nested dictionary. From this
                // point it is overwritten by each key lookup.
                fileProperties.TryGetValue("CENTRALPROPERTIES", out fileSystemProperties);
                fileProperties.TryGetValue("WORKFLOWHISTORY", out workFlowHistory);

                // The as cast yields null when CENTRALPROPERTIES is missing or is not a
                // Dictionary<string, object>. The Count access below then throws and the catch
                // handles it.
                centralProperties = fileSystemProperties as Dictionary<string, object>;

                // With zero or one entry nothing below runs, so every metadata field keeps the
                // value it had before the call.
                if (centralProperties.Count > 1)
                {

                    object tempGuid;
                    centralProperties.TryGetValue("FileId", out tempGuid);

                    if (tempGuid != null)
                    {
                        // Parses the stored text as a Guid. Text that is not a valid Guid throws a
                        // FormatException, which leads to the catch.
                        UniqueID = new Guid(tempGuid.ToString());
                    }

                    tempGuid = null;

                    centralProperties.TryGetValue("Comments", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._comments = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("Created_x0020_By", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._createdBy = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("CreatedByDisplayName", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        // The display name passes through UtilityFunctions.RemoveEscapeSequence
                        // before it is stored. The other string fields are stored exactly as
                        // given.
                        this.CreatedByDisplayName = UtilityFunctions.RemoveEscapeSequence(fileSystemProperties.ToString());
                    }

                    centralProperties.TryGetValue("Last_x0020_Modified", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._lastModified = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("TablesUsed", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        // Assigned through the property, and SAPObject reads TablesUsed, so this
                        // value also becomes SAPObject.
                        this.TablesUsed = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("InputFilesFolderPath", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._inputFilesFolderPath = fileSystemProperties.ToString();
                    }

                    // This sets TaskLink first, and vti_backlinkinfo further down overwrites it
                    // when that key is present, so the order of these two reads decides the
                    // result.
                    if (workFlowHistory != null)
                    {
                        this.TaskLink = workFlowHistory.ToString();
                    }

                    // Cleared before the lookup, so a missing Reviewer key leaves an empty
                    // reviewer instead of the previous one.
                    this._reviewerid = string.Empty;
                    centralProperties.TryGetValue("Reviewer", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._reviewerid = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("ParentFileId", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        // The parent file id is stored as ScriptId.
                        this.ScriptId = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("StoreRefId", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this.StoreRefId = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("SystemUsageLevel", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        // TryParse writes directly into the field. Text that does not parse sets
                        // the enum's default value instead of leaving the old level in place.
                        Enum.TryParse<EnuQuerySystemUsageLevel>(fileSystemProperties.ToString(), out this._systemUsageLevel);
                    }

                    centralProperties.TryGetValue("vti_title", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._title = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("SupportingDocuments", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._supportingDocuments = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("SupportingDocumentsList", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._supportingDocumentsList = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("_UIVersionString", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._version = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("vti_backlinkinfo", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._taskLink = fileSystemProperties.ToString();
                    }

                    centralProperties.TryGetValue("Status", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._status = fileSystemProperties.ToString();
                    }

                    // Must come after the Status read so the derived TStatus matches it. If the
                    // key is absent, the earlier _status value is used.
                    fileStatus = Status.GetFileStatus();

                    // The "Runable" spelling is checked first, and "Runnable" is consulted only
                    // when that key is absent. For either key, text that does not parse as a
                    // boolean sets _runnable to false.
                    centralProperties.TryGetValue("Runable", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        bool.TryParse(fileSystemProperties.ToString(), out this._runnable);
                    }
                    else
                    {
                        centralProperties.TryGetValue("Runnable", out fileSystemProperties);
                        if (fileSystemProperties != null)
                        {
                            bool.TryParse(fileSystemProperties.ToString(), out this._runnable);
                        }                       
                    }

                    // QueryTemplatePath takes priority, and DataTemplatePath is used only when the
                    // first key is absent. Both fill the same field that DataTemplatePath exposes.
                    centralProperties.TryGetValue("QueryTemplatePath", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this._queryTemplatePath = fileSystemProperties.ToString();
                    }
                    else
                    {
                        centralProperties.TryGetValue("DataTemplatePath", out fileSystemProperties);
                        if (fileSystemProperties != null)
                        {
                            this._queryTemplatePath = fileSystemProperties.ToString();
                        }
                    }

                    centralProperties.TryGetValue("ParentFileName", out fileSystemProperties);
                    if (fileSystemProperties != null)
                    {
                        this.ParentFileName = fileSystemProperties.ToString();
                    }

                    // A missing, null or empty PublishAsWebService entry means true. Only a
                    // non-empty value is converted.
                    if (centralProperties.ContainsKey("PublishAsWebService"))
                    {
                        if (centralProperties["PublishAsWebService"] != null)
                        {
                            if (centralProperties["PublishAsWebService"].ToString().Length > 0)
                            {
                                // Convert.ToBoolean accepts only "True" or "False" in any letter
                                // case. Any other text throws, and the catch then sets the flag to
                                // false.
                                this._publishAsWebService = Convert.ToBoolean(centralProperties["PublishAsWebService"].ToString());
                            }
                            else
                            {
                                this._publishAsWebService = true;
                            }
                        }
                        else
                        {
                            this._publishAsWebService = true;
                        }
                    }
                    else
                    {
                        this._publishAsWebService = true;
                    }

                    // The data source is overwritten only by a non-empty value, so an empty entry
                    // keeps the current DataSource.
                    if (centralProperties.ContainsKey("DataSourceName"))
                    {
                        if (centralProperties["DataSourceName"] != null)
                        {
                            if (centralProperties["DataSourceName"].ToString().Length > 0)
                            {
                                this._dataSource = centralProperties["DataSourceName"].ToString();
                            }
                        }
                    }

                    string writeFilePath = this._filePath;
                    if (_isMultiple)
                    {
                        writeFilePath = _metaInfoFilePath;
                    }
                }
               
            }
            catch(Exception )
            {
                // Only the fields listed in InitializeDefaultProperties are reset. Values assigned
                // before the exception, such as FilePath, UniqueID, Title, Status or Runnable,
                // keep whatever was written.
                this.InitializeDefaultProperties();
            }
            finally
            {
                centralProperties = null;
            }
        }

        /// <summary>
        /// Wraps the ScriptProps block from GetFileInfo in a ClientData root and stores the
        /// serialized document in clientData. The ClientData getter calls this on every read.
        /// </summary>
        private void GetClientData()
        {
            // GetFileInfo returns serialized XML, and XElement.Parse turns it back into an element
            // so it can be nested as a child rather than as text.
            clientData = new XDocument(new XElement("ClientData",
                                        XElement.Parse(this.GetFileInfo())
                                    )).ToString();
        }

        /// <summary>
        /// Builds the same ScriptProps block as FileInfo but with only four children, leaving out
        /// SolutionType.
        /// </summary>
        private string GetFileInfo()
        {
            XElement xeFileInfo = new XElement("ScriptProps",
                          new XElement(MetaInfoColumns.ScriptType, "Query"),
                          new XElement(MetaInfoColumns.GuiDependency, "None"),
                          new XElement("SheetName", SheetName),
                          new XElement(MetaInfoColumns.ScriptName, FileDestination)
                              );

            return xeFileInfo.ToString();
        }

        /// <summary>
        /// Restores the metadata fields to their initial defaults. It does not touch title, status,
        /// file status, version, runnable, data source, paths, UniqueID or ScriptId.
        /// PublishAsWebService becomes false here, even though Open treats a missing key as true.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            this._comments = string.Empty;
            this._createdBy = string.Empty;
            this._createdByDisplayName = string.Empty;
            this._dueDate = string.Empty;
            this._lastModified = string.Empty;
            this._reviewerid = string.Empty;
            this._taskLink = string.Empty;
            this._supportingDocuments = string.Empty;
            this._supportingDocumentsList = string.Empty;
            this._queryTemplatePath = string.Empty;
            this._inputFilesFolderPath = string.Empty;
            this._systemUsageLevel = EnuQuerySystemUsageLevel.NotDefined;
            this._tablesUsed = string.Empty;
            this._publishAsWebService = false;
        }

        /// <summary>
        /// Returns the fixed category name for script documents. FileExtension supplies the
        /// extension separately.
        /// </summary>
        public override string GetFileType()
        {
            return "ScriptFiles";
        }
    }



}
