/*
 * Builds the submission JSON for data dictionary documents. Each CentralDataDictionary in the
 * input is mapped by CreateDDFile into a DataDictionary entry, and other document types are
 * skipped. The script, template, supporting-file and data-file sections are left null. The
 * finished model is stored in the inherited dataModel field before FillFileContents runs, and that
 * call's result is written onto the same object that is then serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO.Compression;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class DDSubmissionModelConverter : SubmissionModelConverter
    {
        public DDSubmissionModelConverter()
        { }

        public override string CreateJsonForSubmission(List<Document> documents)
        {
            TalberenLogger.Instance.LogDebug("Started");
            SubmissionDataModel submissionModel = new SubmissionDataModel();
            submissionModel.ScriptInfo = null;
            submissionModel.ScriptFiles = null;
            submissionModel.Data_Templates = null;
            submissionModel.SupportingFiles = null;
            submissionModel.DataFile = null;
            // Only the dictionary list is created, so with no matching documents the JSON still
            // carries an empty DataDictionary list rather than null.
            submissionModel.DataDictionary = new List<DataDictionary>();

            foreach (var item in documents)
            {
                if (item is CentralDataDictionary)
                {
                    var ddFileModel = (CentralDataDictionary)item;
                    submissionModel.DataDictionary.Add(CreateDDFile(ddFileModel));
                }
            }

            // dataModel and submissionModel are the same object, so the FileContents assigned next
            // appears in the serialized output; FillFileContents runs only after the list is
            // filled and dataModel is set.
            dataModel = submissionModel;
            dataModel.FileContents = FillFileContents();
            TalberenLogger.Instance.LogDebug("Completed");
            return JsonConvert.SerializeObject(submissionModel);
        }

        /// <summary>
        /// Copies the dictionary's identity, SAP client, system and connection fields, and casts
        /// DDType to its integer value for DictionaryType.
        /// </summary>
        protected virtual DataDictionary CreateDDFile(CentralDataDictionary ddFile)
        {
            DataDictionary ddFileModel = new DataDictionary();
            TalberenLogger.Instance.LogInformation("Calling CreateDDFile for DDSubmissionModelConverter");
            ddFileModel.Title = ddFile.Title;
            ddFileModel.FileId = ddFile.UniqueID;
            ddFileModel.SAPClient = ddFile.SAPClient;
            ddFileModel.SAPSystemID = ddFile.SAPSystemID;
            ddFileModel.DictionaryType = (int)ddFile.DDType;
            ddFileModel.FileName = ddFile.FileName;
            ddFileModel.ConnectionName = ddFile.SAPConnectionName;
            
            // Keeps everything before the first "." of Version without removing a leading "V", so
            // "V3.0" gives "V3" and "3.0" gives "3", while a value with no "." is kept whole; the
            // data-file converters strip the "V" instead.
            if (ddFile.Version.IndexOf('.') > -1)
            {
                int index1 = ddFile.Version.IndexOf('.');
                ddFileModel.Version = ddFile.Version.Substring(0, index1);
            }
            else
            {
                ddFileModel.Version = ddFile.Version;
            }
            TalberenLogger.Instance.LogDebug("ddFileModel.Title ::::::" + ddFileModel.Title);
            TalberenLogger.Instance.LogDebug("ddFileModel.FileId ::::::" + ddFileModel.FileId);
            TalberenLogger.Instance.LogDebug("ddFileModel.SAPClient ::::::" + ddFileModel.SAPClient);
            TalberenLogger.Instance.LogDebug("ddFileModel.Version ::::::" + ddFileModel.Version);
            TalberenLogger.Instance.LogDebug("ddFileModel.ConnectionName ::::::" + ddFileModel.ConnectionName);
            TalberenLogger.Instance.LogDebug("ddFileModel.FileName ::::::" + ddFileModel.FileName);
            TalberenLogger.Instance.LogInformation("Call CreateDDFile for DDSubmissionModelConverter::success");
            return ddFileModel;
        }
    }
}
