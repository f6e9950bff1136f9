using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SAPDownload;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    /// <summary>
    /// Converter for query scripts uploaded as several files: metadata arrives as its own document
    /// and script files are added without their own metadata entry.
    /// </summary>
    public class QsMultipleFileSubmissionModelConverter : QsSubmissionModelConverter
    {

        /// <summary>
        /// Convert list of documents to Json and return it
        /// </summary>
        /// <param name="documents">List<Document></param>
        /// <returns>Json to be submitted</returns>
        public override string CreateJsonForSubmission(List<Document> documents)
        {

            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission for QsMultipleFileSubmissionModelConverter");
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
                if (doc.GetFileType().Equals("ScriptFiles"))
                {
                    // The "as" cast yields null if a "ScriptFiles" document is not a
                    // SapDownloadMultipleScriptDoc; CreateScriptFiles then receives null.
                    SapDownloadMultipleScriptDoc script = doc as SapDownloadMultipleScriptDoc;
                    submissionDataModel.ScriptFiles.Add(CreateScriptFiles(script));
                }

                // Checks are separate ifs, not else-ifs, but each document reports one file type,
                // so it lands in at most one list; unknown types are dropped silently.
                if (doc.GetFileType().Equals("MetaInfo"))
                {
                    SapDownloadMetaInfoDoc script = doc as SapDownloadMetaInfoDoc;
                    submissionDataModel.ScriptInfo.Add(CreateMetaInfo(script));
                    //Overriding the multiple script type here based on the single scriptdoc Zip
                    submissionDataModel.ScriptInfo[0].MultipleScriptType = MultipleScriptType.Link;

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
                // Empty lists are set to null before serialization, so the JSON carries null
                // instead of an empty array for these two fields.
                submissionDataModel.SupportingFiles = null;
            }
            if (submissionDataModel.InputFiles.Count() == 0)
            {
                submissionDataModel.InputFiles = null;
            }

            // FillFileContents reads the model through dataModel, so this assignment has to come
            // first.
            dataModel = submissionDataModel;
            dataModel.FileContents = FillFileContents();

            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission for QsMultipleFileSubmissionModelConverter");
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
            // The cast makes the base meta-info creation see a SapDownloadMetaInfoDoc; the dynamic
            // Script itself is passed on for the reviewer and usage-level fields.
            ScriptFileMetaInfo metainfo = BasicMetaInfoCreation(Script as SapDownloadMetaInfoDoc);
            CreateQueryScriptMetaInfo(Script, metainfo);
            TalberenLogger.Instance.LogDebug("Completed");
            return metainfo;
        }

        #region Basic
        /// <summary>
        /// Kept as an override so CreateMetaInfo here goes through the same basic creation as the
        /// query converter.
        /// </summary>
        protected override ScriptFileMetaInfo BasicMetaInfoCreation(dynamic Script)
        {
            return base.BasicMetaInfoCreation((object)Script);
        }

        #endregion
    }
}
