/*
 * Turns the Data payload into entries of a caller-supplied dictionary: the decoded script file,
 * the resolved library name, per-file properties, supporting and input file lists, and data
 * template details. The library name is resolved first because every path built later is prefixed
 * with it. ScriptFiles is sorted, and fields from ScriptInfo[0] are copied onto each entry. The
 * first sorted entry then supplies FILENAME, the solution name and the document-level properties.
 * Every key is written with Add, so fileContent must not already hold any of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talberen.Core.FinxServiceProxy;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        /// <summary>
        /// Requires Data to hold ScriptFileBlob, ScriptFiles with at least one entry,
        /// SupportingFiles, InputFiles and ScriptInfo; the first script file is read by index, so
        /// an empty ScriptFiles list throws.
        /// </summary>
        public void SetFileContents(Dictionary<string, object> fileContent, string libName, string fileGuid, Dictionary<string, string> docLibKeys)
        {
            try
            {
                // Convert.FromBase64String throws a FormatException when FileContent is not valid
                // base64, before anything is added to fileContent.
                byte[] byteArray = Convert.FromBase64String(Data["ScriptFileBlob"]["FileContent"].ToString());
                fileContent.Add("FILE", byteArray);

                // When libName is not a key in docLibKeys, the library is looked up by the StoreId
                // of the first ScriptInfo entry; libID stays empty if any part of that path is
                // null.
                if (!docLibKeys.ContainsKey(libName))
                {
                    string libID = string.Empty;

                    if (data != null && Data["ScriptInfo"] != null && Data["ScriptInfo"][0] != null && Data["ScriptInfo"][0]["StoreId"] != null)
                        libID = Data["ScriptInfo"][0]["StoreId"].ToString();

                    // If several keys map to the same id, the first one the dictionary enumerates
                    // wins; if none match, the libName passed in is kept.
                    if (docLibKeys.ContainsValue(libID))
                        libName = docLibKeys.Where(x => x.Value == libID).Select(x => x.Key).FirstOrDefault();
                }
                fileContent.Add(LibraryName, libName);
                List<Dictionary<string, object>> scriptFiles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["ScriptFiles"].ToString());

                // Entries without ScriptOrder sort on string.Empty; the order matters because
                // index 0 becomes the main file and multi-file keys are numbered in this order.
                scriptFiles = scriptFiles.OrderBy(x => x.ContainsKey("ScriptOrder") ? x["ScriptOrder"] : string.Empty).ToList();
                string scriptExtension = Path.GetExtension(scriptFiles[0]["Title"].ToString());
                List<SupportingDocument> supportFiles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SupportingDocument>>(Data["SupportingFiles"].ToString());

                if (supportFiles != null && supportFiles.Count > 0)
                {
                    // The same JSON is read again as plain dictionaries so each typed document can
                    // be matched to its FileId by Title, ignoring case.
                    List<Dictionary<string, object>> scrptFiles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["SupportingFiles"].ToString());
                    foreach (SupportingDocument document in supportFiles)
                    {
                        var details = scrptFiles.Where(x => x["Title"].ToString().Equals(document.Title, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                        // A supporting file whose Title has no match leaves details null, so this
                        // line throws and the whole call fails.
                        document.UniqueID = Guid.Parse(details["FileId"].ToString());
                        document.IsTemplateSupportingDoc = false;
                    }
                    fileContent.Add("SupportingFiles", supportFiles);
                }

                // A JSON null yields null here, in which case no InputFiles key is added.
                List<Dictionary<string, object>> dataItemList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Data["InputFiles"].ToString());

                if (dataItemList != null)
                {
                    fileContent.Add("InputFiles", dataItemList);
                }

                dynamic scriptInfo = Data["ScriptInfo"][0];
                int fileNumber = 1;
                // Exactly one script file selects the single-file content type names; two or more
                // select the multi-file names.
                bool isQueryDoc = scriptFiles.Count() == 1 ? true : false;
                foreach (var item in scriptFiles)
                {
                    // These values come from the first ScriptInfo entry and are the same for every
                    // file; Add throws if a ScriptFiles entry already carries any of these keys,
                    // such as Status.
                    item.Add("DataTemplateName", scriptInfo.DataTemplateName);
                    string templatePath = string.Empty;
                    if (!string.IsNullOrEmpty(Convert.ToString(scriptInfo.DataTemplateName)))
                    {
                        templatePath = Talberen.Core.FinxServiceProxy.UtilityFunctions.CombineUrl(libName, System.Convert.ToString(scriptInfo.DataTemplateName));
                    }
                    item.Add("DataTemplatePath", templatePath);
                    item.Add("ServerDataTemplatePath", templatePath);
                    item.Add("StoreRefId", scriptInfo.StoreId);
                    item.Add("Status", (ScriptStatus)scriptInfo.Status);
                    item.Add("DataReviewProcess", scriptInfo.DataReviewProcess);
                    item.Add("DataReviewProcessName", scriptInfo.DataReviewProcessName);
                    item.Add("Reviewer", scriptInfo.ReviewerId);
                    item.Add("Runable", scriptInfo.Runnable);
                    item.Add("RunnerRequired", scriptInfo.RunnerRequired);
                    item.Add("CreatedBy", scriptInfo.CreatedBy);
                    item.Add("AutoPost", scriptInfo.Autorun);
                    item.Add("SAPSystemID", scriptInfo.SapSystemID);
                    item.Add("SapConnectionName", scriptInfo.SapConnectionName);
                    item.Add("SAPClient", scriptInfo.SapClient);
                    item.Add("_UIVersionString", scriptInfo.Version);
                    item.Add("SystemPost", scriptInfo.SystemPost);
                    item.Add("SystemUsageLevel", scriptInfo.SystemUsageLevel);
                    item.Add("Last_x0020_Modified", scriptInfo.ModifiedDate);
                    item.Add("CreatedByDisplayName", scriptInfo.CreatedByDisplayName);
                    item.Add("DataTemplateVersion", scriptInfo.DataTemplateVersion);
                    // ScriptType is compared as text, so only a value that converts to "1" gives
                    // the Query names; anything else, including null, gives the Shuttle names.
                    if (string.Equals(Convert.ToString(scriptInfo.ScriptType), "1") == true)
                    {
                        item.Add("CONTENTTYPE", isQueryDoc ? "QueryFileDoc" : "MultipleQueryDoc");
                    }
                    else
                    {
                        item.Add("CONTENTTYPE", isQueryDoc ? "ShuttleFileDoc" : "MultiplralneDorDoc");
                    }
                    item.Add("ParentFileName", libName + "/" + scriptInfo.Title.ToString());

                    // fileNumber starts at 1 and only increases, so the keys are numbered from 1 in sort
                    // order. For example, three files give FILENAME_Multi1, FILENAME_Multi2 and
                    // FILENAME_Multi3.
                    if (!isQueryDoc && fileNumber > 0)
                    {
                        fileContent.Add("FILENAME_Multi" + fileNumber, item["Title"].ToString());
                        fileContent.Add("FILENAME_Multi_DocumentProps" + fileNumber, item);
                        fileContent.Add("FILENAME_Multi_Id" + fileNumber, item["FileId"].ToString());
                        fileContent.Add("FILENAME_Multi_Url" + fileNumber, libName + "/" + item["Title"].ToString());
                    }

                    // Only the first file in sort order sets FILENAME and the solution name. For
                    // libName "Lib" and a script titled "Pay.xlsx", ParentFileName is
                    // "Lib/Pay.xlsx" and the solution name is "Pay", with any leading or trailing
                    // backslashes trimmed.
                    if (fileNumber == 1)
                    {
                        fileContent.Add("FILENAME", libName + "/" + item["Title"].ToString());
                        if (item["ParentFileName"] != null && !string.IsNullOrWhiteSpace(item["ParentFileName"].ToString()))
                        {
                            fileContent.Add(SolutionName, System.IO.Path.GetFileNameWithoutExtension(item["ParentFileName"].ToString()).Trim('\\'));
                        }
                        else
                        {
                            fileContent.Add(SolutionName, System.IO.Path.GetFileNameWithoutExtension(item["Title"].ToString()).Trim('\\'));
                        }
                    }
                    fileNumber += 1;
                }

                // The first file's dictionary is the same object stored under DocumentProps and
                // CENTRALPROPERTIES, and under FILENAME_Multi_DocumentProps1 for multiple files,
                // so converting DataSource here changes what all of those entries show.
                var scriptFile = scriptFiles[0];
                if (scriptFile.ContainsKey("DataSource"))
                {
                    scriptFile["DataSource"] = GetDataSourceType(scriptFile["DataSource"].ToString());
                }
                fileContent.Add("DocumentProps", scriptFiles[0]);
                fileContent.Add("ParentGuid", fileGuid);

                // Same rule as the per-file CONTENTTYPE, repeated at document level under both
                // FileType and CONTENTTYPE.
                if (string.Equals(Convert.ToString(scriptInfo.ScriptType), "1") == true)
                {
                    fileContent.Add("FileType", isQueryDoc ? "QueryFileDoc" : "MultipleQueryDoc");
                    fileContent.Add("CONTENTTYPE", isQueryDoc ? "QueryFileDoc" : "MultipleQueryDoc");
                }
                else
                {
                    fileContent.Add("FileType", isQueryDoc ? "ShuttleFileDoc" : "MultiplralneDorDoc");
                    fileContent.Add("CONTENTTYPE", isQueryDoc ? "ShuttleFileDoc" : "MultiplralneDorDoc");
                }
                fileContent.Add("CENTRALPROPERTIES", scriptFiles[0]);
                // Runable was copied from ScriptInfo Runnable, so WorkflowInProgress is always its
                // opposite.
                fileContent.Add("WorkflowInProgress", !Convert.ToBoolean(scriptFiles[0]["Runable"]));
                fileContent.Add("Status", (ScriptStatus)scriptInfo.Status);
                fileContent.Add("Runable", Convert.ToBoolean(scriptFiles[0]["Runable"]));
                // Only the first data template is read. For DataTemplateStoreId "S1" and
                // DataTemplateName "Rates", DATAFILENAME is "S1/Rates" and DataTemplatePath is
                // "S1/Rates.xlsx".
                dynamic lst = Data["Data_Templates"];
                if (lst != null && lst.Count > 0)
                {
                    fileContent.Add("DataTemplateContent", lst[0]["FileContent"].ToString());
                    fileContent.Add("DataTemplateVersion", lst[0]["Version"].ToString());
                    fileContent.Add("DATAFILETPROP", Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(lst[0].ToString()));
                    fileContent.Add("DATAFILENAME", scriptInfo.DataTemplateStoreId + "/" + scriptInfo.DataTemplateName);
                    fileContent.Add("DataTemplatePath", scriptInfo.DataTemplateStoreId + "/" + scriptInfo.DataTemplateName + ".xlsx");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing field or a duplicate key, is passed on to the
                // caller, leaving fileContent with whatever keys were added before the failure.
                string statusCode = ex.Message;
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
    }
}
