/*
 * Holds the metadata for an upload document and renders it in two forms. GetMetaInfo builds a
 * "ShuttleFiles_MetaInfro" XML element, and GetMetaInfoDictionary builds a flat key/value map with
 * most of the same fields. Both forms embed two nested XML fragments as plain text: the script
 * properties from GetFileInfo and the file properties from GetFileDetails. They also read
 * FileName, FileDestination, FileDescription and UniqueID, which come from the Document base.
 * ModifyDoc sets Title and ReadXDoc sets PasswordProtected, and both values are written by later
 * renders because nothing is cached between calls.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.SAPUpload
{
    public class TxMetaInfoDocument : Document
    {
        private string _comments = string.Empty;
        private string _dueDate = string.Empty;
        private string _reviewer = string.Empty;
        private string _lastModified = string.Empty;
        private string _approvalDate = string.Empty;
        private string _createdBy = string.Empty;
        private string _taskLink = string.Empty;
        /// <summary>
        /// New instances start at version "V1.0" rather than an empty string, unlike the other text
        /// fields.
        /// </summary>
        private string _version = "V1.0";
        private string _title = string.Empty;
        private string _supportingDocuments = string.Empty;
        private string _supportingDocumentsList = string.Empty;
        private string _dataTemplatePath = string.Empty;
        private string _dataTemplateVersion = string.Empty;
        private string _localPath = string.Empty;
        private string _filePath = string.Empty;
        private string _dataReviewProcess = string.Empty;
        private string _dataSourceName = string.Empty;
        private bool _isDocumentUploadType = false;
        private bool _guiDependency = false;
        private bool _passwordProtected = false;

        private string dataTemplateName;
        private string dataTemplateStoreId;
        private string refId1;
        private string refId2;
        private string scriptId;
        private string accountID;
        private string multipleTxrType;
        private string scriptType;
        /// <summary>
        /// This stays null until ModifyDoc receives a non-null list or the setter is called.
        /// </summary>
        private List<string> multipleTxrFiles;
        public string Comments { get => _comments; set => _comments = value; }
        public string DueDate { get => _dueDate; set => _dueDate = value; }
        public string Reviewer { get => _reviewer; set => _reviewer = value; }
        public string LastModified { get => _lastModified; set => _lastModified = value; }
        public string ApprovalDate { get => _approvalDate; set => _approvalDate = value; }
        public string CreatedBy { get => _createdBy; set => _createdBy = value; }
        public string TaskLink { get => _taskLink; set => _taskLink = value; }
        public string Version { get => _version; set => _version = value; }
        public string Title { get => _title; set => _title = value; }
        public string SupportingDocuments { get => _supportingDocuments; set => _supportingDocuments = value; }
        public string SupportingDocumentsList { get => _supportingDocumentsList; set => _supportingDocumentsList = value; }
        public string DataTemplatePath { get => _dataTemplatePath; set => _dataTemplatePath = value; }
        public string DataTemplateVersion { get => _dataTemplateVersion; set => _dataTemplateVersion = value; }
        public string LocalPath { get => _localPath; set => _localPath = value; }
        public string FilePath { get => _filePath; set => _filePath = value; }
        public string DataReviewProcess { get => _dataReviewProcess; set => _dataReviewProcess = value; }
        public string DataSource { get => _dataSourceName; set => _dataSourceName = value; }
        public bool IsDocumentUploadType { get => _isDocumentUploadType; set => _isDocumentUploadType = value; }
        public bool PasswordProtected { get => _passwordProtected; set => _passwordProtected = value; }
        public string DataTemplateName { get => dataTemplateName; set => dataTemplateName = value; }
        public string DataTemplateStoreRefId { get => dataTemplateStoreId; set => dataTemplateStoreId = value; }
        public string RefId1 { get => refId1; set => refId1 = value; }
        public string RefId2 { get => refId2; set => refId2 = value; }
        public string ScriptId { get => scriptId; set => scriptId = value; }
        public string AccountID { get => accountID; set => accountID = value; }
        public bool GuiDependency { get => _guiDependency; set => _guiDependency = value; }
        public string MultipleScriptType { get => multipleTxrType; set => multipleTxrType = value; }
        /// <summary>
        /// The getter always returns the fixed value "Transaction". A value passed to the setter is
        /// kept in scriptType but never comes back through this property.
        /// </summary>
        public string ScriptType { get => "Transaction"; set => scriptType = value; }
        public List<string> MultipleTxrFiles { get => multipleTxrFiles; set => multipleTxrFiles = value; }
        /// <summary>
        /// This is rebuilt from GuiDependency, Title and SolutionType on every read, so it always
        /// matches the current property values.
        /// </summary>
        public string FileInfo { get => GetFileInfo(); }
        /// <summary>
        /// ApprovalDate is always written as an empty element, whatever the ApprovalDate property
        /// holds. LinkFileName keeps only the last path segment of FileName, and
        /// IsDocumentUploadType is written by LINQ to XML as "true" or "false". Title fills both
        /// the Title and vti_title elements.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoDocument = null;
            try
            {
                // FileInfo and SolutionProps carry serialized XML text as element values, so LINQ
                // to XML escapes them. For example, "<SolutionMetaData>" is stored as
                // "&lt;SolutionMetaData&gt;".
                metaInfoDocument = new XElement("ShuttleFiles_MetaInfro"
                    ,new XElement("Title", Title)
                    ,new XElement("vti_title", Title)
                    ,new XElement("LinkFileName", Path.GetFileName(FileName))
                    , new XElement("ApprovalDate", string.Empty)
                    ,new XElement("SupportingDocumentsList", SupportingDocumentsList)
                    ,new XElement("SupportingDocuments", SupportingDocuments)
                    ,new XElement("DataTemplatePath", DataTemplatePath)
                    ,new XElement("DataTemplateVersion", DataTemplateVersion)
                    ,new XElement("ContentType", "MetaInfoShuttleFileDoc")
                    ,new XElement("Url", FileDestination)
                    ,new XElement("DataSourceName", DataSource)
                    ,new XElement("Comments", Comments)
                    ,new XElement("Description", FileDescription)
                    ,new XElement("IsDocumentUploadType", IsDocumentUploadType)
                    ,new XElement(MetaInfoColumns.Guid, UniqueID.ToString())
                    ,new XElement("FileInfo", GetFileInfo())
                    ,new XElement("FileProps", GetFileDetails())
                    ,new XElement(MetaInfoColumns.SolutionProps, new XElement("SolutionMetaData", new XElement("SolutionType",SolutionType)).ToString())
                    );
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception that carries only the message. The original
                // exception type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }

            return metaInfoDocument;
        }
        /// <summary>
        /// Builds the ScriptProps fragment and returns it as indented XML text. GuiDependency true
        /// writes "LaunchGui" and false writes "None". SheetName is always empty and ScriptName is
        /// the Title. For example, GuiDependency false with Title "Post.txr" gives a GuiDependency
        /// element of "None" and a ScriptName of "Post.txr".
        /// </summary>
        private string GetFileInfo()
        {
            string associatedGui = "None";

            var xmlData = new XElement("ScriptProps"
                    , new XElement(MetaInfoColumns.ScriptType, "Transaction")
                    , new XElement(MetaInfoColumns.GuiDependency, GuiDependency ? "LaunchGui" : associatedGui)
                    , new XElement("SheetName", string.Empty)
                    , new XElement(MetaInfoColumns.ScriptName, Title)
                    , new XElement("SolutionType", SolutionType)
                );

            return xmlData.ToString();
        }
        /// <summary>
        /// Holds the same fields as GetMetaInfo except vti_title and SolutionProps, and adds no
        /// Description element of its own beyond FileDescription. Unlike the XML form, Guid keeps
        /// UniqueID as its own object and IsDocumentUploadType stays a bool instead of being turned
        /// into text.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfoDictionary = new Dictionary<string, object>();
            try
            {
                metaInfoDictionary.Add("Title", Title);
                metaInfoDictionary.Add("LinkFileName", Path.GetFileName(FileName));
                metaInfoDictionary.Add("ApprovalDate", string.Empty);
                metaInfoDictionary.Add("Comments", Comments);
                metaInfoDictionary.Add("Description", FileDescription);
                metaInfoDictionary.Add("SupportingDocumentsList", SupportingDocumentsList);
                metaInfoDictionary.Add("SupportingDocuments", SupportingDocuments);
                metaInfoDictionary.Add(MetaInfoColumns.Guid, UniqueID);
                metaInfoDictionary.Add("ContentType", "MetaInfoShuttleFileDoc");
                metaInfoDictionary.Add("Url", FileDestination);
                metaInfoDictionary.Add("DataSourceName", DataSource);
                metaInfoDictionary.Add("IsDocumentUploadType", IsDocumentUploadType);
                metaInfoDictionary.Add("DataTemplatePath", DataTemplatePath);
                metaInfoDictionary.Add("DataTemplateVersion", DataTemplateVersion);
                metaInfoDictionary.Add("FileInfo", GetFileInfo());
                metaInfoDictionary.Add("FileProps", GetFileDetails());
            }
            catch { }
            return metaInfoDictionary;
        }
        /// <summary>
        /// Wraps the PasswordProtected flag in a FileProperties element and returns it as text,
        /// with the flag written as "true" or "false".
        /// </summary>
        private string GetFileDetails()
        {
            return new XElement("FileProperties",
                    new XElement(MetaInfoColumns.PasswordProtected, PasswordProtected)
                ).ToString();
        }
        public override string GetFileType()
        {
            return "MetaInfo";
        }
        /// <summary>
        /// XDocument.Parse throws XmlException on malformed text. The first FileProperties element
        /// that has a PasswordProtected child is used, and any later ones are ignored.
        /// </summary>
        private void ReadXDoc(string xdocument)
        {
            var xDoc = XDocument.Parse(xdocument);
            var element = xDoc.Descendants("FileProperties").FirstOrDefault(x => x.Element("PasswordProtected") != null);

            // bool.TryParse ignores case and surrounding whitespace, so "True" and " true " both
            // give true. Text such as "yes" or "1" fails to parse and leaves the flag false.
            bool.TryParse(element.GetValueOfElement<string>("PasswordProtected"), out bool passwordFlag);

            PasswordProtected = passwordFlag;
        }
        /// <summary>
        /// Gets Solutiontype value
        /// </summary>
        public string SolutionType { get; set; }
        public Guid ReviewerId { get; set; }
        /// <summary>
        /// Gets SapClient value
        /// </summary>
        public string SAPClient { get; set; }
        /// <summary>
        /// Gets System ID 
        /// </summary>
        public string SAPSystemID { get; set; }
        /// <summary>
        /// Gets Auto post value
        /// </summary>
        public bool AutoPost { get; set; }
        /// <summary>
        /// Gets System post value
        /// </summary>
        public bool SystemPost { get; set; }
        /// <summary>
        /// Gets Publish as Web service value.
        /// </summary>
        public bool PublishAsWebService { get; set; }
        public bool FileAsAttachment { get; set; }
        /// <summary>
        /// Gets connection name
        /// </summary>
        public string ConnectionName { get; set; }
        /// <summary>
        /// Gets DataReviewProcess name
        /// </summary>
        public string DataReviewProcessName { get; set; }
        /// <summary>
        /// A null list leaves MultipleTxrFiles as it was.
        /// </summary>
        public override  void ModifyDoc(List<string> objList)
        {
            List<string> lstScriptTypes = objList;
            if (lstScriptTypes != null)
                MultipleTxrFiles = lstScriptTypes;
            // FileName must contain "(" and end with ")". For example, "Upload(Posting)" splits
            // into "Upload" and "Posting)", and dropping the last character gives "Posting". If
            // FileName has no "(", indexing the second part throws IndexOutOfRangeException. If
            // the second part is empty, Remove(-1) throws ArgumentOutOfRangeException. With
            // "Upload(Posting).xlsx" only the final "x" is removed.
            string[] arrFilePath = FileName.Split('(');
            MultipleScriptType = arrFilePath[1].Remove(arrFilePath[1].Length-1);
            // Title comes from FilePath, not from FileName, so the two can name different files.
            Title = Path.GetFileName(FilePath);
        }
    }
}
