/*
 * Builds the JSON payload for a submission from a list of documents. CreateJsonForSubmission sorts
 * each document by its file type string into script entries, data templates or supporting files.
 * Script entries come from the overridden CreateMetaInfo and CreateScriptFiles, which take the
 * base-class result and then add fields. The finished model is assigned to the inherited dataModel
 * field before FillFileContents runs, and that call's result becomes FileContents before the model
 * is serialized.
 */
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel
{
    public class TxSubmissionModelConverter : SubmissionModelConverter
    {
        public override string CreateJsonForSubmission(List<Document> documents)
        {
            TalberenLogger.Instance.LogInformation("Calling CreateJsonForSubmission");
            // Every list starts empty so the branches below can Add without null checks; DataFile
            // is explicitly left null.
            SubmissionDataModel abc = new SubmissionDataModel();
            abc.ScriptInfo = new List<ScriptFileMetaInfo>();
            abc.ScriptFiles = new List<ScriptFiles>();
            abc.Data_Templates = new List<DataTemplate>();
            abc.SupportingFiles = new List<SupportingFiles>();
            abc.DataFile = null;
            
            foreach (Document doc in documents)
            {
                // The file type checks are separate ifs matched with case-sensitive Equals, and a
                // document matching none of the three strings is skipped. A script document adds
                // one entry to ScriptInfo and one to ScriptFiles, so those two lists stay
                // index-aligned.
                if (doc.GetFileType().Equals("ScriptFiles"))
                {
                    TxScriptDocument txScript = doc as TxScriptDocument;
                    TalberenLogger.Instance.LogInformation("Calling Scriptfiles and metainfo json creation");
                    abc.ScriptInfo.Add(CreateMetaInfo(txScript));
                    abc.ScriptFiles.Add(CreateScriptFiles(txScript));
                }
                if (doc.GetFileType().Equals("Data_Template"))
                {
                    TxDataFileDoc txData = doc as TxDataFileDoc;
                    TalberenLogger.Instance.LogInformation("Calling CreateDataTemplate json creation");
                    abc.Data_Templates.Add(CreateDataTemplate(txData));
                }
                if(doc.GetFileType().Equals("SupportingFiles"))
                {
                    SupportingDocument supportingDocument = doc as SupportingDocument;
                    TalberenLogger.Instance.LogInformation("Calling CreateSupportingFile json");
                    abc.SupportingFiles.Add(CreateSupportingFile(supportingDocument));
                }
            }
            // An empty supporting list is replaced with null, so the serialized JSON carries null
            // for SupportingFiles, while empty ScriptInfo or Data_Templates lists still serialize
            // as empty arrays.
            if(abc.SupportingFiles.Count() == 0)
            {
                abc.SupportingFiles = null;
            }
            dataModel = abc;
            dataModel.FileContents = FillFileContents();
            TalberenLogger.Instance.LogInformation("call CreateJsonForSubmission successful");
            return JsonConvert.SerializeObject(abc);
        }

        protected override ScriptFileMetaInfo CreateMetaInfo(dynamic txScript)
        {
            TalberenLogger.Instance.LogInformation("call CreateMetaInfo");
            TalberenLogger.Instance.LogInformation("call basic CreateMetaInfo");
            // The base fields come first, then the review, posting and reviewer fields are layered
            // on; MultipleScriptType is always Single here.
            ScriptFileMetaInfo metaInfo = BasicMetaInfoCreation(txScript);
            metaInfo.DataReviewProcess = txScript.DataReviewProcess;
            metaInfo.DataReviewProcessName = txScript.DataReviewProcessName;
            metaInfo.MultipleScriptType = MultipleScriptType.Single;
            metaInfo.Autorun = txScript.AutoPost;
            metaInfo.SystemPost = txScript.SystemPost;
            // SAP connection fields are copied only for auto-run, system posting or a "Custom
            // Workflow" review, compared ignoring case. For example, with AutoPost and SystemPost
            // false and DataReviewProcess "custom workflow", they are still copied. Otherwise they
            // keep whatever the base call set.
            if (metaInfo.Autorun || metaInfo.SystemPost || txScript.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
            {
                metaInfo.SAPSystemId = txScript.SAPSystemID;
                metaInfo.SAPClient = txScript.SAPClient;
                metaInfo.SAPConnectionName = txScript.ConnectionName;
            }
            metaInfo.FileAsAttachment = txScript.FileAsAttachment;
            metaInfo.ReviewerId = txScript.ReviewerId;
            TalberenLogger.Instance.LogDebug("metainfo.DataReviewProcess is:::::" + metaInfo.DataReviewProcess);
            TalberenLogger.Instance.LogDebug("metainfo.MultipleScriptType is:::::" + metaInfo.MultipleScriptType);
            TalberenLogger.Instance.LogDebug("metainfo.Autorun is:::::" + metaInfo.Autorun.ToString());
            TalberenLogger.Instance.LogDebug("metainfo.SystemPost is:::::" + metaInfo.SystemPost.ToString());
            TalberenLogger.Instance.LogDebug("metainfo.SAPSystemId is:::::" + metaInfo.SAPSystemId);
            TalberenLogger.Instance.LogDebug("metainfo.SAPClient is:::::" + metaInfo.SAPClient);
            TalberenLogger.Instance.LogDebug("metainfo.SAPConnectionName is:::::" + metaInfo.SAPConnectionName);
            TalberenLogger.Instance.LogInformation("call CreateMetaInfo succesful");
            return metaInfo;
        }
        protected ScriptFileMetaInfo BasicMetaInfoCreation(dynamic txScript)
        {
            // A base call cannot be dynamically dispatched, so the dynamic argument is cast to
            // object to bind the call to the base method at compile time.
            return base.CreateMetaInfo((object)txScript);
        }

        protected override ScriptFiles CreateScriptFiles(dynamic txScript)
        {
            TalberenLogger.Instance.LogInformation("calling CreateScriptFiles");
            ScriptFiles inScript = BasicScriptCreation(txScript);
            // RecordingMode is the only field added on top of the base script model.
            inScript.RecordingMode = txScript.RecordingMode;
            TalberenLogger.Instance.LogDebug("ScriptFilemodel.RecordingMode:::::::"+inScript.RecordingMode);
            TalberenLogger.Instance.LogInformation("call CreateScriptFiles succesful");
            return inScript;
        }

        protected virtual ScriptFiles BasicScriptCreation(dynamic txScript)
        {
            // This uses the same object cast as BasicMetaInfoCreation. Being virtual, it lets a
            // subclass replace the base script build while keeping the RecordingMode step in
            // CreateScriptFiles.
            return base.CreateScriptFiles((object)txScript);
        }

    }
}
