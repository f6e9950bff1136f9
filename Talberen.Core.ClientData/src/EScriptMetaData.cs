/*
 * Holds descriptive and workflow details for a script and its data file as plain settable
 * properties with no logic or validation. Nested objects, namely the input-file dictionary, the
 * linked-scripts DataTable and the Preferences instance, start null and must be assigned before
 * members are read through them. Properties named for times, sizes and versions are plain strings,
 * so their format is whatever the caller stores.
 */
#region Using Directive

using System;
using System.Collections.Generic;
using System.Data;

#endregion

namespace Talberen.Core.ClientData
{
    public class EScriptMetaData
    {
        #region Public Variables

        /// <summary>
        /// Several Boolean settings come in pairs with a DefValue twin; this class keeps each pair
        /// independent and never copies one value into the other.
        /// </summary>
        public bool BackUpSapDataPrefFromCentral { get; set; }

        public bool BackUpSapDataPrefFromCentralDefValue { get; set; }

        public string Comments { get; set; }

        public string Created { get; set; }

        public string CreatedBy { get; set; }

        public string DataFileAuthor { get; set; }

        public string DataFileComments { get; set; }

        public string DatafileCreated { get; set; }

        public string DatafileLastAccessTime { get; set; }

        public string DataFileLastModifiedTime { get; set; }

        public string DataFileReviewer { get; set; }

        public string DataFileSize { get; set; }

        public string DataFileTitle { get; set; }

        public string DataReviewProcess { get; set; }

        public string DataTemplateFileStatus { get; set; }

        public string DataTemplateLocalPath { get; set; }

        public string DataTemplateSupportingDocumentUrl { get; set; }

        public string DataTemplateURl { get; set; }

        public bool HasRoles { get; set; }

        public string HttpPath { get; set; }

        /// <summary>
        /// Null until assigned; keys and values are free-form strings.
        /// </summary>
        public Dictionary<string, string> InputFileInformation { get; set; }

        public string LastAccessTime { get; set; }

        public string LastModified { get; set; }

        /// <summary>
        /// Null until assigned; the column layout of the table is not fixed by this class.
        /// </summary>
        public DataTable LinkedScriptsInfo { get; set; }

        public string ListID { get; set; }

        public string ModifiedBy { get; set; }

        public string PostType { get; set; }

        /// <summary>
        /// Null until assigned; the Preferences class defines the flags it carries.
        /// </summary>
        public Preferences Preferences { get; set; }

        public bool ProdServerPrefFromCentral { get; set; }

        public bool ProdServerPrefFromCentralDefValue { get; set; }

        /// <summary>
        /// Plain int, 0 when unset; no unit or range is enforced here.
        /// </summary>
        public int QueryTimeout { get; set; }

        /// <summary>
        /// Stored as given and not kept in step with LinkedScriptsInfo or any other member.
        /// </summary>
        public int RecordCount { get; set; }

        public string Runable { get; set; }

        public bool RunActionAllowed { get; set; }

        public string RunnerRequired { get; set; }

        public bool RunNotPostedPrefFromCentral { get; set; }

        public bool RunNotPostedPrefFromCentralDefValue { get; set; }

        public bool SaveToCentral { get; set; }

        public string ScriptSupportingDocumentUrl { get; set; }

        public string SheetName { get; set; }

        public string ShuttleFileReviewer { get; set; }

        public string StrLocalPath { get; set; }

        public string SystemUsageLevel { get; set; }

        public string TablesUsed { get; set; }

        public string TaskStatus { get; set; }

        public string Tcode { get; set; }

        public string Title { get; set; }

        public string ApprovalDenied { get; set; }

        public bool AutoPost { get; set; }

        public string ContentType { get; set; }

        public bool IsFileScheduled { get; set; }

        public string Reviewer { get; set; }

        public string Runner { get; set; }

        public Int32 RunnerId { get; set; }

        public string RunOnErrorTxrName { get; set; }

        public string RunReason { get; set; }

        public string SapClient { get; set; }

        public string SAPObject { get; set; }

        public string SapSystemID { get; set; }

        public string ScriptFilePath { get; set; }

        public string ShuttleFileVersion { get; set; }

        public string SupportingDocuments { get; set; }

        public string SupportingDocumentsList { get; set; }

        public bool SystemPost { get; set; }

        public Guid UniqueID { get; set; }

        public string Version { get; set; }

        public bool WorkflowInProgress { get; set; }

        public string WorkflowTaskLink { get; set; }

        #endregion
    }

}
