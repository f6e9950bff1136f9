/*
 * Holds the metadata of a query-template data file stored on SharePoint and converts it in both
 * directions. Open fills the fields from a property dictionary read from the server. GetMetaInfo
 * and GetMetaInfoDictionary turn the title, query file path and version, destination URL and
 * unique ID into an XML element or a dictionary for writing back. Both writers stamp a fixed
 * QueryTemplateDoc content type and the status text Query Template, and GetFileType always reports
 * Data_Template. Every field starts as an empty string, except version V1.0 and status Query
 * Template, until Open or the setters replace it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.SAPDownload
{
    /// <summary>
    /// Represent a Data file document on SharePoint server
    /// </summary>
    public class DataFileDocument : Document
    {
        #region Member variables

        string _createdBy = string.Empty;
        string _createdOn = string.Empty;
        string _filePath = string.Empty;
        string _filesize = string.Empty;
        string _lastUsed = string.Empty;
        string _modifiedOn = string.Empty;
        string _queryFilePath = string.Empty;
        string _queryFileVersion = string.Empty;
        string _title = string.Empty;
        /// <summary>
        /// Default version; Open replaces it with the server's _UIVersionString value when that
        /// entry is present and non-null.
        /// </summary>
        string _version = "V1.0";
        /// <summary>
        /// Starting status; neither writer reads this field, because both write the same Query
        /// Template text as a literal.
        /// </summary>
        string _status = "Query Template";

        #endregion

        #region Constructors

        public DataFileDocument() : base()
        { }
        #endregion
        #region Public Properties

        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        public string CreatedOn
        {
            get { return _createdOn; }
            set { _createdOn = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string FileSize
        {
            get { return _filesize; }
            set { _filesize = value; }
        }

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

        public string QueryFilePath
        {
            get { return _queryFilePath; }
            set { _queryFilePath = value; }
        }

        public string QueryFileVersion
        {
            get { return _queryFileVersion; }
            set { _queryFileVersion = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Extension of FileName including the leading dot, so report.xlsx gives .xlsx; a name
        /// without an extension gives an empty string.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return System.IO.Path.GetExtension(FileName);
            }
        }

        public string FileContent
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Builds a QueryTemplates element whose child names are the server column names; if
        /// construction throws, the exception is swallowed and null is returned, so callers must
        /// check for null.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoElement = null;
            try
            {
                metaInfoElement = new XElement("QueryTemplates"
                    , new XElement("Title", Title)
                    , new XElement("vti_title", Title)
                    , new XElement("QueryFilePath", QueryFilePath)
                    , new XElement("QueryFileVersion", QueryFileVersion)
                    , new XElement("ContentType", "QueryTemplateDoc")
                    , new XElement("Url", FileDestination)
                    , new XElement("Status", "Query Template")
                    , new XElement(MetaInfoColumns.Guid, UniqueID.ToString()));
            }
            catch
            {
                //error occurred;
            }

            return metaInfoElement;
        }

        /// <summary>
        /// Holds the same columns as GetMetaInfo, keyed by column name, except that the Guid entry
        /// holds the Guid value itself rather than its string; if an Add throws, the entries added
        /// so far are returned.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfoDict = null;
            try
            {
                metaInfoDict = new Dictionary<string, object>();
                metaInfoDict.Add("Title", Title);
                metaInfoDict.Add("vti_title", Title);
                metaInfoDict.Add("QueryFilePath", QueryFilePath);
                metaInfoDict.Add("QueryFileVersion", QueryFileVersion);
                metaInfoDict.Add("ContentType", "QueryTemplateDoc");
                metaInfoDict.Add("Url", FileDestination);
                metaInfoDict.Add("Status", "Query Template");
                metaInfoDict.Add(MetaInfoColumns.Guid, UniqueID);
            }
            catch
            {
                //error occurred;
            }
            return metaInfoDict;
        }

        /// <summary>
        /// Reads FILENAME and CENTRALPROPERTIES from the outer dictionary, then copies each known
        /// server column into its field only when the column exists and its value is non-null, so
        /// missing columns leave the defaults in place.
        /// </summary>
        public override void Open(Dictionary<string, object> dataDocumentProps)
        {
            object dataDocPropertyValue = string.Empty;
            object rawStr = string.Empty;
            object rawObj = string.Empty;

            // The FILENAME entry is expected here, outside the try block; its text becomes both
            // FileName and FilePath.
            dataDocumentProps.TryGetValue("FILENAME", out dataDocPropertyValue);
            FileName = dataDocPropertyValue.ToString();
            FilePath = dataDocPropertyValue.ToString();
            dataDocumentProps.TryGetValue("CENTRALPROPERTIES", out dataDocPropertyValue);
            // The column values arrive as a nested dictionary; a value of any other type becomes
            // null here, the Count check then throws inside the try, the exception is swallowed
            // and no column is applied.
            Dictionary<string, object> dataDocProperties = dataDocPropertyValue as Dictionary<string, object>;

            string rawType = Path.GetExtension(FileName);
            try
            {
                // Columns are applied only when the nested dictionary has at least two entries;
                // with zero or one entry the document keeps its defaults.
                if (dataDocProperties.Count > 1)
                {
                    dataDocProperties.TryGetValue("Created_x0020_By", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        CreatedBy = dataDocPropertyValue.ToString();
                    }

                    // Guid text that does not parse throws a FormatException, which jumps to the
                    // empty catch and leaves every later column unread.
                    dataDocProperties.TryGetValue(MetaInfoColumns.Guid, out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        this.UniqueID = new Guid(dataDocPropertyValue.ToString());
                    }

                    string docExtn = string.Empty;
                    dataDocProperties.TryGetValue("Status", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        docExtn = dataDocPropertyValue.ToString();
                        docExtn = docExtn.Replace(" ", string.Empty);
                    }

                    dataDocProperties.TryGetValue("vti_title", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        _title = dataDocPropertyValue.ToString();
                    }

                    // Title is read after vti_title, so when both columns exist the Title column
                    // decides _title.
                    dataDocProperties.TryGetValue("Title", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        _title = dataDocPropertyValue.ToString();
                    }

                    // The size is read as a byte count: 1536 gives 1536 / 1024 = 1 in integer
                    // division, so FileSize reads 1 Kb; text that does not parse gives 0 Kb.
                    dataDocProperties.TryGetValue("File_x0020_Size", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        int fileSize = 0;
                        int.TryParse(dataDocPropertyValue.ToString(), out fileSize);
                        double finalSize = fileSize / 1024;
                        FileSize = finalSize + " Kb";
                    }

                    dataDocProperties.TryGetValue("CreatedDate", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        CreatedOn = dataDocPropertyValue.ToString();
                    }

                    // One modified date fills both ModifiedOn and LastUsedOn.
                    dataDocProperties.TryGetValue("ModifiedDate", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        ModifiedOn = dataDocPropertyValue.ToString();
                        LastUsedOn = dataDocPropertyValue.ToString();
                    }

                    dataDocProperties.TryGetValue("_UIVersionString", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        _version = dataDocPropertyValue.ToString();
                    }

                    dataDocProperties.TryGetValue("QueryFilePath", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        _queryFilePath = dataDocPropertyValue.ToString();
                    }

                    dataDocProperties.TryGetValue("QueryFileVersion", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        _queryFileVersion = dataDocPropertyValue.ToString();
                    }
                    // UniqueId is checked after the Guid column, so when both are present UniqueId
                    // sets the final UniqueID.
                    dataDocProperties.TryGetValue("UniqueId", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        this.UniqueID = new Guid(dataDocPropertyValue.ToString());
                    }

                    dataDocProperties.TryGetValue("StoreId", out dataDocPropertyValue);
                    if (dataDocPropertyValue != null)
                    {
                        StoreRefId = dataDocPropertyValue.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dataDocProperties = null;
            }
        }

        /// <summary>
        /// Get type of the file.
        /// </summary>
        /// <returns>DataFile</returns>
        public override string GetFileType()
        {
            return "Data_Template";
        }
    }
}
