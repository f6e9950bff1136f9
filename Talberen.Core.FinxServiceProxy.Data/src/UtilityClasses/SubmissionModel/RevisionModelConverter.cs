using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    /// <summary>
    /// Builds the JSON payload for a revision submission from the submitted documents.
    /// </summary>
    internal class RevisionModelConverter : SubmissionModelConverter
    {
        public override string CreateJsonForSubmission(List<Document> documents)
        {
            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission for RevisionModelConverter");
            //submissionDataModel = the object we will serialize (object with same structure as the json we want)
            var submissionDataModel = new Models.SubmissionModel.SubmissionDataModel() {
                Data_Templates = new List<DataTemplate>(),
                ReviseDataTemplate = null,
            };

            foreach (var doc in documents)
            {
                // The match is exact and case-sensitive; script documents fill the revision properties,
                // and templates keep the order of the input list.
                if (doc.GetFileType().Equals("Data_Template"))
                {
                    TalberenLogger.Instance.LogInformation("call CreateDataTemplate");
                    var docT = doc as TxDataFileDoc;
                    submissionDataModel.Data_Templates.Add(CreateDataTemplate(docT)); //need to add DataTemplate object to the correct place in the data model object
                    TalberenLogger.Instance.LogInformation("call CreateDataTemplate:::: success");
                }
                else if (doc is TxScriptDocument)
                {
                    submissionDataModel.ReviseDataTemplate = CreateRevisionScriptProp(doc as TxScriptDocument);
                }
            }

            //dataModel has the correct structure. Just fill the FileContents array with the file Content object now
            dataModel = submissionDataModel;
            // Only the template-matching loop must finish before this line; file contents are
            // gathered afterwards.
            dataModel.FileContents = FillFileContents();
       
            //return serialized JSON object as a string
            TalberenLogger.Instance.LogInformation("call CreateJsonForSubmission for RevisionModelConverter:: success");
            // ReviseDataTemplate stays null when no script document is given, so with default serializer
            // settings it is then written as "ReviseDataTemplate": null.
            return JsonConvert.SerializeObject(submissionDataModel);
        }


        /// <summary>
        /// Guid.Parse throws if either id is null or not a valid GUID, so malformed ids stop the
        /// conversion here.
        /// </summary>
        private ReviseDataTemplate CreateRevisionScriptProp(TxScriptDocument doc)
        {
            TalberenLogger.Instance.LogInformation("call CreateRevisionScriptProp");
            var reviseData = new ReviseDataTemplate()
            {
                StoreRefId = Guid.Parse(doc.StoreRefId),
                FileId = Guid.Parse(doc.ScriptId),
                ScriptType = doc.ScriptType,
            };

            // These values are logged after parsing, so they appear in normalized GUID form rather
            // than as the input strings.
            TalberenLogger.Instance.LogDebug("reviseData.StoreRefId:::::" + reviseData.StoreRefId);
            TalberenLogger.Instance.LogDebug("reviseData.FileId:::::" + reviseData.FileId);
            TalberenLogger.Instance.LogDebug("reviseData.ScriptType:::::" + reviseData.ScriptType);

            return reviseData;
        }
    }
}
