/*
 * Lists files held in a Finx library and turns each one into a FileDetail XElement. The FileType
 * chosen at construction steers each step: which URL Get requests, how GetStatus renders a file's
 * status, and which fields of each FileDetail are filled. Both listing methods go through
 * GetFiles, which deserialises an OData envelope and returns null when the service answers
 * Forbidden. Get checks for that null before it builds any elements.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;
    using Talberen.Core.FinxServiceProxy.Data.Models;

    public class ScriptsCollectionService : BaseService
    {
        /// <summary>
        /// FileType defaults to "scripts" and is replaced only by a non-empty fileType. It is
        /// appended to request paths and compared in Get and GetStatus.
        /// </summary>
        private string FileType = "scripts";
        private string SearchText = string.Empty;

        public ScriptsCollectionService(string fileType)
        {
            TalberenLogger.Instance.LogDebug("filetype : " + fileType);
            if (!string.IsNullOrEmpty(fileType))
            {
                FileType = fileType;
            }
        }

        public ScriptsCollectionService(string searchText, string fileType)
        {
            TalberenLogger.Instance.LogDebug("searchText : " + searchText);
            TalberenLogger.Instance.LogDebug("filetype : " + fileType);
            // SearchText is stored only when fileType is non-empty; otherwise both fields keep
            // their defaults and the search text is dropped.
            if (!string.IsNullOrEmpty(fileType))
            {
                FileType = fileType;
                SearchText = searchText;
            }
        }

        public IEnumerable<XElement> Get(string storerefid, string solutionID = "")
        {
            TalberenLogger.Instance.LogInformation("Get Script collection started");
            TalberenLogger.Instance.LogDebug("storerefid : " + storerefid);
            string fileUrl = string.Empty;
            // FileType datatemplates takes precedence: the template URL is used even when a
            // solutionID is given. Otherwise an empty solutionID uses TeamspaceGetAllSolutionurl,
            // and a non-empty one uses GetDataFilesURL with both ids.
            if (FileType.Equals("datatemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                fileUrl = string.Format(TeamspaceGetSolutionTemplate, storerefid);
            }
            else if (string.IsNullOrEmpty(solutionID))
            {
                fileUrl = string.Format(TeamspaceGetAllSolutionurl, storerefid);
            }
            else
            {
                fileUrl = string.Format(GetDataFilesURL, storerefid, solutionID);
            }
            TalberenLogger.Instance.LogDebug("fileurl : " + fileUrl);
            List<FinxFile> files = GetFiles(fileUrl);
            var details = new List<XElement>();
            if (files != null)
            {
                // This is true only for the library-wide data file listing. Such entries get
                // FileType 1, an empty Status and ScriptType, and ShowStatus false, while every
                // other entry gets FileType 2.
                bool isDataFileList = FileType.Equals("datafiles", StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrEmpty(solutionID);
                foreach (FinxFile file in files)
                {
                    // Name shows the Title when one is present and falls back to FileName
                    // otherwise.
                    details.Add(new XElement("FileDetail",
                        new XElement("Name", string.IsNullOrEmpty(file.Title) ? file.FileName : file.Title),
                        new XElement("Status", isDataFileList ? string.Empty : GetStatus(file)),
                        new XElement("CreatedBy", file.CreatedByDisplayName),
                        new XElement("CreatedOn", file.CreatedDate),
                        new XElement("FILEID", file.FileId),
                        new XElement("FileType", isDataFileList ? "1" : "2"),
                        new XElement("ContentType", ""),
                        new XElement("SolutionType", ""),
                        new XElement("ScriptType", isDataFileList ? string.Empty : file.ScriptType),
                        new XElement("SolutionID", solutionID),
                        new XElement("LibraryID", storerefid),
                        new XElement("ShowStatus", !FileType.Equals("datatemplates") && !isDataFileList)));
                }
                TalberenLogger.Instance.LogDebug("file : " + details.ToString());
            }
            TalberenLogger.Instance.LogInformation("Get Script collection completed");
            return details;
        }

        public IEnumerable<XElement> GetScriptFiles(string storerefid)
        {
            TalberenLogger.Instance.LogInformation("Start GetScriptFiles");
            // The {0} placeholder is filled with the library id, and the filter is appended
            // afterwards. Inside the filter, single quotes in SearchText are doubled, so a search
            // for it's becomes contains(Title,'it''s').
            string routeUrl = TeamspaceFrurl + "libraries/{0}/" + FileType;
            // SearchText is inserted as a quoted string literal, without encoding.
            string filter = "?$filter=contains(Title,'" + SearchText.Replace("'", "''") + "')";
            string fileUrl = string.Format(routeUrl, storerefid) + filter;
            TalberenLogger.Instance.LogDebug("routeurl : " + routeUrl);
            TalberenLogger.Instance.LogDebug("fileurl : " + fileUrl);
            List<FinxFile> files = GetFiles(fileUrl);
            var details = new List<XElement>();
            // Every entry here has FileType 2 and a Status from GetStatus. The solution, library,
            // script type and ShowStatus elements that Get adds are left out.
            foreach (FinxFile file in files)
            {
                details.Add(new XElement("FileDetail",
                    new XElement("Name", string.IsNullOrEmpty(file.Title) ? file.FileName : file.Title),
                    new XElement("Status", GetStatus(file)),
                    new XElement("CreatedBy", file.CreatedByDisplayName),
                    new XElement("CreatedOn", file.CreatedDate),
                    new XElement("FILEID", file.FileId),
                    new XElement("FileType", "2"),
                    new XElement("ContentType", ""),
                    new XElement("SolutionType", "")));
            }
            TalberenLogger.Instance.LogDebug("file : " + details.ToString());
            TalberenLogger.Instance.LogInformation("GetScriptFiles completed");
            return details;
        }

        private string GetStatus(FinxFile file)
        {
            // For scripts, Status must be an integer string that is parsed and mapped to its
            // ScriptStatus name, so "2" yields the member whose value is 2. A non-numeric status
            // throws FormatException from int.Parse.
            if (FileType.Equals("Scripts", StringComparison.InvariantCultureIgnoreCase))
            {
                return Enum.GetName(typeof(ScriptStatus), int.Parse(file.Status));
            }
            else if (FileType.Equals("DataFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                DataFileStatus status = default(DataFileStatus);
                // If Status does not parse, status keeps the enum default, and the description of
                // that default value is returned.
                Enum.TryParse<DataFileStatus>(file.Status, out status);
                return UtilityFunctions.Description(status);
            }
            else if (FileType.Equals("datatemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Data Template";
            }
            else
            {
                // Any other file type passes the raw status string through unchanged.
                return file.Status;
            }
        }

        public XElement GetbyId(string[] id)
        {
            TalberenLogger.Instance.LogInformation("GetScriptFiles by id started");
            string routeUrl = TeamspaceFrurl + "libraries/{0}/" + FileType;
            // id[0] fills the library slot, and id[1] is appended as the ScriptId value in the
            // filter.
            string fileUrl = string.Format(routeUrl, id[0]) + "$filter=ScriptId eq " + id[1];
            GetFile(fileUrl);
            TalberenLogger.Instance.LogInformation("GetScriptFiles by id completed");
            return null;
        }

        private object GetFile(string routeurl)
        {
            object file = null;
            file = this.RequestAs<object>(RequestType.GET, routeurl, null);
            return file;
        }

        private List<FinxFile> GetFiles(string routeurl)
        {
            OdataEntity<List<FinxFile>> files = null;
            try
            {
                files = this.RequestAs<OdataEntity<List<FinxFile>>>(RequestType.GET, routeurl, null);
            }
            catch (Exception ex)
            {
                // Only an exception whose message equals Forbidden, ignoring case, becomes a null
                // result. Every other failure is rethrown by the bare throw with its original
                // stack.
                if (ex.Message.Equals("Forbidden", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
                throw;
            }
            return files.value;
        }
    }
}
