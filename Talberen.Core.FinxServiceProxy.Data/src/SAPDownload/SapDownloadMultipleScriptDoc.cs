/*
 * Describes a multiple-query script document on SharePoint and writes its metadata in three forms:
 * an XML element for list updates, a second XML element with file-name and local-path details, and
 * a key/value dictionary. All three take names from FileName, the location from FileDestination
 * and the identity from UniqueID. Both XML forms embed the same ScriptProps text that GetFileInfo
 * builds, and ClientData wraps that text in a ClientData document each time it is read. An error
 * while building any of the three forms is rethrown as a plain Exception that keeps only the
 * original message.
 */
using System;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.SAPDownload
{
    /// <summary>
    /// Represent a CS Script document on SharePoint server
    /// </summary>
    public class SapDownloadMultipleScriptDoc : Document
    {
        /// <summary>
        /// Supporting documents associated with the document
        /// </summary>
        string _inputDocuments = string.Empty;
        string _inputFilesFolderPath = string.Empty;
        string _tablesUsed = string.Empty;
        string _metaInfoFilePath = string.Empty;
        string _title = string.Empty;
        string _filePath = string.Empty;
        string _dataSource = string.Empty;
        string _uploadSourcePath = string.Empty;
        string _siteURL = string.Empty;
        EnuQuerySystemUsageLevel _systemUsageLevel = EnuQuerySystemUsageLevel.NotDefined;
        string dataTemplateStoreRefId;
        string dataTemplateName;
        string clientData;
        string sapObject;
        string recordingMode;

        /// <summary>
        /// Base URL that GetXMLMetaInfo removes from FileDestination to produce a relative
        /// FilePath.
        /// </summary>
        public string SiteURL
        {
            get { return _siteURL; }
            set { _siteURL = value; }
        }

        public string DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Alias of DataSource; both properties read and write the same field.
        /// </summary>
        public string DataSourceName
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Supporting documents associated with the document
        /// </summary>
        public string InputDocuments
        {
            get { return _inputDocuments; }
            set { _inputDocuments = value; }
        }

        public string InputFilesFolderPath
        {
            get { return _inputFilesFolderPath; }
            set { _inputFilesFolderPath = value; }
        }

        /// <summary>
        /// Tables used with CS document
        /// </summary>
        public string TablesUsed 
        {
            get { return _tablesUsed; }
            set { _tablesUsed = value; }
        }

        public string MetaInfoFilePath
        {
            get { return _metaInfoFilePath; }
            set { _metaInfoFilePath = value; }
        }

        /// <summary>
        /// Title of the document
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// FilePath of the document
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string UploadSourcePath
        {
            get { return _uploadSourcePath; }
            set { _uploadSourcePath = value; }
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
            get
            {
                // Each read rebuilds clientData from the current FileDestination, so a value
                // assigned through the setter is replaced on the next get.
                GetClientData();
                return clientData;
            }
            set { clientData = value; }
        }

        public string SAPObject
        {
            // Reading returns TablesUsed; an assigned value is kept in sapObject and this getter
            // does not return it.
            get { return TablesUsed; }
            set { sapObject = value; }
        }

        public string RecordingMode
        {
            get
            {
                // A null value is replaced with an empty string and stored, so this getter never
                // returns null.
                if (recordingMode == null) recordingMode = string.Empty;
                return recordingMode;
            }
            set { recordingMode = value; }
        }

        public string ScriptType { get { return "Query"; } }

        /// <summary>
        /// System Usage level for the Query e.g., in GUI Scenarios
        /// </summary>
        public EnuQuerySystemUsageLevel SystemUsageLevel
        {
            get { return _systemUsageLevel; }
            set { _systemUsageLevel = value; }
        }

        private void GetClientData()
        {
            // Parses the ScriptProps text back into an element and nests it under a ClientData
            // root, giving <ClientData><ScriptProps>…</ScriptProps></ClientData>.
            XDocument doc = new XDocument(new XElement("ClientData",
            XElement.Parse(GetFileInfo())));

            clientData = doc.ToString();
        }

        public override XElement GetMetaInfo()
        {
            XElement metaInfoElement = null;
            try
            {
                // Spaces, brackets, quotes and the listed symbols all become "_x0020_": "My (Q)"
                // becomes "My_x0020__x0020_Q_x0020_", prefixed with ShuttleFiles_Multi.
                string id = System.IO.Path.GetFileNameWithoutExtension(FileName).Replace(" ", "_x0020_");
                string[] splChars = { "(", "{", ")", "}", "'", "&", ",", "+", "#", "[", "]" };
                foreach (string chr in splChars)
                {
                    id = id.Replace(chr, "_x0020_");
                }

                // The prefix gives every root a fixed start, so FileName Q1.txt yields
                // ShuttleFiles_MultiQ1; a character outside the replaced set that is not allowed
                // in an XML name makes the XElement constructor throw, and the catch below
                // rethrows that error.
                string idStr = "ShuttleFiles_Multi" + id;
                // Title and vti_title here come from FileName without its extension, not from the
                // Title property that GetMetaInfoDictionary uses.
                metaInfoElement = new XElement(idStr
                     , new XElement("Title", System.IO.Path.GetFileNameWithoutExtension(FileName))
                     , new XElement("vti_title", System.IO.Path.GetFileNameWithoutExtension(FileName))
                     , new XElement("LinkFileName", System.IO.Path.GetFileName(FileName))
                     , new XElement("TablesUsed", TablesUsed)
                     , new XElement("InputFiles", InputDocuments)
                     , new XElement("InputFilesFolderPath", InputFilesFolderPath)
                     , new XElement("MetaInfoFilePath", MetaInfoFilePath)
                     , new XElement("ContentType", "MultipleQueryDoc")
                     , new XElement("Url", FileDestination)
                     , new XElement("DataSourceName", DataSource)
                     , new XElement(MetaInfoColumns.Guid, UniqueID)
                     , new XElement("FileInfo", GetFileInfo())
                    );
            }
            catch (Exception ex) { throw new Exception(ex.Message);        }
            return metaInfoElement;
        }

        /// <summary>
        /// ScriptName is set to FileDestination, whereas the metadata-info document uses its title;
        /// every other ScriptProps value is fixed text.
        /// </summary>
        private string GetFileInfo()
        {
            XElement element = new XElement("ScriptProps"
                , new XElement(MetaInfoColumns.ScriptType, "Query")
                , new XElement(MetaInfoColumns.GuiDependency, "None")
                , new XElement("SheetName", string.Empty)
                , new XElement(MetaInfoColumns.ScriptName, FileDestination)
                , new XElement("SolutionType", "Default"));

            return element.ToString();
        }

        public override XElement GetXMLMetaInfo()
        {
            XElement metaInfoElement = null;
            try
            {
                metaInfoElement = new XElement("MultiplralneDorFiles"
                     , new XElement("FilePath", FileDestination.GetRelativeURL(_siteURL))
                     , new XElement("FileName", System.IO.Path.GetFileName(FileName))
                     , new XElement("FileVersion", "V1.0")
                     , new XElement("LinkFileName", System.IO.Path.GetFileName(FileName))
                     , new XElement("TablesUsed", TablesUsed)
                     , new XElement("InputFiles", InputDocuments)
                     , new XElement("LocalPath", FileName)
                     , new XElement(MetaInfoColumns.Guid, UniqueID)
                     , new XElement("FileInfo", GetFileInfo())
                    );
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
            return metaInfoElement;
        }

        #region IDocumentSerialize Members
        /// <summary>
        /// Holds the GetMetaInfo columns except FileInfo, takes Title and vti_title from the Title
        /// property instead of FileName, and stores UniqueID as a Guid value rather than as text.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> GetMetaInfoDictionary()
        {
            System.Collections.Generic.Dictionary<string, object> metaInfoDict = new System.Collections.Generic.Dictionary<string, object>();
            try
            {
                metaInfoDict.Add("Title", Title);
                metaInfoDict.Add("vti_title", Title);
                metaInfoDict.Add("LinkFileName", System.IO.Path.GetFileName(FileName));
                metaInfoDict.Add("TablesUsed", TablesUsed);
                metaInfoDict.Add("InputFiles", InputDocuments);
                metaInfoDict.Add("InputFilesFolderPath", InputFilesFolderPath);
                metaInfoDict.Add("MetaInfoFilePath", MetaInfoFilePath);
                metaInfoDict.Add("ContentType", "MultipleQueryDoc");
                metaInfoDict.Add("Url", FileDestination);
                metaInfoDict.Add("DataSourceName", DataSource);
                metaInfoDict.Add(MetaInfoColumns.Guid, UniqueID);
            }
            catch (Exception ex) { throw new Exception(ex.Message); }

            return metaInfoDict;
        }
        #endregion 
        /// <summary>
        /// Get type of the document
        /// </summary>
        public override string GetFileType()
        {
            return "ScriptFiles";
        }
    }
}
