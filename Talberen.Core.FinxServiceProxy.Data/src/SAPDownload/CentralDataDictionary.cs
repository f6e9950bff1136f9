using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.SapDownload
{
    /// <summary>
    /// Represent a Central Data Dictionary document on SharePoint server
    /// </summary>
    public class CentralDataDictionary : Document
    {
        #region Member variables

        string filePath = string.Empty;
        string lastModified = string.Empty;
        string createdBy = string.Empty;
        /// <summary>
        /// Starts as V0.0; the Version getter strips the V, giving 0.0.
        /// </summary>
        string version = "V0.0";
        string title = string.Empty;
        string sapSystemID = string.Empty;
        string sapClient = string.Empty;
        string sapConnectionName = string.Empty;
        /// <summary>
        /// Defaults are ERP and Tables until a caller sets otherwise.
        /// </summary>
        SAPSystemType sapSystemType = SAPSystemType.ERP;
        DataDictionaryType ddType = DataDictionaryType.Tables;
        /// <summary>
        /// No setter exists for this flag, IsCentralised or TempDDPath, so they keep their start
        /// values unless the base type or this class changes them.
        /// </summary>
        bool existsOnServer = false;
        bool isCentralised = false;
        string sitePath = string.Empty;
        string tempDDPath = string.Empty;
        string name = string.Empty;
        string siteURL = string.Empty;

        #endregion

        /// <summary>
        /// On any failure the error is swallowed and null is returned, so callers must check for
        /// null.
        /// </summary>
        public override XElement GetMetaInfo()
        {
            XElement metaInfoElement = null;
            try
            {
                // ContentType and ContentTypeId both carry the same name; DictionaryType is only
                // in the dictionary form.
                metaInfoElement = new XElement("DataDictionaryDoc"
                    , new XElement("Title", Title)
                    , new XElement("vti_title", Title)
                    , new XElement("ContentType", "DataDictionaryDoc")
                    , new XElement("ContentTypeId", "DataDictionaryDoc")
                    , new XElement("Url", FileDestination)
                    , new XElement("SAPSystemID", SAPSystemID)
                    , new XElement("SAPClient", SAPClient)
                    , new XElement(MetaInfoColumns.Guid, UniqueID.ToString()));
            }
            catch
            {
                //error occurred;
            }
            return metaInfoElement;
        }

        /// <summary>
        /// Returns null only if creating the dictionary fails; a later failure returns the partly
        /// filled map.
        /// </summary>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> metaInfoDict = null;
            try
            {
                metaInfoDict = new Dictionary<string, object>();
                metaInfoDict.Add("Title", Title);
                metaInfoDict.Add("vti_title", Title);
                metaInfoDict.Add("Url", FileDestination);
                metaInfoDict.Add(MetaInfoColumns.Guid, UniqueID);
                metaInfoDict.Add("ContentType", "DataDictionaryDoc");
                metaInfoDict.Add("ContentTypeId", "DataDictionaryDoc");
                metaInfoDict.Add("SAPSystemID", SAPSystemID);
                metaInfoDict.Add("SAPClient", SAPClient);
                // The enum value goes in as is, not as text, unlike the XML form.
                metaInfoDict.Add("DictionaryType", DDType);
            }
            catch
            {
                //error occurred;
            }

            return metaInfoDict;
        }

        #region Public Properties

        /// <summary>
        /// UNC path for Central Data Dictionary
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// URL path for Central Data Dictionary
        /// </summary>
        public string SiteURL
        {
            get { return siteURL; }
            set { siteURL = value; }
        }

        /// <summary>
        /// Last modified data
        /// </summary>
        public string LastModified
        {
            get { return lastModified; }
            set { lastModified = value; }
        }

        /// <summary>
        /// User who created Central Data Dictionary
        /// </summary>
        public string CreatedBy
        {
            get { return createdBy; }
            set { createdBy = value; }
        }

        /// <summary>
        /// Version string
        /// </summary>
        public string Version
        {
            // Removes every V, not only a leading one: "V1.2" reads as "1.2". The stored field
            // keeps the V.
            get { return version.Replace("V", string.Empty); }
            set { version = value; }
        }

        /// <summary>
        /// Title of Central Data Dictionary
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// SAP System ID
        /// </summary>
        public string SAPSystemID
        {
            get { return sapSystemID; }
            set { sapSystemID = value; }
        }

        /// <summary>
        /// SAP Client
        /// </summary>
        public string SAPClient
        {
            get { return sapClient; }
            set { sapClient = value; }
        }

        /// <summary>
        /// SAP Connection name
        /// </summary>
        public string SAPConnectionName
        {
            get { return sapConnectionName; }
            set { sapConnectionName = value; }
        }

        /// <summary>
        /// SAP System Type
        /// </summary>
        public SAPSystemType SAPSystemType
        {
            get { return sapSystemType; }
            set { sapSystemType = value; }
        }

        /// <summary>
        /// Data Dictionary type
        /// </summary>
        public DataDictionaryType DDType
        {
            get { return ddType; }
            set { ddType = value; }
        }

        /// <summary>
        /// Flag represting if corresponding DD located on server
        /// </summary>
        public bool ExistsOnServer
        {
            get { return existsOnServer; } 
        }

        /// <summary>
        /// Falg indicating that DD has been centralised to CDD folder on SharePoint 
        /// </summary>
        public bool IsCentralised
        {
            get { return isCentralised; }
        }

        /// <summary>
        /// Relative path to central data dictionary document
        /// </summary>
        public string SitePath
        {
            get { return sitePath; }
            set { sitePath = value; }
        }

        public string TempDDPath
        {
            get { return tempDDPath; }
        }

        /// <summary>
        /// Name of Central DD
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        #endregion
    }
}
