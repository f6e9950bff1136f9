/*
 * Describes a script file for upload and renders it in three forms. GetMetaInfo builds an XML
 * element whose root name is derived from the file name. GetXMLMetaInfo uses a fixed root and adds
 * a site-relative path and the local path. GetMetaInfoDictionary builds a flat map of similar
 * fields. All three forms embed the ScriptProps text from GetFileInfo, and ClientData wraps that
 * same fragment. In GetFileInfo, RecordingMode and GuiDependency together choose the GUI value
 * that gets written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.SAPUpload
{
    public class TxMultipleScriptDocument : Document
    {
        private string _dataReviewProcess = string.Empty;
        private string _sapObject = string.Empty;
        private string _recordingMode = string.Empty;
        private string _metaInfoFilePath = string.Empty;
        private string _title = string.Empty;
        private string _filePath = string.Empty;
        private bool _isDocumentUploadType = false;
        /// <summary>
        /// GetXMLMetaInfo uses this as the base when it makes FileDestination relative. There is no
        /// constructor default other than empty.
        /// </summary>
        private string _siteURL = string.Empty;
        private string _sheetName = string.Empty;
        private bool _lockSheet = false;
        private string _dataSourceName = string.Empty;

        private string dataTemplateName;
        private string dataTemplateStoreId;
        public string SheetName { get => _sheetName; set => _sheetName = value; }
        public bool LockSheet { get => _lockSheet; set => _lockSheet = value; }
        public string SiteURL { get => _siteURL; set => _siteURL = value; }
        public string DataReviewProcess { get => _dataReviewProcess; set => _dataReviewProcess = value; }
        public string SAPObject { get => _sapObject; set => _sapObject = value; }
        public string MetaInfoFilePath { get => _metaInfoFilePath; set => _metaInfoFilePath = value; }
        public string RecordingMode { get => _recordingMode; set => _recordingMode = value; }
        public string Title { get => _title; set => _title = value; }
        public string FilePath { get => _filePath; set => _filePath = value; }
        public bool IsDocumentUploadType { get => _isDocumentUploadType; set => _isDocumentUploadType = value; }
        public string DataTemplateName { get => dataTemplateName; set => dataTemplateName = value; }
        public string DataTemplateStoreRefId { get => dataTemplateStoreId; set => dataTemplateStoreId = value; }
        /// <summary>
        /// Re-parses the ScriptProps text from GetFileInfo and wraps it in a ClientData root.
        /// XDocument.ToString writes no XML declaration, and the value is rebuilt on every read.
        /// </summary>
        public string ClientData => new XDocument(new XElement("ClientData", XElement.Parse(GetFileInfo()))).ToString();
        public string DataSource { get => _dataSourceName; set => _dataSourceName = value; }
        /// <summary>
        /// GetFileInfo writes the fixed value "Transaction" for the script type, so the value held
        /// here does not reach the rendered XML.
        /// </summary>
        public string ScriptType { get => scriptType; set => scriptType = value; }
        private string scriptType;
        /// <summary>
        /// The root element name is derived from the file name. Spaces, both brackets and the
        /// listed symbols are each replaced with "_x0020_", so "Pay Run(1).xlsx" gives
        /// "ShuttleFiles_MultiPay_x0020_Run_x0020_1_x0020_". Other characters that are invalid in
        /// XML names are left as they are, and the XElement constructor throws on them.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoDocument = null;
            try
            {
                var title = Path.GetFileNameWithoutExtension(FileName);
                if (title.Contains(" "))
                    title = title.Replace(" ", "_x0020_");

                if (title.Contains("("))
                    title = title.Replace("(", "_x0020_");

                if (title.Contains(")"))
                    title = title.Replace(")", "_x0020_");

                foreach (string chr in new[] { "{", "}", "'", "&", ",", "+", "#", "[", "]" })
                    title = title.Replace(chr, "_x0020_");

                var metaInfoObject = "ShuttleFiles_Multi" + title;

                // Title and vti_title use the file name without its extension taken from FileName,
                // not the Title property. The original spaces and brackets are kept here because
                // element values, unlike element names, may contain them.
                metaInfoDocument = new XElement(metaInfoObject
                    , new XElement("Title", Path.GetFileNameWithoutExtension(FileName))
                    , new XElement("vti_title", Path.GetFileNameWithoutExtension(FileName))
                    , new XElement("LinkFileName", Path.GetFileName(FileName))
                    , new XElement("TCode", (SAPObject))
                    ,new XElement("MetaInfoFilePath", MetaInfoFilePath)
                    ,new XElement("ContentType", "MultiplralneDorDoc")
                    ,new XElement("Url", FileDestination)
                    ,new XElement("RecordingMode", RecordingMode)
                    ,new XElement("IsDocumentUploadType", IsDocumentUploadType)
                    ,new XElement(MetaInfoColumns.Guid, UniqueID)
                    ,new XElement("FileInfo", GetFileInfo())
                    ,new XElement(MetaInfoColumns.SolutionProps, new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType)).ToString())
                    );
            }
            catch (Exception ex)
            {
                // Only the message is passed on. The original exception type and stack trace are
                // lost.
                throw new Exception(ex.Message);
            }

            return metaInfoDocument;
        }
        /// <summary>
        /// The root name is fixed, unlike in GetMetaInfo. FilePath is FileDestination passed
        /// through GetRelativeURL together with SiteURL, and LocalPath is the full FileName.
        /// FileVersion is always the text "V1.0", whatever the Version property holds.
        /// </summary>
        public override XElement GetXMLMetaInfo()
        {
            XElement metaInfoDocument = null;
            try
            {
                metaInfoDocument = new XElement("MultiplralneDorFiles"
                    , new XElement("FilePath", FileDestination.GetRelativeURL(_siteURL))
                    , new XElement("FileName", Path.GetFileName(FileName))
                    , new XElement("FileVersion", "V1.0")
                    , new XElement("LinkFileName", Path.GetFileName(FileName))
                    , new XElement("TCode", (SAPObject))
                    , new XElement("DataReviewProcess", DataReviewProcess)
                    , new XElement("LocalPath", FileName)
                    , new XElement("RecordingMode", RecordingMode)
                    , new XElement("IsDocumentUploadType", IsDocumentUploadType)
                    , new XElement(MetaInfoColumns.Guid, UniqueID)
                    ,new XElement("FileInfo", GetFileInfo())
                    , new XElement(MetaInfoColumns.SolutionProps, new XElement("SolutionMetaData", new XElement("SolutionType", SolutionType)).ToString())
                    );
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return metaInfoDocument;
        }
        /// <summary>
        /// Title here is the Title property, whereas GetMetaInfo derives it from FileName. No
        /// SolutionProps entry is added. A failure is rethrown as a plain Exception, so a partly
        /// filled map is never returned.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfoDictionary = new Dictionary<string, object>();
            try
            {
                metaInfoDictionary.Add("Title", Title);
                metaInfoDictionary.Add("LinkFileName", Path.GetFileName(FileName));
                metaInfoDictionary.Add("TCode", SAPObject);
                metaInfoDictionary.Add("RecordingMode", RecordingMode);
                metaInfoDictionary.Add("Description", FileDescription);
                metaInfoDictionary.Add("MetaInfoFilePath", MetaInfoFilePath);
                metaInfoDictionary.Add(MetaInfoColumns.Guid, UniqueID);
                metaInfoDictionary.Add("ContentType", "MultiplralneDorDoc");
                metaInfoDictionary.Add("Url", FileDestination);
                metaInfoDictionary.Add("IsDocumentUploadType", IsDocumentUploadType);
                metaInfoDictionary.Add("FileInfo", GetFileInfo());
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return metaInfoDictionary;
        }

        /// <summary>
        /// RecordingMode takes precedence over GuiDependency, and it must equal "GuiScripting"
        /// exactly, including case. For example, "GuiScripting" with GuiDependency true writes
        /// "GuiScripting". An empty RecordingMode with GuiDependency true writes "LaunchGui", and
        /// any other combination writes "None".
        /// </summary>
        private string GetFileInfo()
        {
            string associatedGui = "None";
            if (!string.IsNullOrEmpty(RecordingMode) && RecordingMode.Equals("GuiScripting"))
                associatedGui = RecordingMode;
            else if (GuiDependency)
                associatedGui = "LaunchGui";

            var xmlData = new XElement("ScriptProps"
                    , new XElement(MetaInfoColumns.ScriptType, "Transaction")
                    , new XElement(MetaInfoColumns.GuiDependency, associatedGui)
                    , new XElement("SheetName", SheetName)
                    , new XElement("LockSheet", LockSheet)
                    , new XElement(MetaInfoColumns.ScriptName, Path.GetFileName(Title))
                    , new XElement("SolutionType", SolutionType)
                );

            return xmlData.ToString();
        }
        /// <summary>
        /// This only takes effect when RecordingMode is not "GuiScripting".
        /// </summary>
        public bool GuiDependency { get; set; }
        public string SolutionType { get; set; }
        public string DataTemplatePath { get; set; }
        public string ServerDataTemplatePath { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Reports "ScriptFiles", while TxMetaInfoDocument reports "MetaInfo".
        /// </summary>
        public override string GetFileType()
        {
            return "ScriptFiles";
        }
    }
}
