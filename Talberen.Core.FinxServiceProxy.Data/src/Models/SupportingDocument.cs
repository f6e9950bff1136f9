/*
 * Models a supporting document on top of Document, adding paths, ids and owner details.
 * FileExtension and Title keep the file name, description and extension in step, and reading or
 * setting them can change FileName and FileDescription, so the order callers set these in matters.
 * GetMetaInfo and GetMetaInfoDictionary turn the instance into metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class SupportingDocument : Document
    {
        #region Fields

        private string title;
        private string fileExtension;
        private string status = "Supporting Document";
        private bool isTemplateSupportingDoc = false;

        #endregion Fields

        #region Constructor

        public SupportingDocument() { }

        #endregion Constructor

        #region Properties

        public string Destination { get; set; }

        public List<string> FileIds { get; set; }

        public List<string> FileInformation { get; set; }

        public string ListId { get; set; }

        public string LocalFileName { get; set; }

        public string FilePath { get; set; }

        public string DocumentOwner { get; set; }

        public string FileExtension
        {
            get
            {
                // The extension is derived lazily from FileName only while the field is empty.
                // With FileName report.xlsx and FileDescription Report, the first read stores
                // .xlsx and turns the description into Report.xlsx. If FileName has no extension,
                // the result stays empty or null.
                if (string.IsNullOrEmpty(fileExtension))
                {
                    if (!string.IsNullOrEmpty(Path.GetExtension(FileName)))
                    {
                        fileExtension = Path.GetExtension(FileName);
                        if (string.IsNullOrEmpty(Path.GetExtension(FileDescription)))
                        {
                            // Reading FileExtension here re-enters the getter, which now finds the
                            // field set, so there is no loop.
                            FileDescription += FileExtension;
                        }
                    }
                }
                return fileExtension;
            }
            set
            {
                // The field is overwritten even when the description already has an extension; in
                // that case only this field changes.
                fileExtension = value;
                // Both FileDescription and FileName get the extension appended only when the
                // description has none; FileName is left as is if it already ends in it.
                if (string.IsNullOrEmpty(Path.GetExtension(FileDescription)) && !string.IsNullOrEmpty(fileExtension))
                {
                    FileDescription += FileExtension;
                    // For example, FileName data and FileDescription data set to .csv both become
                    // data.csv. The match is case-sensitive, so a FileName of DATA.CSV still gets
                    // .csv added.
                    if (!(FileName ?? string.Empty).EndsWith(fileExtension, StringComparison.Ordinal))
                        FileName += FileExtension;
                }
            }
        }

        public string Title
        {
            // Reading fills an empty FileName from the stored title first, then returns only the
            // last path segment, so C:\tmp\a.txt reads back as a.txt.
            get
            {
                if (string.IsNullOrEmpty(FileName))
                    FileName = title;
                return Path.GetFileName(FileName);
            }
            set { FileName = title = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public bool IsTemplateSupportingDoc
        {
            get { return isTemplateSupportingDoc; }

            set { isTemplateSupportingDoc = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns the metadata information associated with an instance of the object
        /// </summary>
        /// <returns>Metadata collection</returns>
        public override XElement GetMetaInfo()
        {
            XElement FileMetaInfo = null;
            // Any exception is swallowed and the method then returns null, so callers must handle
            // a null result.
            try
            {
                string strTitle = string.Empty;
                // The last segment of FileDestination fills Title, vti_title and LinkFileName
                // alike.
                strTitle = Path.GetFileName(FileDestination);
                FileMetaInfo = new XElement("SupportingFiles",
                               new XElement("Title", strTitle),
                               new XElement("vti_title", strTitle),
                               new XElement("LinkFileName", strTitle),
                               new XElement("Url", FileDestination),
                               new XElement(MetaInfoColumns.Guid, UniqueID),
                               new XElement("ContentType", "SupportingFileDoc".ToString()),
                               new XElement("FilePath", FilePath));
            }
            catch { }

            return FileMetaInfo;
        }

        /// <summary>
        /// To Get Meta Info
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetMetaInfoDictionary()
        {
            Dictionary<string, object> FileMetaInfo = new Dictionary<string, object>();
            try
            {
                // Unlike GetMetaInfo, the titles come from LocalFileName, not FileDestination. If
                // an Add throws, the entries already added are still returned.
                FileMetaInfo.Add("Title", Path.GetFileName(LocalFileName));
                FileMetaInfo.Add("LinkFileName", Path.GetFileName(LocalFileName));
                FileMetaInfo.Add("Url", FileDestination);
                FileMetaInfo.Add(MetaInfoColumns.Guid, UniqueID);
                FileMetaInfo.Add("ContentType", "SupportingFileDoc");
                FileMetaInfo.Add("FilePath", FilePath);
            }
            catch { }

            return FileMetaInfo;
        }

        public override void Open(Dictionary<string, object> fileProperties) { }

        /// <summary>
        /// To get the type of the file
        /// </summary>
        /// <returns></returns>
        public override string GetFileType()
        {
            // Matches the root element name that GetMetaInfo writes.
            return "SupportingFiles";
        }

        #endregion Public Methods
    }
}
