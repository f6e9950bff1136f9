/*
 * Turns a parsed upload manifest and a map of file bytes keyed by file ID into entity objects for
 * a script package; none of these methods saves anything. ScriptProcessor reads the ScriptInfo
 * header and the ScriptFiles array into one script record with ordered script-file children.
 * DataTemplateProcessor, SupportingFilesProcessor and InputFilesProcessor each read their own
 * array and link their records to the script through ScriptInfo's FileId. Each file-info record is
 * stamped with tenant, teamspace and user from the caller's context and UTC times, and each file's
 * bytes are wrapped by an Add...Blob helper. Duplicate titles within a list, missing keys or
 * unparsable GUIDs end processing with an exception.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models.FR;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Builds the script record from the first ScriptInfo entry and one child per ScriptFiles
        /// entry, kept in array order. Status, Runnable and RunnerRequired are settled by the
        /// library check at the end, not by the defaults set first. Lib is read only for its
        /// workflow type.
        /// </summary>
        private FR_FileInfo_ScriptFiles ScriptProcessor(FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary, LibraryWithPropertyDetails Lib)
        {
            Logger.LogDebug("Entering");

            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();
            // TryParse's result is ignored, so an unrecognised ScriptType leaves Type at the
            // enum's default value. This parse is case-sensitive, unlike the DataSource and
            // RecordingMode parses below.
            Enum.TryParse(((JValue)ScriptInfo["ScriptType"]).Value.ToString(), out ScriptType Type);
            Guid StoreId = new Guid(((JValue)ScriptInfo["StoreRefId"]).ToString());
            string ScriptTitle = ((JValue)ScriptInfo["Title"]).Value.ToString();
            var ScriptVersion = Convert.ToInt16(((JValue)ScriptInfo["Version"]).Value.ToString());
            Enum.TryParse(((JValue)ScriptInfo["MultipleScriptType"]).Value.ToString(), out MultipleScriptTypes multipleScriptType);
            Guid ScriptID = new Guid(((JValue)ScriptInfo["FileId"]).ToString());
            List<FR_MetaInfo_ScriptFiles> MetaInfoList = new List<FR_MetaInfo_ScriptFiles>();
            int i = 1;
            // The counter i gives each file its ScriptOrder in array order, starting at 1: three
            // entries get 1, 2 and 3.
            foreach (var ScriptFiles in JsonObj["ScriptFiles"].ToList())
            {
                var MetaInfoFile = new FR_MetaInfo_ScriptFiles();
                MetaInfoFile.FileName = ((JValue)ScriptFiles["Title"]).Value.ToString();

                // The duplicate check compares names exactly and is case-sensitive, so "Main" and
                // "main" both pass. The check runs before the blob is built, so nothing is created
                // for a rejected name.
                if (MetaInfoList.Where(x => x.FileName == MetaInfoFile.FileName).Count() > 0)
                {
                    throw new FinxException("MetaInfoName_Duplicate", "MetaInfo files name are duplicate, Use different Names ");
                }

                // The raw FileId text is the dictionary key here, so it must match the key's
                // spelling exactly. The supporting and input file paths look up a normalised Guid
                // string instead. A missing key throws KeyNotFoundException.
                var fileAttachDoc = AddScriptBlob(FileDictionary[((JValue)ScriptFiles["FileId"]).Value.ToString()]);

                MetaInfoFile.IsLatest = true;
                // A missing key makes the indexer return null, which the cast keeps, so an absent
                // ClientData is stored as null.
                MetaInfoFile.ClientData = ((JValue)ScriptFiles["ClientData"]) != null ? ((JValue)ScriptFiles["ClientData"]).Value.ToString() : null;
                // FileID points at the blob's freshly generated ID, while Id below comes from the
                // manifest's FileId, so the two differ.
                MetaInfoFile.FileID = fileAttachDoc.FileID;
                MetaInfoFile.Description = ((JValue)ScriptFiles["Description"]).Value.ToString();
                MetaInfoFile.FR_FileBlob_ScriptFiles = fileAttachDoc;
                MetaInfoFile.Id = new Guid(((JValue)ScriptFiles["FileId"]).Value.ToString());
                MetaInfoFile.Version = ScriptVersion;
                MetaInfoFile.ScriptId = new Guid(((JValue)ScriptInfo["FileId"]).Value.ToString());
                MetaInfoFile.SAPObject = ((JValue)ScriptFiles["SAPObject"]).Value.ToString();
                MetaInfoFile.ScriptOrder = i++;

                // The parse ignores case. An unparsable value leaves the enum default, which is
                // then stored as a byte.
                Enum.TryParse(((JValue)ScriptFiles["DataSource"]).Value.ToString(), true, out DataSource datasource);
                MetaInfoFile.DataSource = (byte)datasource;
                // RecordingMode is optional. When it is absent, the entity's own default value
                // stays.
                if (((JValue)ScriptFiles["RecordingMode"]) != null)
                {
                    Enum.TryParse(((JValue)ScriptFiles["RecordingMode"]).Value.ToString(), true, out RecordingMode recordingmode);
                    MetaInfoFile.RecordingMode = (byte)recordingmode;
                }
                MetaInfoList.Add(MetaInfoFile);
            }
            var ScriptWizard = new FR_FileInfo_ScriptFiles();

            ScriptWizard.TenantId = finxContext.TenantId.Value;
            ScriptWizard.CreatedBy = finxContext.LoggedInUserId.Value;
            ScriptWizard.CreatedDate = DateTime.UtcNow;
            ScriptWizard.IsLatest = true;
            ScriptWizard.Locked = false;
            ScriptWizard.Version = ScriptVersion;
            ScriptWizard.Status = (byte)FileStatus.Draft;
            // This key must be present, since it is read without the null check used by the
            // optional fields that follow.
            ScriptWizard.PublishAsWebService = Convert.ToBoolean(((JValue)ScriptInfo["PublishAsWebService"]).Value);
            ScriptWizard.FileName = ((JValue)ScriptInfo["Title"]).Value.ToString();
            ScriptWizard.TeamspaceId = finxContext.TeamspaceId.Value;
            ScriptWizard.ScriptType = (byte)Type;
            ScriptWizard.StoreId = new Guid(((JValue)ScriptInfo["StoreRefId"]).Value.ToString());
            ScriptWizard.ScriptId = ScriptID;
            ScriptWizard.ModifiedBy = finxContext.LoggedInUserId.Value;
            ScriptWizard.ModifiedDate = DateTime.UtcNow;
            ScriptWizard.MultipleScriptType = (byte)multipleScriptType;
            // Each optional key below keeps the entity's existing value when absent, except
            // DataReviewProcess, which becomes null.
            ScriptWizard.FileAsAttachment = ((JValue)ScriptInfo["FileAsAttachment"]) != null ? Convert.ToBoolean(((JValue)ScriptInfo["FileAsAttachment"]).Value) : ScriptWizard.FileAsAttachment;
            ScriptWizard.Description = ((JValue)ScriptInfo["Description"]) != null ? ((JValue)ScriptInfo["Description"]).Value.ToString() : ScriptWizard.Description;
            ScriptWizard.DataReviewProcess = ((JValue)ScriptInfo["DataReviewProcess"]) != null ? ((JValue)ScriptInfo["DataReviewProcess"]).Value.ToString() : null;
            ScriptWizard.SapClient = ((JValue)ScriptInfo["SAPClient"]) != null ? ((JValue)ScriptInfo["SAPClient"]).Value.ToString() : ScriptWizard.SapClient;
            ScriptWizard.SapConnectionName = ((JValue)ScriptInfo["SAPConnectionName"]) != null ? ((JValue)ScriptInfo["SAPConnectionName"]).Value.ToString() : ScriptWizard.SapConnectionName;
            ScriptWizard.SapSystemId = ((JValue)ScriptInfo["SAPSystemId"]) != null ? ((JValue)ScriptInfo["SAPSystemId"]).Value.ToString() : ScriptWizard.SapSystemId;
            ScriptWizard.SystemPost = ((JValue)ScriptInfo["SystemPost"]) != null ? Convert.ToBoolean(((JValue)ScriptInfo["SystemPost"]).Value) : ScriptWizard.SystemPost;
            ScriptWizard.Autorun = ((JValue)ScriptInfo["Autorun"]) != null ? Convert.ToBoolean(((JValue)ScriptInfo["Autorun"]).Value.ToString()) : ScriptWizard.Autorun;
            ScriptWizard.SystemUsageLevel = ((JValue)ScriptInfo["SystemUsageLevel"]) != null ? Convert.ToByte(((JValue)ScriptInfo["SystemUsageLevel"]).Value.ToString()) : ScriptWizard.SystemUsageLevel;
            ScriptWizard.Runnable = false;
            ScriptWizard.RunnerRequired = false;
            ScriptWizard.DefaultPermssion = true;
            ScriptWizard.ReviewerId = ((JValue)ScriptInfo["ReviewerId"]) != null ? new Guid(((JValue)ScriptInfo["ReviewerId"]).Value.ToString()) : ScriptWizard.ReviewerId;
            // This check runs only after the record is filled, so a Legacy script without a
            // DataReviewProcess key throws and the built object is discarded. Other script types
            // may omit the key.
            if (((JValue)ScriptInfo["DataReviewProcess"]) == null && Type == ScriptType.Legacy)
            {
                throw new FinxException("DataReviewProcess_NotFound", "Data Review Process NotFound for the script");
            }
           
            // The name is copied only when the key exists and its value is not JSON null;
            // otherwise the property keeps its default.
            if (((JValue)ScriptInfo["DataReviewProcessName"]) != null && ((JValue)ScriptInfo["DataReviewProcessName"]).Value != null)
            { 
                ScriptWizard.DataReviewProcessName = ((JValue)ScriptInfo["DataReviewProcessName"]).Value.ToString();
            }

            if (ScriptWizard.DataReviewProcess == "No Data Review Process".ToString())
            {
                ScriptWizard.Runnable = false;
                ScriptWizard.RunnerRequired = false;
            }


            // Library workflows turn the script into a runnable template that needs no runner.
            // Every other workflow stays a Draft that is not runnable.
            if (Lib.workFlowType == SharedInfra.Constant.WorkFlowType.Library)
            {
                ScriptWizard.Status = (byte)FileStatus.Template;
                ScriptWizard.Runnable = true;
                ScriptWizard.RunnerRequired = false;
            }
            else
            {
                ScriptWizard.Status = (byte)FileStatus.Draft; //Otherwise..updated to draft
            }

            ScriptWizard.ScriptFiles = MetaInfoList;

            // Joins the file names with commas in script order, taking the first as is while the
            // property is null. For files A and B this gives "A,B".
            foreach (var item in MetaInfoList.Select(x => x.FileName))
            {
                ScriptWizard.LinkedScriptFiles = ScriptWizard.LinkedScriptFiles == null ? item.ToString() : ScriptWizard.LinkedScriptFiles + "," + item.ToString();
            }

            // Same joining, but duplicates are removed first and first-seen order is kept. For SAP
            // objects X, Y, X this gives "X,Y".
            foreach (var obj in MetaInfoList.Select(x => x.SAPObject).Distinct())
            {
                ScriptWizard.SAPObjects = ScriptWizard.SAPObjects == null ? obj.ToString() : ScriptWizard.SAPObjects + "," + obj.ToString();
            }

            Logger.LogDebug("Exiting");

            return ScriptWizard;
        }

        /// <summary>
        /// Only the first Data_Templates entry is read, and it is tied to the script through
        /// ScriptInfo's FileId and Version. Nothing is returned for missing sections; a missing
        /// array or key throws.
        /// </summary>
        private FR_FileInfo_DataTemplates DataTemplateProcessor(FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary)
        {
            Logger.LogDebug("Entering");

            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();
            // Despite the variable's name, this value is ScriptInfo's FileId, and it fills both
            // StoreId and ScriptId below.
            Guid storeId = new Guid(((JValue)ScriptInfo["FileId"]).ToString());

            var DataTemplateFile = JsonObj["Data_Templates"].FirstOrDefault();
            string Title = ((JValue)DataTemplateFile["Title"]).Value.ToString();
            var Version = Convert.ToInt16(((JValue)DataTemplateFile["Version"]).Value.ToString());
            Guid templateId = new Guid(((JValue)DataTemplateFile["FileId"]).Value.ToString());

            // The blob gets a new random ID rather than the template's FileId, which is kept
            // separately as DataTemplateID.
            var fileAttachDoc = AddDataTemplateBlob(FileDictionary[((JValue)DataTemplateFile["FileId"]).Value.ToString()]);
            FR_FileInfo_DataTemplates DataTemplate = new FR_FileInfo_DataTemplates();
            DataTemplate.TenantId = finxContext.TenantId.Value;
            DataTemplate.CreatedBy = finxContext.LoggedInUserId.Value;
            DataTemplate.CreatedDate = DateTime.UtcNow;
            DataTemplate.IsLatest = true;
            DataTemplate.Locked = false;
            DataTemplate.Version = Version;
            DataTemplate.FileName = ((JValue)DataTemplateFile["Title"]).Value.ToString();
            DataTemplate.TeamspaceId = finxContext.TeamspaceId.Value;
            DataTemplate.DataTemplateID = templateId;
            DataTemplate.StoreId = storeId;
            DataTemplate.ModifiedBy = finxContext.LoggedInUserId.Value;
            DataTemplate.ModifiedDate = DateTime.UtcNow;
            DataTemplate.FR_FileBlob_DataTemplates = fileAttachDoc;

            DataTemplate.ScriptId = storeId;
            DataTemplate.ScriptVersion = Convert.ToInt16(((JValue)ScriptInfo["Version"]).Value.ToString());
            Logger.LogDebug("Exiting");
            return DataTemplate;
        }

        /// <summary>
        /// Builds one supporting-document record per SupportingFiles entry, each at version 1 and
        /// linked to the script through ScriptInfo's FileId. An empty array yields an empty list.
        /// </summary>
        private List<FR_FileInfo_SupportingDocuments> SupportingFilesProcessor(FinxContext finxContext, Dictionary<string, byte[]> FileDictionary, JObject JsonObj)
        {
            Logger.LogDebug("Entering");

            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();
            Guid storeId = new Guid(((JValue)ScriptInfo["FileId"]).ToString());

            var SupportingFiles = JsonObj["SupportingFiles"].ToList();
            List<FR_FileInfo_SupportingDocuments> SupportingFileInfoList = new List<FR_FileInfo_SupportingDocuments>();
            foreach (var supportingFile in SupportingFiles)
            {
                string Title = ((JValue)supportingFile["Title"]).Value.ToString();

                // Titles must be unique within this list, compared exactly and case-sensitively.
                // The first repeat throws before its blob is created.
                if (SupportingFileInfoList.Where(x => x.FileName == Title).Count() > 0)
                {
                    throw new FinxException("SupportingFile_AlreadyExists", "Supporting file name is duplicate, use different Name");
                }

                Guid SupportingDocumentId = new Guid(((JValue)supportingFile["FileId"]).ToString());
                // The key is the parsed Guid rendered in its lowercase hyphenated form, so
                // dictionary keys must use that form for the lookup to succeed.
                var fileAttachDoc = AddSupportingFileBlob(FileDictionary[SupportingDocumentId.ToString().Trim()]);

                FR_FileInfo_SupportingDocuments fileInfo = new FR_FileInfo_SupportingDocuments();
                fileInfo.TenantId = finxContext.TenantId.Value;
                fileInfo.CreatedBy = finxContext.LoggedInUserId.Value;
                fileInfo.CreatedDate = DateTime.UtcNow;
                fileInfo.IsLatest = true;
                fileInfo.Locked = false;
                fileInfo.Version = 1;
                fileInfo.FileName = Title;
                fileInfo.TeamspaceId = finxContext.TeamspaceId.Value;
                fileInfo.SupportingDocumentID = SupportingDocumentId;
                fileInfo.StoreId = storeId;
                fileInfo.ModifiedBy = finxContext.LoggedInUserId.Value;
                fileInfo.ModifiedDate = DateTime.UtcNow;
                fileInfo.FR_FileBlob_SupportingDocuments = fileAttachDoc;
                SupportingFileInfoList.Add(fileInfo);
            }
            Logger.LogDebug("Exiting");
            return SupportingFileInfoList;
        }

        /// <summary>
        /// Mirrors SupportingFilesProcessor for the InputFiles array, with its own duplicate error
        /// code. The local named SupportingFiles holds the input file entries.
        /// </summary>
        private List<FR_FileInfo_InputFiles> InputFilesProcessor(FinxContext finxContext, Dictionary<string, byte[]> FileDictionary, JObject JsonObj)
        {
            Logger.LogDebug("Entering");

            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();
            Guid storeId = new Guid(((JValue)ScriptInfo["FileId"]).ToString());

            var SupportingFiles = JsonObj["InputFiles"].ToList();
            List<FR_FileInfo_InputFiles> InputFileInfoList = new List<FR_FileInfo_InputFiles>();
            foreach (var supportingFile in SupportingFiles)
            {
                string Title = ((JValue)supportingFile["Title"]).Value.ToString();
                if (InputFileInfoList.Where(x => x.FileName == Title).Count() > 0)
                {
                    throw new FinxException("InputFile_Duplicate", "Input file name is duplicate, use different Name");
                }

                Guid InputFileID = new Guid(((JValue)supportingFile["FileId"]).ToString());

                // Unlike the other blob helpers, this one receives the input file's own ID, so the
                // blob and record share one identifier.
                var fileAttachDoc = AddInputFileBlob(FileDictionary[InputFileID.ToString()], InputFileID);

                FR_FileInfo_InputFiles fileInfo = new FR_FileInfo_InputFiles();
                fileInfo.TenantId = finxContext.TenantId.Value;
                fileInfo.CreatedBy = finxContext.LoggedInUserId.Value;
                fileInfo.CreatedDate = DateTime.UtcNow;
                fileInfo.IsLatest = true;
                fileInfo.Locked = false;
                fileInfo.Version = 1;
                fileInfo.FileName = Title;
                fileInfo.TeamspaceId = finxContext.TeamspaceId.Value;
                fileInfo.InputFileID = InputFileID;
                fileInfo.StoreId = storeId;
                fileInfo.ModifiedBy = finxContext.LoggedInUserId.Value;
                fileInfo.ModifiedDate = DateTime.UtcNow;
                fileInfo.FR_FileBlob_InputFiles = fileAttachDoc;
                InputFileInfoList.Add(fileInfo);
            }
            Logger.LogDebug("Exiting");
            return InputFileInfoList;
        }

        /// <summary>
        /// Wraps script bytes with a fresh random FileID. The byte array is assigned directly, so
        /// later changes to the array show through the blob.
        /// </summary>
        private FR_FileBlob_ScriptFiles AddScriptBlob(byte[] File)
        {
            Logger.LogDebug("Entering");

            FR_FileBlob_ScriptFiles attachment = new FR_FileBlob_ScriptFiles() { FileID = Guid.NewGuid() };
            attachment.FileContent = File;
            Logger.LogDebug("Exiting");

            return attachment;
        }

        /// <summary>
        /// Same wrapping for data-template bytes, again with a new random FileID.
        /// </summary>
        private FR_FileBlob_DataTemplates AddDataTemplateBlob(byte[] File)
        {
            Logger.LogDebug("Entering");

            FR_FileBlob_DataTemplates attachment = new FR_FileBlob_DataTemplates() { FileID = Guid.NewGuid() };
            attachment.FileContent = File;

            Logger.LogDebug("Exiting");
            return attachment;
        }

        /// <summary>
        /// Same wrapping for supporting-document bytes, with a new random FileID.
        /// </summary>
        private FR_FileBlob_SupportingDocuments AddSupportingFileBlob(byte[] File)
        {
            Logger.LogDebug("Entering");

            FR_FileBlob_SupportingDocuments attachment = new FR_FileBlob_SupportingDocuments() { FileID = Guid.NewGuid() };
            attachment.FileContent = File;

            Logger.LogDebug("Exiting");
            return attachment;
        }

        /// <summary>
        /// Uses the caller's InputFileID as the blob key instead of generating one, so calling it
        /// twice with the same ID gives two blobs with equal keys.
        /// </summary>
        private FR_FileBlob_InputFiles AddInputFileBlob(byte[] File, Guid InputFileID)
        {
            Logger.LogDebug("Entering");

            FR_FileBlob_InputFiles attachment = new FR_FileBlob_InputFiles() { FileID = InputFileID };
            attachment.FileContent = File;

            Logger.LogDebug("Exiting");
            return attachment;
        }
    }
}
