using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.SAPDownload
{
    /// <summary>
    /// Represent a Query Script MetaInfo document on SharePoint server
    /// </summary>
    public class SapDownloadMetaInfoDoc : Document
    {
        #region Member variables

        /// <summary>
        /// Comments associated with the MetaInfoDoc document
        /// </summary>
        string _comments = string.Empty;

        /// <summary>
        /// Due date for opinion on the MetaInfoDoc document
        /// </summary>
        string _dueDate = string.Empty;

        /// <summary>
        /// UserID of the reviewer for the MetaInfoDoc document
        /// </summary>
        string _reviewer = string.Empty;

        /// <summary>
        /// DateTime of last modification of MetaInfoDoc document on server
        /// </summary>
        string _lastModified = string.Empty;

        /// <summary>
        /// Approval date for the MetaInfoDoc document
        /// </summary>
        string _approvalDate = string.Empty;

        /// <summary>
        /// UserID of the MetaInfoDoc creator - auto populated by the server
        /// </summary>
        string _createdBy = string.Empty;

        /// <summary>
        /// Web location of the review task associated with this MetaInfoDoc document
        /// </summary>
        string _taskLink = string.Empty;

        /// <summary>
        /// Version of the MetaInfoDoc document
        /// </summary>
        string _version = "V1.0";

        /// <summary>
        /// Title of MetaInfoDoc document
        /// </summary>
        string _title = string.Empty;

        /// <summary>
        /// Supporting documents associated with the MetaInfoDoc document
        /// </summary>
        string _supportingDocuments = string.Empty;

        /// <summary>
        /// List of key <supportingDocID>:filename</supportingDocID> pair representing all supporting documents
        /// </summary>
        string _supportingDocumentsList = string.Empty;

        /// <summary>
        /// Template used with the MetaInfoDoc
        /// </summary>
        string _dataTemplatePath = string.Empty;

        /// <summary>
        /// Template version of the DataTemplate
        /// </summary>
        string _dataTemplateVersion = string.Empty;

        /// <summary>
        /// Path on the local file system corresponding to the document
        /// </summary>
        string _localPath = string.Empty;

        /// <summary>
        /// Path of the file on some file system. Either local or shared.
        /// </summary>
        string _filePath = string.Empty;

        /// <summary>
        /// Name of the datasource to be used with query
        /// </summary>
        string _dataSource = string.Empty;

        /// <summary>
        /// Starts as NotDefined; GetMetaInfo and GetMetaInfoDictionary publish its enum name as
        /// text, so renaming an enum member changes the stored value.
        /// </summary>
        EnuQuerySystemUsageLevel _systemUsageLevel = EnuQuerySystemUsageLevel.NotDefined;

        string dataTemplateName;
        string dataTemplateStoreId;
        string scriptType;
        bool _publishAsWebService;
        #endregion

        #region Public Properties

        /// <summary>
        /// Name of the datasource to be used with query
        /// </summary>
        public string DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Comments associated with the MetaInfoDoc document
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// Due date for opinion on the MetaInfoDoc document
        /// </summary>
        public string DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        /// <summary>
        /// Only stored here; neither property map in this class writes it.
        /// </summary>
        public bool PublishAsWebService
        {
            get { return _publishAsWebService; }
            set { _publishAsWebService = value; }
        }
        /// <summary>
        /// UserID of the reviewer for the MetaInfoDoc document
        /// </summary>
        public string ReviewerId
        {
            get { return _reviewer; }
            set { _reviewer = value; }
        }

        /// <summary>
        /// DateTime of last modification of MetaInfoDoc document on server
        /// </summary>
        public string LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        /// <summary>
        /// Approval date for the MetaInfoDoc document
        /// </summary>
        public string ApprovalDate
        {
            get { return _approvalDate; }
            set { _approvalDate = value; }
        }

        /// <summary>
        /// UserID of the MetaInfoDoc creator - auto populated by the server
        /// </summary>
        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        /// <summary>
        /// Web location of the review task associated with this MetaInfoDoc document
        /// </summary>
        public string TaskLink
        {
            get { return _taskLink; }
            set { _taskLink = value; }
        }

        /// <summary>
        /// Version of the MetaInfoDoc document
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Title of MetaInfoDoc document
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Supporting documents associated with the MetaInfoDoc document
        /// </summary>
        public string SupportingDocuments
        {
            get { return _supportingDocuments; }
            set { _supportingDocuments = value; }
        }
        
        /// <summary>
        /// List of key <supportingDocID>:filename</supportingDocID> pair representing all supporting documents
        /// </summary>
        public string SupportingDocumentsList
        {
            get { return _supportingDocumentsList; }
            set { _supportingDocumentsList = value; }
        }

        /// <summary>
        /// Template used with the MetaInfoDoc
        /// </summary>
        public string DataTemplatePath
        {
            get { return _dataTemplatePath; }
            set { _dataTemplatePath = value; }
        }

        /// <summary>
        /// Template version of the DataTemplate
        /// </summary>
        public string DataTemplateVersion
        {
            get { return _dataTemplateVersion; }
            set { _dataTemplateVersion = value; }
        }

        /// <summary>
        /// Path on the local file system corresponding to the document
        /// </summary>
        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }

        /// <summary>
        /// Path of the file on some file system. Either local or shared.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// System Usage level for the Query e.g., in GUI Scenarios
        /// </summary>
        public EnuQuerySystemUsageLevel SystemUsageLevel
        {
            get { return _systemUsageLevel; }
            set { _systemUsageLevel = value; }
        }

        /// <summary>
        /// Kept alongside DataTemplatePath, but neither property map in this class includes it.
        /// </summary>
        public string DataTemplateName
        {
            get { return dataTemplateName; }
            set { dataTemplateName = value; }
        }

        public string DataTemplateStoreRefId
        {
            get { return dataTemplateStoreId; }
            set { dataTemplateStoreId = value; }
        }


        /// <summary>
        /// Rebuilt on every read from the current Title, so it always matches what GetMetaInfo
        /// would publish.
        /// </summary>
        public string FileInfo
        {
            get
            {
                return GetFileInfo();
            }
        }

        /// <summary>
        /// Builds the ScriptProps XML that is stored as a string inside the FileInfo column;
        /// ScriptType and GuiDependency are fixed to Query and None whatever the document holds.
        /// </summary>
        private string GetFileInfo()
        {
            // ScriptName takes Title here, while the multiple-script document uses FileDestination
            // for the same element.
            XElement element = new XElement("ScriptProps"
                , new XElement(MetaInfoColumns.ScriptType, "Query")
                , new XElement(MetaInfoColumns.GuiDependency, "None")
                , new XElement("SheetName", string.Empty)
                , new XElement(MetaInfoColumns.ScriptName, Title)
                , new XElement("SolutionType", "Default"));

            return element.ToString();
        }
        #endregion

        /// <summary>
        /// Element names must match the library column names they are published to;
        /// SystemUsageLevel goes out as its enum name and the Guid column as UniqueID text.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoElement = null;
            try
            {
                // ApprovalDate is always written empty here, whatever the ApprovalDate property
                // holds.
                metaInfoElement = new XElement("ShuttleFiles_MetaInfro"
                     , new XElement("Title", Title)
                     , new XElement("vti_title", Title)
                     , new XElement("LinkFileName", System.IO.Path.GetFileName(FileName))
                     , new XElement("ApprovalDate", string.Empty)
                     , new XElement("SupportingDocumentsList", SupportingDocumentsList)
                     , new XElement("SupportingDocuments", SupportingDocuments)
                     , new XElement("QueryTemplatePath", DataTemplatePath)
                     , new XElement("QueryTemplateVersion", DataTemplateVersion)
                     , new XElement("ContentType", "MetaInfoQueryFileDoc")
                     , new XElement("Url", FileDestination)
                     , new XElement("DataSourceName", DataSource)
                     , new XElement("Comments", Comments)
                     , new XElement("SystemUsageLevel", SystemUsageLevel.ToString())
                     , new XElement(Talberen.Core.FinxServiceProxy.Data.UtilityClasses.MetaInfoColumns.Guid, UniqueID.ToString())
                     , new XElement("FileInfo", GetFileInfo())
                    );
            }
            catch (Exception) { throw; }

            return metaInfoElement;
        }

        /// <summary>
        /// Any failure while filling the map is swallowed, so callers can receive a partly filled
        /// dictionary rather than an exception.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfoDict = new Dictionary<string, object>();
            try
            {
                // Dictionary.Add throws on a duplicate key, so adding a column twice stops the
                // fill at that point and the catch below hides it.
                metaInfoDict.Add("Title", Title);
                metaInfoDict.Add("vti_title", Title);
                metaInfoDict.Add("LinkFileName", System.IO.Path.GetFileName(FileName));
                metaInfoDict.Add("ContentType", "MetaInfoQueryFileDoc");
                metaInfoDict.Add("Url", FileDestination);
                metaInfoDict.Add("SupportingDocumentsList", SupportingDocumentsList);
                metaInfoDict.Add("SupportingDocuments", SupportingDocuments);
                metaInfoDict.Add("QueryTemplatePath", DataTemplatePath);
                metaInfoDict.Add("QueryTemplateVersion", DataTemplateVersion);
                metaInfoDict.Add("SystemUsageLevel", SystemUsageLevel.ToString());
                metaInfoDict.Add("DataSourceName", DataSource);
                // Unlike GetMetaInfo, the Guid goes in as the Guid value itself, not its string
                // form.
                metaInfoDict.Add(MetaInfoColumns.Guid, UniqueID);
                // Comments and ApprovalDate from the XML form are not in this map.
                metaInfoDict.Add("FileInfo", GetFileInfo());
            }
            catch { }

            return metaInfoDict;
        }

        public override string GetFileType()
        {
            return "MetaInfo";
        }

        /// <summary>
        /// The getter always returns Query; a value set here is kept in a field but never read
        /// back.
        /// </summary>
        public string ScriptType
        {
            get { return "Query"; }
            set { scriptType = value; }
        }

        public List<string> MultipleTxrFiles { get; private set; }

        public string MultipleScriptType { get; private set; }

        /// <summary>
        /// Expects FileName to end in a closing bracket after a single opening one, such as
        /// "Name(Type)"; the text between them becomes MultipleScriptType.
        /// </summary>
        public override void ModifyDoc(List<string> objList)
        {
            // The cast is a no-op on the declared type; a null list leaves MultipleTxrFiles
            // unchanged.
            List<string> sourceFiles = objList as List<string>;
            if (sourceFiles != null)
            {
                MultipleTxrFiles = sourceFiles;
            }

            // With no "(" in FileName the split has one part and the index below throws
            // IndexOutOfRangeException.
            string[] scripttypes = FileName.Split('(');
            // Drops the last character, assumed to be ")": "Report(Sales)" splits to "Report" and
            // "Sales)", giving "Sales".
            MultipleScriptType = scripttypes[1].Remove(scripttypes[1].Length - 1);
            // Title is overwritten with the full FileName, brackets included.
            Title = FileName;
        }
      
    }
}
