/*
 * Fills a caller-supplied dictionary with a data file's bytes, path, type markers and properties,
 * parsed from JSON strings in the "DataFile" and "SupportingFiles" entries of Data.
 * SetDataFileContents uses the first DataFile record both for the file values and as the
 * DocumentProps dictionary. It then edits that record in place: ModifyFilePropertiedKeyName adds
 * renamed copies of some keys, GetDataFileStatus swaps Status for its enum description, and each
 * supporting document gets its UniqueID from the matching FileId.
 */
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        public void SetDataFileContents(Dictionary<string, object> fileContent, string libName, string solutionId, string dataItemId)
        {
            try
            {
                // Only the first record is read, here and in every later lookup.
                List<Dictionary<string, object>> deserializedResults = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["DataFile"].ToString());
                if (deserializedResults.Count > 0)
                {
                    // Add throws if fileContent already holds the key. Trim removes only leading
                    // and trailing backslashes, so "\Sales\" becomes "Sales".
                    if (deserializedResults[0].ContainsKey("ScriptName"))
                        fileContent.Add(SolutionName, deserializedResults[0]["ScriptName"].ToString().Trim(new char[] { '\\' }));

                    if (deserializedResults[0].ContainsKey("ScriptStoreId"))
                        fileContent.Add(LibraryName, deserializedResults[0]["ScriptStoreId"].ToString().Trim(new char[] { '\\' }));
                }
                byte[] file = Convert.FromBase64String(deserializedResults[0]["FileContent"].ToString());
                var supportedDocuments = JsonConvert.DeserializeObject<List<SupportingDocument>>(Data["SupportingFiles"].ToString());
                var dataFileTitle = deserializedResults[0]["Title"].ToString();

                fileContent.Add("FILE", file);
                // For example, libName "Lib", ScriptName "Sales" and Title "q1.csv" give
                // "Lib/Sales/q1.csv"; ScriptName is not trimmed here.
                fileContent.Add("FILENAME", $"{libName}/{deserializedResults[0]["ScriptName"].ToString()}/{dataFileTitle}");
                fileContent.Add("FileType", "DataFileDoc");
                fileContent.Add("DataFileId", dataItemId);
                string extension = System.IO.Path.GetExtension(dataFileTitle);

                if (Data != null)
                {
                    // The same dictionary instance is stored, so the edits made through
                    // documentProps below show up in fileContent["DocumentProps"].
                    fileContent.Add("DocumentProps", deserializedResults[0]);
                    var documentProps = (Dictionary<string, object>)fileContent["DocumentProps"];
                    ModifyFilePropertiedKeyName(documentProps);
                    documentProps["Status"] = GetDataFileStatus(documentProps["Status"].ToString());
                    documentProps.Add("IsServerFile", true);
                    documentProps.Add("CONTENTTYPE", "DataFileDoc");
                    fileContent.Add("CONTENTTYPE", "DataFileDoc");
                    // This is false only when the described status equals "Completed", ignoring
                    // case, and true for any other status.
                    documentProps.Add("IsWorkFlowInProgress", (documentProps["Status"].ToString().Equals("Completed", StringComparison.InvariantCultureIgnoreCase)) ? false : true);
                    if (supportedDocuments != null && supportedDocuments.Count > 0)
                    {
                        // The same JSON is parsed a second time as raw dictionaries, because the
                        // typed SupportingDocument objects are not read for a FileId value.
                        List<Dictionary<string, object>> fileDeatils = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["SupportingFiles"].ToString());
                        foreach (SupportingDocument document in supportedDocuments)
                        {
                            // Titles are compared ignoring case, and the first match is taken.
                            var fileInfo = fileDeatils.Where(x => x["Title"].ToString().Equals(document.Title, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            // Guid.Parse throws when FileId is not in GUID form.
                            document.UniqueID = Guid.Parse(fileInfo["FileId"].ToString());
                            document.IsTemplateSupportingDoc = true;
                        }
                        documentProps["SupportingFiles"] = supportedDocuments;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are passed on, and any entries added before the failure stay in
                // fileContent.
                var errormsg = ex.Message;
                throw;
            }
        }

        private string GetDataFileStatus(string filestatus)
        {
            DataFileStatus status = default(DataFileStatus);
            // If parsing fails, status keeps the enum's zero value, and the Description() result
            // of that value is returned.
            Enum.TryParse(filestatus, out status);
            return status.Description();
        }

        /// <summary>
        /// For each old name that is present, the value is also stored under the new name, and the
        /// old key is kept. Add throws if the new name already exists. The same dictionary that was
        /// passed in is returned.
        /// </summary>
        internal static Dictionary<string, object> ModifyFilePropertiedKeyName(Dictionary<string, object> keyValuePairs)
        {
            Dictionary<string, string> fileProperties = new Dictionary<string, string>();
            fileProperties.Add("Autorun", "AutoPost");
            fileProperties.Add("SapSystemId", "SAPSystemID");
            fileProperties.Add("SapClient", "SAPClient");
            fileProperties.Add("AutoRunTime", "RunDateTime");

            foreach (var keyvaluePair in fileProperties)
            {
                if (keyValuePairs.ContainsKey(keyvaluePair.Key))
                {
                    keyValuePairs.Add(keyvaluePair.Value, keyValuePairs[keyvaluePair.Key]);
                }
            }
            return keyValuePairs;
        }
    }
}
