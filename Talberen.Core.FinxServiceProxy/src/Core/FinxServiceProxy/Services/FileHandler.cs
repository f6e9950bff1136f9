/*
 * Turns a JSON submission payload into a list of FileDetail entries, each pairing file content
 * with a property string (XML or client data). It also rewrites the caller's SubmissionDataModel
 * through a ref parameter. Both public methods first call GetObjects, which parses the payload
 * into the Data field; that field is then read back and re-serialized, so each call overwrites
 * what the previous call left. SetTemplate handles a Data_Templates entry. SetFileContents
 * branches on FileType to handle data files, data templates, input files fetched through
 * FileBlobReceiver, or script files.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class FileHandler
    {
        /// <summary>
        /// Holds the most recently parsed JToken, which is read back through Data by the public
        /// methods after GetObjects runs.
        /// </summary>
        private dynamic _data;
        public dynamic Data
        {
            get { return this._data; }
            set { this._data = value; }
        }
        internal void GetObjects(string jsonObjects)
        {
            // JToken.Parse throws on malformed JSON, so neither public method returns a list for
            // an invalid payload.
            this.Data = JToken.Parse(jsonObjects);
        }

        /// <summary>
        /// Returns an empty list when the payload has no Data_Templates key. Otherwise it returns
        /// one entry. This requires ScriptFiles to be non-empty and destinationStoreRefID to parse
        /// as a Guid, since Guid.Parse throws on any other text.
        /// </summary>
        public List<FileDetail> SetTemplate(string FileDetails, ref SubmissionDataModel submissionModel, string destinationStoreRefID)
        {
            List<FileDetail> ListFileInfo = new List<FileDetail>();
            GetObjects(FileDetails);
            Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(this.Data.ToString());
            FileDetail fileDetails = new FileDetail();

            if (values.ContainsKey("Data_Templates"))
            {
                // Only the first template in the Data_Templates array is used, and an empty array
                // makes the index throw.
                var scriptData = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(values["Data_Templates"].ToString())[0];
                submissionModel.DataFile = new List<Data.Models.SubmissionModel.DataFile>();
                // The extension defaults to .xlsx but is replaced by the extension of the model's
                // first template title. That extension is an empty string when the title has none.
                string ext = ".xlsx";
                if (submissionModel.Data_Templates != null && submissionModel.Data_Templates.Count > 0)
                {
                    ext = Path.GetExtension(submissionModel.Data_Templates[0].Title);
                }

                // The whole payload is deserialized as a DataFile, so its fields come from the
                // payload's top-level keys before being overridden below.
                submissionModel.DataFile.Add(JsonConvert.DeserializeObject<Data.Models.SubmissionModel.DataFile>(this.Data.ToString()));
                submissionModel.DataFile[0].StoreRefId = Guid.Parse(destinationStoreRefID);
                submissionModel.DataFile[0].DataReviewProcess = "No Data Review Process";
                submissionModel.DataFile[0].FileId = Guid.NewGuid();
                // Builds the name as timestamp, script name without extension, then ext; for
                // example, script "load.sql" with ext ".xlsx" gives the timestamp followed by
                // "load.xlsx".
                submissionModel.DataFile[0].Title = DateTime.Now.ToString("yyyyMMddhhmmss") + Path.GetFileNameWithoutExtension(submissionModel.ScriptFiles[0].Title) + ext;
                fileDetails.Fileblob = scriptData["FileContent"].ToString();
                // Produces XML like
                // <DataFileProp><DataFileName>title</DataFileName></DataFileProp>, with XElement
                // escaping the title text.
                XElement dataFileProp = new XElement("DataFileProp", new XElement("DataFileName", scriptData["Title"].ToString()));
                fileDetails.Fileprop = dataFileProp.ToString();
                ListFileInfo.Add(fileDetails);
            }
            return ListFileInfo;
        }

        /// <summary>
        /// FileType is compared ignoring case, and any value other than the three named types falls
        /// through to the script-file branch.
        /// </summary>
        public List<FileDetail> SetFileContents(string FileDetails, string FileType, ref SubmissionDataModel submissionModel, string destinationStoreRefID, FileBlobReceiver blobService,string scriptName = "")
        {
            List<FileDetail> ListFileInfo = new List<FileDetail>();
            GetObjects(FileDetails);
            Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(this.Data.ToString());
            FileDetail fileDetails = new FileDetail();
            if (FileType.Equals("DataFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                var scriptData = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(values["DataFile"].ToString());
                fileDetails.Fileblob = scriptData[0]["FileContent"].ToString();
                XElement dataFileProp = new XElement("DataFileProp", new XElement("DataFileName", scriptData[0]["Title"].ToString()));
                fileDetails.Fileprop = dataFileProp.ToString();
                submissionModel.DataFile = new List<Data.Models.SubmissionModel.DataFile>();
                // Replaces the caller's model entirely with one built from the payload, so the
                // next line needs the payload's DataFile to have at least one entry.
                submissionModel = JsonConvert.DeserializeObject<Data.Models.SubmissionModel.SubmissionDataModel>(this.Data.ToString());
                // The store id comes from the first DataFile element's StoreId, not from
                // destinationStoreRefID.
                submissionModel.DataFile[0].StoreRefId = Guid.Parse(scriptData[0]["StoreId"].ToString());
                ListFileInfo.Add(fileDetails);
            }
            else if (FileType.Equals("DataTemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                // Here DataTemplateFile is read as a single object rather than an array.
                var scriptData = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(values["DataTemplateFile"].ToString());
                fileDetails.Fileblob = scriptData["FileContent"].ToString();
                XElement dataFileProp = new XElement("DataFileProp", new XElement("DataFileName", scriptData["Title"].ToString()));
                fileDetails.Fileprop = dataFileProp.ToString();
                submissionModel.DataFile = new List<Data.Models.SubmissionModel.DataFile>();
                submissionModel.DataFile.Add(JsonConvert.DeserializeObject<Data.Models.SubmissionModel.DataFile>(this.Data.ToString()));
                submissionModel.DataFile[0].StoreRefId = Guid.Parse(destinationStoreRefID);
                submissionModel.DataFile[0].DataReviewProcess = "No Data Review Process";
                submissionModel.DataFile[0].FileId = Guid.NewGuid();
                // Prefixes the payload's own title with the timestamp, so the extension kept is
                // whatever that title had.
                submissionModel.DataFile[0].Title = DateTime.Now.ToString("yyyyMMddhhmmss") + submissionModel.DataFile[0].Title;
                ListFileInfo.Add(fileDetails);
            }
            else if (FileType.Equals("InputFiles", StringComparison.InvariantCultureIgnoreCase))
            {
                List<Dictionary<string, dynamic>> inputFileData = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(this.Data["InputFiles"].ToString());
                // A JSON null for InputFiles deserializes to null, and this check then leaves the
                // list empty.
                if (inputFileData != null)
                {
                    foreach (var item in inputFileData)
                    {
                        fileDetails = new FileDetail();
                        var scriptInfo = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(values["ScriptInfo"].ToString());
                        var storeId = scriptInfo[0]["StoreId"].ToString();
                        // Each input file's content is fetched by the first ScriptInfo StoreId
                        // plus that file's StoreRefId and FileId, under the "InputFiles" category.
                        var blob = blobService.Get(storeId, item["StoreRefId"].ToString(), item["FileId"].ToString(), "InputFiles");
                        fileDetails.Fileblob = blob.FileContent;
                        XElement inputFileDataProps = new XElement("InputFileProps", new XElement("FileName", blob.Title));
                        fileDetails.Fileprop = inputFileDataProps.ToString();
                        ListFileInfo.Add(fileDetails);
                    }
                }
            }
            else
            {
                var scriptDatas = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(values["ScriptFiles"].ToString());

                // Entries without ScriptOrder sort on an empty string. OrderBy is stable, so ties
                // keep their payload order.
                scriptDatas = scriptDatas.OrderBy(x => x.ContainsKey("ScriptOrder")?x["ScriptOrder"]:string.Empty).ToList();
                
                var scriptInfo = JsonConvert.DeserializeObject<List<Dictionary<string, dynamic>>>(values["ScriptInfo"].ToString());
                var scriptBlob = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(values["ScriptFileBlob"].ToString());
                // With MultipleScriptType "2" and a script name, only the single script whose
                // Title equals scriptName exactly is returned. If none matches, the list stays
                // empty.
                if (scriptInfo[0]["MultipleScriptType"].ToString() == "2" && !string.IsNullOrEmpty(scriptName))
                {
                    KeyValuePair<string, dynamic> titleEntry = new KeyValuePair<string, dynamic>("Title", scriptName);
                    var selectedScript = scriptDatas.Where(x => x.Contains(titleEntry)).FirstOrDefault();
                    if (selectedScript != null && selectedScript.Count>0)
                    {
                        fileDetails = new FileDetail();
                        fileDetails.Fileprop = selectedScript["ClientData"].ToString();
                        // Script content is fetched from the blob service using ParentFileId and
                        // FileId under the "scripts" category.
                        var blob = blobService.Get(scriptInfo[0]["StoreId"].ToString(), selectedScript["ParentFileId"].ToString(), selectedScript["FileId"].ToString(), "scripts");
                        fileDetails.Fileblob = blob.FileContent;
                        ListFileInfo.Add(fileDetails);
                    }
                }
                else
                {
                    // Otherwise the first ordered script's content comes from ScriptFileBlob in
                    // the payload, not from the blob service.
                    fileDetails.Fileblob = scriptBlob["FileContent"].ToString();
                    fileDetails.Fileprop = scriptDatas[0]["ClientData"].ToString();
                    ListFileInfo.Add(fileDetails);
                    if (!string.IsNullOrEmpty(scriptName))
                    {
                        // Here the name check ignores case. A mismatch throws, so the entry
                        // already added is never returned.
                        if (!scriptDatas[0]["Title"].ToString().Equals(scriptName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new System.Exception("invalid script name in runparameters");
                        }
                    }
                    // With MultipleScriptType "1", each remaining script is fetched from the blob
                    // service and appended in ScriptOrder order.
                    if (scriptDatas.Count > 1 && scriptInfo[0]["MultipleScriptType"].ToString() == "1")
                    {
                        for (int i = 1; i < scriptDatas.Count; i++)
                        {
                            fileDetails = new FileDetail();
                            fileDetails.Fileprop = scriptDatas[i]["ClientData"].ToString();
                            var blob = blobService.Get(scriptInfo[0]["StoreId"].ToString(), scriptDatas[i]["ParentFileId"].ToString(), scriptDatas[i]["FileId"].ToString(), "scripts");
                            fileDetails.Fileblob = blob.FileContent;
                            ListFileInfo.Add(fileDetails);
                        }
                    }
                }
                // Both script paths end by replacing the caller's model with the deserialized
                // payload. The InputFiles branch leaves the model untouched.
                submissionModel = JsonConvert.DeserializeObject<Data.Models.SubmissionModel.SubmissionDataModel>(this.Data.ToString());
            }
            return ListFileInfo;
        }
    }
}
