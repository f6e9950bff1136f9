/*
 * Carries the metadata of a data template or data file document and converts it to and from the
 * forms a document store uses. GetMetaInfo builds an XML element from the current property values.
 * GetMetaInfoDictionary and GetMetaInfoDictionary_ForOneStepAndTwoStep build key/value maps from
 * the same values, and the first two methods add extra columns only when ContentType is
 * "DataFileDoc". Open goes the other way: it reads a nested property dictionary into the backing
 * fields and falls back to InitializeDocumentDefaults when that dictionary is too small or any
 * read throws. ScheduleDateTime is kept in local time on the object and written out in UTC, and
 * Open turns a stored RunDateTime back into local time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.ReferenceData
{
    /// <summary>
    /// Most properties are plain wrappers over the fields below, so their defaults are what
    /// GetMetaInfo and the dictionary builders emit for anything the caller never set. Only Title
    /// and FileExtension compute a value on read.
    /// </summary>
    public class RfqDataFileDocs : Models.Document
    {
        public RfqDataFileDocs()
        {
        }

        /// <summary>
        /// Holds the schedule in the caller's local time. The three export methods convert it with
        /// ToUniversalTime, and Open turns the stored UTC value back with ToLocalTime, so the
        /// object itself never carries UTC.
        /// </summary>
        DateTime? scheduleDateTime;
        public DateTime? ScheduleDateTime
        {
            get => scheduleDateTime;
            set => scheduleDateTime = value;
        }

        private string _approvalDate = string.Empty;
        private string _approvalDenied = string.Empty;
        private bool _autoPost = false;
        private string _comments = string.Empty;
        /// <summary>
        /// The default is "DataTemplateDoc", and only the exact, case-sensitive value "DataFileDoc"
        /// selects the extended branches in GetMetaInfo and GetMetaInfoDictionary. A new instance
        /// therefore produces template metadata until ContentType is changed or Open reads a
        /// CONTENTTYPE entry.
        /// </summary>
        private string _contentType = "DataTemplateDoc";
        private string _createdBy = string.Empty;

        private string _createdOn = string.Empty;
        private string _dataReviewProcess = string.Empty;
        private string _dataReviewProcessId = string.Empty;
        private string _dataReviewProcessforO365 = string.Empty;
        private string _dueDate = string.Empty;
        private string _fileLocalPath = string.Empty;
        private string _filePath = string.Empty;
        private bool _isFileScheduled = false;
        private bool _isWorkFlowInProgress = false;
        private string _lastModified = string.Empty;
        private bool _markRunAsComplete = false;
        private string _reviewer = string.Empty;
        private string _runner = string.Empty;
        /// <summary>
        /// Stays 0 unless Open parses a numeric prefix out of a Runner entry. The RunnerId fallback
        /// entry fills _runner only, not this field.
        /// </summary>
        private int _runnerId = 0;
        private string _runOnErrorTxrName = string.Empty;
        private string _runReason = string.Empty;
        private string _sapClient = string.Empty;
        private string _sapObject = string.Empty;
        private string _sapSystemID = string.Empty;
        private bool _saveToRalnedor = false;
        private string _sheetName = string.Empty;
        private string _shuttleFilePath = string.Empty;
        /// <summary>
        /// Starts at "1.0", but InitializeDocumentDefaults sets it to an empty string rather than
        /// back to "1.0". A document that fell back to defaults in Open therefore exports an empty
        /// version.
        /// </summary>
        private string _shuttleFileVersion = "1.0";
        private string _status = string.Empty;
        private string _supportingDocuments = string.Empty;
        private string _supportingDocumentsList = string.Empty;
        private bool _systemPost = false;
        private string _taskLink = string.Empty;
        private string _title = string.Empty;
        private string _version = string.Empty;
        private string _lastUsed = string.Empty;
        private string _modifiedOn = string.Empty;
        private string _fileSize = string.Empty;
        private bool fileAsAttachment = false;
        private bool _allowManualRun = false;
        private string _scriptVersion = string.Empty;

        /// <summary>
        /// Starts as an empty list, so the getter returns a non-null list until a caller assigns
        /// something else through the setter.
        /// </summary>
        private List<CustomColumnProperties> _customColumnProperties = new List<CustomColumnProperties>();
        /// <summary>
        /// Returned unchanged by GetFileType and exposed through the lower-case filetype property.
        /// Nothing in this class changes it.
        /// </summary>
        private string _filetype = "Data_Template";
        private string _dataFileId = String.Empty;

        public string FileSize
        {
            get
            {
                return this._fileSize;
            }
            set
            {
                this._fileSize = value;
            }
        }

        public string CreatedOn
        {
            get
            {
                return this._createdOn;
            }
            set
            {
                this._createdOn = value;
            }
        }

        /// <summary>
        /// This public auto-property and the internal IsWorkFlowInProgress are separate stores.
        /// Open assigns both from the same entry, and at the start of its full read it resets only
        /// the internal one.
        /// </summary>
        public System.Boolean IsWorkflowInprogress { get; set; }



        public String LastUsedOn
        {
            get
            {
                return this._lastUsed;
            }
            set
            {
                this._lastUsed = value;
            }
        }

        public string ModifiedOn
        {
            get
            {
                return this._modifiedOn;
            }
            set
            {
                this._modifiedOn = value;
            }
        }

        public string ApprovalDate
        {
            get
            {
                return this._approvalDate;
            }
            set
            {
                this._approvalDate = value;
            }
        }

        public string ApprovalDenied
        {
            get
            {
                return this._approvalDenied;
            }
            set
            {
                this._approvalDenied = value;
            }
        }

        public bool AutoPost
        {
            get
            {
                return this._autoPost;
            }
            set
            {
                this._autoPost = value;
            }
        }

        public string Comments
        {
            get
            {
                return this._comments;
            }
            set
            {
                this._comments = value;
            }
        }

        public string ContentType
        {
            get
            {
                return this._contentType;
            }
            set
            {
                this._contentType = value;
            }
        }

        public string CreatedBy
        {
            get
            {
                return this._createdBy;
            }
            set
            {
                this._createdBy = value;
            }
        }

        public string DataReviewProcess
        {
            get
            {
                return this._dataReviewProcess;
            }
            set
            {
                this._dataReviewProcess = value;
            }
        }
        public string DataReviewProcessId
        {
            get
            {
                return this._dataReviewProcessId;
            }
            set
            {
                this._dataReviewProcessId = value;
            }
        }

        public string DueDate
        {
            get
            {
                return this._dueDate;
            }
            set
            {
                this._dueDate = value;
            }
        }

        public string FileLocalPath
        {
            get
            {
                return this._fileLocalPath;
            }
            set
            {
                this._fileLocalPath = value;
            }
        }

        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            set
            {
                this._filePath = value;
            }
        }

        public bool IsFileScheduled
        {
            get
            {
                return this._isFileScheduled;
            }
            set
            {
                this._isFileScheduled = value;
            }
        }

        /// <summary>
        /// Becomes true only when Open finds an IsWorkFlowInProgress entry. It lets callers tell a
        /// stored false apart from a value that was never provided.
        /// </summary>
        public bool IsWorkflowSet { get; set; }

        /// <summary>
        /// Backed by _isWorkFlowInProgress, which Open clears before reading the properties and
        /// InitializeDocumentDefaults also clears.
        /// </summary>
        internal bool IsWorkFlowInProgress
        {
            get
            {
                return this._isWorkFlowInProgress;
            }
            set
            {
                this._isWorkFlowInProgress = value;
            }
        }

        public string LastModified
        {
            get
            {
                return this._lastModified;
            }
            set
            {
                this._lastModified = value;
            }
        }

        public bool MarkRunAsComplete
        {
            get
            {
                return this._markRunAsComplete;
            }
            set
            {
                this._markRunAsComplete = value;
            }
        }

        public string Reviewer
        {
            get
            {
                return this._reviewer;
            }
            set
            {
                this._reviewer = value;
            }
        }

        public string Runner
        {
            get
            {
                return this._runner;
            }
            set
            {
                this._runner = value;
            }
        }
        public int RunnerId
        {
            get
            {
                return this._runnerId;
            }
            set
            {
                this._runnerId = value;
            }
        }
        public string RunOnErrorTxrName
        {
            get
            {
                return this._runOnErrorTxrName;
            }
            set
            {
                this._runOnErrorTxrName = value;
            }
        }

        public string RunReason
        {
            get
            {
                return this._runReason;
            }
            set
            {
                this._runReason = value;
            }
        }

        public string SAPClient
        {
            get
            {
                return this._sapClient;
            }
            set
            {
                this._sapClient = value;
            }
        }

        public string SAPObject
        {
            get
            {
                return this._sapObject;
            }
            set
            {
                this._sapObject = value;
            }
        }

        public string SAPSystemID
        {
            get
            {
                return this._sapSystemID;
            }
            set
            {
                this._sapSystemID = value;
            }
        }

        public bool SaveToRalnedor
        {
            get
            {
                return this._saveToRalnedor;
            }
            set
            {
                this._saveToRalnedor = value;
            }
        }

        public string SheetName
        {
            get
            {
                return this._sheetName;
            }
            set
            {
                this._sheetName = value;
            }
        }

        public string ShuttleFilePath
        {
            get
            {
                return this._shuttleFilePath;
            }
            set
            {
                this._shuttleFilePath = value;
            }
        }

        public string ShuttleFileVersion
        {
            get { return this._shuttleFileVersion; }
            set { this._shuttleFileVersion = value; }
        }

        public string Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }

        public string SupportingDocuments
        {
            get
            {
                return this._supportingDocuments;
            }
            set
            {
                this._supportingDocuments = value;
            }
        }

        public string SupportingDocumentsList
        {
            get
            {
                return this._supportingDocumentsList;
            }
            set
            {
                this._supportingDocumentsList = value;
            }
        }

        public bool SystemPost
        {
            get
            {
                return this._systemPost;
            }
            set
            {
                this._systemPost = value;
            }
        }

        public string TaskLink
        {
            get
            {
                return this._taskLink;
            }
            set
            {
                this._taskLink = value;
            }
        }

        public bool FileAsAttachment
        {
            get
            {
                return this.fileAsAttachment;
            }
            set
            {
                this.fileAsAttachment = value;
            }
        }

        public bool AllowmanualRun
        {
            get { return _allowManualRun; }
            set { _allowManualRun = value; }
        }

        /// <summary>
        /// The getter adds the extension of FileName when the stored title has none. For example,
        /// "Budget" with FileName "Budget.xlsx" reads as "Budget.xlsx". A title such as "Budget.v2"
        /// already has the extension ".v2", so it is returned unchanged. GetMetaInfo writes this
        /// computed value, not the raw field.
        /// </summary>
        public string Title
        {
            get
            {
                if (String.IsNullOrEmpty(System.IO.Path.GetExtension(_title)))
                {
                    return _title + this.FileExtension;
                }
                else
                {
                    return _title;
                }
            }
            set
            {
                this._title = value;
            }
        }

        public string Version
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
            }
        }

        public string ScriptVersion
        {
            get
            {
                return this._scriptVersion;
            }
            set
            {
                this._scriptVersion = value;
            }
        }

        /// <summary>
        /// Derived on each read from the FileName inherited from the base document, so it changes
        /// whenever FileName changes.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return System.IO.Path.GetExtension(this.FileName);
            }
        }


        private string fileContent;
        public string FileContent
        {
            get
            {
                return fileContent;
            }
            set
            {
                this.fileContent = value;
            }
        }

        private bool isServerFile;
        public bool IsServerFile
        {
            get
            {
                return isServerFile;
            }
            set
            {
                isServerFile = value;
            }
        }


        /// <summary>
        /// The setter replaces the list reference instead of copying it, so caller and instance
        /// share one list afterwards.
        /// </summary>
        public List<CustomColumnProperties> CustomColumnProperties
        {
            get
            {
                return _customColumnProperties;
            }
            set
            {
                _customColumnProperties = value;
            }
        }

        //
        // #11301: Enhance solution migration for row files by DataSourceType
        //
        public string SolutionType { get; set; }

        //
        // #12710: Enhance Data Reviewer Task content with meta data from Desktop Data file props dialog
        //
        public XDocument AllowedActions { get; set; }

        /// <summary>
        /// A lower-case alias over the same _filetype field that GetFileType returns.
        /// </summary>
        public string filetype { get => _filetype; set => _filetype = value; }

        private string connectionName;
        public string ConnectionName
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

        //
        // #13017: Option to run solution on reviewer after review / approval
        //
        private bool autoRunAfterReview;
        public bool AutoRunAfterReview
        {
            get
            {
                return autoRunAfterReview;
            }
            set
            {
                autoRunAfterReview = value;
            }
        }

        public System.Guid ReviewerId { get; set; }

        public string ScriptName { get; set; }

        public string ScriptStoreId { get; set; }

        /// <summary>
        /// Filled by Open from a FileId entry, and "" when no such entry exists.
        /// </summary>
        public string DataFileId { get => _dataFileId; set => _dataFileId = value; }

        /// <summary>
        /// Builds a root element named Data_x0020_Templates holding the common columns. For
        /// "DataFileDoc" it renames the root to DataFiles and adds the review, run and schedule
        /// columns. In every case it finishes with a SolutionProps column. Title is written twice,
        /// under Title and vti_title, and both use the extension-completing getter.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            // Stays null only if construction throws, and in that case the catch rethrows, so
            // callers never receive null.
            XElement metainfo = null;

            try
            {
                //
                // Common Meta Info Properties
                //
                metainfo = new XElement("Data_x0020_Templates",
                        new XElement("Title", Title),
                        new XElement("vti_title", Title),
                        new XElement("ShuttleFilePath", ShuttleFilePath),
                        new XElement("ShuttleFileVersion", ShuttleFileVersion),
                        new XElement("Comments", Comments),
                        new XElement("ContentType", ContentType),
                        new XElement("Url", FileDestination),
                        new XElement("Status", Status),
                        new XElement(MetaInfoColumns.Guid, UniqueID.ToString()),
                        new XElement("DataReviewProcess", DataReviewProcess.ToString()));

                //
                // Specific meta info properties for Data template file 
                //
                if (ContentType.Equals("DataFileDoc"))
                {
                    // XElement.Name is settable, so renaming the root keeps the common children
                    // already added above.
                    metainfo.Name = "DataFiles";

                    // The culture details are looked up by the bare file name with the directory
                    // stripped. The returned string must be well-formed XML, because the next step
                    // parses it, and a parse failure ends up in the catch below.
                    string fileInfoXML = UtilityClasses.UtilityFunctions.GetDataFileCultureDetails(System.IO.Path.GetFileName(this.FileName));
                    XElement fileInfo = System.Xml.Linq.XElement.Parse(fileInfoXML);
                    // This child takes SolutionType as it is at this point. The defaulting step
                    // that follows runs after it and does not update this element.
                    fileInfo.Add(new XElement("SolutionType", SolutionType));

                    // This assignment changes the instance itself. Later reads, including the
                    // SolutionMetaData element built below and any later export call, see
                    // "Default" from now on.
                    if (string.IsNullOrEmpty(SolutionType))
                    {
                        SolutionType = "Default";
                    }

                    // Reviewer and the other string properties are read directly, so each must be
                    // non-null at this point. SystemPost and AutoPost are written with
                    // bool.ToString ("True"/"False"), while FileAsAttachment goes in as a bool and
                    // is serialised as "true"/"false". Open accepts both spellings. FileInfo
                    // receives the XML as text, so it is escaped inside this element rather than
                    // nested.
                    metainfo.Add(new XElement("Reviewer", Reviewer.ToString()),
                        new XElement("TaskDueDate", DueDate),
                        new XElement("SupportingDocumentsList", SupportingDocumentsList),
                        new XElement("SupportingDocuments", SupportingDocuments),
                        new XElement("RunOnErrorTxrName", RunOnErrorTxrName),
                        new XElement("SAPSystemID", SAPSystemID),
                        new XElement("SAPClient", SAPClient),
                        new XElement("SheetName", SheetName),
                        new XElement("RunReason", RunReason),
                        new XElement("Description", FileDescription),
                        new XElement("LinkFileName", System.IO.Path.GetFileName(FileName)),
                        new XElement("SystemPost", SystemPost.ToString()),
                        new XElement("AutoPost", AutoPost.ToString()),
                        new XElement("TCode", SAPObject),
                        new XElement(MetaInfoColumns.FileAsAttachment, FileAsAttachment),
                        new XElement(MetaInfoColumns.FileInfo, fileInfo.ToString()));

                    /* 
                     * Normalizing date to UTC
                     */
                    if(ScheduleDateTime.HasValue && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                    {
                        // The unnumbered guard above requires a value strictly between MinValue
                        // and MaxValue, so those two sentinels never produce schedule columns.
                        // ToUniversalTime treats an Unspecified or Local value as local time and
                        // leaves a Utc value unchanged.
                        DateTime utcDate = ScheduleDateTime.Value.ToUniversalTime();

                        // An XElement holding a DateTime is written in XML round-trip form.
                        // Because utcDate has Utc kind, the text is marked as UTC, and Open's
                        // parse and ToLocalTime restore the local time.
                        metainfo.Add(new XElement("RunDateTime", utcDate));
                        // Fields are minute, hour, day, month and year, followed by a literal "*",
                        // with no zero padding. For example, a UTC time of 13:05 on day 3 of month
                        // 7 gives "5 13 3 7 <year> *".
                        metainfo.Add(new XElement("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", utcDate.Minute.ToString(), utcDate.Hour.ToString(), utcDate.Day.ToString(), utcDate.Month.ToString(), utcDate.Year.ToString())));
                    }
                }
                else
                {
                    // Template documents get only a minimal DataFileInfo wrapper around
                    // SolutionType, stored as text. Here SolutionType was not defaulted, so it may
                    // be empty.
                    metainfo.Add(new XElement(MetaInfoColumns.FileInfo, new XElement("DataFileInfo", new XElement("SolutionType", SolutionType)).ToString()));
                }

                //
                // #12710: Enhance Data Reviewer Task content with meta data from Desktop Data file props dialog
                //
                var allowedActencodedDoc = AllowedActions;
                // Ends up as the SolutionMetaData element stored in the SolutionProps column,
                // whichever branch below runs.
                XElement _allowedActions = null;
                if (allowedActencodedDoc != null)
                {
                    // Reparsing the document's text creates a separate element, so the wrapping
                    // below does not change the AllowedActions document itself.
                    _allowedActions = XElement.Parse(allowedActencodedDoc.ToString());
                    // A root already named SolutionMetaData is used as is. A root with any name
                    // other than this or AllowedActions also falls through unchanged.
                    if (_allowedActions.Name.LocalName.Equals("SolutionMetaData"))
                    {
                    }
                    else if(_allowedActions.Name.LocalName.Equals("AllowedActions"))
                    {
                        // A bare AllowedActions root is wrapped with the current SolutionType,
                        // which is "Default" if the data-file branch filled it in.
                        _allowedActions = new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType), _allowedActions);
                    }
                }
                else
                {
                    // The null content argument is ignored by XElement, so the result holds only
                    // the SolutionType child.
                    _allowedActions = new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType), null);
                }

                // Stored as serialised text, the same way as FileInfo. Open reads this column back
                // with XDocument.Parse into AllowedActions.
                metainfo.Add(new XElement(MetaInfoColumns.SolutionProps, _allowedActions.ToString()));

            }
            catch (Exception ex)
            {
                // Every failure, whether from a null property, an XML parse error or anything
                // else, reaches the caller as a plain Exception carrying only the original
                // message. The original exception type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
            return metainfo;
        }

        /// <summary>
        /// Returns the same columns as GetMetaInfo as a dictionary, with a few differences.
        /// UniqueID and RunDateTime are stored as Guid and DateTime values, not strings. FileInfo
        /// holds the raw culture XML without a SolutionType child. No vti_title, LinkFileName or
        /// SolutionProps entries are added. Dictionary.Add throws on a repeated key, so the keys
        /// behind the MetaInfoColumns constants must differ from the literal keys here.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> _documentProperties = new Dictionary<string, object>();
            try
            {
                //
                // Common Meta Info Properties
                //
                _documentProperties.Add("Title", Title);
                _documentProperties.Add("ShuttleFilePath", ShuttleFilePath);
                _documentProperties.Add("ShuttleFileVersion", ShuttleFileVersion);
                _documentProperties.Add("Comments", Comments);
                // Added as the Guid value itself, unlike GetMetaInfo, which writes the string
                // form.
                _documentProperties.Add(MetaInfoColumns.Guid, UniqueID);
                _documentProperties.Add("ContentType", ContentType);
                _documentProperties.Add("Status", Status);
                _documentProperties.Add("Url", FileDestination);
                _documentProperties.Add("DataReviewProcess", DataReviewProcess);

                //
                // Specific meta info Dictionary properties for Data template file.
                //
                if (ContentType.Equals("DataFileDoc"))
                {
                    // Each ToString call on a string property throws when that property is null,
                    // and the catch turns this into a plain Exception. The only exceptions are the
                    // two supporting-document entries below, which are skipped when null.
                    _documentProperties.Add("Reviewer", Reviewer.ToString());
                    _documentProperties.Add("TaskDueDate", DueDate.ToString());
                    // When null, the key is left out entirely instead of being stored as empty.
                    // Consumers must therefore check whether the key exists.
                    if (SupportingDocumentsList != null)
                        _documentProperties.Add("SupportingDocumentsList", SupportingDocumentsList.ToString());
                    if (SupportingDocuments != null)
                        _documentProperties.Add("SupportingDocuments", SupportingDocuments.ToString());
                    _documentProperties.Add("RunOnErrorTxrName", RunOnErrorTxrName.ToString());
                    _documentProperties.Add("SAPSystemID", SAPSystemID.ToString());
                    _documentProperties.Add("SAPClient", SAPClient.ToString());
                    _documentProperties.Add("SheetName", SheetName.ToString());
                    _documentProperties.Add("RunReason", RunReason.ToString());
                    _documentProperties.Add("Description", FileDescription.ToString());
                    _documentProperties.Add("SystemPost", SystemPost.ToString());
                    _documentProperties.Add("AutoPost", AutoPost.ToString());
                    _documentProperties.Add("TCode", SAPObject.ToString());
                    _documentProperties.Add(MetaInfoColumns.FileAsAttachment, FileAsAttachment.ToString());
                    // Unlike GetMetaInfo, this adds no SolutionType to the file info and does not
                    // default SolutionType, so the instance is not changed here.
                    _documentProperties.Add(MetaInfoColumns.FileInfo, UtilityClasses.UtilityFunctions.GetDataFileCultureDetails(System.IO.Path.GetFileName(this.FileName)));
                    
                    /* 
                     * Normalizing date to UTC
                     */
                    if(ScheduleDateTime.HasValue && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                    {
                        // Uses the same range guard and UTC conversion as GetMetaInfo. RunDateTime
                        // is stored as a DateTime with Utc kind rather than as text.
                        DateTime utcDate = ScheduleDateTime.Value.ToUniversalTime();

                        _documentProperties.Add("RunDateTime", utcDate);
                        // Uses the same minute-hour-day-month-year format as GetMetaInfo, so both
                        // exports produce identical schedule strings for the same value.
                        _documentProperties.Add("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", utcDate.Minute.ToString(), utcDate.Hour.ToString(), utcDate.Day.ToString(), utcDate.Month.ToString(), utcDate.Year.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                // As in GetMetaInfo, only the message of the original failure survives.
                throw new Exception(ex.Message);
            }

            return _documentProperties;
        }

        /// <summary>
        /// Builds a flat map for one-step and two-step runs. It has no content-type branch, so
        /// these keys are written for every document type, and it adds Runner, which the other
        /// exporters omit.
        /// </summary>
        public Dictionary<string, object> GetMetaInfoDictionary_ForOneStepAndTwoStep()
        {
            Dictionary<string, object> _documentProperties = new Dictionary<string, object>();
            try
            {
                // The link name comes from FileLocalPath, whereas GetMetaInfo uses FileName. The
                // two can differ when the local copy has another name.
                _documentProperties.Add("LinkFileName", System.IO.Path.GetFileName(FileLocalPath));
                // Title here is the extension-completing value described on the Title property.
                _documentProperties.Add("vti_title", Title);
                _documentProperties.Add("Reviewer", Reviewer);
                _documentProperties.Add("Comments", Comments);
                _documentProperties.Add("SupportingDocumentsList", SupportingDocumentsList);
                _documentProperties.Add("SupportingDocuments", SupportingDocuments);
                _documentProperties.Add("RunOnErrorTxrName", RunOnErrorTxrName);
                _documentProperties.Add("ShuttleFilePath", ShuttleFilePath);
                _documentProperties.Add("ShuttleFileVersion", ShuttleFileVersion);
                // Reads the backing field directly. This is the same value the ContentType getter
                // would return.
                _documentProperties.Add("ContentType", _contentType);
                _documentProperties.Add("RunReason", RunReason);
                _documentProperties.Add("Runner", Runner);
                // AutoPost and SystemPost are stored as bool values, not strings as in
                // GetMetaInfoDictionary. FileAsAttachment below is the one flag this method
                // converts to a string.
                _documentProperties.Add("AutoPost", AutoPost);
                _documentProperties.Add("SAPSystemID", SAPSystemID);
                _documentProperties.Add("SAPClient", SAPClient);
                _documentProperties.Add("SystemPost", SystemPost);
                _documentProperties.Add(MetaInfoColumns.FileAsAttachment, this.FileAsAttachment.ToString());

                /* 
                 * Normalizing date to UTC
                 */
                if (ScheduleDateTime.HasValue && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                {
                    // Same range guard, UTC conversion and schedule string as the other two
                    // exporters.
                    DateTime utcDate = ScheduleDateTime.Value.ToUniversalTime();

                    _documentProperties.Add("RunDateTime", utcDate);
                    _documentProperties.Add("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", utcDate.Minute.ToString(), utcDate.Hour.ToString(), utcDate.Day.ToString(), utcDate.Month.ToString(), utcDate.Year.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Rewraps failures as a plain Exception holding only the message, like the other
                // exporters.
                throw new Exception(ex.Message);
            }

            return _documentProperties;
        }

        /// <summary>
        /// This method is used for updating the DataFileDoc instance from the downloaded file's Meta-Info.
        /// </summary>
        /// <param name="properties"> Contains properties to fill the DataFileDoc properties. </param>
        public override void Open(Dictionary<string, object> properties)
        {
            // A null or empty properties map leaves every field exactly as it was. No defaults are
            // applied in that case.
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    // Seeded with non-null values, but TryGetValue overwrites each of them with
                    // null whenever the key is missing.
                    object _objFileName = string.Empty;
                    object _prop = string.Empty;
                    object _fileInfoProp = string.Empty;

                    // The FILENAME entry must exist and be non-null, because its ToString call
                    // runs before the guarded block. Its value becomes both FileName and FilePath.
                    properties.TryGetValue("FILENAME", out _objFileName);
                    this.FileName = _objFileName.ToString();
                    this.FilePath = _objFileName.ToString();

                    // The same local is reused to hold the nested dictionary of stored columns. A
                    // missing key, or a value that is not a Dictionary<string, object>, leaves
                    // documentProperties null.
                    properties.TryGetValue("CENTRALPROPERTIES", out _objFileName);
                    Dictionary<string, object> documentProperties = _objFileName as Dictionary<string, object>;

                    string _fileExtension = System.IO.Path.GetExtension(FileName);

                    // A null documentProperties throws on Count inside this try, so it leads to
                    // InitializeDocumentDefaults through the catch, just like a dictionary that is
                    // too small.
                    try
                    {
                        /* Documents created using Post API does not have documentProperties.Count set, 
                         * but contains the required properties-set in properties this._prop */
                        if (documentProperties.Count > 1)
                        {
                            // A missing key sets _prop to null, so TaskLink keeps its earlier
                            // value. Otherwise it becomes the text of the workflow history entry.
                            properties.TryGetValue("WORKFLOWHISTORY", out _prop);
                            // The internal flag is cleared first, so it ends up true only if the
                            // IsWorkFlowInProgress entry below says so.
                            _isWorkFlowInProgress = false;

                            # region Open
                            if (documentProperties.ContainsKey("Comments"))
                            {
                                if (documentProperties["Comments"] != null)
                                {
                                    _comments = documentProperties["Comments"].ToString();
                                }
                            }

                            if (_prop != null)
                            {
                                TaskLink = _prop.ToString();
                            }

                            // The encoded key wins, and only its value passes through
                            // RemoveEscapeSequence. The plain CreatedBy fallback is taken verbatim
                            // and is read without a null check.
                            if (documentProperties.ContainsKey("Created_x0020_By"))
                            {
                                if (documentProperties["Created_x0020_By"] != null)
                                {
                                    _createdBy = UtilityClasses.UtilityFunctions.RemoveEscapeSequence(documentProperties["Created_x0020_By"].ToString());
                                }
                            }
                            else if(documentProperties.ContainsKey("CreatedBy"))
                            {
                                _createdBy = documentProperties["CreatedBy"].ToString();
                            }

                            // Status is read here and again below. The later read also supplies a
                            // default when the stored value is missing or empty.
                            if (documentProperties.ContainsKey("Status"))
                            {
                                if (documentProperties["Status"] != null)
                                {
                                    _status = documentProperties["Status"].ToString();
                                }
                            }

                            // A non-null Title entry further down overwrites this value through
                            // the Title setter, so Title takes precedence over vti_title.
                            if (documentProperties.ContainsKey("vti_title"))
                            {
                                if (documentProperties["vti_title"] != null)
                                {
                                    _title = documentProperties["vti_title"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("Created_x0020_Date"))
                            {
                                if (documentProperties["Created_x0020_Date"] != null)
                                {
                                    _createdOn = documentProperties["Created_x0020_Date"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("Last_x0020_Modified"))
                            {
                                if (documentProperties["Last_x0020_Modified"] != null)
                                {
                                    _lastModified = documentProperties["Last_x0020_Modified"].ToString();
                                }
                            }

                            // Content type comes from the outer map, not from the stored columns.
                            // A document without this entry keeps its current ContentType, which
                            // is "DataTemplateDoc" on a new instance.
                            if (properties.ContainsKey("CONTENTTYPE"))
                            {
                                if (properties["CONTENTTYPE"] != null)
                                {
                                    this.ContentType = properties["CONTENTTYPE"].ToString();
                                }
                            }

                            // An unparsable size parses as 0 and reads "0 Kb".
                            if (documentProperties.ContainsKey("File_x0020_Size"))
                            {
                                if (documentProperties["File_x0020_Size"] != null)
                                {
                                    int fileSize;
                                    int.TryParse(documentProperties["File_x0020_Size"].ToString(), out fileSize);
                                    // The division is done on integers before conversion to
                                    // double, so the result is truncated. For example, 2047 bytes
                                    // gives 1 and the text "1 Kb", and 1023 bytes gives "0 Kb".
                                    double fileSizeInKB = fileSize / 1024;
                                    this._fileSize = fileSizeInKB.ToString() + " Kb";
                                }
                            }

                            if (documentProperties.ContainsKey("Version"))
                            {
                                if (documentProperties["Version"] != null)
                                {
                                    _version = documentProperties["Version"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("ShuttleFilePath"))
                            {
                                if (documentProperties["ShuttleFilePath"] != null)
                                {
                                    _shuttleFilePath = documentProperties["ShuttleFilePath"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("ShuttleFileVersion"))
                            {
                                if (documentProperties["ShuttleFileVersion"] != null)
                                {
                                    _shuttleFileVersion = documentProperties["ShuttleFileVersion"].ToString();
                                }
                            }

                            // The two supporting-document fields are set only as a pair. If either
                            // key is missing or null, both keep their earlier values.
                            if (documentProperties.ContainsKey("SupportingDocumentsList") && documentProperties.ContainsKey("SupportingDocuments"))
                            {
                                if (documentProperties["SupportingDocumentsList"] != null && documentProperties["SupportingDocuments"] != null)
                                {
                                    _supportingDocumentsList = documentProperties["SupportingDocumentsList"].ToString();
                                    _supportingDocuments = documentProperties["SupportingDocuments"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("RunOnErrorTxrName"))
                            {
                                if (documentProperties["RunOnErrorTxrName"] != null)
                                {
                                    _runOnErrorTxrName = documentProperties["RunOnErrorTxrName"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("FileId"))
                            {
                                if (documentProperties["FileId"] != null)
                                {
                                    this.DataFileId = documentProperties["FileId"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("StoreId"))
                            {
                                if (documentProperties["StoreId"] != null)
                                {
                                    // StoreRefId belongs to the base document. It is set only when
                                    // a non-null StoreId entry exists.
                                    this.StoreRefId = documentProperties["StoreId"].ToString();
                                }
                            }

                            if (documentProperties.ContainsKey("ScriptStoreId"))
                            {
                                if (documentProperties["ScriptStoreId"] != null)
                                {
                                    this.ScriptStoreId = documentProperties["ScriptStoreId"].ToString();
                                }
                            }



                            // A missing, null or empty value gives false. Any other text goes
                            // through Convert.ToBoolean, which accepts "True" or "False" in any
                            // case and throws on anything else, sending the whole read to the
                            // catch and defaults.
                            if (documentProperties.ContainsKey("AutoPost"))
                            {
                                if (documentProperties["AutoPost"] != null)
                                {
                                    if (documentProperties["AutoPost"].ToString().Length > 0)
                                    {
                                        _autoPost = Convert.ToBoolean(documentProperties["AutoPost"].ToString());
                                    }
                                    else
                                    {
                                        _autoPost = false;
                                    }
                                }
                                else
                                {
                                    _autoPost = false;
                                }
                            }
                            else
                            {
                                _autoPost = false;
                            }

                            // Uses the same rules as AutoPost: a missing, null or empty value
                            // gives false, and text other than a boolean throws into the catch.
                            if (documentProperties.ContainsKey("SystemPost"))
                            {
                                if (documentProperties["SystemPost"] != null)
                                {
                                    if (documentProperties["SystemPost"].ToString().Length > 0)
                                    {
                                        _systemPost = Convert.ToBoolean(documentProperties["SystemPost"].ToString());
                                    }
                                    else
                                    {
                                        _systemPost = false;
                                    }
                                }
                                else
                                {
                                    _systemPost = false;
                                }
                            }
                            else
                            {
                                _systemPost = false;
                            }

                            // The client entry is read through the indexer, so it must exist
                            // whenever the system ID entry is present and non-null. Otherwise
                            // KeyNotFoundException sends the read to the defaults.
                            if (documentProperties.ContainsKey("SAPSystemID") && documentProperties["SAPSystemID"] != null)
                            {
                                _sapSystemID = documentProperties["SAPSystemID"].ToString();
                                _sapClient = documentProperties["SAPClient"] != null ? documentProperties["SAPClient"].ToString() : string.Empty;
                            }

                            // bool.Parse is case-insensitive, so both "True" from bool.ToString
                            // and "true" from XML serialisation are accepted. A missing, null or
                            // empty value keeps the current FileAsAttachment value, and other text
                            // throws into the catch.
                            if (documentProperties.ContainsKey(MetaInfoColumns.FileAsAttachment))
                            {
                                if (documentProperties[MetaInfoColumns.FileAsAttachment] != null)
                                {
                                    string provideFileProp = documentProperties[MetaInfoColumns.FileAsAttachment].ToString();
                                    if (!string.IsNullOrEmpty(provideFileProp))
                                    {
                                        FileAsAttachment = bool.Parse(documentProperties[MetaInfoColumns.FileAsAttachment].ToString());
                                    }
                                }
                            }

                            // The denial text is replaced only by a non-empty ApprovalError value.
                            // An empty value leaves the earlier text in place.
                            if (documentProperties.ContainsKey("ApprovalError"))
                            {
                                if (documentProperties["ApprovalError"] != null)
                                {
                                    string approvalError = documentProperties["ApprovalError"].ToString();
                                    if (!string.IsNullOrEmpty(approvalError))
                                    {
                                        _approvalDenied = documentProperties["ApprovalError"].ToString();
                                    }
                                }
                            }

                            // The ReviewerId fallback is used only when the Reviewer key is
                            // absent. A Reviewer key with an empty value skips both, so the
                            // reviewer keeps its earlier value.
                            if (documentProperties.ContainsKey("Reviewer"))
                            {
                                if (documentProperties["Reviewer"] != null)
                                {
                                    string reviewer = documentProperties["Reviewer"].ToString();
                                    if (!string.IsNullOrEmpty(reviewer))
                                    {
                                        Reviewer = documentProperties["Reviewer"].ToString();
                                    }
                                }
                            }
                            else if (documentProperties.ContainsKey("ReviewerId"))
                            {
                                if (documentProperties["ReviewerId"] != null)
                                {
                                    Reviewer = documentProperties["ReviewerId"].ToString();
                                }
                            }

                            // A parse failure leaves MinValue, which the check below skips.
                            // ToLocalTime treats an Unspecified result as UTC, which matches the
                            // UTC value the exporters wrote.
                            if (documentProperties.ContainsKey("RunDateTime"))
                            {
                                if (documentProperties["RunDateTime"] != null)
                                {
                                    DateTime utcDate;
                                    DateTime.TryParse(documentProperties["RunDateTime"].ToString(), out utcDate);
                                    if (utcDate != DateTime.MinValue) // it's not default value
                                    {
                                        ScheduleDateTime = utcDate.ToLocalTime();
                                    }
                                }
                            }

                            if (documentProperties.ContainsKey("RunReason"))
                            {
                                if (documentProperties["RunReason"] != null)
                                {
                                    string runReason = documentProperties["RunReason"].ToString();
                                    if (!string.IsNullOrEmpty(runReason))
                                    {
                                        _runReason = documentProperties["RunReason"].ToString();
                                    }
                                }
                            }

                            if (documentProperties.ContainsKey(MetaInfoColumns.Guid))
                            {
                                if (documentProperties[MetaInfoColumns.Guid] != null)
                                {
                                    // The Guid constructor throws FormatException on text that is
                                    // not a GUID, and that sends the read to the defaults.
                                    this.UniqueID = new Guid(documentProperties[MetaInfoColumns.Guid].ToString());
                                }
                            }

                            if (documentProperties.ContainsKey("DataReviewProcess"))
                            {
                                if (documentProperties["DataReviewProcess"] != null)
                                {
                                    this.DataReviewProcess = documentProperties["DataReviewProcess"].ToString();
                                }
                            }

                            // The DataReviewProcessName entry fills DataReviewProcessId. These two
                            // names are paired only by this line.
                            if (documentProperties.ContainsKey("DataReviewProcessName"))
                            {
                                if (documentProperties["DataReviewProcessName"] != null)
                                {
                                    this.DataReviewProcessId = documentProperties["DataReviewProcessName"].ToString();
                                }
                            }

                            // Assigns through the setter, so this overwrites any vti_title value
                            // read earlier.
                            if (documentProperties.ContainsKey("Title"))
                            {
                                if (documentProperties["Title"] != null)
                                {
                                    this.Title = documentProperties["Title"].ToString();
                                }
                            }
                            // Convert.ToBoolean treats a null value as false. A string value must
                            // be a boolean literal, or the call throws into the catch.
                            if (documentProperties.ContainsKey("IsServerFile"))
                            {
                                this.isServerFile = Convert.ToBoolean(documentProperties["IsServerFile"]);
                            }
                            if (documentProperties.ContainsKey("ScriptVersion"))
                            {
                               _scriptVersion = documentProperties["ScriptVersion"].ToString();
                             }

                            // Both the internal and public flags take the same value, and
                            // IsWorkflowSet records that a value was actually read.
                            if (documentProperties.ContainsKey("IsWorkFlowInProgress"))
                            {
                                IsWorkFlowInProgress = IsWorkflowInprogress = Convert.ToBoolean(documentProperties["IsWorkFlowInProgress"]);
                                IsWorkflowSet = true;
                            }

                            bool isWSWorkflowTask = false;
                            // The _objFileName variable is reused here for the "ISTALBERENWF"
                            // flag. A missing key sets it to null, which keeps isWSWorkflowTask
                            // false.
                            properties.TryGetValue("ISTALBERENWF", out _objFileName);
                            if (_objFileName != null)
                            {
                                isWSWorkflowTask = Convert.ToBoolean(_objFileName);
                            }

                            // A non-empty stored Status wins. Otherwise
                            // SetDefaultStatusBasedOnTask chooses a value from the workflow-task
                            // flag and the review process.
                            if (documentProperties.ContainsKey("Status") && documentProperties["Status"] != null && !string.IsNullOrEmpty(documentProperties["Status"].ToString()))
                            {
                                Status = documentProperties["Status"].ToString();
                            }
                            else
                            {
                                //
                                // It's for Web App Solutions, where the status is not set by Automation API during Complete Task.
                                // When WS Workflow is Started, the set-metadata is done by Automation API after setting status as 'Review'.
                                //

                                SetDefaultStatusBasedOnTask(isWSWorkflowTask);
                            }

                            // The stored runner is either "id;#Lastname, Firstname", a bare
                            // numeric id, or a plain name. RunnerId receives whatever number was
                            // parsed, with 0 when none was found.
                            if (documentProperties.ContainsKey("Runner"))
                            {
                                if (documentProperties["Runner"] != null)
                                {
                                    string runner = documentProperties["Runner"].ToString();

                                    //
                                    // Backward compatibility for runner with "Lastname, Firstname#ID" format
                                    //
                                    int runnerId = -1;
                                    // Text before the first ";" must be an integer, or
                                    // Convert.ToInt32 throws into the catch. For example,
                                    // "12;#Lastname, Firstname" gives runnerId 12.
                                    if (runner.Contains(";"))
                                    {
                                        runnerId = Convert.ToInt32(runner.Split(';')[0]);
                                    }
                                    else
                                    {
                                        // On failure TryParse sets runnerId to 0. For example,
                                        // "Lastname, Firstname" yields 0, and "42" yields 42.
                                        int.TryParse(runner, out runnerId);
                                    }

                                    RunnerId = runnerId;
                                    

                                    // A nonzero id strips everything up to the first "#".
                                    // "12;#Lastname, Firstname" becomes "Lastname, Firstname". For
                                    // a bare "42", IndexOf returns -1, so Substring(0) keeps "42".
                                    if (runnerId != -1 && runnerId != 0)
                                    {
                                        runner = runner.Substring(runner.IndexOf('#') + 1);
                                    }

                                    this._runner = runner;
                                }
                            }
                            else if (documentProperties.ContainsKey("RunnerId"))
                            {
                                // The fallback stores the raw id text as the runner name and does
                                // not update RunnerId.
                                if (documentProperties["RunnerId"] != null)
                                {
                                    string runnerId = documentProperties["RunnerId"].ToString();

                                    this._runner = runnerId;
                                }
                                else
                                {
                                    this._runner = string.Empty;
                                }
                            }


                            //
                            // #11117: Backward compatibility for solution migration
                            //
                            documentProperties.TryGetValue(MetaInfoColumns.FileInfo, out _fileInfoProp);
                            // Only a non-blank SolutionType child of the stored file info replaces
                            // the current SolutionType. Malformed XML or a missing root is ignored
                            // by the empty catch.
                            if (_fileInfoProp != null)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(_fileInfoProp.ToString()))
                                    {
                                        XDocument fileInfo = XDocument.Parse(_fileInfoProp.ToString());
                                        if (fileInfo.Root.Element("SolutionType") != null && !string.IsNullOrWhiteSpace(fileInfo.Root.Element("SolutionType").Value))
                                        {
                                            this.SolutionType = fileInfo.Root.Element("SolutionType").Value;
                                        }
                                    }
                                }
                                catch { }
                            }

                            //
                            // #12710: Enhance Data Reviewer Task content with meta data from Desktop Data file props dialog
                            //
                            Object allowedActionsProp = null;
                            // The stored SolutionMetaData text is parsed into AllowedActions,
                            // which GetMetaInfo later writes back unchanged. Parse failures are
                            // ignored and leave AllowedActions as it was.
                            documentProperties.TryGetValue(MetaInfoColumns.SolutionProps, out allowedActionsProp);
                            if (allowedActionsProp != null)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(allowedActionsProp.ToString()))
                                    {
                                        XDocument allowedActencodedDoc = XDocument.Parse(allowedActionsProp.ToString());
                                        this.AllowedActions = allowedActencodedDoc;
                                    }
                                }
                                catch { }
                            }
                            #endregion
                        }
                        else
                        {
                            // Taken when the stored column map has one entry or none.
                            InitializeDocumentDefaults();
                        }
                    }
                    catch (Exception)
                    {
                        // Any throw inside the read lands here. The defaults reset only the fields
                        // listed in InitializeDocumentDefaults, so values already assigned earlier
                        // in the read, such as status, dates, size, task link or ids, stay on the
                        // object.
                        InitializeDocumentDefaults();
                    }
                    finally
                    {
                        // Clears only the local reference. The caller's nested dictionary is not
                        // modified.
                        documentProperties = null;
                    }
                }
            }
        }

        /// <summary>
        /// A workflow-task flag, or a review process equal to "Custom Workflow" in any case, yields
        /// Review. Everything else yields DataRequired. DataReviewProcess must be non-null here
        /// because Equals is called on it.
        /// </summary>
        private void SetDefaultStatusBasedOnTask(bool isWSWorkflowTask)
        {
            if (isWSWorkflowTask || this.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
            {
                this.Status = TStatus.Review.ToString();
            }
            else
            {
                this.Status = TStatus.DataRequired.ToString();
            }
        }

        /// <summary>
        /// Resets the common text fields and some flags. Status, dates, size, SystemPost,
        /// FileAsAttachment and ids are not touched. The title is taken from FilePath without its
        /// extension, so the Title getter adds the extension back from FileName.
        /// </summary>
        private void InitializeDocumentDefaults()
        {
            _comments = string.Empty;
            _createdBy = string.Empty;
            _title = System.IO.Path.GetFileNameWithoutExtension(_filePath);
            _version = string.Empty;
            _shuttleFilePath = string.Empty;
            _shuttleFileVersion = string.Empty;
            _supportingDocumentsList = string.Empty;
            _supportingDocuments = string.Empty;
            _reviewer = string.Empty;
            _runOnErrorTxrName = string.Empty;
            _runner = string.Empty;
            _autoPost = false;
            _sapClient = string.Empty;
            _sapSystemID = string.Empty;
            _approvalDenied = string.Empty;
            _isWorkFlowInProgress = false;
            _sheetName = string.Empty;
        }

        /// <summary>
        /// Returns _filetype, which is "Data_Template" unless a caller changed it through the
        /// filetype property.
        /// </summary>
        public override string GetFileType()
        {
            return _filetype;
        }

    }
}
