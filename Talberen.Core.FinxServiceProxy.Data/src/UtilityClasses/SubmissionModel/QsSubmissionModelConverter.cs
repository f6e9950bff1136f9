/*
 * Turns a list of documents into one SubmissionDataModel and serializes it to JSON with
 * Newtonsoft. Each document is routed by its file-type string into the matching list; script
 * documents yield both a meta-info entry and a script-file entry, and the meta info gets reviewer
 * and usage-level fields on top of the base meta info. Supporting and input lists left empty are
 * set to null, and the model is stored in the inherited dataModel field before FillFileContents is
 * called.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data.SAPDownload;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class QsSubmissionModelConverter : SubmissionModelConverter
    {

        /// <summary>
        /// Convert list of documents to Json and return it
        /// </summary>
        /// <param name="documents">List<Document></param>
        /// <returns>Json to be submitted</returns>
        public override string CreateJsonForSubmission(List<Document> documents)
        {

            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission for QsSubmissionModelConverter");
            SubmissionDataModel submissionDataModel = new SubmissionDataModel
            {
                ScriptInfo = new List<ScriptFileMetaInfo>(),
                ScriptFiles = new List<ScriptFiles>(),
                Data_Templates = new List<DataTemplate>(),
                SupportingFiles = new List<SupportingFiles>(),
                InputFiles = new List<InputFiles>()
            };

            // For each item in the list, determine if it is a ScriptDocument, DataFileDocument, SupportingDocument or InputFileDocument
            // based on the FileType parameter and add it to the submissionDataModel
            foreach (Document doc in documents)
            {
                // These checks are separate ifs, not else-ifs, so every document is tested against
                // all four type strings; a type matching none of them adds nothing.
                if (doc.GetFileType().Equals("ScriptFiles"))
                {
                    // If the document is not actually a ScriptDocument, the cast yields null and
                    // that null is passed on to both builders.
                    ScriptDocument script = doc as ScriptDocument;
                    // ScriptInfo and ScriptFiles are appended in the same step, so entry n of each
                    // list comes from the same script document.
                    submissionDataModel.ScriptInfo.Add(CreateMetaInfo(script));
                    submissionDataModel.ScriptFiles.Add(CreateScriptFiles(script));
                }
                if (doc.GetFileType().Equals("Data_Template"))
                {
                    DataFileDocument dataFile = doc as DataFileDocument;
                    submissionDataModel.Data_Templates.Add(CreateDataTemplate(dataFile));

                }
                if (doc.GetFileType().Equals("SupportingFiles"))
                {
                    SupportingDocument sDoc = doc as SupportingDocument;
                    submissionDataModel.SupportingFiles.Add(CreateSupportingFile(sDoc));

                }
                if (doc.GetFileType().Equals("InputFiles"))
                {
                    InputFileDocument inputDoc = doc as InputFileDocument;
                    submissionDataModel.InputFiles.Add(CreateInputFile(inputDoc));

                }
            }
            // We have to check that there is a supporting file before the submission.

            if (submissionDataModel.SupportingFiles.Count() == 0)
            {
                // An empty list is replaced by null, so the serialized model has no
                // supporting-file entries rather than an empty collection.
                submissionDataModel.SupportingFiles = null;
            }
            if (submissionDataModel.InputFiles.Count() == 0)
            {
                submissionDataModel.InputFiles = null;
            }

            // The model is placed in the inherited field first and FillFileContents runs
            // afterwards; its result is set on that same object, which is what gets serialized.
            dataModel = submissionDataModel;
            dataModel.FileContents = FillFileContents();

            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission for QsSubmissionModelConverter : success");
            // Convert the whole dataModel to Json and return it
            return JsonConvert.SerializeObject(submissionDataModel);

        }

        /// <summary>
        /// Create the ScriptFileMetaInfo object for submission model
        /// </summary>
        /// <param name="Script">Document</param>
        /// <returns>ScriptFileMetaInfo</returns>
        protected override ScriptFileMetaInfo CreateMetaInfo(dynamic Script)
        {
            TalberenLogger.Instance.LogDebug("Started");
            ScriptFileMetaInfo metainfo = BasicMetaInfoCreation(Script as ScriptDocument);
            CreateQueryScriptMetaInfo(Script, metainfo);
            TalberenLogger.Instance.LogDebug("Completed");
            return metainfo;
        }

        protected void CreateQueryScriptMetaInfo(dynamic Script, ScriptFileMetaInfo metainfo)
        {
            TalberenLogger.Instance.LogDebug("Started");
            // A null or empty ReviewerId becomes Guid.Empty; any other value must be a valid GUID
            // string, or Guid.Parse throws a FormatException.
            if (!string.IsNullOrEmpty(Script.ReviewerId))
            {
                metainfo.ReviewerId = Guid.Parse(Script.ReviewerId);
            }
            else
            {
                metainfo.ReviewerId = Guid.Empty;
            }
            EnuQuerySystemUsageLevel systemUsageLevel = EnuQuerySystemUsageLevel.NotDefined;
            // TryParse accepts an enum name or its number as text; when parsing fails it writes
            // the enum's default (zero) into systemUsageLevel.
            Enum.TryParse<EnuQuerySystemUsageLevel>(Script.SystemUsageLevel.ToString(), out systemUsageLevel);
            metainfo.SystemUsageLevel = systemUsageLevel;
            TalberenLogger.Instance.LogDebug("Completed");

        }

        #region Basic
        protected virtual ScriptFileMetaInfo BasicMetaInfoCreation(dynamic Script)
        {
            // The dynamic argument is cast to object before the call to the base CreateMetaInfo.
            return base.CreateMetaInfo((object)Script);
        }

        #endregion
    }
}
