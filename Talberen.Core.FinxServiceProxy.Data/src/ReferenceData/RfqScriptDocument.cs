/*
 * Represents one script document of the .rfq type and moves its properties between this object and
 * the server's metadata. Open takes a property dictionary whose FILENAME entry names the file and
 * whose CENTRALPROPERTIES entry holds the metadata. It copies the known keys into the private
 * fields, and falls back to InitializeDefaultProperties when the metadata has one entry or fewer
 * or a conversion throws. GetMetaInfo and GetMetaInfoDictionary go the other way, writing the
 * current fields out as an XML element or a key/value dictionary. Both embed the XML built by
 * GetFileInfo and GetFileDetails, and the ClientData property combines those same two fragments.
 * Open reads ScriptProps values back from either the MetaInfoColumns.FileInfo entry or a
 * ClientData entry of that shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.ReferenceData
{
    /// <summary>
    /// Holds script document information.
    /// </summary>
    public class RfqScriptDocument : Document
    {
        /// <summary>
        /// Backs GuiDependency. Open sets it from the stored GuiDependency element, and GetFileInfo
        /// turns it into the LaunchGui label when RecordingMode is not GuiScripting.
        /// </summary>
        private bool guiDependency;
        private int _actions = 0;
        private string _approvalDate = String.Empty;
        private bool _autoPost = false;
        private string _comments = String.Empty;
        private string _createdBy = String.Empty;
        private string _dataReviewProcess = String.Empty;
        private string _dataReviewProcessname = String.Empty;
        private string _dataSourceName = String.Empty;
        /// <summary>
        /// Open fills this and _serverDataTemplatePath from the same DataTemplatePath key, but
        /// InitializeDefaultProperties clears only this one.
        /// </summary>
        private string _dataTemplatePath = String.Empty;//File Path in team server.
        private string _serverDataTemplatePath = String.Empty;//For storing dataTemplatePath retrieved from Metadata.
        private string _dataTemplateVersion = String.Empty;
        private string _dueDate = String.Empty;
        /// <summary>
        /// Open sets this and the base FileName from the same FILENAME entry, and
        /// InitializeDefaultProperties derives the default title from it.
        /// </summary>
        private string _filePath = String.Empty;//This property will be used for single file scripts. Local path where the script is located.
        private bool _isDocumentUploadType = false;
        private bool _isMultiple = false;
        private bool _isMultiSheetFile = false;
        private bool _isServerFile = false;
        private bool _isWorkFlowInProgress = false;
        private string _lastModified = String.Empty;
        private string _localPath = string.Empty;//This property will be used for multi document scripts. Local path where the script is located.        
        private string _metaInfoFilePath = String.Empty;
        /// <summary>
        /// Starts false, but Open sets it to true whenever the PublishAsWebService key is missing,
        /// null or empty, so a loaded document defaults the other way from a new one.
        /// </summary>
        private bool _publishAsWebService = false;
        private string _recordingMode = string.Empty;
        private string _reviewer = String.Empty;
        private bool _runnable = false;
        private bool _runnerRequired = false;
        private string _sapClient = String.Empty;
        private string _sapObject = String.Empty;
        private string _sapSystemID = String.Empty;
        /// <summary>
        /// Raw status text from the metadata; Open converts it into fileStatus through
        /// GetFileStatus.
        /// </summary>
        private string _status = String.Empty;
        private string _supportingDocuments = String.Empty;
        private string _supportingDocumentsList = String.Empty;
        private bool _systemPost = false;
        private string _taskLink = String.Empty;
        private bool _testRun = false;
        private string _title = String.Empty;
        /// <summary>
        /// Version label for a new document; Open replaces it with the _UIVersionString value when
        /// the metadata carries one.
        /// </summary>
        private string _version = "V1.0";
        private string sheetName = String.Empty;
        private bool lockSheet = false;
        private bool fileAsAttachment = false;
        private bool _passwordProtected = false;
        private string _inputDocuments = string.Empty;
        private string _inputFilesFolderPath = string.Empty;
        /// <summary>
        /// Starts as DataRequired and is recomputed by Open from _status whenever metadata with
        /// more than one entry is loaded, even when no Status key is present.
        /// </summary>
        private TStatus fileStatus = TStatus.DataRequired;
        /// <summary>
        /// Filled by GetClientData on every read of ClientData; it is null until the first read.
        /// </summary>
        private string clientData;
        private string dataTemplateStoreRefId;
        private string dataTemplateName;
        private bool _IsRevisedDoc = false;
        private string connectionName = string.Empty;


        /// <summary>
        /// Written into ScriptProps by GetFileInfo, where null, empty or Default all become
        /// Default, and into the SolutionProps element of GetMetaInfo; Open reads it back only from
        /// the FileInfo XML.
        /// </summary>
        public string SolutionType { get; set; }
        public Guid ReviewerId { get; set; } //Reviewer ID used for Subscription        
        /// <summary>
        /// Set by Open from the ParentFileId metadata key.
        /// </summary>
        public string ScriptId { get; set; }        
        /// <summary>
        /// Only Open can set this, from the ParentFileName metadata key; otherwise it stays null.
        /// </summary>
        public string ParentFileName { get; private set; }

        /// <summary>
        /// Contains file status.
        /// </summary>
        public int Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        /// <summary>
        /// Contains the date of approval.
        /// </summary>
        public string ApprovalDate
        {
            // Open never fills this, and both GetMetaInfo and GetMetaInfoDictionary write an empty
            // ApprovalDate whatever value is held here.
            get
            {
                return _approvalDate;
            }
            set
            {
                _approvalDate = value;
            }
        }

        /// <summary>
        /// Content contains if the file needs to be autoposted.
        /// </summary>
        public bool AutoPost
        {
            // Read by Open from the AutoPost key but not written back by GetMetaInfo or
            // GetMetaInfoDictionary.
            get
            {
                return _autoPost;
            }
            set
            {
                _autoPost = value;
            }
        }

        /// <summary>
        /// Contains the comments of the script task assignment.
        /// </summary>
        public string Comments
        {
            // Loaded from the Comments key, written back under the same key, and cleared by
            // InitializeDefaultProperties.
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
            }
        }

        /// <summary>
        /// Name of the author of the script
        /// </summary>
        public string CreatedBy
        {
            // Open prefers the Created_x0020_By key over CreatedBy; a reset to defaults clears it.
            get
            {
                return _createdBy;
            }
            set
            {
                _createdBy = value;
            }
        }

        /// <summary>
        /// Contains the data review id
        /// </summary>
        public string DataReviewProcess
        {
            // When Open runs with MetaInfoPropertiesNoRefill set, this value decides
            // RunnerRequired; a reset clears it.
            get
            {
                return _dataReviewProcess;
            }
            set
            {
                _dataReviewProcess = value;
            }
        }

        /// <summary>
        /// Contains the data review name.
        /// </summary>
        public string DataReviewProcessName
        {
            get
            {
                return _dataReviewProcessname;
            }
            set
            {
                _dataReviewProcessname = value;
            }
        }

        /// <summary>
        /// GetMetaInfo and GetMetaInfoDictionary call Equals on this value, so it must not be null
        /// when they run. XMLForms, in any case, makes them blank the template path and version.
        /// </summary>
        public string DataSource
        {
            get
            {
                return _dataSourceName;
            }
            set
            {
                _dataSourceName = value;
            }
        }

        /// <summary>
        /// Contains the path of the data template associated with this file.
        /// </summary>
        public string DataTemplatePath
        {
            // Written to metadata only when DataSource is not XMLForms; Open loads it and
            // InitializeDefaultProperties clears it.
            get
            {
                return _dataTemplatePath;
            }
            set
            {
                _dataTemplatePath = value;
            }
        }

        /// <summary>
        /// Contains the path of the server's data template associated with this file.
        /// </summary>
        public string ServerDataTemplatePath
        {
            // Keeps the path exactly as read from metadata; nothing in this class clears it or
            // writes it out.
            get
            {
                return _serverDataTemplatePath;
            }
            set
            {
                _serverDataTemplatePath = value;
            }
        }

        /// <summary>
        /// Contains the version of the data template associated with this file.
        /// </summary>
        public string DataTemplateVersion
        {
            // Not cleared by InitializeDefaultProperties, so a reset keeps the last loaded
            // version.
            get
            {
                return _dataTemplateVersion;
            }
            set
            {
                _dataTemplateVersion = value;
            }
        }

        /// <summary>
        /// Stored in metadata under the name TaskDueDate and read back from the same key.
        /// </summary>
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

        /// <summary>
        /// Contains the local path of the file to be associated with this file.
        /// </summary>
        public string FilePath
        {
            // Open sets this to the FILENAME value, the same text it gives the base FileName.
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Contains the status of the script.
        /// </summary>
        public TStatus FileStatus
        {
            // Open recalculates this from the Status text, so a value set here is replaced on the
            // next load that has metadata.
            get
            {
                return fileStatus;
            }
            set
            {
                fileStatus = value;
            }
        }

        /// <summary>
        /// Contains if the document is uploaded from Document Uploader.
        /// </summary>
        public bool IsDocumentUploadType
        {
            // Open converts the stored value with Convert.ToBoolean, so only true or false text,
            // in any case, is accepted.
            get
            {
                return _isDocumentUploadType;
            }
            set
            {
                _isDocumentUploadType = value;
            }
        }

        /// <summary>
        /// Contains if the file is multi document file or single file.
        /// </summary>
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

        /// <summary>
        /// Contains if the file is a multi-sheet file or not.
        /// </summary>
        public bool IsMultiSheetFile
        {
            get
            {
                return _isMultiSheetFile;
            }
            set
            {
                _isMultiSheetFile = value;
            }
        }

        /// <summary>
        /// Contains if the file shoudl be opened from server or not.
        /// </summary>
        public bool IsServerFile
        {
            get
            {
                return _isServerFile;
            }
            set
            {
                _isServerFile = value;
            }
        }

        /// <summary>
        /// Contains if the file is in a Workflow stage or not.
        /// </summary>
        public bool IsWorkFlowInProgress
        {
            // Set by Open, together with IsWorkflowSet, when the workflow key is present;
            // otherwise both keep their values.
            get
            {
                return _isWorkFlowInProgress;
            }
            set
            {
                _isWorkFlowInProgress = value;
            }
        }

        /// <summary>
        /// Contains the last modified date.
        /// </summary>
        public string LastModified
        {
            // Read from the Last_x0020_Modified key and never written back by this class.
            get
            {
                return _lastModified;
            }
            set
            {
                _lastModified = value;
            }
        }

        /// <summary>
        /// Contains the local path of the script file.
        /// </summary>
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

        /// <summary>
        /// Contains the meta info file path.
        /// </summary>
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

        /// <summary>
        /// Contains the information if the file is to be published as web service.
        /// </summary>
        public bool PublishAsWebService
        {
            // A loaded document is published unless its metadata stores an explicit false.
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
        /// Contains the recording type of the script.
        /// </summary>
        public string RecordingMode
        {
            // GetFileInfo compares this case-sensitively with GuiScripting to pick the GUI label;
            // Open does not read it back from metadata.
            get
            {
                return _recordingMode;
            }
            set
            {
                _recordingMode = value;
            }
        }

        /// <summary>
        /// Script type for this file is always ReferenceData.
        /// </summary>
        public string ScriptType
        {
            // Read-only constant with no setter, so it is the same for every instance.
            get
            {
                return "ReferenceData";
            }
        }

        /// <summary>
        /// Contains the name of the reviewer.
        /// </summary>
        public string Reviewer
        {
            // Loaded from and written to the Reviewer key, and cleared on reset.
            get
            {
                return _reviewer;
            }
            set
            {
                _reviewer = value;
            }
        }

        /// <summary>
        /// Contains the execution mode of the file.
        /// </summary>
        public bool Runable
        {
            // Loaded from the Runable key with Convert.ToBoolean and set to false on reset.
            get
            {
                return _runnable;
            }
            set
            {
                _runnable = value;
            }
        }

        /// <summary>
        /// Contains if the file needs to be tested.
        /// </summary>
        public bool RunnerRequired
        {
            // Either copied from metadata or, under MetaInfoPropertiesNoRefill, derived from
            // DataReviewProcess; a reset sets it to false.
            get
            {
                return _runnerRequired;
            }
            set
            {
                _runnerRequired = value;
            }
        }

        /// <summary>
        /// Contains the SAP client in case of BDC file type.
        /// </summary>
        public string SAPClient
        {
            // Open sets this only alongside SAPSystemID, and a null SAPClient value becomes an
            // empty string.
            get
            {
                return _sapClient;
            }
            set
            {
                _sapClient = value;
            }
        }

        /// <summary>
        /// Contains the file extension of the script.
        /// </summary>
        public string FileExtension
        {
            // Constant .rfq for every instance; there is no setter.
            get
            {
                return ".rfq";
            }
        }

        /// <summary>
        /// Contains SAP Transaction Code in case of Transaction file type.
        /// </summary>
        public string SAPObject
        {
            // Stored in metadata under the name TCode.
            get
            {
                return _sapObject;
            }
            set
            {
                _sapObject = value;
            }
        }

        /// <summary>
        /// Contains the SAP system in which the file will be tested.
        /// </summary>
        public string SAPSystemID
        {
            // Set by Open only when the SAPSystemID key exists with a non-null value; not written
            // back by this class.
            get
            {
                return _sapSystemID;
            }
            set
            {
                _sapSystemID = value;
            }
        }

        /// <summary>
        /// Contains the current status of the file.
        /// </summary>
        public string Status
        {
            // Raw text behind FileStatus; Open copies it from the Status key.
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }


        /// <summary>
        /// Contains the name of the document uploaded while creating a script in Document Uploader.
        /// </summary>
        public string InputDocuments
        {
            // Written as InputFiles in both metadata forms; Open does not read it back.
            get
            {
                return _inputDocuments;
            }
            set
            {
                _inputDocuments = value;
            }
        }


        /// <summary>
        /// Contains the folder path from which, Document Uploader looks for documents to upload.
        /// </summary>
        public string InputFilesFolderPath
        {
            // Written and read under the same InputFilesFolderPath key.
            get
            {
                return _inputFilesFolderPath;
            }
            set
            {
                _inputFilesFolderPath = value;
            }
        }



        /// <summary>
        /// Contains the supporting documents associated with the script task assignment.
        /// </summary>
        public string SupportingDocuments
        {
            // Round-trips through the SupportingDocuments key and is cleared on reset.
            get
            {
                return _supportingDocuments;
            }
            set
            {
                _supportingDocuments = value;
            }
        }

        /// <summary>
        /// Contains the list of the supporting documents associated with the script task assignment.
        /// </summary>
        public string SupportingDocumentsList
        {
            // Round-trips through the SupportingDocumentsList key and is cleared on reset.
            get
            {
                return _supportingDocumentsList;
            }
            set
            {
                _supportingDocumentsList = value;
            }
        }

        /// <summary>
        /// Content contains if the file needs to be system post.
        /// </summary>
        public bool SystemPost
        {
            // Read from metadata by the same rules as AutoPost, with absent or empty meaning
            // false, and not written back.
            get
            {
                return _systemPost;
            }
            set
            {
                _systemPost = value;
            }
        }

        /// <summary>
        /// Contains the link of the task.
        /// </summary>
        public string TaskLink
        {
            // Filled from the WORKFLOWHISTORY entry of the property dictionary rather than from
            // the metadata, and cleared on reset.
            get
            {
                return _taskLink;
            }
            set
            {
                _taskLink = value;
            }
        }

        /// <summary>
        /// Content contains if the file needs to be tested in the Test system.
        /// </summary>
        public bool TestRun
        {
            get
            {
                return _testRun;
            }
            set
            {
                _testRun = value;
            }
        }

        /// <summary>
        /// Contains the title of the file.
        /// </summary>
        public string Title
        {
            // GetMetaInfo writes this as both Title and vti_title, and GetFileInfo writes it under
            // the ScriptName element; on reset it becomes the file name without extension.
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Written into ScriptProps by GetFileInfo; Open does not read it back.
        /// </summary>
        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; }
        }

        /// <summary>
        /// Open reads it back from the FileInfo XML or, if that entry is missing, from ClientData.
        /// </summary>
        public bool LockSheet
        {
            get { return lockSheet; }
            set { lockSheet = value; }
        }

        /// <summary>
        /// A stored label of None loads as false, and any other nonblank label loads as true.
        /// </summary>
        public bool GuiDependency
        {
            get { return guiDependency; }
            set { guiDependency = value; }
        }

        /// <summary>
        /// Defaults to V1.0 and is replaced by _UIVersionString when Open finds that key.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Open sets this only for a nonempty stored value, which it parses with Boolean.Parse.
        /// </summary>
        public bool FileAsAttachment
        {
            get { return fileAsAttachment; }
            set { fileAsAttachment = value; }
        }

        /// <summary>
        /// Contains the password informations for the file
        /// </summary>
        public bool PasswordProtected
        {
            // Travels inside the FileProperties XML from GetFileDetails and is restored by
            // ReadXDoc.
            get
            {
                return _passwordProtected;
            }

            set
            {
                _passwordProtected = value;
            }
        }

        /// <summary>
        /// Each read rebuilds the string from the current property values before returning it, so
        /// the value always reflects the latest settings.
        /// </summary>
        public string ClientData
        {
            get
            {
                GetClientData();
                return clientData;
            }
        }

        public string DataTemplateStoreRefId
        {
            get
            {
                return dataTemplateStoreRefId;
            }

            set
            {
                dataTemplateStoreRefId = value;
            }
        }

        public string DataTemplateName
        {
            get
            {
                return dataTemplateName;
            }

            set
            {
                dataTemplateName = value;
            }
        }

        /// <summary>
        /// check if workflow status is set.
        /// </summary>
        public bool IsWorkflowSet { get; set; }
        public bool IsRevisedDoc
        {
            get
            {
                return _IsRevisedDoc;
            }

            set
            {
                _IsRevisedDoc = value;
            }
        }

        /// <summary>
        /// Filled from the SapConnectionName key and not written back by this class.
        /// </summary>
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

        /// <summary>
        /// Builds the ShuttleFiles element used as metadata. Title is written twice, as Title and
        /// as vti_title, and ApprovalDate is always empty regardless of the ApprovalDate property.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoXML = null;
            try
            {
                // For a DataSource of XMLForms, compared case-insensitively, DataTemplatePath and
                // DataTemplateVersion are written empty. FileInfo and FileProps embed the strings
                // from GetFileInfo and GetFileDetails. SolutionProps holds a SolutionMetaData
                // element converted to a string, so it is stored as escaped text rather than as
                // child elements.
                metaInfoXML = new XElement("ShuttleFiles",//Common
                                    new XElement("Title", Title),
                                    new XElement("vti_title", Title),
                                    new XElement("LinkFileName", Path.GetFileName(this.FileName)),
                                    new XElement("TCode", this.SAPObject),
                                    new XElement("DataSourceName", this.DataSource),
                                    new XElement("Reviewer", this.Reviewer),
                                    new XElement("ApprovalDate", String.Empty),
                                    new XElement("TaskDueDate", DueDate),
                                    new XElement("Comments", Comments),
                                    new XElement("SupportingDocumentsList", SupportingDocumentsList),
                                    new XElement("SupportingDocuments", SupportingDocuments),
                                    new XElement("DataTemplatePath", DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : DataTemplatePath),
                                    new XElement("DataTemplateVersion", DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase) ? String.Empty : DataTemplateVersion),
                                    new XElement("ContentType", "ShuttleFileDoc"),
                                    new XElement("Url", this.FileDestination),
                                    new XElement("RecordingMode", this.RecordingMode),
                                    new XElement("Description", this.FileDescription),
                                    new XElement("InputFiles", InputDocuments),
                                    new XElement("InputFilesFolderPath", InputFilesFolderPath),
                                    new XElement("IsDocumentUploadType", this.IsDocumentUploadType),
                                    new XElement(MetaInfoColumns.Guid, UniqueID),
                                    new XElement("PublishAsWebService", this.PublishAsWebService),
                                    new XElement("FileInfo", GetFileInfo()),
                                    new XElement("FileProps", GetFileDetails()),//Solution Properties
                                    new XElement(MetaInfoColumns.SolutionProps, new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType)).ToString())
                                 );
            }
            catch (Exception ex)
            {
                // A failure reaches callers as a plain Exception carrying only the message; the
                // original exception type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
            return metaInfoXML;
        }

        /// <summary>
        /// Returns the same metadata as GetMetaInfo in dictionary form, with these differences:
        /// Title here is the file name with extension rather than the Title property, and
        /// vti_title, Description and SolutionProps are left out.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> resultDictionary = new Dictionary<string, object>();
            try
            {
                // Example: a FileName of C:\scripts\Order.rfq gives Order.rfq for both Title and
                // LinkFileName.
                resultDictionary.Add("Title", Path.GetFileName(this.FileName));
                resultDictionary.Add("LinkFileName", Path.GetFileName(this.FileName));
                resultDictionary.Add("TCode", this.SAPObject);
                resultDictionary.Add("Reviewer", this.Reviewer);
                resultDictionary.Add("ApprovalDate", String.Empty);
                resultDictionary.Add("TaskDueDate", DueDate);
                resultDictionary.Add("Comments", Comments);
                resultDictionary.Add("SupportingDocumentsList", SupportingDocumentsList);
                resultDictionary.Add("SupportingDocuments", SupportingDocuments);
                resultDictionary.Add(MetaInfoColumns.Guid, UniqueID);
                resultDictionary.Add("ContentType", "ShuttleFileDoc");
                resultDictionary.Add("Url", this.FileDestination);
                resultDictionary.Add("DataSourceName", this.DataSource);
                resultDictionary.Add("RecordingMode", this.RecordingMode);
                resultDictionary.Add("IsDocumentUploadType", this.IsDocumentUploadType);
                resultDictionary.Add("InputFiles", this.InputDocuments);
                resultDictionary.Add("InputFilesFolderPath", this.InputFilesFolderPath);
                resultDictionary.Add("PublishAsWebService", this.PublishAsWebService);
                resultDictionary.Add("FileInfo", GetFileInfo());
                resultDictionary.Add("FileProps", GetFileDetails());

                // Applies the same XMLForms rule as GetMetaInfo, so both forms agree on when the
                // template fields are blank.
                if (DataSource.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase))
                {
                    resultDictionary.Add("DataTemplatePath", String.Empty);
                    resultDictionary.Add("DataTemplateVersion", String.Empty);
                }
                else
                {
                    resultDictionary.Add("DataTemplatePath", this.DataTemplatePath);
                    resultDictionary.Add("DataTemplateVersion", this.DataTemplateVersion);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return resultDictionary;
        }

        /// <summary>
        /// Loads this document from the property dictionary a caller passes in. A null dictionary,
        /// metadata with one entry or fewer, or an exception inside the metadata block resets the
        /// editable fields through InitializeDefaultProperties. When CENTRALPROPERTIES is absent or
        /// not a Dictionary&lt;string, object&gt;, the method returns after setting only the file
        /// name and path.
        /// </summary>
        public override void Open(Dictionary<string, object> fileProperties)
        {
            object fieldValue = null;
            // TryGetValue overwrites this initial false with null when the key is absent, hence
            // the null check before parsing.
            object metaInfoPropertiesNoRefill = false;
            object wfHistory = String.Empty;
            object isAttribute = String.Empty;
            Dictionary<string, object> metaInfo = null;
            if (fileProperties != null)
            {
                try
                {
                    fileProperties.TryGetValue("FILENAME", out fieldValue);
                    fileProperties.TryGetValue("MetaInfoPropertiesNoRefill", out metaInfoPropertiesNoRefill);//This property is true only when we retrieve the properties while posting a file or testing a file.
                    // Any text other than true in any case, including an empty string, leaves the
                    // flag false, so refilling from metadata is the default.
                    bool isMetaInfoPropertiesNoRefill = false;
                    if (metaInfoPropertiesNoRefill != null)
                    {
                        bool.TryParse(metaInfoPropertiesNoRefill.ToString(), out isMetaInfoPropertiesNoRefill);
                    }
                    // Without a FILENAME entry the ToString call throws, and the outer catch ends
                    // Open with nothing set.
                    this.FileName = fieldValue.ToString();
                    this._filePath = fieldValue.ToString();
                    string ext = Path.GetExtension(this.FileName);

                    try
                    {
                        fileProperties.TryGetValue("CENTRALPROPERTIES", out fieldValue);//This property contains the meta info xml.
                        fileProperties.TryGetValue("WORKFLOWHISTORY", out wfHistory);//This property contains all the workflow related informations.

                        // The as cast yields null for anything that is not a Dictionary<string,
                        // object>, including a missing key. The method then returns, keeping all
                        // earlier property values except FileName and FilePath.
                        metaInfo = fieldValue as Dictionary<string, object>;

                        if (metaInfo == null)
                            return;


                        // A dictionary with zero or one entry is not loaded and goes to the else
                        // branch, which resets the fields to defaults; for example, a dictionary
                        // holding only Title resets rather than loads.
                        if (metaInfo.Count > 1)
                        {
                            // The workflow history object is stored as text through String.Format,
                            // so a non-string value becomes its ToString output; without
                            // WORKFLOWHISTORY, TaskLink keeps its prior value.
                            if (wfHistory != null)
                                this.TaskLink = String.Format("{0}", wfHistory);

                            metaInfo.TryGetValue("TCode", out fieldValue);
                            if (fieldValue != null)
                            {
                                _sapObject = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("DataSourceName", out fieldValue);
                            if (fieldValue != null)
                            {
                                _dataSourceName = Convert.ToString(fieldValue);
                            }

                            // Convert.ToBoolean accepts only true or false text in any case;
                            // anything else, such as yes, throws FormatException, and the catch
                            // below resets the defaults.
                            metaInfo.TryGetValue("IsDocumentUploadType", out fieldValue);
                            if (fieldValue != null)
                            {
                                _isDocumentUploadType = Convert.ToBoolean(fieldValue.ToString());
                            }

                            metaInfo.TryGetValue("RunnerRequired", out fieldValue);
                            // When the caller asks for no refill, the stored RunnerRequired value
                            // is ignored and the flag is derived from DataReviewProcess just
                            // below.
                            if (fieldValue != null && (!isMetaInfoPropertiesNoRefill))
                            //This block of code is not require while directly retrieving file properties while posting or testing a file.
                            {
                                _runnerRequired = Convert.ToBoolean(fieldValue.ToString());
                            }

                            metaInfo.TryGetValue("DataReviewProcess", out fieldValue);
                            if (fieldValue != null)
                            {
                                _dataReviewProcess = Convert.ToString(fieldValue);
                                // Under no refill, the flag follows the review process: the text
                                // No Data Review Process, in any case, gives false, and any other
                                // value, including an empty string, gives true. If the key is
                                // absent, the flag keeps its previous value.
                                if (isMetaInfoPropertiesNoRefill)
                                {
                                    if (DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        _runnerRequired = false;
                                    }
                                    else
                                    {
                                        _runnerRequired = true;
                                    }
                                }
                            }

                            metaInfo.TryGetValue("DataReviewProcessName", out fieldValue);
                            if (fieldValue != null)
                            {
                                _dataReviewProcessname = Convert.ToString(fieldValue);
                            }

                            // A missing key, a null value and empty text all give false. Only a
                            // nonempty value is converted, so True gives true and an unparseable
                            // value throws into the reset path.
                            if (metaInfo.ContainsKey("AutoPost"))
                            {
                                if (metaInfo["AutoPost"] != null)
                                {
                                    if (metaInfo["AutoPost"].ToString().Length > 0)
                                    {
                                        _autoPost = Convert.ToBoolean(metaInfo["AutoPost"].ToString());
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

                            // Same rule as AutoPost: absent, null or empty means false.
                            if (metaInfo.ContainsKey("SystemPost"))
                            {
                                if (metaInfo["SystemPost"] != null)
                                {
                                    if (metaInfo["SystemPost"].ToString().Length > 0)
                                    {
                                        _systemPost = Convert.ToBoolean(metaInfo["SystemPost"].ToString());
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

                            // SAPClient is read only when SAPSystemID is present and non-null; a
                            // null SAPClient becomes an empty string, and a missing SAPClient key
                            // makes the indexer throw into the reset path.
                            if (metaInfo.ContainsKey("SAPSystemID") && metaInfo["SAPSystemID"] != null)
                            {
                                _sapSystemID = metaInfo["SAPSystemID"].ToString();
                                _sapClient = metaInfo["SAPClient"] != null ? metaInfo["SAPClient"].ToString() : string.Empty;
                            }

                            if (metaInfo.ContainsKey("SapConnectionName"))
                            {
                                connectionName = metaInfo["SapConnectionName"].ToString();
                            }

                            // Unlike AutoPost, a missing, null or empty value leaves
                            // FileAsAttachment unchanged, and Boolean.Parse throws on text other
                            // than true or false.
                            if (metaInfo.ContainsKey(MetaInfoColumns.FileAsAttachment))
                            {
                                if (metaInfo[MetaInfoColumns.FileAsAttachment] != null)
                                {
                                    var val = metaInfo[MetaInfoColumns.FileAsAttachment].ToString();
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        this.FileAsAttachment = Boolean.Parse(metaInfo[MetaInfoColumns.FileAsAttachment].ToString());
                                    }
                                }
                            }

                            // IsWorkflowSet becomes true only here, marking that the flag came
                            // from metadata; Convert.ToBoolean returns false for a null value.
                            if (metaInfo.ContainsKey(MetaInfoColumns.WorkflowInProgress))
                            {
                                IsWorkFlowInProgress = Convert.ToBoolean(metaInfo[MetaInfoColumns.WorkflowInProgress]);
                                IsWorkflowSet = true;
                            }

                            // FileProps holds FileProperties XML of the kind written by
                            // GetFileDetails; ReadXDoc restores PasswordProtected from it.
                            if (metaInfo.ContainsKey("FileProps"))
                            {
                                if (metaInfo["FileProps"] != null && !string.IsNullOrEmpty(metaInfo["FileProps"].ToString()))
                                {
                                    ReadXDoc(metaInfo["FileProps"].ToString());
                                }
                            }

                            metaInfo.TryGetValue("Runable", out fieldValue);
                            if (fieldValue != null)
                            {
                                _runnable = Convert.ToBoolean(fieldValue.ToString());
                            }

                            // Defaults differ from AutoPost: a missing, null or empty
                            // PublishAsWebService means true, so only an explicit false turns it
                            // off.
                            if (metaInfo.ContainsKey("PublishAsWebService"))
                            {
                                if (metaInfo["PublishAsWebService"] != null)
                                {
                                    if (metaInfo["PublishAsWebService"].ToString().Length > 0)
                                    {
                                        _publishAsWebService = Convert.ToBoolean(metaInfo["PublishAsWebService"].ToString());
                                    }
                                    else
                                    {
                                        _publishAsWebService = true;
                                    }
                                }
                                else
                                {
                                    _publishAsWebService = true;
                                }
                            }
                            else
                            {
                                _publishAsWebService = true;
                            }

                            // When the Status key is missing, _status keeps whatever it held,
                            // initially empty, and GetFileStatus still runs on it below.
                            metaInfo.TryGetValue("Status", out fieldValue);
                            if (fieldValue != null)
                            {
                                _status = Convert.ToString(fieldValue);
                            }
                            // fileStatus is derived from the status text on every load, overriding
                            // the DataRequired default.
                            fileStatus = _status.GetFileStatus();

                            metaInfo.TryGetValue("Comments", out fieldValue);
                            if (fieldValue != null)
                            {
                                _comments = Convert.ToString(fieldValue);
                            }

                            // The Created_x0020_By key wins when present and is passed through
                            // RemoveEscapeSequence; the plain CreatedBy key is used as is and only
                            // as a fallback.
                            metaInfo.TryGetValue("Created_x0020_By", out fieldValue);
                            if (fieldValue != null)
                            {
                                _createdBy = UtilityFunctions.RemoveEscapeSequence(Convert.ToString(fieldValue));
                            }
                            else
                            {
                                metaInfo.TryGetValue("CreatedBy", out fieldValue);
                                if (fieldValue != null)
                                {
                                    _createdBy = Convert.ToString(fieldValue);
                                }
                            }

                            metaInfo.TryGetValue("TaskDueDate", out fieldValue);
                            if (fieldValue != null)
                            {
                                _dueDate = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("Last_x0020_Modified", out fieldValue);
                            if (fieldValue != null)
                            {
                                _lastModified = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("Reviewer", out fieldValue);
                            if (fieldValue != null)
                            {
                                _reviewer = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("Title", out fieldValue);
                            if (fieldValue != null)
                            {
                                _title = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("SupportingDocuments", out fieldValue);
                            if (fieldValue != null)
                            {
                                _supportingDocuments = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("SupportingDocumentsList", out fieldValue);
                            if (fieldValue != null)
                            {
                                _supportingDocumentsList = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("_UIVersionString", out fieldValue);
                            if (fieldValue != null)
                            {
                                _version = Convert.ToString(fieldValue);
                            }

                            // This assigns through the Status setter, which writes the same
                            // _status field already used for fileStatus above.
                            metaInfo.TryGetValue("Status", out fieldValue);
                            if (fieldValue != null)
                            {
                                this.Status = Convert.ToString(fieldValue);
                            }

                            metaInfo.TryGetValue("ParentFileName", out fieldValue);
                            if (fieldValue != null)
                            {
                                this.ParentFileName = Convert.ToString(fieldValue);
                            }

                            // Both the editable path and ServerDataTemplatePath receive the same
                            // server value, so ServerDataTemplatePath still holds it after
                            // DataTemplatePath is later changed through its setter.
                            metaInfo.TryGetValue("DataTemplatePath", out fieldValue);
                            if (fieldValue != null)
                            {
                                _dataTemplatePath = Convert.ToString(fieldValue);
                                this.ServerDataTemplatePath = Convert.ToString(fieldValue);
                            }

                            // DataTemplateVersion is assigned both by this indexer check and by
                            // the TryGetValue below; with a non-null value, both give the same
                            // text.
                            if (metaInfo.ContainsKey("DataTemplateVersion"))
                            {
                                if (metaInfo["DataTemplateVersion"] != null)
                                {
                                    _dataTemplateVersion = metaInfo["DataTemplateVersion"].ToString();
                                }
                            }

                             metaInfo.TryGetValue("DataTemplateVersion", out fieldValue);
                             if (fieldValue != null)
                             {
                                 _dataTemplateVersion = Convert.ToString(fieldValue);
                             }

                             metaInfo.TryGetValue("Description", out fieldValue);
                             if (fieldValue != null)
                             {
                                 this.FileDescription = Convert.ToString(fieldValue);
                             }

                             // new Guid throws FormatException on text that is not a GUID, which
                             // sends the load to the reset path; without the key, UniqueID keeps
                             // its current value.
                             metaInfo.TryGetValue(MetaInfoColumns.Guid, out fieldValue);
                             if (fieldValue != null)
                             {
                                 this.UniqueID = new Guid(fieldValue.ToString());
                             }

                             metaInfo.TryGetValue("ParentFileId", out fieldValue);
                             if (fieldValue != null)
                             {
                                 this.ScriptId = fieldValue.ToString();
                             }

                             // StoreRefId is inherited from Document and is set from the metadata
                             // key of the same name.
                             metaInfo.TryGetValue("StoreRefId", out fieldValue);
                             if (fieldValue != null)
                             {
                                 this.StoreRefId = fieldValue.ToString();
                             }

                             string scriptFolderPath = _filePath;
                             if (_isMultiple)
                             {
                                 scriptFolderPath = _metaInfoFilePath;
                             }

                             metaInfo.TryGetValue("InputFilesFolderPath", out fieldValue);
                             if (fieldValue != null)
                             {
                                 _inputFilesFolderPath = Convert.ToString(fieldValue);
                             }               

                             // The ScriptProps XML is looked up under MetaInfoColumns.FileInfo. If
                             // that entry is absent or null, the else branch reads it instead from
                             // a ClientData entry shaped like the ClientData property.
                             metaInfo.TryGetValue(MetaInfoColumns.FileInfo, out fieldValue);
                             if (fieldValue != null)
                             {
                                 // Any failure while parsing or reading this XML is swallowed,
                                 // leaving GuiDependency, LockSheet and SolutionType as they were.
                                 // GuiDependency is read first, so a document without that element
                                 // leaves the other two unread as well.
                                 try
                                 {
                                     if (!string.IsNullOrEmpty(fieldValue.ToString()))
                                     {
                                         XDocument xDoc = XDocument.Parse(fieldValue.ToString());

                                         //GUI Dependency
                                         if (!string.IsNullOrWhiteSpace(xDoc.Root.Element("GuiDependency").Value))
                                         {
                                             // Only the label None, in any case, gives false;
                                             // GuiScripting, LaunchGui or any other nonblank text
                                             // gives true.
                                             GuiDependency = !(xDoc.Root.Element("GuiDependency").Value.
                                                                 Equals("None", StringComparison.OrdinalIgnoreCase));
                                         }

                                         //LockSheet
                                         if (xDoc.Root.Element("LockSheet") != null && !string.IsNullOrWhiteSpace(xDoc.Root.Element("LockSheet").Value))
                                         {
                                             // True only for the text true in any case; XElement
                                             // writes a bool as true or false, so the value
                                             // GetFileInfo writes reads back as stored.
                                             LockSheet = xDoc.Root.Element("LockSheet").Value.
                                                                 Equals("true", StringComparison.OrdinalIgnoreCase);
                                         }

                                         // Solution type
                                         if (xDoc.Root.Element("SolutionType") != null &&
                                             !string.IsNullOrWhiteSpace(xDoc.Root.Element("SolutionType").Value))
                                         {
                                             // Copied as stored, so the Default that GetFileInfo
                                             // substitutes for an empty value comes back as
                                             // Default rather than empty.
                                             this.SolutionType = xDoc.Root.Element("SolutionType").Value;
                                         }
                                     }
                                 }
                                 catch
                                 {
                                 }

                             }
                             else
                             {
                                 //For new solutions
                                 metaInfo.TryGetValue("ClientData", out fieldValue);
                                 // ClientData is parsed outside the inner try, so malformed
                                 // ClientData throws to the enclosing catch and resets the
                                 // defaults. A missing ScriptProps element becomes an empty
                                 // string, fails to parse, and is ignored.
                                 if (fieldValue != null)
                                 {
                                     XDocument xDoc = XDocument.Parse(fieldValue.ToString());
                                     if (xDoc != null)
                                     {
                                         try
                                         {
                                             // Convert.ToString on the element gives its XML text,
                                             // which is parsed again so ScriptProps can be read as
                                             // its own document.
                                             var xScriptProps = XDocument.Parse(Convert.ToString(xDoc.Root.Element("ScriptProps")));
                                             //LockSheet
                                             if (xScriptProps.Root.Element("LockSheet") != null && !string.IsNullOrWhiteSpace(xScriptProps.Root.Element("LockSheet").Value))
                                             {
                                                 LockSheet = xScriptProps.Root.Element("LockSheet").Value.
                                                                     Equals("true", StringComparison.OrdinalIgnoreCase);
                                             }
                                         }
                                         catch
                                         {
                                         }

                                     }
                                 }
                             }
                         }
                        else
                        {
                            //This block takes effect when the scriptfile is located at LocalFileLocation through metadatastore.
                            InitializeDefaultProperties();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the conversions above lands here, so one bad value
                        // resets the fields InitializeDefaultProperties covers. Fields filled
                        // before the failure that this reset does not touch keep their loaded
                        // values.
                        InitializeDefaultProperties();
                    }
                    finally
                    {
                        metaInfo = null;
                    }                    
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // A null dictionary also resets to defaults; FileName is not set in this case, so
                // the default title comes from whatever _filePath already holds.
                InitializeDefaultProperties();
            }
        }

        /// <summary>
        /// Initializes the properties to its default values.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            // Clears only the workflow and task fields listed here; AutoPost, SystemPost,
            // PublishAsWebService, the SAP fields, DataReviewProcessName and the template version
            // keep their values.
            this._comments = string.Empty;
            this._createdBy = string.Empty;
            // The title falls back to the file name without extension: C:\scripts\Order.rfq gives
            // Order, and an empty _filePath gives an empty title.
            this._title = Path.GetFileNameWithoutExtension(this._filePath);
            this._dataReviewProcess = string.Empty;
            this._dueDate = string.Empty;
            this._lastModified = string.Empty;
            this._reviewer = string.Empty;
            this._taskLink = string.Empty;
            this._supportingDocuments = string.Empty;
            this._supportingDocumentsList = string.Empty;
            this._dataTemplatePath = string.Empty;
            this._runnable = false;
            this._runnerRequired = false;
        }

        /// <summary>
        /// Builds the ScriptProps XML stored under FileInfo by both metadata methods and placed
        /// inside ClientData.
        /// </summary>
        private string GetFileInfo()
        {
            // The GUI label is chosen in order. RecordingMode exactly GuiScripting,
            // case-sensitive, is copied; otherwise a true guiDependency gives LaunchGui; otherwise
            // None is kept. For example, RecordingMode guiscripting with guiDependency false
            // yields None.
            string gui = "None";
            if (!string.IsNullOrEmpty(this.RecordingMode) && this.RecordingMode.Equals("GuiScripting"))
            {
                gui = this.RecordingMode;//Default Selection
            }
            else
            {
                if (guiDependency)
                {
                    gui = "LaunchGui";//This is a label and has no significance.
                }
            }

            // The script-type element always gets Transaction. SolutionType becomes Default when
            // it is null, empty or exactly Default; Custom is kept, and so is default in lower
            // case, since the comparison is ordinal.
            XElement scriptinfo = new XElement("ScriptProps",
                                    new XElement(MetaInfoColumns.ScriptType, "Transaction"),
                                    new XElement(MetaInfoColumns.GuiDependency, gui),
                                    new XElement("SheetName", this.SheetName),
                                    new XElement(MetaInfoColumns.ScriptName, this.Title),
                                    new XElement("LockSheet", this.LockSheet),
                                    new XElement("SolutionType", string.IsNullOrEmpty(SolutionType) || SolutionType.Equals("Default") ? "Default" : SolutionType));

            return scriptinfo.ToString();
        }

        #region "Client Data"
        //For new solutions of script file type
        private void GetClientData()
        {
            // Rebuilds the string from the current property values: a ClientData root holding the
            // ScriptProps and FileProperties elements, each parsed back from its string form so it
            // nests as elements rather than as text.
            clientData = new XDocument(
                                new XElement("ClientData",
                                            XElement.Parse(GetFileInfo()),
                                            XElement.Parse(GetFileDetails()))
                                ).ToString();

        }
        #endregion

        #region "File Details"
        private string GetFileDetails()
        {
            // Holds only the PasswordProtected flag, written as true or false under the element
            // name from MetaInfoColumns.PasswordProtected.
            XElement filemetadata = new XElement("FileProperties",
                                        new XElement(MetaInfoColumns.PasswordProtected, this.PasswordProtected));
            return filemetadata.ToString();
        }

        /// <summary>
        /// Restores PasswordProtected from FileProps XML; an empty string leaves the flag
        /// unchanged.
        /// </summary>
        private void ReadXDoc(string xdocument)
        {
            if (!string.IsNullOrEmpty(xdocument))
            {
                XDocument xDoc = XDocument.Parse(xdocument);
                // Takes the first FileProperties element anywhere in the document that has a child
                // named PasswordProtected, so extra wrapping elements around it do not matter.
                XElement props = xDoc.Descendants("FileProperties").FirstOrDefault(x => x.Element("PasswordProtected") != null);
                bool isPasswordProtected = false;
                // bool.TryParse leaves false for any text other than true or false, so an
                // unreadable value clears the flag rather than keeping its old value.
                bool.TryParse(props.GetValueOfElement<string>("PasswordProtected"), out isPasswordProtected);
                PasswordProtected = isPasswordProtected;
            }
        }
        #endregion

        /// <summary>
        /// Returns the fixed type name ScriptFiles for every instance.
        /// </summary>
        public override string GetFileType()
        {
            return "ScriptFiles";
        }
    }
}
