/*
 * Builds the caller's fileContent dictionary from the record held in Data: the decoded file bytes,
 * any input files, and one property set for the document. Script entries are deserialized from
 * JSON and each gets the same template, status and store values from the first ScriptInfo record.
 * The first entry also gets supporting files and a content type chosen from the extension and
 * entry count, then is stored with the parent GUID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        /// <summary>
        /// Fills fileContent from Data; duplicate keys in fileContent or a script entry make Add
        /// throw, which the catch passes on, leaving fileContent partly filled.
        /// </summary>
        public void SetSingleFileContents(Dictionary<string, object> fileContent, string filePath, string fileGuid)
        {
            try
            {

                // FileContent is Base64 text; a malformed value makes FromBase64String throw
                // before anything is added.
                byte[] fileContents = Convert.FromBase64String(Data["ScriptFileBlob"]["FileContent"].ToString());
                fileContent.Add("FILE", fileContents);
                var ext = System.IO.Path.GetExtension(filePath);
                // Drops everything from the first parenthesis on, so a path ending in ".qsq(2)"
                // yields ".qsq".
                string fileExtension = ext.Contains("(") ? System.IO.Path.GetExtension(filePath).Split('(').First() : System.IO.Path.GetExtension(filePath);


                List<Dictionary<string, object>> ScriptInfo = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["ScriptFiles"].ToString());

                List<SupportingDocument> supportingFiles = JsonConvert.DeserializeObject<List<SupportingDocument>>(Data["SupportingFiles"].ToString());
                if (supportingFiles != null)
                {
                    // Writing into ScriptInfo[0] assumes ScriptFiles holds at least one entry.
                    ScriptInfo[0].Add("SupportingFiles", supportingFiles);
                }

                List<InputFileDocument> inputFiles = JsonConvert.DeserializeObject<List<InputFileDocument>>(Data["InputFiles"].ToString());
                if (inputFiles != null)
                {
                    fileContent.Add("InputFiles", inputFiles);
                }

                dynamic ScriptData = Data["ScriptInfo"][0];

                // FirstRun is true only for exactly one script entry and picks the content type
                // below.
                bool FirstRun = ScriptInfo.Count() == 1;


                foreach (Dictionary<string, object> item in ScriptInfo)
                {

                    item.Add("DataTemplateName", ScriptData.DataTemplateName);
                    // Store id and template name are joined with " / ", so store 7 and template
                    // Sales give "7 / Sales".
                    item.Add("DataTemplatePath", ScriptData.DataTemplateStoreId + " / " + ScriptData.DataTemplateName);
                    item.Add("ServerDataTemplatePath", ScriptData.DataTemplateStoreId + " / " + ScriptData.DataTemplateName);

                    item.Add("Status", (ScriptStatus)ScriptData.Status);
                    item.Add("Runable", ScriptData.Runnable);
                    // A workflow counts as in progress only while the status is PendingApproval.
                    item.Add("WorkflowInProgress", ((ScriptStatus)ScriptData.Status == ScriptStatus.PendingApproval));
                    item.Add("DataReviewProcess", ScriptData.DataReviewProcess.ToString());
                    item.Add("StoreRefId", ScriptData.StoreId);

                }

                // The comparison ignores case, so ".QSQ" also selects MultipleQueryDoc.
                if (fileExtension.Equals(".Qsq", StringComparison.InvariantCultureIgnoreCase))
                {
                    ScriptInfo[0].Add("CONTENTTYPE", "MultipleQueryDoc");
                }
                else
                {
                    ScriptInfo[0].Add("CONTENTTYPE", (FirstRun ? "ShuttleFileDoc" : "MultiplralneDorDoc"));
                }

                // Both keys refer to the same dictionary object, so a later change under one shows
                // under the other.
                fileContent.Add("DocumentProps", ScriptInfo[0]);
                fileContent.Add("CENTRALPROPERTIES", ScriptInfo[0]);
                fileContent.Add("ParentGuid", fileGuid);
            }
            catch (Exception ex)
            {
                string excpMsg = ex.Message;
                throw;
            }
        }
    }
}
