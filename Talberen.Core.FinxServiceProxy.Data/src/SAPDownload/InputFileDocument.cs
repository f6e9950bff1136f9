using System;
using System.Data;
using System.Xml.Linq;
using System.IO;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.SapDownload
{
    /// <summary>
    /// A Document for a query input file, carrying query path, version and the server file list
    /// alongside the base file fields.
    /// </summary>
    public class InputFileDocument : Document
    {
        #region Members

        /// <summary>
        /// Not initialized here, so it stays null until assigned through the property.
        /// </summary>
        private Dictionary<string, string> _dictServerFilePaths;
        private string _queryFilePath = string.Empty;
        private string _queryFileVersion = string.Empty;
        private string _title = string.Empty;
        /// <summary>
        /// Defaults to a fixed label rather than empty, so new documents report this status until
        /// it is set.
        /// </summary>
        private string _status = "Query Input File";

        #endregion

        #region .Ctors

        public InputFileDocument()
            : base()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the dictionary that holds reference of file details from service.
        /// </summary>
        public Dictionary<string, string> DictServerFilePaths
        {
            get { return _dictServerFilePaths; }
            set { _dictServerFilePaths = value; }
        }
        /// <summary>
        /// Gets or sets the query file path.
        /// </summary>
        public string QueryFilePath
        {
            get { return _queryFilePath; }
            set { _queryFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the version of the query file.
        /// </summary>
        public string QueryFileVersion
        {
            get { return _queryFileVersion; }
            set { _queryFileVersion = value; }
        }

        /// <summary>
        /// Gets or sets the instance of DataTable that holds information about the files on server for the respective query.
        /// </summary>
        public DataTable ServerFiles { get; set; }

        /// <summary>
        /// Gets or sets the status of the file.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Gets or sets the path of the query input file.
        /// </summary>
        public string FilePath { get; set; }


        /// <summary>
        /// Gets or sets the title of the file.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Returns the file destination as the FileName of an XML string.
        /// </summary>
        private string GetFileInfo()
        {
            // The FileInfo value is this element serialized to a string, so in GetMetaInfo it is
            // stored as escaped text, not as a child element.
            XElement nodeFileInfo = new XElement("InputFileProps",
                                         new XElement("FileName", FileDestination));
            return nodeFileInfo.ToString();
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Gets the XML representation of the metadata associated with the input file.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement docProperties = null;
            // Any exception while building the element is swallowed and null is returned, so
            // callers must handle a null result.
            try
            {
                // Title is written both as Title and as vti_title so both columns carry the same
                // value.
                docProperties = new XElement("QueryInputFiles",
                                             new XElement("Title", Title),
                                             new XElement("vti_title", Title),
                                             new XElement("LinkFileName", Path.GetFileName(FileName)),
                                             new XElement("QueryFilePath", QueryFilePath),
                                             new XElement("QueryFileVersion", QueryFileVersion),
                                             new XElement("ContentType", "QueryInputDoc"),
                                             new XElement("Url", FileDestination),
                                             new XElement(MetaInfoColumns.Guid, UniqueID.ToString()),
                                             new XElement("FilePath", FilePath),
                                             new XElement("FileInfo", GetFileInfo()));
            }
            catch { }
            return docProperties;
        }
        /// <summary>
        /// Gets the Dictionary representation of the metadata associated with the input file.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            // Add throws on a duplicate key; the empty catch then returns only the entries added
            // before the failure, so a partial dictionary is possible.
            try
            {
                properties.Add("vti_title", Title);
                properties.Add("Title", Title);
                // LinkFileName here takes Title, while the XML form takes the file name from
                // FileName, so the two outputs can differ for the same document.
                properties.Add("LinkFileName", Title);
                properties.Add("QueryFilePath", QueryFilePath);
                properties.Add("QueryFileVersion", QueryFileVersion);
                properties.Add("ContentType", "QueryInputDoc");
                // The content type id is sent as a fixed string together with the ContentType
                // name, so both must change together if the content type changes.
                properties.Add("ContentTypeId", "0x0101008D8059B133CE4F35BCC0463DF3BF2BB5");
                properties.Add(MetaInfoColumns.Guid, UniqueID.ToString());
                properties.Add("FilePath", FilePath);
                properties.Add("FileInfo", GetFileInfo());
            }
            catch { }
            return properties;
        }
        /// <summary>
        /// Sets the previously persisted properties onto the given document object.
        /// </summary>
        /// <param name="fileProperties"></param>
        public override void Open(Dictionary<string, object> fileProperties)
        {
            // Missing key leaves ServerFiles unchanged; a value that is not a DataTable sets
            // ServerFiles to null, since the as cast yields null rather than throwing.
            object serverFiles;
            fileProperties.TryGetValue("SERVERFILES", out serverFiles);
            if (serverFiles != null) { this.ServerFiles = serverFiles as DataTable; }
        }
        /// <summary>
        /// Returns the type of file, in this case - Input files.
        /// </summary>
        /// <returns>A string representation of the value.</returns>
        public override string GetFileType()
        {
            // This type name is fixed and distinguishes input files from other Document kinds.
            return "InputFiles";
        }
        public string FileExtension
        {
            get
            {
                // Returns the extension including the leading dot, or an empty string when
                // FileName has none.
                return Path.GetExtension(FileName);
            }
        }
        #endregion
    }
}
