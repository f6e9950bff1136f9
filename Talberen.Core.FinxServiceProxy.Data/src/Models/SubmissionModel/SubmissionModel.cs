using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using Microsoft.Win32;
using System.Resources;
using System.Xml.Serialization;
using System.Xml.XPath;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    #region Document
    /// <summary>
    ///     Base class defining files objects.
    /// </summary>
    public class Document
    {
        private string _fileDescription = string.Empty;
        private string _fileDestination = string.Empty;
        private string _fileName = string.Empty;
        private Guid _uniqueID = Guid.Empty;
        private Guid _oldScriptGuid = Guid.Empty;
        private bool existingFile = false;
        private string storeRefId;
        private string libraryId;

        /// <summary>
        ///     Constructor, ensures each file object has a unique ID.
        /// </summary>
        protected Document()
        {
            // Both ids start as the same new Guid. Setting one later does not change the other.
            _uniqueID = _oldScriptGuid = Guid.NewGuid();
        }

        /// <summary>
        ///     File description
        /// </summary>
        public virtual string FileDescription
        {
            get { return _fileDescription; }
            set { _fileDescription = value; }
        }

        /// <summary>
        ///     File destination path
        /// </summary>
        public virtual string FileDestination
        {
            get { return _fileDestination; }
            set { _fileDestination = value; }
        }

        /// <summary>
        ///     File name
        /// </summary>
        public virtual string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        /// <summary>
        /// Check file is existing or not
        /// </summary>
        public bool ExistingFile
        {
            get { return existingFile; }
            set { existingFile = value; }
        }

        /// <summary>
        ///     Unique ID which will identify the file and the metainfo
        /// </summary>
        public Guid UniqueID
        {
            get { return _uniqueID; }
            set { _uniqueID = value; }
        }

        /// <summary>
        ///     Get Unique ID of the metainfo
        /// </summary>
        public Guid MetaInfoGuid
        {
            get { return _oldScriptGuid; }
            set { _oldScriptGuid = value; }
        }

        /// <summary>
        /// Specifies the store Id of a file
        /// </summary>
        public string StoreRefId
        {
            get { return storeRefId; }
            set { storeRefId = value; }
        }

        /// <summary>
        /// Specifies the library Id of a file
        /// </summary>
        public string LibraryId
        {
            get { return libraryId; }
            set { libraryId = value; }
        }

        /// <summary>
        ///     Function that gets metainfo.
        /// </summary>
        /// <returns></returns>
        public virtual XElement GetMetaInfo()
        {
            // The base returns null from all three metainfo methods; derived file types supply
            // real content.
            return null;
        }
        public virtual Dictionary<string, object> GetMetaInfoDictionary()
        {
            return null;
        }

        /// <summary>
        ///     Function that gets metainfo in XML format.
        /// </summary>
        /// <returns></returns>
        public virtual XElement GetXMLMetaInfo()
        {
            return null;
        }

        public virtual void Open(Dictionary<string, object> properties)
        {

        }

        /// <summary>
        /// Turns control characters into their visible backslash forms, so a real newline becomes
        /// the two characters backslash and n. It throws if given null.
        /// </summary>
        public virtual string RemoveEscSeqs(string pstrValue)
        {
            // Order is irrelevant because each replacement inserts only printable characters.
            pstrValue = pstrValue.Replace("\a", @"\a");
            pstrValue = pstrValue.Replace("\b", @"\b");
            pstrValue = pstrValue.Replace("\f", @"\f");
            pstrValue = pstrValue.Replace("\n", @"\n");
            pstrValue = pstrValue.Replace("\r", @"\r");
            pstrValue = pstrValue.Replace("\t", @"\t");
            pstrValue = pstrValue.Replace("\v", @"\v");
            return pstrValue;
        }

        /// <summary>
        /// returns the file type
        /// </summary>
        /// <returns></returns>
        public virtual string GetFileType()
        {
            return FileType.Document;
        }

        /// <summary>
        /// Modifies the document
        /// </summary>
        public virtual void ModifyDoc(List<string> objList)
        {

        }
    }
    #endregion

    /// <summary>
    /// Lightweight file entry for listings. FileGuid is left at Guid.Empty in list fetches.
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Unique id (INTERNAL ONLY - The value will not be populated for file list fetch)
        /// </summary>
        public Guid FileGuid { get; set; }

        /// <summary>
        /// File path.
        /// </summary>
        public string CentralPath { get; set; }
    }
}
