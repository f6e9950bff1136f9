/*
 * Holds the metadata of one uploaded data template or data file and converts it to and from the
 * column values the document store keeps. Open reads a property bag whose CENTRALPROPERTIES entry
 * is a dictionary of stored columns and copies each recognised column into a field. If that
 * dictionary has fewer than two entries, or any step throws, it resets a subset of fields through
 * InitializeDocumentDefaults. GetMetaInfo, GetMetaInfoDictionary and
 * GetMetaInfoDictionary_ForOneStepAndTwoStep go the other way, writing the fields out as an XML
 * element or as dictionaries. A ContentType of exactly "DataFileDoc" switches the writers to an
 * extended set of reviewer, posting and schedule columns. Schedule times are turned into UTC when
 * written and back to local time when read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using System.Linq;
using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Data.SAPUpload
{
    /// <summary>
    /// FileName, FileDestination, FileDescription, UniqueID, StoreRefId and LibraryId are used here
    /// but not declared in this class; they are inherited from Document.
    /// </summary>
    public class TxDataFileDoc: Document
    {
        private string _approvalDate = string.Empty;
        private string _approvalDenied = string.Empty;
        private bool _autoPost = false;
        private string _comments = string.Empty;
        /// <summary>
        /// The default "DataTemplateDoc" sends both GetMetaInfo and GetMetaInfoDictionary down
        /// their template branch; only the exact, case-sensitive value "DataFileDoc" selects the
        /// extended data-file columns.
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
        private DateTime? scheduleDateTime = null;
        private string _runner = string.Empty;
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
        /// Starts at "1.0" for a new object, but InitializeDocumentDefaults sets it to an empty
        /// string rather than back to "1.0".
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
        /// Starts as an empty list, so reading CustomColumnProperties gives a usable list unless a
        /// caller assigns null.
        /// </summary>
        private List<CustomColumnProperties> _customColumnProperties = new List<CustomColumnProperties>();
        /// <summary>
        /// Returned by GetFileType and exposed through the filetype property; nothing else in this
        /// class reads it.
        /// </summary>
        private string _filetype = "Data_Template";
        private string _dataFileId = string.Empty;

        #region PropertyHandler Functions

        public TxDataFileDoc() { }

        /// <summary>
        /// Holds a local time. The three writers call ToUniversalTime on it, and Open calls
        /// ToLocalTime on the stored RunDateTime, so a value survives a write and a read in the
        /// same time zone.
        /// </summary>
        public DateTime? ScheduleDateTime
        {
            get { return scheduleDateTime; }
            set { scheduleDateTime = value; }
        }

        /// <summary>
        /// Open fills this as whole kilobytes followed by " Kb" (for example "1 Kb"), so it is
        /// display text, not a number.
        /// </summary>
        public string FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string CreatedOn
        {
            get { return _createdOn; }
            set { _createdOn = value; }
        }

        /// <summary>
        /// Public auto-property set together with the internal IsWorkFlowInProgress when Open finds
        /// an IsWorkFlowInProgress column; the two do not otherwise share storage.
        /// </summary>
        public bool IsWorkflowInprogress { get; set; }

        /// <summary>
        /// True only after Open has found an IsWorkFlowInProgress column, which tells a caller
        /// whether IsWorkflowInprogress came from stored data or is just the default false.
        /// </summary>
        public bool IsWorkflowSet { get; set; }

        /// <summary>
        /// Open writes the ModifiedDate column into both this and LastModified, so the two hold the
        /// same text after a load.
        /// </summary>
        public string LastUsedOn
        {
            get { return _lastUsed; }
            set { _lastUsed = value; }
        }



        public string ModifiedOn
        {
            get { return _modifiedOn; }
            set { _modifiedOn = value; }
        }

        public string ApprovalDate
        {
            get { return _approvalDate; }
            set { _approvalDate = value; }
        }

        public string ApprovalDenied
        {
            get { return _approvalDenied; }
            set { _approvalDenied = value; }
        }

        public bool AutoPost
        {
            get { return _autoPost; }
            set { _autoPost = value; }
        }

        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        public string DataReviewProcess
        {
            get { return _dataReviewProcess; }
            set { _dataReviewProcess = value; }
        }

        public string DataReviewProcessId
        {
            get { return _dataReviewProcessId; }
            set { _dataReviewProcessId = value; }
        }

        public string DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        public string FileLocalPath
        {
            get { return _fileLocalPath; }
            set { _fileLocalPath = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public bool IsFileScheduled
        {
            get { return _isFileScheduled; }
            set { _isFileScheduled = value; }
        }

        public string LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        public bool MarkRunAsComplete
        {
            get { return _markRunAsComplete; }
            set { _markRunAsComplete = value; }
        }

        /// <summary>
        /// May hold a reviewer name or, when Open falls back to the ReviewerId column, that id's
        /// text.
        /// </summary>
        public string Reviewer { get { return _reviewer; } set { _reviewer = value; } }

        public string Runner
        {
            get { return _runner; }
            set { _runner = value; }
        }

        /// <summary>
        /// Set by Open from the number before ';' in the Runner column; stays 0 when that column
        /// has no such prefix and is not a plain integer.
        /// </summary>
        public int RunnerId
        {
            get { return _runnerId; }
            set { _runnerId = value; }
        }

        public string RunOnErrorTxrName
        {
            get { return _runOnErrorTxrName; }
            set { _runOnErrorTxrName = value; }
        }

        public string RunReason
        {
            get { return _runReason; }
            set { _runReason = value; }
        }

        public string SAPClient
        {
            get { return _sapClient; }
            set { _sapClient = value; }
        }

        public string SAPObject
        {
            get { return _sapObject; }
            set { _sapObject = value; }
        }

        public string SAPSystemID
        {
            get { return _sapSystemID; }
            set { _sapSystemID = value; }
        }

        public bool SaveToRalnedor
        {
            get { return _saveToRalnedor; }
            set { _saveToRalnedor = value; }
        }

        public string SheetName
        {
            get { return _sheetName; }
            set { _sheetName = value; }
        }

        public string ShuttleFilePath
        {
            get { return _shuttleFilePath; }
            set { _shuttleFilePath = value; }
        }

        public string ShuttleFileVersion
        {
            get { return _shuttleFileVersion; }
            set { _shuttleFileVersion = value; }
        }

        public string SupportingDocuments
        {
            get { return _supportingDocuments; }
            set { _supportingDocuments = value; }
        }

        public string SupportingDocumentsList
        {
            get { return _supportingDocumentsList; }
            set { _supportingDocumentsList = value; }
        }

        public bool SystemPost
        {
            get { return _systemPost; }
            set { _systemPost = value; }
        }

        public string TaskLink
        {
            get { return _taskLink; }
            set { _taskLink = value; }
        }

        /// <summary>
        /// When the stored title has no extension, the getter appends the extension of FileName;
        /// for example a title "Invoice" with FileName "C:\in\Invoice.xlsx" reads back as
        /// "Invoice.xlsx". A title that already has an extension is returned unchanged, and the
        /// setter always stores the raw value.
        /// </summary>
        public string Title
        {
            get {
                if (string.IsNullOrEmpty(Path.GetExtension(_title)))
                {
                    return _title + FileExtension;                
                }
                else
                {
                    return _title;
                }
            }
            set { _title = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string ScriptVersion
        {
            get { return _scriptVersion; }
            set { _scriptVersion = value; }
        }

        public string DataFileId
        {
            get { return _dataFileId; }
            set { _dataFileId = value; }
        }

        /// <summary>
        /// Backing for the internal flag that Open resets to false before reading metadata and
        /// InitializeDocumentDefaults also clears; it is separate from the public
        /// IsWorkflowInprogress.
        /// </summary>
        internal bool IsWorkFlowInProgress
        {
            get { return _isWorkFlowInProgress; }
            set { _isWorkFlowInProgress = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool FileAsAttachment
        {
            get { return fileAsAttachment; }
            set { fileAsAttachment = value; }
        }

        public bool AllowmanualRun
        {
            get { return _allowManualRun; }
            set { _allowManualRun = value; }
        }

        /// <summary>
        /// Derived on every read from FileName, including the leading dot; Title depends on it to
        /// complete extensionless titles.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return Path.GetExtension(FileName);
            }
        }

        private string fileContent;
        public string FileContent
        {
            get { return fileContent; }
            set { fileContent = value; }
        }

        private bool isServerFile;
        public bool IsServerFile
        {
            get { return isServerFile; }
            set { isServerFile = value; }
        }

        public List<CustomColumnProperties> CustomColumnProperties
        {
            get { return _customColumnProperties; }
            set { _customColumnProperties = value; }
        }

        private string connectionName;
        public string ConnectionName
        {
            get { return connectionName; }
            set { connectionName = value; }
        }

        private bool autoRunAfterReview;
        public bool AutoRunAfterReview
        {
            get { return autoRunAfterReview; }
            set { autoRunAfterReview = value; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the XML row written for this document. Common columns come first, then either the
        /// data-file columns or a FileInfo column, and finally a SolutionProps column holding
        /// solution metadata as serialized XML text. Any exception, such as malformed
        /// culture-detail XML, is rethrown as a plain Exception that carries only the original
        /// message.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfo = null;

            try
            {
                // Title is written twice, under Title and vti_title. Open reads vti_title first
                // and then lets a Title column override it.
                metaInfo = new XElement("Data_x0020_Templates",
                                       new XElement("Title", Title),
                                       new XElement("vti_title", Title),
                                       new XElement("ShuttleFilePath", ShuttleFilePath),
                                       new XElement("ShuttleFileVersion", ShuttleFileVersion),
                                       new XElement("Comments", Comments),
                                       new XElement("ContentType", ContentType),
                                       new XElement("Url", FileDestination),
                                       new XElement("Status", Status),
                                       new XElement(MetaInfoColumns.Guid, UniqueID.ToString()),
                                       new XElement("DataReviewProcess", DataReviewProcess.ToString())
                                        );

                if (ContentType.Equals("DataFileDoc"))
                {
                    // Renaming the root switches the row from the template list element name to
                    // the data-file one; every child added before or after this stays in place.
                    metaInfo.Name = "DataFiles";

                    // The culture details for the bare file name must come back as well-formed
                    // XML, because XElement.Parse throws otherwise and the whole call fails
                    // through the catch below.
                    var cultureInfo = UtilityFunctions.GetDataFileCultureDetails(Path.GetFileName(FileName));
                    var metaInfofileInfo = XElement.Parse(cultureInfo);
                    metaInfofileInfo.Add(new XElement("SolutionType", SolutionType));
                    // This default is applied after the SolutionType element above was built, so
                    // that element keeps the earlier value, while the SolutionMetaData built
                    // further down sees "Default".
                    if (string.IsNullOrEmpty(SolutionType))
                    {
                        SolutionType = "Default";
                    }

                    // The FileInfo column stores the culture XML, with SolutionType appended, as
                    // escaped text inside the element rather than as nested elements; Open parses
                    // it back with XDocument.Parse.
                    metaInfo.Add(new XElement("Reviewer", Reviewer.ToString()),
                                 new XElement("TaskDueDate", DueDate),
                                 new XElement("SupportingDocumentsList", SupportingDocumentsList),
                                 new XElement("SupportingDocuments", SupportingDocuments),
                                 new XElement("RunOnErrorTxrName", RunOnErrorTxrName),
                                 new XElement("SAPSystemID", SAPSystemID),
                                 new XElement("SAPClient", SAPClient),
                                 new XElement("SheetName", SheetName),
                                 new XElement("RunReason", RunReason),
                                 new XElement("Description", FileDescription),
                                 new XElement("LinkFileName", Path.GetFileName(FileName)),
                                 new XElement("SystemPost", SystemPost.ToString()),
                                 new XElement("AutoPost", AutoPost.ToString()),
                                 new XElement("TCode", SAPObject),
                                 new XElement(MetaInfoColumns.FileAsAttachment, FileAsAttachment),
                                 new XElement(MetaInfoColumns.FileInfo, metaInfofileInfo.ToString())
                                        );

                    // The range test excludes exactly DateTime.MinValue and DateTime.MaxValue,
                    // which keeps those sentinel values from being converted to UTC and written
                    // out.
                    if (ScheduleDateTime != null && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                    {
                        DateTime timeinUTC = ScheduleDateTime.Value.ToUniversalTime();
                        metaInfo.Add(new XElement("RunDateTime", timeinUTC));
                        // The schedule text lists minute, hour, day, month and year without zero
                        // padding, then "*". For example, a UTC time of 14:05 on day 3 of month 7
                        // gives "5 14 3 7" followed by the year and " *".
                        metaInfo.Add(new XElement("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", timeinUTC.Minute.ToString(), timeinUTC.Hour.ToString(), timeinUTC.Day.ToString(), timeinUTC.Month.ToString(), timeinUTC.Year.ToString())));
                    }
                }
                else
                {
                    // Template rows get only a minimal DataFileInfo element carrying SolutionType,
                    // serialized as text in the FileInfo column.
                    metaInfo.Add(new XElement(MetaInfoColumns.FileInfo, new XElement("DataFileInfo", new XElement("SolutionType", SolutionType)).ToString()));
                }

                // AllowedActions is serialized and parsed again so that its root element can be
                // inspected and, if needed, wrapped without altering the stored XDocument.
                var solMetadata = AllowedActions;
                XElement solutionMetadataXml = null;
                if (solMetadata!= null) 
                {
                    solutionMetadataXml = XElement.Parse(solMetadata.ToString());
                    // A root already named SolutionMetaData is written as it is. A root with any
                    // name other than the two tested here also passes through unchanged.
                    if (solutionMetadataXml.Name.LocalName.Equals("SolutionMetaData"))
                    {
                        
                    }
                    else if (solutionMetadataXml.Name.LocalName.Equals("AllowedActions"))
                    {
                        // A bare AllowedActions root is wrapped so the output always has
                        // SolutionMetaData at the top with SolutionType beside the actions.
                        solutionMetadataXml = new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType),solutionMetadataXml);

                    }
                }
                else
                {
                    // With no AllowedActions, the trailing null content is ignored by XElement, so
                    // the result holds only SolutionType.
                    solutionMetadataXml = new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType),null);

                }
                metaInfo.Add(new XElement(Talberen.Core.FinxServiceProxy.Data.UtilityClasses.MetaInfoColumns.SolutionProps, solutionMetadataXml.ToString()));

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return metaInfo;
        }

        /// <summary>
        /// Dictionary form of the same columns as GetMetaInfo, with different value types. UniqueID
        /// stays a Guid, RunDateTime stays a DateTime, and FileInfo holds the raw culture string
        /// without SolutionType. There is no vti_title, LinkFileName or SolutionProps entry.
        /// Dictionary.Add throws on a repeated key, and any exception comes back as a plain
        /// Exception with only the message.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfo = new Dictionary<string, object>();

            try
            {
                metaInfo.Add("Title", Title);
                metaInfo.Add("ShuttleFilePath", ShuttleFilePath);
                metaInfo.Add("ShuttleFileVersion", ShuttleFileVersion);
                metaInfo.Add("Comments", Comments);
                metaInfo.Add(MetaInfoColumns.Guid, UniqueID);
                metaInfo.Add("ContentType", ContentType);
                metaInfo.Add("Status", Status);
                metaInfo.Add("Url", FileDestination);
                metaInfo.Add("DataReviewProcess", DataReviewProcess);

                if (ContentType.Equals("DataFileDoc"))
                {

                    metaInfo.Add("Reviewer", Reviewer.ToString());
                    metaInfo.Add("TaskDueDate", DueDate.ToString());
                    // These two are the only data-file columns checked for null before calling
                    // ToString; the remaining ToString calls require non-null values.
                    if (SupportingDocumentsList != null)
                    {
                        metaInfo.Add("SupportingDocumentsList", SupportingDocumentsList.ToString());
                    }

                    if (SupportingDocuments != null)
                    {

                        metaInfo.Add("SupportingDocuments", SupportingDocuments.ToString());
                    }
                    metaInfo.Add("RunOnErrorTxrName", RunOnErrorTxrName.ToString());
                    metaInfo.Add("SAPSystemID", SAPSystemID.ToString());
                    metaInfo.Add("SAPClient", SAPClient.ToString());
                    metaInfo.Add("SheetName", SheetName.ToString());
                    metaInfo.Add("RunReason", RunReason.ToString());
                    metaInfo.Add("Description", FileDescription.ToString());
                    metaInfo.Add("SystemPost", SystemPost.ToString());
                    metaInfo.Add("AutoPost", AutoPost.ToString());
                    metaInfo.Add("TCode", SAPObject.ToString());
                    metaInfo.Add(MetaInfoColumns.FileAsAttachment, FileAsAttachment.ToString());
                    // Unlike GetMetaInfo, this passes the culture string through unparsed, so
                    // malformed XML does not fail here.
                    metaInfo.Add(MetaInfoColumns.FileInfo, UtilityFunctions.GetDataFileCultureDetails(Path.GetFileName(FileName)));


                    if (ScheduleDateTime != null && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                    {
                        DateTime timeinUTC = ScheduleDateTime.Value.ToUniversalTime();

                        // The UTC time is stored as a DateTime object while ScheduleDateTime gets
                        // the same cron-style text built in GetMetaInfo.
                        metaInfo.Add("RunDateTime", timeinUTC);
                        metaInfo.Add("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", timeinUTC.Minute.ToString(), timeinUTC.Hour.ToString(), timeinUTC.Day.ToString(), timeinUTC.Month.ToString(), timeinUTC.Year.ToString()));
                    }
                }

            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }

            return metaInfo;
        }

        /// <summary>
        /// Builds a flat column set with no ContentType branching: LinkFileName comes from
        /// FileLocalPath rather than FileName, ContentType is read from the field directly, Runner
        /// is included, and AutoPost and SystemPost stay boolean objects while FileAsAttachment is
        /// converted to text.
        /// </summary>
        public Dictionary<string, object> GetMetaInfoDictionary_ForOneStepAndTwoStep()
        {
            Dictionary<string, object> metaInfo = new Dictionary<string, object>();

            try
            {
                metaInfo.Add("LinkFileName", Path.GetFileName(FileLocalPath));
                metaInfo.Add("vti_title", Title);
                metaInfo.Add("Reviewer", Reviewer);
                metaInfo.Add("Comments", Comments);
                metaInfo.Add("SupportingDocumentsList", SupportingDocumentsList);
                metaInfo.Add("SupportingDocuments", SupportingDocuments);
                metaInfo.Add("RunOnErrorTxrName", RunOnErrorTxrName);
                metaInfo.Add("ShuttleFilePath", ShuttleFilePath);
                metaInfo.Add("ShuttleFileVersion", ShuttleFileVersion);
                metaInfo.Add("ContentType", _contentType);
                metaInfo.Add("RunReason", RunReason);
                metaInfo.Add("Runner", Runner);
                metaInfo.Add("AutoPost", AutoPost);
                metaInfo.Add("SAPSystemID", SAPSystemID);
                metaInfo.Add("SAPClient", SAPClient);
                metaInfo.Add("SystemPost", SystemPost);
                metaInfo.Add(MetaInfoColumns.FileAsAttachment, FileAsAttachment.ToString());

                if (ScheduleDateTime != null && ScheduleDateTime > DateTime.MinValue && ScheduleDateTime < DateTime.MaxValue)
                {
                    DateTime timeinUTC = ScheduleDateTime.Value.ToUniversalTime();

                    metaInfo.Add("RunDateTime", timeinUTC);
                    metaInfo.Add("ScheduleDateTime", string.Format("{0} {1} {2} {3} {4} *", timeinUTC.Minute.ToString(), timeinUTC.Hour.ToString(), timeinUTC.Day.ToString(), timeinUTC.Month.ToString(), timeinUTC.Year.ToString()));
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }

            return metaInfo;
        }

        /// <summary>
        /// Loads fields from a property bag. FILENAME gives the path, CONTENTTYPE, WORKFLOWHISTORY
        /// and ISTALBERENWF are read from the outer bag, and CENTRALPROPERTIES must be a dictionary
        /// of stored columns. A null or empty bag leaves the object untouched, and any exception
        /// inside the try resets fields through InitializeDocumentDefaults instead of reaching the
        /// caller.
        /// </summary>
        public override void Open(Dictionary<string, object> properties)
        {
            if (properties != null && properties.Count > 0)
            {
                object prop = string.Empty;
                object workflowHistory = string.Empty;
                object workflowdetails = string.Empty;

                // TryGetValue sets prop to null when FILENAME is absent, and this ToString runs
                // outside the try, so a non-empty bag must contain FILENAME.
                properties.TryGetValue("FILENAME", out prop);
                FileName = prop.ToString();
                FilePath = prop.ToString();

                properties.TryGetValue("CENTRALPROPERTIES", out prop);
                // The as cast yields null when CENTRALPROPERTIES is missing or is not this
                // dictionary type; the Count check below then throws inside the try and the catch
                // applies the defaults.
                Dictionary<string, object> Metadata = (prop as Dictionary<string, object>);

                string fileExtension = Path.GetExtension(FileName);

                try
                {

                    // A column dictionary with zero or one entry is treated as having no stored
                    // metadata and goes straight to InitializeDocumentDefaults.
                    if (Metadata.Count > 1)
                    {
                        // A missing WORKFLOWHISTORY entry leaves workflowHistory null, so TaskLink
                        // keeps its previous value.
                        properties.TryGetValue("WORKFLOWHISTORY", out workflowHistory);
                        _isWorkFlowInProgress = false;

                        if (Metadata.ContainsKey("Comments"))
                        {
                            if (Metadata["Comments"] != null)
                            {
                                _comments = Metadata["Comments"].ToString();
                            }
                        }

                        if (workflowHistory != null)
                        {
                            TaskLink = workflowHistory.ToString();
                        }

                        // The escaped column name wins over CreatedBy; the CreatedBy fallback has
                        // no null check, so a null value there throws and triggers the defaults.
                        if (Metadata.ContainsKey("Created_x0020_By"))
                        {
                            if (Metadata["Created_x0020_By"] != null)
                            {
                                _createdBy = UtilityFunctions.RemoveEscapeSequence(Metadata["Created_x0020_By"].ToString());
                            }
                        }
                        else if (Metadata.ContainsKey("CreatedBy"))
                        {
                            _createdBy = Metadata["CreatedBy"].ToString();
                        }

                        // Status is read here and again further down, where an empty or missing
                        // value is replaced by a default chosen from the workflow flag.
                        if (Metadata.ContainsKey("Status"))
                        {
                            if (Metadata["Status"] != null)
                            {
                                _status = Metadata["Status"].ToString();
                            }
                        }

                        // vti_title is applied first, and a non-null Title column read later
                        // overwrites it.
                        if (Metadata.ContainsKey("vti_title"))
                        {
                            if (Metadata["vti_title"] != null)
                            {
                                _title = Metadata["vti_title"].ToString();
                            }
                        }

                        // The same column value feeds both ScriptStoreId and the inherited
                        // LibraryId.
                        if (Metadata.ContainsKey("ScriptStoreId"))
                        {
                            if (Metadata["ScriptStoreId"] != null)
                            {
                                ScriptStoreId = Metadata["ScriptStoreId"].ToString();
                                LibraryId = Metadata["ScriptStoreId"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("CreatedDate"))
                        {
                            if (Metadata["CreatedDate"] != null)
                            {
                                _createdOn = Metadata["CreatedDate"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("ModifiedDate"))
                        {
                            if (Metadata["ModifiedDate"] != null)
                            {
                                _lastModified = Metadata["ModifiedDate"].ToString();
                                LastUsedOn = Metadata["ModifiedDate"].ToString();
                            }
                        }
                        

                        // ContentType comes from the outer property bag, not from the column
                        // dictionary, and decides which branch the metadata writers take later.
                        if (properties.ContainsKey("CONTENTTYPE"))
                        {
                            if (properties["CONTENTTYPE"] != null)
                            {
                                ContentType = properties["CONTENTTYPE"].ToString();
                            }
                        }
                       

                        if (Metadata.ContainsKey("File_x0020_Size"))
                        {
                            if (Metadata["File_x0020_Size"] != null)
                            {
                                int sz = 0;
                                int.TryParse(Metadata["File_x0020_Size"].ToString(), out sz);
                                // sz / 1024 is integer division before the assignment to double,
                                // so 1536 bytes gives 1 and the text "1 Kb"; an unparsable size
                                // leaves sz at 0 and gives "0 Kb".
                                double sizeInKb = sz / 1024;
                                _fileSize = sizeInKb.ToString() + " Kb";
                            }
                        }

                        if (Metadata.ContainsKey("Version"))
                        {
                            if (Metadata["Version"] != null)
                            {
                                _version = Metadata["Version"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("ShuttleFilePath"))
                        {
                            if (Metadata["ShuttleFilePath"] != null)
                            {
                                _shuttleFilePath = Metadata["ShuttleFilePath"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("ShuttleFileVersion"))
                        {
                            if (Metadata["ShuttleFileVersion"] != null)
                            {
                                _shuttleFileVersion = Metadata["ShuttleFileVersion"].ToString();
                            }
                        }

                        // Both supporting-document columns must be present and non-null; if either
                        // is missing, neither field changes.
                        if ((Metadata.ContainsKey("SupportingDocumentsList")) && (Metadata.ContainsKey("SupportingDocuments")))
                        {
                            if ((Metadata["SupportingDocumentsList"] != null) && (Metadata["SupportingDocuments"] != null))
                            {
                                _supportingDocumentsList = Metadata["SupportingDocumentsList"].ToString();
                                _supportingDocuments = Metadata["SupportingDocuments"].ToString();
                            }
                        }
                      

                        if (Metadata.ContainsKey("RunOnErrorTxrName"))
                        {
                            if (Metadata["RunOnErrorTxrName"] != null)
                            {
                                _runOnErrorTxrName = Metadata["RunOnErrorTxrName"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("FileId"))
                        {
                            if (Metadata["FileId"] != null)
                            {
                                DataFileId = Metadata["FileId"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("StoreId"))
                        {
                            if (Metadata["StoreId"] != null)
                            {
                                StoreRefId = Metadata["StoreId"].ToString();
                            }
                        }

                        // Null, empty or missing values give false. Convert.ToBoolean accepts
                        // "True" or "False" in any letter case, and any other text throws
                        // FormatException, which falls to the outer catch and the defaults.
                        if (Metadata.ContainsKey("AutoPost"))
                        {
                            if (Metadata["AutoPost"] != null)
                            {
                                if (Metadata["AutoPost"].ToString().Length > 0)
                                {
                                    _autoPost = Convert.ToBoolean(Metadata["AutoPost"].ToString());
                                }
                                else
                                {
                                    _autoPost = false; ;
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

                        // Same rules as AutoPost: null, empty or missing gives false, and text
                        // other than true or false throws into the outer catch.
                        if (Metadata.ContainsKey("SystemPost"))
                        {
                            if (Metadata["SystemPost"] != null)
                            {
                                if (Metadata["SystemPost"].ToString().Length > 0)
                                {
                                    _systemPost = Convert.ToBoolean(Metadata["SystemPost"].ToString());
                                }
                                else
                                {
                                    _systemPost = false; ;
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

                        if ((Metadata.ContainsKey("SAPSystemID")) && (Metadata["SAPSystemID"] != null))
                        {
                            _sapSystemID = Metadata["SAPSystemID"].ToString();
                            // Once SAPSystemID is present, the SAPClient key must exist too,
                            // because indexing a missing key throws KeyNotFoundException and sends
                            // the load to the defaults.
                            _sapClient = Metadata["SAPClient"] != null ? Metadata["SAPClient"].ToString() : string.Empty;
                        }

                        if (Metadata.ContainsKey(MetaInfoColumns.FileAsAttachment))
                        {
                            if (Metadata[MetaInfoColumns.FileAsAttachment] != null)
                            {
                                string fileAsAttachmentValue = Metadata[MetaInfoColumns.FileAsAttachment].ToString();

                                if (!string.IsNullOrEmpty(fileAsAttachmentValue))
                                {
                                    // Boolean.Parse throws on anything other than true or false in
                                    // any case, which ends the load in the defaults; an empty
                                    // value leaves FileAsAttachment unchanged.
                                    FileAsAttachment = Boolean.Parse(Metadata[MetaInfoColumns.FileAsAttachment].ToString());
                                }
                             }
                        }

                        if (Metadata.ContainsKey("ApprovalError"))
                        {
                            if (Metadata["ApprovalError"] != null)
                            {
                                string approvalError_value = Metadata["ApprovalError"].ToString();

                                if (!string.IsNullOrEmpty(approvalError_value))
                                {
                                    // Only a non-empty ApprovalError overwrites the denial text,
                                    // so an empty stored value keeps whatever was there.
                                    _approvalDenied = Metadata["ApprovalError"].ToString();
                                }
                                
                            }
                        }

                         // A Reviewer column that is present but empty blocks the ReviewerId
                         // fallback and leaves Reviewer unchanged.
                         if (Metadata.ContainsKey("Reviewer"))
                        {
                            if (Metadata["Reviewer"] != null)
                            {
                                string reviewer_value = Metadata["Reviewer"].ToString();

                                if (!string.IsNullOrEmpty(reviewer_value))
                                {
                                    Reviewer = Metadata["Reviewer"].ToString();
                                }
                               
                            }
                        }
                        else if (Metadata.ContainsKey("ReviewerId"))
                        {
                            if (Metadata["ReviewerId"] != null)
                            {
                                Reviewer = Metadata["ReviewerId"].ToString();
                            }
                        }
                       
                        if (Metadata.ContainsKey("RunDateTime"))
                        {
                            if (Metadata["RunDateTime"] != null)
                            {
                                DateTime timeinUTC;
                                // A failed parse leaves timeinUTC at DateTime.MinValue, which the
                                // next check skips, so ScheduleDateTime keeps its previous value.
                                DateTime.TryParse(Metadata["RunDateTime"].ToString(), out timeinUTC);
                                if (timeinUTC != DateTime.MinValue)
                                {
                                    ScheduleDateTime = timeinUTC.ToLocalTime();
                                }
                            }
                        }

                        if (Metadata.ContainsKey("RunReason"))
                        {
                            if (Metadata["RunReason"] != null)
                            {
                                string runReason_value = Metadata["RunReason"].ToString();

                                if (!string.IsNullOrEmpty(runReason_value))
                                {
                                    _runReason = Metadata["RunReason"].ToString();
                                }
                              
                            }
                        }

                        if (Metadata.ContainsKey(MetaInfoColumns.Guid))
                        {
                            if (Metadata[MetaInfoColumns.Guid] != null)
                            {
                                // The Guid constructor throws on malformed text, which abandons
                                // the rest of the load and applies the defaults.
                                UniqueID = new Guid(Metadata[MetaInfoColumns.Guid].ToString());
                            }
                        }
                        if (Metadata.ContainsKey("DataReviewProcess"))
                        {
                            if (Metadata["DataReviewProcess"] != null)
                            {
                                DataReviewProcess = Metadata["DataReviewProcess"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("DataReviewProcessName"))
                        {
                            if (Metadata["DataReviewProcessName"] != null)
                            {
                                DataReviewProcessId = Metadata["DataReviewProcessName"].ToString();
                            }
                        }

                        if (Metadata.ContainsKey("Title"))
                        {
                            if (Metadata["Title"] != null)
                            {
                                Title = Metadata["Title"].ToString();
                            }
                        }

                        // Convert.ToBoolean on a null object returns false, so a present but null
                        // column gives false here rather than an error.
                        if(Metadata.ContainsKey("IsServerFile"))
                            isServerFile = Convert.ToBoolean(Metadata["IsServerFile"]);

                        if (Metadata.ContainsKey("ScriptVersion"))
                        {
                            // This ToString has no null check; a null ScriptVersion throws and
                            // sends the load to the defaults.
                            _scriptVersion = Metadata["ScriptVersion"].ToString();
                        }

                        if (Metadata.ContainsKey("IsWorkFlowInProgress"))
                        {
                            // Sets the internal and the public workflow flags to the same value,
                            // and marks that the value came from stored data.
                            IsWorkFlowInProgress = IsWorkflowInprogress = Convert.ToBoolean(Metadata["IsWorkFlowInProgress"]);
                            IsWorkflowSet = true;
                        }
                        
                        bool isWSWorkflowTask = false;
                        // ISTALBERENWF comes from the outer property bag. A missing or null value
                        // counts as false. It only affects the default status chosen below.
                        properties.TryGetValue("ISTALBERENWF", out workflowdetails);
                        if (workflowdetails != null)
                        {
                            isWSWorkflowTask = Convert.ToBoolean(workflowdetails);
                        }

                        // A non-empty stored Status always wins; only a missing, null or empty one
                        // falls back to the workflow-based default.
                        if (Metadata.ContainsKey("Status") && Metadata["Status"] != null && !string.IsNullOrEmpty(Metadata["Status"].ToString()))
                        {
                            Status = Metadata["Status"].ToString();
                        }
                        else
                        {
                            SetDefaultStatusBasedOnTask(isWSWorkflowTask);
                        }

                        if (Metadata.ContainsKey("Runner"))
                        {
                            if (Metadata["Runner"] != null)
                            {
                                string runner_Name = Metadata["Runner"].ToString();
                                int runnerId = -1;
                                // A value such as "12;#Jane" yields RunnerId 12 and runner "Jane"
                                // after the '#'. A plain "7" yields RunnerId 7, and because
                                // IndexOf('#') is -1, Substring(0) keeps "7". Non-numeric text
                                // without ';' leaves RunnerId 0 and the name unchanged.
                                if (runner_Name.Contains(";"))
                                {
                                    // Convert.ToInt32 throws when the text before ';' is not an
                                    // integer, which ends the load in the defaults.
                                    runnerId = Convert.ToInt32(runner_Name.Split(';')[0]);
                                }
                                else { Int32.TryParse(runner_Name, out runnerId); }
                                RunnerId = runnerId;
                                if (runnerId != -1 && runnerId != 0)
                                {
                                    runner_Name = runner_Name.Substring(runner_Name.IndexOf('#') + 1);
                                }
                                _runner = runner_Name;
                            }
                        }
                        else if (Metadata.ContainsKey("RunnerId"))
                        {
                            // Only reached when there is no Runner column. The id text becomes the
                            // runner name, and RunnerId is left as it was.
                            if (Metadata["RunnerId"] != null)
                            {
                                string _runnerId = Metadata["RunnerId"].ToString();
                                _runner = _runnerId;
                            }
                            else
                            {
                                _runner = string.Empty;
                            }
                        }

                        object metaInfo = null;
                        Metadata.TryGetValue(MetaInfoColumns.FileInfo, out metaInfo);
                        if (metaInfo != null)
                        {
                            // Errors in the stored FileInfo XML are swallowed here, so
                            // SolutionType simply keeps its previous value and the load continues.
                            try
                            {
                                if (!string.IsNullOrEmpty(metaInfo.ToString()))
                                {
                                    XDocument xDoc = XDocument.Parse(metaInfo.ToString());
                                    // A SolutionType element that is missing or whitespace-only
                                    // does not overwrite the current SolutionType.
                                    if (xDoc.Root.Element("SolutionType") != null && !string.IsNullOrWhiteSpace(xDoc.Root.Element("SolutionType").Value))
                                    {
                                        SolutionType = xDoc.Root.Element("SolutionType").Value;
                                    }
                                }


                            }
                            catch
                            {
                            }
                        }

                        object allowedActions = null;
                        Metadata.TryGetValue(MetaInfoColumns.SolutionProps, out allowedActions);
                        if (allowedActions != null)
                        {
                            // Unparsable SolutionProps text is ignored and AllowedActions keeps
                            // its previous value. Parsed XML is stored as it is, with whatever
                            // root it has, and GetMetaInfo wraps it later if needed.
                            try
                            {
                                if (!string.IsNullOrEmpty(allowedActions.ToString()))
                                {
                                    XDocument xDoc = XDocument.Parse(allowedActions.ToString());
                                    AllowedActions = xDoc;
                                }


                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        InitializeDocumentDefaults();
                    }
                }
                catch (Exception)
                {
                    // Any exception from the column reads lands here. Fields already assigned
                    // before the failure keep their new values, except those
                    // InitializeDocumentDefaults resets.
                    InitializeDocumentDefaults();
                }
                finally
                {
                    // This clears only the local reference; the caller's dictionary is neither
                    // changed nor cleared.
                    Metadata = null;
                }
            }
        }

        /// <summary>
        /// Chooses Review when the outer workflow flag is set or DataReviewProcess equals "Custom
        /// Workflow" ignoring case; otherwise DataRequired. Open calls it after DataReviewProcess
        /// has been read, so the order of those two steps matters.
        /// </summary>
        private void SetDefaultStatusBasedOnTask(bool isWSWorkflowTask)
        {
            if (isWSWorkflowTask || DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
            {
                Status = TStatus.Review.ToString();
            }
            else
            {
                Status = TStatus.DataRequired.ToString();
            }
        }

        /// <summary>
        /// Resets only the fields listed here. Status, SystemPost, DueDate, ScheduleDateTime,
        /// FileAsAttachment and the inherited members keep their current values.
        /// </summary>
        private void InitializeDocumentDefaults()
        {
            _comments = string.Empty;
            _createdBy = string.Empty;
            // Uses _filePath, which Open has already set from FILENAME, so the title falls back to
            // the file name without its extension; for example "C:\in\Rates.xlsx" becomes "Rates",
            // and Title then reads "Rates.xlsx".
            _title = Path.GetFileNameWithoutExtension(_filePath);
            _version = string.Empty;
            _shuttleFilePath = string.Empty;
            _shuttleFileVersion  = string.Empty;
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

        #endregion

        /// <summary>
        /// Open fills this from the SolutionType element in the FileInfo column, and GetMetaInfo
        /// sets it to "Default" on the data-file branch when empty.
        /// </summary>
        public string SolutionType { get; set; }
        /// <summary>
        /// Open fills this from the SolutionProps column. GetMetaInfo reads it to build
        /// SolutionMetaData, and when it is null only SolutionType is written.
        /// </summary>
        public XDocument AllowedActions { get; set; }

        public string filetype 
        { 
            get { return _filetype; }
            set { _filetype = value; }
        }

        /// <summary>
        /// With these Newtonsoft settings, the property is left out of serialized JSON when it
        /// equals Guid.Empty.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid ReviewerId { get; set; }

        public string ScriptName { get; set; }
        public string ScriptStoreId { get; set; }
        /// <summary>
        /// Returns the stored file type, which is "Data_Template" unless the filetype property has
        /// been set.
        /// </summary>
        public override string GetFileType()
        {
            return _filetype;
        }

    }
}
