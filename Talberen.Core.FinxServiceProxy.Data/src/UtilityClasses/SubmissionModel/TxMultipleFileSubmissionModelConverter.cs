/*
 * Builds the submission JSON for a set of documents by sorting each one, by the string its
 * GetFileType returns, into one of four lists of a fresh SubmissionDataModel: meta info, script
 * files, data templates or supporting files. Each list entry is made by the matching Create helper
 * from the document cast to its specific type. The finished model replaces dataModel, gets its
 * FileContents, and is serialized with Newtonsoft.Json. The controller picks this converter when
 * the list holds a TxMetaInfoDocument but no TxScriptDocument, and it reads dataModel back
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;
using Talberen.Core.FinxServiceProxy.Data.SAPDownload;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class TxMultipleFileSubmissionModelConverter : TxSubmissionModelConverter
    {
        /// <summary>
        /// Json conversion
        /// </summary>
        /// <param name="documents"> object </param>
        /// <returns>submission response message</returns>
        public override string CreateJsonForSubmission(List<Document> documents)
        {
            TalberenLogger.Instance.LogInformation($"Calling CreateJsonForSubmission for multiplefilesubmission");
            var submissionDataModel = new SubmissionDataModel();
            submissionDataModel.ScriptInfo = new List<ScriptFileMetaInfo>();
            submissionDataModel.ScriptFiles = new List<ScriptFiles>();
            submissionDataModel.Data_Templates = new List<DataTemplate>();
            submissionDataModel.SupportingFiles = new List<SupportingFiles>();

            // The type string is compared with an exact, case-sensitive Equals, so a document
            // whose type is none of the four strings adds nothing. For example, a document whose
            // GetFileType returns "Data_Template" goes through CreateDataTemplate into
            // Data_Templates.
            foreach (Document documentItem in documents)
            {
                if (documentItem.GetFileType().Equals("MetaInfo"))
                {
                    TalberenLogger.Instance.LogInformation($"Calling CreateJson for metainfo");
                    TxMetaInfoDocument metaInfoDocument = documentItem as TxMetaInfoDocument;
                    submissionDataModel.ScriptInfo.Add(CreateMetaInfo(metaInfoDocument));
                    // Sets the type of the entry just added from its own document's destination. A
                    // destination ending in "(Link)" marks a reference; anything else is reusable.
                    submissionDataModel.ScriptInfo.Last().MultipleScriptType = documentItem.FileDestination.EndsWith("(Link)") ? MultipleScriptType.Link : MultipleScriptType.Multi;
                }
                if (documentItem.GetFileType().Equals("ScriptFiles"))
                {
                    TxMultipleScriptDocument multipleScriptDocument = documentItem as TxMultipleScriptDocument;
                    TalberenLogger.Instance.LogInformation($"Calling CreateJson for CreateScriptFiles");
                    submissionDataModel.ScriptFiles.Add(CreateScriptFiles(multipleScriptDocument));
                }
                if (documentItem.GetFileType().Equals("Data_Template"))
                {
                    TxDataFileDoc txDataFileDoc = documentItem as TxDataFileDoc;
                    TalberenLogger.Instance.LogInformation($"Calling CreateJson for CreateDataTemplate");
                    submissionDataModel.Data_Templates.Add(CreateDataTemplate(txDataFileDoc));
                }
                if (documentItem.GetFileType().Equals("SupportingFiles"))
                {
                    SupportingDocument supportingDocument = documentItem as SupportingDocument;
                    TalberenLogger.Instance.LogInformation($"Calling CreateJson for CreateSupportingFile");
                    submissionDataModel.SupportingFiles.Add(CreateSupportingFile(supportingDocument));
                }
            }
            // An empty supporting list is replaced by null, so Newtonsoft.Json with default
            // settings writes SupportingFiles as null, while the other three lists stay as empty
            // arrays.
            if (submissionDataModel.SupportingFiles.Count() == 0)
            {
                submissionDataModel.SupportingFiles = null;
            }
            // The finished model becomes dataModel, which the calling controller reads after this
            // method returns to derive its out ids.
            dataModel = submissionDataModel;

            // FileContents is filled only once every document has been routed into the model.
            dataModel.FileContents = FillFileContents();
            TalberenLogger.Instance.LogInformation($"Call CreateJsonForSubmission for multiplefilesubmission :: successful");
            return JsonConvert.SerializeObject(submissionDataModel);
        }
    }
}
