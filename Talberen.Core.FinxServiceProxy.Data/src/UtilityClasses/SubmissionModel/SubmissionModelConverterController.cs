/*
 * Chooses one converter for a list of documents, runs it to build the submission JSON, and then
 * reads identifiers back from the model it built. The converter is picked by the first type test
 * that matches any document, in a fixed order: TxScriptDocument, TxMetaInfoDocument,
 * ScriptDocument, SapDownloadMetaInfoDoc, CentralDataDictionary, and otherwise the data-file
 * converter. The chosen converter's dataModel is copied into this controller's dataModel. The out
 * identifiers come from that model or from the documents, so the JSON must be built before they
 * can be filled.
 */
using System.Collections.Generic;
using System.Linq;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SapDownload;
using Talberen.Core.FinxServiceProxy.Data.SAPDownload;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;
using Talberen.Core.ClientData;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class SubmissionModelConverterController
    {
        /// <summary>
        /// Holds the model built by the converter in the latest call with a non-null list; a call
        /// with a null list leaves the previous value in place.
        /// </summary>
        public Models.SubmissionModel.SubmissionDataModel dataModel { get; set; }

        /// <summary>
        /// Model conversion for documents list object to json
        /// </summary>
        /// <param name="document"> generic object in our case list of documents </param>
        /// <returns>submission response message</returns>
        public string CreateJsonForDocuments(List<Document> document, out string LibraryId, out string SolutionId, out string DataFileId, out bool isRevisedDoc)
        {
            // Stays false unless the list holds a TxScriptDocument flagged as revised; it decides
            // both the converter and, later, which ids are returned.
            var revisedDoc = false;
            TalberenLogger.Instance.LogDebug("Started");
            string jsonString = string.Empty;
            // A null list builds no JSON; jsonString stays empty and is returned as such below.
            if (document != null)
            {
                // The order of these tests sets priority: a list that mixes types goes to the
                // first matching branch, so a TxScriptDocument beside a TxMetaInfoDocument selects
                // the script converters.
                if (document.Any(x => x is TxScriptDocument))
                {
                    // Only the first TxScriptDocument counts; the break means the revised flag on
                    // any later one is ignored.
                    foreach (Document docs in document)
                    {
                        if (docs is TxScriptDocument)
                        {
                            revisedDoc = (docs as TxScriptDocument).IsRevisedDoc;
                            break;
                        }
                    }
                    if (revisedDoc)
                    {
                        RevisionModelConverter revisionModelConverter = new RevisionModelConverter();
                        jsonString = revisionModelConverter.CreateJsonForSubmission(document);
                        dataModel = revisionModelConverter.dataModel;
                    }
                    else
                    {
                        TxSubmissionModelConverter txSubmissionModelConverter = new TxSubmissionModelConverter();
                        jsonString = txSubmissionModelConverter.CreateJsonForSubmission(document);
                        dataModel = txSubmissionModelConverter.dataModel;
                    }
                }
                else if (document.Any(x => x is TxMetaInfoDocument))
                {
                    TxMultipleFileSubmissionModelConverter txMultipleFileSubmissionModelConverter = new TxMultipleFileSubmissionModelConverter();
                    jsonString = txMultipleFileSubmissionModelConverter.CreateJsonForSubmission(document);
                    dataModel = txMultipleFileSubmissionModelConverter.dataModel;
                }
                else if (document.Any(x => x is ScriptDocument))
                {
                    QsSubmissionModelConverter qsSubmissionModelConverter = new QsSubmissionModelConverter();
                    jsonString = qsSubmissionModelConverter.CreateJsonForSubmission(document);
                    dataModel = qsSubmissionModelConverter.dataModel;
                }
                else if (document.Any(x => x is SapDownloadMetaInfoDoc))
                {
                    QsMultipleFileSubmissionModelConverter qsMultipleFileSubmissionModelConverter = new QsMultipleFileSubmissionModelConverter();
                    jsonString = qsMultipleFileSubmissionModelConverter.CreateJsonForSubmission(document);
                    dataModel = qsMultipleFileSubmissionModelConverter.dataModel;
                }
                else if (document.Any(x => x is CentralDataDictionary))
                {
                    DDSubmissionModelConverter ddsubmissionModelConverter = new DDSubmissionModelConverter();
                    jsonString = ddsubmissionModelConverter.CreateJsonForSubmission(document);
                    dataModel = ddsubmissionModelConverter.dataModel;
                }
                else
                {
                    // Fallback for a list that matches none of the tests above, including an empty
                    // list.
                    DataFileSubmissionModelConverter dataFileSubmissionModelConverter = new DataFileSubmissionModelConverter();
                    jsonString = dataFileSubmissionModelConverter.CreateJsonForSubmission(document);
                    dataModel = dataFileSubmissionModelConverter.dataModel;
                }
            }

            {
                // A null document list skips every converter, so no ids are derived for it.
                if (document == null)
                {
                    LibraryId = string.Empty;
                    SolutionId = string.Empty;
                    DataFileId = string.Empty;
                    isRevisedDoc = false;
                    TalberenLogger.Instance.LogDebug("Completed");
                    return jsonString;
                }
                // The checks run in this order, so a model with ScriptInfo reports only LibraryId,
                // and isRevisedDoc comes out true only when the revision model has no ScriptInfo.
                if (dataModel.ScriptInfo != null)
                {
                    LibraryId = dataModel.ScriptInfo[0].StoreRefId.ToString();
                    SolutionId = string.Empty;
                    DataFileId = string.Empty;
                    isRevisedDoc = false;
                }
                else if (document.Any(x => x is CentralDataDictionary))
                {
                    LibraryId = string.Empty;
                    SolutionId = string.Empty;
                    DataFileId = string.Empty;
                    isRevisedDoc = false;
                }
                else if (revisedDoc)
                {
                    // revisedDoc is true only after a TxScriptDocument was found, so
                    // FirstOrDefault returns that document here, not null.
                    LibraryId = document.Where(x => x is TxScriptDocument).FirstOrDefault().StoreRefId;
                    SolutionId = dataModel.Data_Templates[0].StoreRefId.ToString();
                    DataFileId = string.Empty;
                    isRevisedDoc = true;
                }
                else
                {
                    // All three ids come from the first data-file entry of the model; any later
                    // entries are not read.
                    LibraryId = dataModel.DataFile[0].ScriptStoreId;
                    SolutionId = dataModel.DataFile[0].StoreRefId.ToString();
                    DataFileId = dataModel.DataFile[0].FileId.ToString();
                    isRevisedDoc = false;
                }
                TalberenLogger.Instance.LogDebug("Completed");
                return jsonString;
            }
        }
    }
}
