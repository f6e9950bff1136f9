/*
 * Builds the submission JSON for data files by checking each input document in turn. TxDataFileDoc
 * and RfqDataFileDocs items become DataFile entries, and documents whose GetFileType is
 * "SupportingFiles" become supporting-file entries. The two mapping methods copy the same fields
 * and reduce version strings to their major number. They also add the file name with the current
 * culture's formats, an optional UTC schedule time and optional extended properties. The model is
 * placed in dataModel before FillFileContents fills its FileContents, and that same object is
 * serialized.
 */
using System.Collections.Generic;
using System.IO;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class DataFileSubmissionModelConverter : SubmissionModelConverter
    {
        public override string CreateJsonForSubmission(List<Document> documents)
        {
            TalberenLogger.Instance.LogDebug("Started");
            SubmissionDataModel submissionModel = new SubmissionDataModel();
            submissionModel.ScriptInfo = null;
            submissionModel.ScriptFiles = null;
            submissionModel.Data_Templates = null;
            // ScriptInfo, ScriptFiles and Data_Templates stay null; only the supporting-file and
            // data-file lists are filled by the loop below.
            submissionModel.SupportingFiles = new List<SupportingFiles>();
            submissionModel.DataFile = new List<DataFile>();

            // The three checks are independent rather than exclusive, so a document that passes
            // more than one test is added to every matching list, and a document that passes none
            // is ignored.
            foreach (var item in documents)
            {
                if (item is TxDataFileDoc)
                {
                    var txdatafile = (TxDataFileDoc)item;
                    submissionModel.DataFile.Add(CreateDataFile(txdatafile));
                }

                if (item is RfqDataFileDocs)
                {
                    var rfqdatafile = (RfqDataFileDocs)item;
                    submissionModel.DataFile.Add(CreateRfqDataFile(rfqdatafile));
                }

                // This test uses the string from GetFileType, not the runtime type, and the "as"
                // cast below yields null when the document is not a SupportingDocument.
                if (item.GetFileType().Equals("SupportingFiles"))
                {
                    var supportingDocument = item as SupportingDocument;
                    submissionModel.SupportingFiles.Add(CreateSupportingFile(supportingDocument));
                }
            }
            // An empty supporting-file list is replaced by null, while an empty DataFile list is
            // kept, so a submission with no data files still has an empty DataFile list.
            if (submissionModel.SupportingFiles.Count() == 0)
            { submissionModel.SupportingFiles = null; }

            // dataModel must hold the finished model before FillFileContents is called, because
            // its result is stored on the object serialized below.
            dataModel = submissionModel;
            dataModel.FileContents = FillFileContents();
            TalberenLogger.Instance.LogDebug("Completed");
            return JsonConvert.SerializeObject(submissionModel);
        }

        /// <summary>
        /// Maps a transactional data file document field by field; being protected virtual, a
        /// subclass can change the mapping while CreateJsonForSubmission keeps calling it per
        /// document.
        /// </summary>
        protected virtual DataFile CreateDataFile(TxDataFileDoc txdatafile)
        {
            DataFile dataFile = new DataFile();
            TalberenLogger.Instance.LogInformation("Calling CreateDataFile for DataFileSubmissionModelConverter");
            dataFile.FileId = txdatafile.UniqueID;
            // new Guid(string) throws FormatException when StoreRefId is not valid GUID text,
            // which ends the whole submission build.
            dataFile.StoreRefId = new System.Guid(txdatafile.StoreRefId);
            dataFile.Description = txdatafile.FileDescription;
            dataFile.Title = txdatafile.Title;
            dataFile.FileName = txdatafile.FileName;
            // Keeps only the major number between "V" and the first "." after it. For example,
            // "V3.0" gives "3"; with no "." after the "V", the rest is kept. Values without "V" are
            // passed through unchanged.
            if (txdatafile.Version.IndexOf('V') > -1)
            {
                int index1 = txdatafile.Version.IndexOf('V');
                int index2 = txdatafile.Version.IndexOf('.', index1);
                if (index2 < 0) index2 = txdatafile.Version.Length;
                dataFile.Version = txdatafile.Version.Substring(index1 + 1, index2 - index1 - 1);
            }
            else
            {
                dataFile.Version = txdatafile.Version;
            }

            // Only the last path segment of Title goes into the culture XML built by
            // UtilityFunctions.GetDataFileCultureDetails.
            dataFile.FileInfo = UtilityFunctions.GetDataFileCultureDetails(Path.GetFileName(txdatafile.Title));
            dataFile.Autorun = txdatafile.AutoPost;
            dataFile.SystemPost = txdatafile.SystemPost;
            dataFile.DataReviewProcess = txdatafile.DataReviewProcess;
            dataFile.SAPClient = txdatafile.SAPClient;
            dataFile.SAPSystemId = txdatafile.SAPSystemID;
            dataFile.ReviewerId = txdatafile.ReviewerId.ToString();
            dataFile.ScriptStoreId = txdatafile.ScriptStoreId;
            dataFile.ScriptName = txdatafile.ScriptName;
            dataFile.SAPConnectionName = txdatafile.ConnectionName;
            dataFile.AutoRunAfterReview = txdatafile.AutoRunAfterReview;
            // ScriptVersion is trimmed the same way as Version: "V2.1" gives "2", "V5" gives "5",
            // and "2.1" without a "V" is kept as is.
            if (txdatafile.ScriptVersion.IndexOf('V') > -1)
            {
                int index1 = txdatafile.ScriptVersion.IndexOf('V');
                int index2 = txdatafile.ScriptVersion.IndexOf('.', index1);
                if (index2 < 0) index2 = txdatafile.ScriptVersion.Length;
                dataFile.ScriptVersion = txdatafile.ScriptVersion.Substring(index1 + 1, index2 - index1 - 1);
            }
            else
            {
                dataFile.ScriptVersion = txdatafile.ScriptVersion;
            }
            // A schedule is sent only when the file is not set to run after review; otherwise
            // AutoRunTime stays unset. The "u" format writes the UTC time as "yyyy-MM-dd
            // HH:mm:ssZ", and an Unspecified kind is treated as local time by ToUniversalTime.
            if (txdatafile.ScheduleDateTime.HasValue && !txdatafile.AutoRunAfterReview)
            {
                dataFile.AutoRunTime = txdatafile.ScheduleDateTime.Value.ToUniversalTime().ToString("u");
            }

            // Extended properties are built only when at least one custom column property exists;
            // a null or empty collection leaves ExtendedProperties unset.
            if (txdatafile.CustomColumnProperties != null && txdatafile.CustomColumnProperties.Any())
            {
                dataFile.ExtendedProperties = CustomColumnPropertiesConverter.PopulateExtendedProperties(txdatafile.CustomColumnProperties, true);
            }
            TalberenLogger.Instance.LogDebug("dataFile.ScriptVersion ::::::" + dataFile.ScriptVersion);
            TalberenLogger.Instance.LogDebug("dataFile.AutoRunAfterReview ::::::" + dataFile.AutoRunAfterReview.ToString());
            TalberenLogger.Instance.LogDebug("dataFile.SAPConnectionName ::::::" + dataFile.SAPConnectionName);
            TalberenLogger.Instance.LogDebug("dataFile.ScriptName ::::::" + dataFile.ScriptName);
            TalberenLogger.Instance.LogDebug(" dataFile.DataReviewProcess ::::::" + dataFile.DataReviewProcess);
            TalberenLogger.Instance.LogDebug("dataFile.FileInfo ::::::" + dataFile.FileInfo);
            TalberenLogger.Instance.LogDebug("dataFile.FileName ::::::" + dataFile.FileName);
            TalberenLogger.Instance.LogInformation("Call CreateDataFile for DataFileSubmissionModelConverter : successful");
            return dataFile;
        }

        /// <summary>
        /// Mirrors CreateDataFile for RFQ documents, with the same field mapping, version trimming,
        /// schedule rule and extended properties. It logs the same messages, so the log lines alone
        /// do not show which of the two methods ran.
        /// </summary>
        protected virtual DataFile CreateRfqDataFile(RfqDataFileDocs rfqdatafile)
        {
            DataFile dataFile = new DataFile();
            TalberenLogger.Instance.LogInformation("Calling CreateDataFile for DataFileSubmissionModelConverter");
            dataFile.FileId = rfqdatafile.UniqueID;
            dataFile.StoreRefId = new System.Guid(rfqdatafile.StoreRefId);
            dataFile.Description = rfqdatafile.FileDescription;
            dataFile.Title = rfqdatafile.Title;
            dataFile.FileName = rfqdatafile.FileName;
            // For example, "V2.0" gives "2"; with no "." after the "V", the rest is kept.
            if (rfqdatafile.Version.IndexOf('V') > -1)
            {
                int index1 = rfqdatafile.Version.IndexOf('V');
                int index2 = rfqdatafile.Version.IndexOf('.', index1);
                if (index2 < 0) index2 = rfqdatafile.Version.Length;
                dataFile.Version = rfqdatafile.Version.Substring(index1 + 1, index2 - index1 - 1);
            }
            else
            {
                dataFile.Version = rfqdatafile.Version;
            }
            dataFile.FileInfo = UtilityFunctions.GetDataFileCultureDetails(Path.GetFileName(rfqdatafile.Title));
            dataFile.Autorun = rfqdatafile.AutoPost;
            dataFile.SystemPost = rfqdatafile.SystemPost;
            dataFile.DataReviewProcess = rfqdatafile.DataReviewProcess;
            dataFile.SAPClient = rfqdatafile.SAPClient;
            dataFile.SAPSystemId = rfqdatafile.SAPSystemID;
            dataFile.ReviewerId = rfqdatafile.ReviewerId.ToString();
            dataFile.ScriptStoreId = rfqdatafile.ScriptStoreId;
            dataFile.ScriptName = rfqdatafile.ScriptName;
            dataFile.SAPConnectionName = rfqdatafile.ConnectionName;
            dataFile.AutoRunAfterReview = rfqdatafile.AutoRunAfterReview;
            // Same trimming as for Version, so "V1.4" gives "1".
            if (rfqdatafile.ScriptVersion.IndexOf('V') > -1)
            {
                int index1 = rfqdatafile.ScriptVersion.IndexOf('V');
                int index2 = rfqdatafile.ScriptVersion.IndexOf('.', index1);
                if (index2 < 0) index2 = rfqdatafile.ScriptVersion.Length;
                dataFile.ScriptVersion = rfqdatafile.ScriptVersion.Substring(index1 + 1, index2 - index1 - 1);
            }
            else
            {
                dataFile.ScriptVersion = rfqdatafile.ScriptVersion;
            }
            // Same rule as for transactional files: no AutoRunTime when AutoRunAfterReview is set,
            // even if a schedule exists.
            if (rfqdatafile.ScheduleDateTime.HasValue&&!rfqdatafile.AutoRunAfterReview)
            {
                dataFile.AutoRunTime = rfqdatafile.ScheduleDateTime.Value.ToUniversalTime().ToString("u");
            }

            if (rfqdatafile.CustomColumnProperties != null && rfqdatafile.CustomColumnProperties.Any())
            {
                dataFile.ExtendedProperties = CustomColumnPropertiesConverter.PopulateExtendedProperties(rfqdatafile.CustomColumnProperties, true);
            }
            TalberenLogger.Instance.LogDebug("dataFile.ScriptVersion ::::::" + dataFile.ScriptVersion);
            TalberenLogger.Instance.LogDebug("dataFile.AutoRunAfterReview ::::::" + dataFile.AutoRunAfterReview.ToString());
            TalberenLogger.Instance.LogDebug("dataFile.SAPConnectionName ::::::" + dataFile.SAPConnectionName);
            TalberenLogger.Instance.LogDebug("dataFile.ScriptName ::::::" + dataFile.ScriptName);
            TalberenLogger.Instance.LogDebug(" dataFile.DataReviewProcess ::::::" + dataFile.DataReviewProcess);
            TalberenLogger.Instance.LogDebug("dataFile.FileInfo ::::::" + dataFile.FileInfo);
            TalberenLogger.Instance.LogDebug("dataFile.FileName ::::::" + dataFile.FileName);
            TalberenLogger.Instance.LogInformation("Call CreateDataFile for DataFileSubmissionModelConverter : successful");
            return dataFile;
        }
    }
}
