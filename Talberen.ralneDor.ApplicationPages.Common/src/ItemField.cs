/*
 * Names the SharePoint list item fields and the status texts for document and task items.
 * ItemFiledType mixes display names and internal names. SharePoint writes a space in an internal
 * name as _x0020_, so "Created Date" and Created_x0020_Date are the display and encoded forms of
 * one name. ModifiedBy maps to the internal name "Editor". FileItemStatusType holds status texts
 * that differ from the EnuFileStatus member names (ReadytoRun is "Ready to Run"), so a status text
 * cannot be turned into the enum by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    public struct ItemFiledType
    {
        /// <summary>
        /// File Status.
        /// </summary>
        public const string Status = "Status";

        /// <summary>
        /// Reviwer Field Value.
        /// </summary>
        public const string Reviewer = "Reviewer"; // User Field

        /// <summary>
        /// Assigned To Field Value.
        /// </summary>
        public const string AssignedTo = "AssignedTo"; // User Field

        public const string PercentComplete = "PercentComplete";// number

        /// <summary>
        /// The member is named RalneDor, but the field name is CentralWorkflowOutcome.
        /// </summary>
        public const string RalneDorWorkflowOutcome = "CentralWorkflowOutcome";

        public const string Priority = "Priority";

        /// <summary>
        /// Due Date Field.
        /// </summary>
        public const string DueDate = "Due Date";

        /// <summary>
        /// Start Date.
        /// </summary>
        public const string StartDate = "StartDate";

        /// <summary>
        /// Approval Date.
        /// </summary>
        public const string ApprovalDate = "ApprovalDate";

        /// <summary>
        /// Author Field.
        /// </summary>
        public const string Author = "Author";

        /// <summary>
        /// Supporting Doc.
        /// </summary>
        public const string SupportingDocuments = "SupportingDocuments";

        public const string RalneDorComments = "ralneDorComments";

        public const string Comments = "Comments";

        public const string DataReviewProcess = "DataReviewProcess";

        public const string Name = "Name";

        public const string Title = "Title";

        public const string SystemUsageLevel = "SystemUsageLevel";

        public const string DataTemplatePath = "DataTemplatePath";

        public const string DataTemplateVersion = "DataTemplateVersion";

        public const string ContentType = "ContentType";

        public const string ContentTypeId = "ContentTypeId";

        public const string AutoPost = "AutoPost";

        /// <summary>
        /// ServerID and Client map to fields named SAPSystemID and SAPClient, so search by the
        /// value, not the member name.
        /// </summary>
        public const string ServerID = "SAPSystemID";

        public const string Client = "SAPClient";

        public const string TCode = "TCode";

        public const string ApprovalError = "ApprovalError";

        public const string DataPostStatus = "DataPostStatus";

        public const string TotalRows = "TotalRows";

        public const string ErrorRows = "ErrorRows";

        public const string DataFileWorkflowHistory = "DataFileWorkflowHistory";

        public const string Runable = "Runable";

        public const string RunnerRequired = "RunnerRequired";

        public const string Runner = "Runner";

        public const string SystemPost = "SystemPost";

        public const string ShuttleFilePath = "ShuttleFilePath";

        public const string SheetName = "SheetName";

        public const string DataSourceName = "DataSourceName";

        public const string RunOnErrorTxrName = "RunOnErrorTxrName";

        public const string ShuttleFileVersion = "ShuttleFileVersion";

        public const string ScheduleDateTime = "ScheduleDateTime";

        public const string RunDateTime = "RunDateTime";

        public const string Link = "Link";

        public const string ID = "ID";

        public const string UniqueId = "UniqueId";

        public const string CreatedDate = "Created Date";

        public const string Created_x0020_Date = "Created_x0020_Date";

        public const string Created = "Created";

        public const string Created_x0020_By = "Created_x0020_By";

        public const string Modified_x0020_By = "Modified_x0020_By";

        /// <summary>
        /// Editor is SharePoint's internal name for the Modified By column; Modified_x0020_By above
        /// is a different, encoded name.
        /// </summary>
        public const string ModifiedBy = "Editor";

        public const string RelatedContent = "Related Content";

        public const string RunReason = "RunReason";

        public const string WorkflowLink = "WorkflowLink";

        public const string PublishAsWebService = "PublishAsWebService";

        /// <summary>
        /// The ows_ prefix is how SharePoint's list web service names fields in the rows it
        /// returns, so this and Ows_Author match attributes of those rows, not column names.
        /// </summary>
        public const string Ows_Completed = "ows_Completed";

        public const string InputFilesFolderPath = "InputFilesFolderPath";

        public const string QueryTemplatePath = "QueryTemplatePath";

        public const string TablesUsed = "TablesUsed";

        public const string QueryFilePath = "QueryFilePath";

        public const string QueryRunStatus = "QueryRunStatus";

        public const string Ows_Author = "ows_Author";

        /// <summary>
        /// FSObjType is SharePoint's field marking an item as a file (0) or a folder (1).
        /// </summary>
        public const string FSObjType = "FSObjType";

        /// <summary>
        /// A separate field from DueDate, whose name is "Due Date" with a space.
        /// </summary>
        public const string TaskDueDate = "TaskDueDate";

        public const string MetaInfoFilePath = "MetaInfo FilePath";

        /// <summary>
        /// Differs from MetaInfoFilePath in wording, case and its trailing period, so a lookup by
        /// one never finds the other.
        /// </summary>
        public const string MetaInfoFilePathQuery = "Meta info file path.";

        public const string ValidationMessage = "Validation Message";

        public const string ValidationFilePath = "Validation File Path";

        public const string ListID = "ListID";

        public const string Url = "Url";

        public const string FileAsAttachment = "FileAsAttachment";

        public const string IsDocumentUploadType = "IsDocumentUploadType";
    }

    /// <summary>
    /// Exact status texts, several of which contain spaces, e.g. ApprovalDenied is "Approval
    /// Denied" and RunInProgress is "Run In Progress".
    /// </summary>
    public struct FileItemStatusType
    {
        public const string Review = "Review";
        public const string Production = "Production";
        public const string ApprovalDenied = "Approval Denied";
        public const string ReadytoRun = "Ready to Run";
        public const string RunInProgress = "Run In Progress";
        public const string Completed = "Completed";
        /// <summary>
        /// The text includes parentheses and a full phrase, so a match must use the whole string.
        /// </summary>
        public const string ErrorsWhilePosting = "Error(s) returned from SAP while posting";

        public const string AutoPostValidationFailed = "Job validation failed";

        public const string AutoPostCanceled = "Job cancelled";

        public const string TalberenServerError = "Talberen SERVER error";

        public const string Error = "Error";

        /// <summary>
        /// A different text from Error ("Error Occurred" against "Error"), so the two statuses
        /// compare unequal.
        /// </summary>
        public const string ErrorOccured = "Error Occurred";

        public const string DeadLetterQueue = "Dead Letter Queue";
    } //FileItemStatus
}
