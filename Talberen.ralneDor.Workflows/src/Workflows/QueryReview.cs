/*
 * Drives a SharePoint sequential workflow that locks a query file and may give its author a
 * data-collection task. It then sets the item to Review, or straight to Production when the site
 * needs no approval, and runs a review task on the branch its rule condition selects. Finally it
 * writes the decision to the item and sends a mail. onWorkflowActivated1 runs first and fills
 * WorkflowProperties, which later handlers read for the item and web. Handlers and designer
 * activities share data only through public fields joined by ActivityBind, so each handler sets
 * fields such as HistoryDescription or TaskProperties just before the bound activity reads them.
 * Each task loop repeats under a named rule condition, while the change handlers clear
 * TaskNotComplete or DataTaskNotComplete on a final status.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Linq;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using System.Xml.Serialization;
using System.Xml;using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Microsoft.SharePoint.Utilities;
using Talberen.ralneDor.ApplicationPages.Common;



using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// Values the activities read or write are public fields because each ActivityBind in
    /// InitializeComponent names its field by string. Renaming a field without changing the
    /// matching ActivityBind breaks that binding at run time.
    /// </summary>
    public sealed class QueryReview : SequentialWorkflowActivity
    {
        #region Public Members
        /// <summary>
        /// Set at activation: the file name when the item has a file, else the item title. It is
        /// used in task titles, descriptions and history text.
        /// </summary>
        public string ItemName;
        /// <summary>
        /// Holds the decision string: "Approval In Progress" or "Rejected" after review,
        /// "Reassigned" while a reassignment is handled, or "Approval In Progress" on automatic
        /// approval. SetItemStatus_ExecuteCode branches on this value.
        /// </summary>
        public string WorkflowOutcome;
        /// <summary>
        /// Filled from the task's ralneDorComments entry, or set to "Automatic Approval".
        /// SetItemStatus_ExecuteCode copies it into the item's Comments field.
        /// </summary>
        public string WorkflowComments;
        /// <summary>
        /// Login name of the review task's assignee. It is read from the item's Reviewer field, and
        /// onWorkflowModified1_Invoked can replace it from the modification form.
        /// </summary>
        public string Reviewer;
        /// <summary>
        /// HistoryDescription and HistoryOutcome are bound into several log activities. A
        /// MethodInvoking handler overwrites them just before its log writes, so a log activity
        /// without such a handler writes whatever values were set last.
        /// </summary>
        public string HistoryDescription;
        public string HistoryOutcome;
        /// <summary>
        /// Bound to the Executor of both OnTaskChanged activities and to the User of
        /// onWorkflowModified1. It is resolved to UserID after each task change.
        /// </summary>
        public string ExecutingUser;
        /// <summary>
        /// Written by both the review-task and the data-task change handlers, so it holds the
        /// status from whichever task changed most recently.
        /// </summary>
        public string TaskStatus;
        /// <summary>
        /// Bound to completeReviewTask's TaskOutcome and copied from WorkflowOutcome just before
        /// that activity runs.
        /// </summary>
        public string TaskOutcome;
        /// <summary>
        /// XML text of a serialized ReviewWorkflowData. The same binding carries it out through
        /// enableWorkflowModification1 and back in through onWorkflowModified1.
        /// </summary>
        public string ModificationContextData;
        public string ModificationData;
        /// <summary>
        /// Login name of the item's Author field; this user is assigned the data-collector task.
        /// </summary>
        public string Author;
        /// <summary>
        /// Bound to completeDataTask's TaskOutcome; completeDataTask_MethodInvoking sets it to
        /// "Completed".
        /// </summary>
        public string DatataskOutcome;
        /// <summary>
        /// XML context for the data-task modification, bound to enableWorkflowModification2 and
        /// onWorkflowModified2.
        /// </summary>
        public string DatamodificationContextData;
        public string DataModificationData;
        /// <summary>
        /// Copied from WorkflowProperties.WebUrl at activation. It is passed to the
        /// approval-preference lookup and used as the base of the web-service URL.
        /// </summary>
        public string SiteURL = string.Empty;
        public string ApprovalRequired = true.ToString();
        public Guid WorkflowId = new Guid();
        /// <summary>
        /// Bound to onWorkflowActivated1, which is the first activity in the tree, so Item, Web and
        /// WebUrl are set before any later handler reads them.
        /// </summary>
        public SPWorkflowActivationProperties WorkflowProperties = new SPWorkflowActivationProperties();
        /// <summary>
        /// User id given to the bound log activities. It starts as the originator and is replaced
        /// by the task executor after each task change; it is -1 when the name does not resolve.
        /// </summary>
        public int UserID = -1;
        /// <summary>
        /// Review task id, shared by createReviewTask, onReviewTaskChanged, updateReviewTask and
        /// completeReviewTask through their TaskId bindings.
        /// </summary>
        public Guid TaskId = new Guid();
        /// <summary>
        /// Bound as the new review task's properties; createReviewTask_MethodInvoking fills it
        /// before the task is created.
        /// </summary>
        public SPWorkflowTaskProperties TaskProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties TaskBeforeProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to onReviewTaskChanged's AfterProperties. It holds the task values after each
        /// change; the review handlers read and write its ExtendedProperties.
        /// </summary>
        public SPWorkflowTaskProperties TaskAfterProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Used as a Guid key into task ExtendedProperties. Its string form contains '-', so
        /// DumpHashtable leaves this entry out.
        /// </summary>
        public Guid TaskStatusFieldId = new Guid("c15b34c3-ce7d-490a-b133-3f4de8801b76");  // TaskStatus Field (Taskstat.xml)
        /// <summary>
        /// Starts true so the review loop can run at least once. It is cleared only when a task
        /// change carries "Approval In Progress" or "Rejected".
        /// </summary>
        public Boolean TaskNotComplete = true;
        /// <summary>
        /// Starts true and is cleared when a data-task change reports "Completed".
        /// </summary>
        public bool DataTaskNotComplete = true;
        /// <summary>
        /// Set from the site's query-approval preference, once in SetRunablePropertyToFalse and
        /// again in SetItemStatusToReview.
        /// </summary>
        public bool BlnQueryApprovalRequired = false;
        /// <summary>
        /// Data task id, bound to the create, change, update and complete activities of the data
        /// task.
        /// </summary>
        public Guid GudDataTaskId = new Guid();
        public SPWorkflowTaskProperties DatataskProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties DatataskBeforeProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to onTaskChanged1's AfterProperties; onDataTaskChanged_Invoked reads the data
        /// task's status from it.
        /// </summary>
        public SPWorkflowTaskProperties DatataskAfterProperties = new SPWorkflowTaskProperties();

        #endregion

        #region Activities
        /// <summary>
        /// Creates the review task with content type and TaskProperties. It is the first step of
        /// ifElseBranchActivity2, the branch with no condition.
        /// </summary>
        private CreateTaskWithContentType createReviewTask;
        private LogToHistoryListActivity logToHistoryListActivity4;
        private OnTaskChanged onTaskChanged1;
        private UpdateTask updateTask1;
        private LogToHistoryListActivity logToHistoryListActivity3;
        private OnWorkflowModified onWorkflowModified2;
        private SequenceActivity sequenceActivity4;
        private EventDrivenActivity eventDrivenActivity2;
        private LogToHistoryListActivity logToHistoryListActivity2;
        /// <summary>
        /// Closes the data task with the outcome taken from DatataskOutcome.
        /// </summary>
        private CompleteTask completeDataTask;
        private WhileActivity whileActivity2;
        private EnableWorkflowModification enableWorkflowModification2;
        private EventHandlersActivity eventHandlersActivity2;
        private SequenceActivity sequenceActivity3;
        private EventHandlingScopeActivity eventHandlingScopeActivity2;
        private CreateTaskWithContentType createDataCollectorTask;
        private IfElseBranchActivity ifElseBranchActivity4;
        private IfElseBranchActivity ifElseBranchActivity3;
        private IfElseActivity ifElseActivity2;
        private CodeActivity SetItemRunablePropertyToFalse;
        private IfElseBranchActivity ifElseBranchActivity2;
        private IfElseBranchActivity ifElseBranchActivity1;
        private IfElseActivity ifElseActivity1;
        /// <summary>
        /// The only activity in ifElseBranchActivity1, which runs when the "Approval Status Check"
        /// rule holds; its handler has no statements.
        /// </summary>
        private CodeActivity CreateMailForAutomaticApproval;
        private CodeActivity setItemStatusAndCreateMail;
        /// <summary>
        /// Top-level mail activity that runs after either branch of ifElseActivity1. Its From, To,
        /// Subject and Body are assigned only in SetItemStatus_ExecuteCode.
        /// </summary>
        private SendEmail sendEmailNotification;
        private UpdateTask updateReviewTask;
        private TerminateActivity terminateActivity1;
        private LogToHistoryListActivity logError;
        /// <summary>
        /// Catches System.Exception, so any exception type that reaches the workflow root is
        /// handled here.
        /// </summary>
        private FaultHandlerActivity faultHandlerActivity1;
        private FaultHandlersActivity faultHandlersActivity1;
        private CodeActivity errorLogger;
        private LogToHistoryListActivity logCancellation;
        private CancellationHandlerActivity cancellationHandlerActivity1;
        private LogToHistoryListActivity logCompleted;
        private LogToHistoryListActivity logModified;
        private EventDrivenActivity eventDrivenActivity1;
        private EventHandlersActivity eventHandlersActivity1;
        private OnWorkflowModified onWorkflowModified1;
        private CompleteTask completeReviewTask;
        private LogToHistoryListActivity logTaskChanged;
        private WhileActivity whileActivity1;
        private OnTaskChanged onReviewTaskChanged;
        private SequenceActivity sequenceActivity2;
        private EnableWorkflowModification enableWorkflowModification1;
        private SequenceActivity sequenceActivity1;
        private EventHandlingScopeActivity eventHandlingScopeActivity1;
        private LogToHistoryListActivity logTaskCreated;
        private CodeActivity setStatusToReview;
        private LogToHistoryListActivity logActivated;
        private OnWorkflowActivated onWorkflowActivated1;
        #endregion

        public QueryReview()
        {
            // Builds the whole activity tree and its bindings; the runtime needs it in place
            // before the instance executes.
            InitializeComponent();
        }

        #region createWorkflowHistoryEntry
        /// <summary>
        /// Writes a diagnostic history entry for the current item by passing all three strings to
        /// SPCommonFunctions.WriteToWorkflowHistory.
        /// </summary>
        private void CreateWorkflowHistoryEntry(string outcome, string description, string otherData)
        {
            // Joins the web URL and the item's relative URL with one slash via
            // CommonFunctions.CombineUrl, so this needs WorkflowProperties to be filled first.
            var filePath = CommonFunctions.CombineUrl(WorkflowProperties.Web.Url,WorkflowProperties.Item.Url);
            SPCommonFunctions.WriteToWorkflowHistory(WorkflowProperties.Web.Url,filePath, outcome, description, otherData);
        }
        #endregion

        /// <summary>
        /// Captures item details from the activation properties. The file name is used when the
        /// item has a file, so the extension is kept; otherwise the item title is used.
        /// </summary>
        private void onWorkflowActivated1_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("Entering onWorkflowActivated1_Invoked", "Entering onWorkflowActivated1_Invoked", string.Empty);
            // WorkflowId and UserID come from the activation data. The originator's id makes the
            // first history entries show the person who started the workflow.
            WorkflowId = WorkflowProperties.WorkflowId;
            UserID = WorkflowProperties.OriginatorUser.ID;
            if (WorkflowProperties.Item.File != null)
            {
                //for SharePoint which doesn't include extension(.xlsx, .xls....)
                ItemName = WorkflowProperties.Item.File.Name;
            }
            else
            {
                // Items without a file use their Title instead.
                ItemName = WorkflowProperties.Item.Title;
            }
            // The web URL is kept separately so the site-preference calls do not need
            // WorkflowProperties.
            SiteURL = WorkflowProperties.WebUrl;
            CreateWorkflowHistoryEntry("Exiting onWorkflowActivated1_Invoked", "Exiting onWorkflowActivated1_Invoked", string.Empty);
        }

        /// <summary>
        /// Fills the bound history fields just before logActivated writes its WorkflowStarted
        /// entry.
        /// </summary>
        private void logActivated_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("Entering logActivated_MethodInvoking", "Entering logActivated_MethodInvoking", string.Empty);
            // For an item named "q.qsq" the description reads "Query Review Workflow created on
            // q.qsq".
            HistoryDescription = "Query Review Workflow created on " + ItemName;
            HistoryOutcome = "Workflow activated";
            UserID = WorkflowProperties.OriginatorUser.ID;
            CreateWorkflowHistoryEntry("Exiting logActivated_MethodInvoking", "Exiting logActivated_MethodInvoking", string.Empty);
        }

        /// <summary>
        /// Set Workflow Item Status to Review
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void SetItemStatusToReview(object sender, EventArgs e)
        {
            // Always moves the item to "Review" first. When the site does not require approval, it
            // switches straight to Production with an automatic-approval outcome, all within one
            // save.
            CreateWorkflowHistoryEntry("SetItemStatusToReview invoked", "SetItemStatusToReview invoked", string.Empty);
            SPListItem thisItem = WorkflowProperties.Item;
            thisItem["Status"] = "Review";
            // The site preference is read again here, so the decision below uses the value in
            // force when the review step starts.
            BlnQueryApprovalRequired = ShuttleServices.GetQsqApprovalSitePrefrences(SiteURL);

            // The comparison "true != BlnQueryApprovalRequired" is the same as
            // !BlnQueryApprovalRequired, so only a false preference skips manual approval.
            if (true != BlnQueryApprovalRequired)
            {
                CreateWorkflowHistoryEntry("Query Approval not required", "Query Approval not required", string.Empty);

                thisItem["Status"] = "Production";
                // ApprovalDate takes the server's local time.
                thisItem["ApprovalDate"] = DateTime.Now;
                // Runable true makes the query runnable at once and reverses the false that
                // SetRunablePropertyToFalse saved earlier.
                thisItem["Runable"] = true;
                WorkflowComments = "Automatic Approval";
                // This is the same outcome string that a manual approval produces.
                WorkflowOutcome = "Approval In Progress";

                // The history text says "Approved", but the stored outcome is the "Approval In
                // Progress" string.
                CreateWorkflowHistoryEntry("Workflow outcome set to Approved", "Workflow outcome set to Approved", string.Empty);
            }

            // SystemUpdate(false) saves without a new version and without changing the Modified
            // and Editor values.
            thisItem.SystemUpdate(false);
            CreateWorkflowHistoryEntry("Exiting SetItemStatusToReview", "Exiting SetItemStatusToReview", string.Empty);
        }

        /// <summary>
        /// Prepares the review task before CreateTaskWithContentType runs; TaskId gets a fresh Guid
        /// here because the same bound TaskId is what onReviewTaskChanged, updateReviewTask and
        /// completeReviewTask use through the shared ReviewTaskToken.
        /// </summary>
        private void createReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("createReviewTask_MethodInvoking invoked", "createReviewTask_MethodInvoking invoked", string.Empty);
            TaskId = Guid.NewGuid();
            // With ItemName "q.qsq" the title is "Review required for q.qsq".
            TaskProperties.Title = "Review required for " + ItemName;
            TaskProperties.Description = "Please review the file " + ItemName;
            // The assignee comes from the item's Reviewer field and is kept in Reviewer, so a
            // later modification or reassignment can change who the task goes to.
            Reviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;
            TaskProperties.AssignedTo = Reviewer;
            // PercentComplete is a fraction where 0.0 means nothing is done and 1.0 means
            // complete.
            TaskProperties.PercentComplete = 0.0F;
            TaskProperties.StartDate = DateTime.Today;
            // The WorkflowOutcome key starts empty. The change handler takes the decision from the
            // status values, not from this key.
            TaskProperties.ExtendedProperties["WorkflowOutcome"] = string.Empty;
            // HasCustomEmailBody makes the task mail use EmailBody, which is filled below with the
            // text built by WorkFlowEmailBody_QS.
            TaskProperties.HasCustomEmailBody = true;
            TaskProperties.SendEmailNotification = true;
            
            TaskProperties.HasCustomEmailBody = true;
            SPUser ItemAuthor = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            SPUser ItemReviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // we need filename along with the extension
            String fileName = WorkflowProperties.Item.File.Name;
            var supportingdocs = string.Empty;
            // A null SupportingDocuments value leaves supportingdocs as an empty string.
            if (WorkflowProperties.Item["SupportingDocuments"] != null)
            {
            supportingdocs = WorkflowProperties.Item["SupportingDocuments"].ToString();
                // Drops the last six characters of the stored value. For example, "abcdefghij" (10
                // characters) becomes "abcd". Values of six characters or fewer are passed on
                // unchanged.
                if (supportingdocs.Length > 6)
                {
                    supportingdocs = supportingdocs.Substring(0, supportingdocs.Length - 6);
                }
            }
            String emailBody = string.Empty;
            // emailBody is passed by ref and then copied into TaskProperties.EmailBody. The web's
            // LCID is passed as the last argument.
            WorkFlowEmailBody_QS.TaskCreated(fileName, ItemAuthor.LoginName, supportingdocs, WorkflowProperties.WebUrl, ref emailBody,WorkflowProperties.Web.Locale.LCID);
            TaskProperties.EmailBody = emailBody;
            // Adds the reviewer to the site users when the login cannot be resolved, so the task
            // assignment has a known principal.
            EnsureUserIsRecognized(Reviewer);
            CreateWorkflowHistoryEntry("Review Task assigned to " + Reviewer, "Exiting createReviewTask_MethodInvoking", string.Empty);
        }

        /// <summary>
        /// Runs right after createReviewTask, so TaskAfterProperties is read before any task change
        /// has filled it.
        /// </summary>
        private void logTaskCreated_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("logTaskCreated_MethodInvoking invoked", "logTaskCreated_MethodInvoking invoked", string.Empty);
            // HistoryDescription names the login chosen in createReviewTask_MethodInvoking.
            HistoryDescription = "Review task assigned to " + Reviewer;
            // Right after the task is created, the after-properties usually carry no status yet,
            // so "Not Started" is shown.
            if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
            {
                TaskStatus = TaskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
            }
            else
            {
                TaskStatus = "Not Started";
            }
            HistoryOutcome = "Task status: " + TaskStatus;
            CreateWorkflowHistoryEntry("Exiting logTaskCreated_MethodInvoking", "Exiting logTaskCreated_MethodInvoking", string.Empty);

        }

        /// <summary>
        /// Copies the reviewer's decision from the changed task into WorkflowOutcome and
        /// WorkflowComments. SetItemStatus_ExecuteCode and the history entries read these values
        /// later.
        /// </summary>
        private void SetWorkflowPropertiesFromTaskChanges(string state, string status, bool sendEmail)
        {
            CreateWorkflowHistoryEntry("setWorkflowPropertiesFromTaskChanges invoked", "setWorkflowPropertiesFromTaskChanges invoked", string.Empty);                     
            // The flag goes on TaskProperties: approval and rejection pass false, and reassignment
            // passes true.
            TaskProperties.SendEmailNotification = sendEmail;
            // The outcome is written to the after-properties first and then read back, so
            // WorkflowOutcome always equals state.
            TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"] = state;
            WorkflowOutcome = TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"].ToString();
            // When the task has no ralneDorComments entry, WorkflowComments keeps its previous
            // value.
            if (TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
            {
                WorkflowComments = TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
            }
            TaskAfterProperties.ExtendedProperties["Status"] = status;
            // Status is written both under the "Status" key and under the TaskStatus field Guid,
            // so readers of either key see the same value.
            TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] = status;
            CreateWorkflowHistoryEntry("Exiting setWorkflowPropertiesFromTaskChanges", "Exiting setWorkflowPropertiesFromTaskChanges", string.Empty);
        }

        /// <summary>
        /// Mails the new reviewer after a reassignment. It receives the previous reviewer in
        /// "id;#login" form.
        /// </summary>
        private void SendReassignMail(string strOldReviewer)
        {
            CreateWorkflowHistoryEntry("SendReassignMail invoked", "SendReassignMail invoked", string.Empty);           
            // Removes everything up to and including the first '#'. For "7;#someuser" the index is
            // 2, Remove(0, 3) leaves "someuser", and "-1;#someuser" gives the same. With no '#',
            // IndexOf returns -1 and Remove(0, 0) leaves the string as it is.
            int intIndex = strOldReviewer.IndexOf('#');
            strOldReviewer = strOldReviewer.Remove(0, intIndex + 1);            
            SPUser ItemAuthor = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            // This reads the Reviewer field that onReviewTaskChanged_Invoked has already updated
            // and saved, so the mail goes to the new reviewer. Calling this before that
            // SystemUpdate would mail the old reviewer instead.
            SPUser ItemReviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // we need filename along with the extension
            String fileName = WorkflowProperties.Item.File.Name;
            // Convert.ToString turns a null field into an empty string, so the length check below
            // needs no null test.
            string supportingdocs = Convert.ToString(WorkflowProperties.Item["SupportingDocuments"]);
            // Same rule as in createReviewTask_MethodInvoking: longer values lose their last six
            // characters.
            if (supportingdocs.Length > 6)
            {
                supportingdocs = supportingdocs.Substring(0, supportingdocs.Length - 6);
            }
            SPWeb web = WorkflowProperties.Web;
            string strSentFrom = string.Empty;
            string emailBody = string.Empty;
            // The assignment date is today's date as a short date string in the thread's current
            // culture.
            string assignedDate = System.DateTime.Today.ToShortDateString();
            
            // emailBody and strSentFrom are both passed by ref and are filled by TaskReassigned.
            WorkFlowEmailBody_QS.TaskReassigned(fileName, ItemAuthor.LoginName, supportingdocs, WorkflowComments, WorkflowProperties.WebUrl, ref emailBody, ref strSentFrom, strOldReviewer, assignedDate, WorkflowProperties.Web.Locale.LCID);
            // In this SPUtility.SendEmail overload the flags are append-HTML-tag (true) and
            // HTML-encode (false), and the last three strings are recipient, subject and HTML
            // body. strSentFrom therefore fills the subject line.
            SPUtility.SendEmail(web, true, false, ItemReviewer.Email, strSentFrom, emailBody);
            CreateWorkflowHistoryEntry("Exiting SendReassignMail", "Exiting SendReassignMail", string.Empty);
        }

        /// <summary>
        /// Runs each time the review task changes inside whileActivity1. Only "Approval In
        /// Progress" and "Rejected" clear TaskNotComplete and so end the loop. "Reassigned" and any
        /// other status keep the workflow waiting on the same task.
        /// </summary>
        private void onReviewTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("onReviewTaskChanged_Invoked invoked", "onReviewTaskChanged_Invoked invoked", string.Empty);
            SPListItem thisItem = WorkflowProperties.Item;
            // Notification is turned on for every change, and the Reassigned path then sets it
            // again below.
            TaskProperties.SendEmailNotification = true;

            // When both the TaskStatus field and the "Status" key are missing from the
            // after-properties, nothing in this block runs; TaskStatus keeps its previous value
            // and the loop continues.
            if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null || TaskAfterProperties.ExtendedProperties["Status"] != null)
            {
                if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
                {
                    // The Guid-keyed TaskStatus field takes precedence over the plain "Status"
                    // key.
                    TaskStatus = TaskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    TaskStatus = TaskAfterProperties.ExtendedProperties["Status"].ToString();
                }

                // Captured before any reassignment below, so in the Reassigned branch this holds
                // the previous reviewer in "id;#login" form.
                string strAssignedTo = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                // GetFormattedSPUser adds the resolved id, so a login that resolves to 7 becomes
                // "7;#login".
                strAssignedTo = GetFormattedSPUser(strAssignedTo);

                // "Approval In Progress" is the value this workflow treats as an approval
                // decision. SetItemStatus_ExecuteCode compares against the same literal.
                if (TaskStatus.Equals("Approval In Progress"))
                {
                    CreateWorkflowHistoryEntry("TaskStatus: Approved", "TaskStatus: Approved", string.Empty); 
                    TaskNotComplete = false;
                    // The closing task stays assigned to the current reviewer taken from the item.
                    TaskAfterProperties.AssignedTo = strAssignedTo;
                    // The task's Status becomes "Completed", and WorkflowOutcome becomes "Approval
                    // In Progress" for SetItemStatus_ExecuteCode.
                    SetWorkflowPropertiesFromTaskChanges("Approval In Progress", "Completed", false);
                    CreateWorkflowHistoryEntry("WorkflowOutcome field & properties updated", "WorkflowOutcome field & properties updated", string.Empty);
                }
                else if (TaskStatus.Equals("Rejected"))
                {
                    CreateWorkflowHistoryEntry("TaskStatus: Rejected", "TaskStatus: Rejected", string.Empty); 
                    TaskNotComplete = false;
                    TaskAfterProperties.AssignedTo = strAssignedTo;
                    SetWorkflowPropertiesFromTaskChanges("Rejected", "Completed", false);
                    CreateWorkflowHistoryEntry("WorkflowOutcome field & properties updated", "WorkflowOutcome field & properties updated", string.Empty);
                }
                else if (TaskStatus.Equals("Reassigned"))
                {
                    CreateWorkflowHistoryEntry("TaskStatus: Reassigned", "TaskStatus: Reassigned", string.Empty); 
                    // Stays true so whileActivity1 runs again and waits for the new reviewer's
                    // decision.
                    TaskNotComplete = true;
                    // The SetWorkflowPropertiesFromTaskChanges call below sets this flag back to
                    // true.
                    TaskProperties.SendEmailNotification = false;
                    // AssignedTo holds the assignee as stored in the changed task.
                    string strReassignTo = TaskAfterProperties.AssignedTo.ToString();
                    string strFormattedReassignAssignee = GetFormattedSPUser(strReassignTo);
                    // The item is saved before SendReassignMail runs, because that method reads
                    // the recipient back from the item's Reviewer field.
                    thisItem["Reviewer"] = strFormattedReassignAssignee;
                    if (TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
                    {
                        // The item's Comments field changes only when the task carries a
                        // ralneDorComments entry.
                        thisItem["Comments"] = TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
                    }
                    thisItem.SystemUpdate(false);
                    // The task is reset to "Not Started" with notification on, so the new assignee
                    // receives it as a fresh task.
                    SetWorkflowPropertiesFromTaskChanges("Reassigned", "Not Started", true);
                    // strAssignedTo still holds the previous reviewer, because it was read before
                    // the item's Reviewer field was changed.
                    SendReassignMail(strAssignedTo);
                    CreateWorkflowHistoryEntry("Review Task reassigned to " + strFormattedReassignAssignee, "WorkflowOutcome field & properties updated", string.Empty);
                }
                else
                {
                    CreateWorkflowHistoryEntry("TaskStatus: Unknown", "TaskStatus: Unknown", string.Empty);
                    // For any other status, the Reviewer field follows the task's current assignee
                    // and the loop continues.
                    string strReassignTo = TaskAfterProperties.AssignedTo.ToString();
                    string strFormattedReassignAssignee = GetFormattedSPUser(strReassignTo);
                    thisItem["Reviewer"] = strFormattedReassignAssignee;
                    thisItem.SystemUpdate(false);
                }
                HistoryOutcome = DumpHashtable(TaskAfterProperties.ExtendedProperties);
            }
            // History entries written after a task change are attributed to the user who changed
            // the task. The result is -1 when that name cannot be resolved.
            UserID = GetUserIdFromName(WorkflowProperties.Web, ExecutingUser);
            CreateWorkflowHistoryEntry("Exiting onReviewTaskChanged_Invoked", "Exiting onReviewTaskChanged_Invoked", string.Empty);
        }
        
        /// <summary>
        /// Runs after onReviewTaskChanged on each pass of sequenceActivity2, so TaskStatus is the
        /// value just read from the change.
        /// </summary>
        private void logTaskChanged_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = "Review task updated";
            HistoryOutcome = "Task status: " + TaskStatus;
            
        }

        /// <summary>
        /// Passes the decision to CompleteTask as the task outcome, so the closed task shows the
        /// same value as WorkflowOutcome.
        /// </summary>
        private void completeReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            TaskOutcome = WorkflowOutcome;
        }

        /// <summary>
        /// Runs after completeReviewTask. With ItemName "q.qsq" and a rejection, the outcome reads
        /// "q.qsq was Rejected".
        /// </summary>
        private void logCompleted_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = "Comments: " + WorkflowComments;
            HistoryOutcome = ItemName + " was " +WorkflowOutcome ; 
        }

        /// <summary>
        /// Reviewer may have been replaced by onWorkflowModified1_Invoked just before this runs, so
        /// the open review task is moved to the new reviewer.
        /// </summary>
        private void updateReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            // Both the bound after-properties and the sender's own TaskProperties get the login.
            // updateReviewTask's TaskProperties is a fixed object built in InitializeComponent
            // with AssignedTo set to null.
            TaskAfterProperties.AssignedTo = Reviewer;
            ((UpdateTask)sender).TaskProperties.AssignedTo = Reviewer;
        }

        /// <summary>
        /// Serializes the current reviewer as the modification context. onWorkflowModified1_Invoked
        /// deserializes the same ReviewWorkflowData type from the same bound field, so both must
        /// keep that type.
        /// </summary>
        private void enableWorkflowModification1_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("enableWorkflowModification1_MethodInvoking invoked", "enableWorkflowModification1_MethodInvoking invoked", string.Empty); 
            // Comments is always empty; only Reviewer carries data through the modification form.
            ReviewWorkflowData data = new ReviewWorkflowData();
            data.Reviewer = Reviewer;
            data.Comments = string.Empty;

            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer dataSerializer = new XmlSerializer(typeof(ReviewWorkflowData));
                dataSerializer.Serialize(ms, data);
                // The stream is rewound after serializing, so Read starts at byte 0 and copies the
                // whole XML document.
                ms.Position = 0;
                byte[] buffer = new byte[ms.Length];
                ms.Read(buffer, 0, buffer.Length);
                // The bytes are decoded as UTF-8 into the string that the ContextData binding
                // carries.
                ModificationContextData = System.Text.Encoding.UTF8.GetString(buffer);
            }
            CreateWorkflowHistoryEntry("Exiting enableWorkflowModification1_MethodInvoking", "Exiting enableWorkflowModification1_MethodInvoking", string.Empty); 
        }

        /// <summary>
        /// The context data is plain XML text, not Base64. DTD processing is prohibited before
        /// deserializing it.
        /// </summary>
        private void onWorkflowModified1_Invoked(object sender, ExternalDataEventArgs e)
        {
            string base64Str = ModificationContextData;
            XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
            // The XML is read through a StringReader, so no file or network stream is involved.
            XmlTextReader reader = new XmlTextReader(new StringReader(base64Str));
            reader.DtdProcessing = DtdProcessing.Prohibit;
            ReviewWorkflowData data = (ReviewWorkflowData)serializer.Deserialize(reader);
            // Only Reviewer is taken from the form. updateReviewTask comes after logModified in
            // eventDrivenActivity1 and applies this login to the open task.
            Reviewer = data.Reviewer;

        }

        /// <summary>
        /// Leaves HistoryDescription and HistoryOutcome as they are, so logModified writes the last
        /// values another handler set.
        /// </summary>
        private void logModified_MethodInvoking(object sender, EventArgs e)
        {
        }

        private void logCancellation_MethodInvoking(object sender, EventArgs e)
        {
            // logCancellation has its UserId fixed at -1 instead of bound to UserID.
            HistoryDescription = "Workflow cancelled";
            HistoryOutcome = "Cancelled";
        }

        /// <summary>
        /// Runs inside faultHandlerActivity1 before terminateActivity1, so the exception message
        /// and stack trace reach the history list before the instance stops.
        /// </summary>
        private void logError_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = this.faultHandlerActivity1.Fault.Message;
            // Fault is the exception that faultHandlerActivity1 caught; the stack trace goes into
            // the outcome column.
            HistoryOutcome = this.faultHandlerActivity1.Fault.StackTrace;
        }

        private void errorLogger_ExecuteCode(object sender, EventArgs e)
        {

        }

        #region Helpers

        /// <summary>
        /// Adds the login to SiteUsers with empty email, name and notes, but only when
        /// ResolvePrincipal finds nothing.
        /// </summary>
        private void EnsureUserIsRecognized(string user)
        {
            // An unresolved name gives -1, and only then is the login added with empty email, name
            // and notes.
            int userId = GetUserIdFromName(WorkflowProperties.Web, user);
            if (userId == -1)
            {
                WorkflowProperties.Web.SiteUsers.Add(user, string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Returns -1 when the name does not resolve. Callers use -1 as "unknown user" and also
        /// build the "-1;#login" form from it.
        /// </summary>
        private int GetUserIdFromName(SPWeb site, string pstrUserName)
        {
            SPPrincipalInfo objResolvePrincipal;
            int intIDUser;
            // Searches every principal type and source. The null argument sets no collection
            // limit, and false means the input is not treated as an email address only.
            objResolvePrincipal = SPUtility.ResolvePrincipal(site, pstrUserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
            if (objResolvePrincipal == null)
                return -1;
            // A resolved principal returns its PrincipalId; an unresolved one has already returned
            // -1 above.
            intIDUser = objResolvePrincipal.PrincipalId;
            return intIDUser;
        }

        /// <summary>
        /// Builds "key=value | " pairs for the history outcome. Keys containing '-' are skipped,
        /// which leaves out Guid-keyed entries such as the TaskStatus field. An empty table gives
        /// an empty string.
        /// </summary>
        private string DumpHashtable(Hashtable table)
        {
            string strKeyValuePair = string.Empty;
            foreach (DictionaryEntry entry in table)
            {
                // Any string key containing '-' is skipped, not only Guid keys; for example a key
                // named "Due-Date" would also be left out.
                if (!entry.Key.ToString().Contains("-"))
                {
                    // For entries Status=Completed and ralneDorComments=ok plus the Guid key, the
                    // result is "Status=Completed | ralneDorComments=ok | ", with pairs in
                    // Hashtable order, which is not fixed.
                    strKeyValuePair = strKeyValuePair + entry.Key.ToString() + "=" + entry.Value + " | ";
                }
            }
            return strKeyValuePair;
        }

        /// <summary>
        /// Builds the "id;#login" form that the item's Reviewer field is set to.
        /// </summary>
        private string GetFormattedSPUser(string pstrAssignedTo)
        {
            string strUserId = GetUserIdFromName(WorkflowProperties.Web, pstrAssignedTo).ToString();
            // "someuser" resolving to 12 gives "12;#someuser". An unresolved login gives
            // "-1;#someuser".
            return strUserId + ";#" + pstrAssignedTo;
        }


        #endregion

        /// <summary>
        /// Runs after the review loop ends. The defaults describe a rejection, and only the outcome
        /// "Approval In Progress" switches the item to Production and Runable true. The mail fields
        /// set here are sent by the top-level sendEmailNotification activity, which runs later.
        /// </summary>
        private void SetItemStatus_ExecuteCode(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("setItemStatus_ExecuteCode invoked", "setItemStatus_ExecuteCode invoked", string.Empty); 
            // Status and TaskStatus start with the rejection values and change only for an
            // approval.
            string Status = "Approval Denied";
            // This local shadows the TaskStatus field; only the mail text uses it.
            string TaskStatus = "Rejected";
            string strSystemUsageLevel = string.Empty;
            bool blnApprovalAndRunable = false;

            // SystemUsageLevel is copied to the item only when the reviewer supplied a non-blank
            // value, so a blank value never clears an existing one.
            if (TaskAfterProperties.ExtendedProperties["SystemUsageLevel"] != null)
            {
                strSystemUsageLevel = TaskAfterProperties.ExtendedProperties["SystemUsageLevel"].ToString();
            }

            // WorkflowOutcome was set by SetWorkflowPropertiesFromTaskChanges during the review
            // loop.
            if (WorkflowOutcome == "Approval In Progress")
            {
                Status = "Production";
                TaskStatus = "Approval In Progress";
                blnApprovalAndRunable = true;
            }

            SPListItem thisItem = WorkflowProperties.Item;
            thisItem["Status"] = Status;
            thisItem["Runable"] = blnApprovalAndRunable;
            // ApprovalDate is written for both approval and rejection.
            thisItem["ApprovalDate"] = DateTime.Now;
            thisItem["Comments"] = WorkflowComments;  // Added on 03-Mar-2014
            if (strSystemUsageLevel.Trim().Length > 0)
            {
                thisItem["SystemUsageLevel"] = strSystemUsageLevel;
            }
            // All field changes are saved in one SystemUpdate before the users are read for the
            // mail.
            thisItem.SystemUpdate(false);

            SPUser ItemAuthor = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            SPUser ItemReviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // The reviewer's Email address becomes the sender of the closing mail.
            sendEmailNotification.From = ItemReviewer.Email;
            // The notification goes to the file's author and appears to come from the current
            // reviewer.
            sendEmailNotification.To = WorkflowProperties.Item.File.Author.Email;
            string ItemFileName = WorkflowProperties.Item.File.Name;
            string approvedOnDate = string.Empty;
            string strSubject = string.Empty;

            // Any outcome other than these two leaves the subject and body empty.
            if (WorkflowOutcome == "Approval In Progress")
            {
                // ApprovalDate is read back from the item and turned into a string in the current
                // culture. strSubject and approvedOnDate are passed by ref and filled by the
                // helper.
                WorkFlowEmailBody_QS.TaskApproved(WorkflowProperties.Web.Url, ItemFileName, ItemReviewer.LoginName, Convert.ToString(thisItem["ApprovalDate"]), WorkflowComments, Status, TaskStatus, ref strSubject, ref approvedOnDate, WorkflowProperties.Web.Locale.LCID);

            }
            else if (WorkflowOutcome == "Rejected")
            {
                WorkFlowEmailBody_QS.TaskRejected(WorkflowProperties.Web.Url, ItemFileName, ItemReviewer.LoginName, Convert.ToString(thisItem["ApprovalDate"]), WorkflowComments, Status, TaskStatus, ref strSubject, ref approvedOnDate, WorkflowProperties.Web.Locale.LCID);
            }
            sendEmailNotification.Subject = strSubject;
            // approvedOnDate, filled by TaskApproved or TaskRejected, becomes the mail body.
            sendEmailNotification.Body = approvedOnDate;

            CreateWorkflowHistoryEntry("Exiting setItemStatus_ExecuteCode", "Exiting setItemStatus_ExecuteCode ", string.Empty); 

        }

        /// <summary>
        /// Points a WSSiteConfiguration proxy at the site's .asmx endpoint, setting the URL inside
        /// RunWithElevatedPrivileges.
        /// </summary>
        private void InvokeWebServiceGetSitePreference_Invoking(object sender, InvokeWebServiceEventArgs e)
        {
            SPSecurity.RunWithElevatedPrivileges(
                delegate()
                {
                    WSSiteConfiguration.WSSiteConfiguration WSSiteConfiguration = (WSSiteConfiguration.WSSiteConfiguration)e.WebServiceProxy;
                    // CombineUrl strips only leading and trailing slashes at the join point, so
                    // the inner "//" in the relative path is kept as written.
                    WSSiteConfiguration.Url = CombineUrl(SiteURL, @"/_vti_bin//Talberen.ralneDor/WSSiteConfiguration.asmx");
                }
            );
        }

        private void CreateMailForAutomaticApproval_ExeCuteCode(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Combines the paths.
        /// Note: Use this function when combining site collection url and relative url
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        private string CombineUrl(string path1, string path2)
        {
            // For ("a/", "/b") and ("a", "b") the result is "a/b"; a null path1 throws on TrimEnd.
            string[] path = {path1.TrimEnd('/'), path2.TrimStart('/')};
            return string.Join("/", path);
        }
        /// <summary>
        /// Runs first after activation. It clears Status, Runable and Reviewer and locks the file
        /// and its template before any review, so the query cannot run while the workflow is in
        /// progress.
        /// </summary>
        private void SetRunablePropertyToFalse(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("SetRunablePropertyToFalse Invoked", "SetRunablePropertyToFalse Invoked", string.Empty); 
            SPListItem thisItem = WorkflowProperties.Item;
            thisItem["Status"] = string.Empty;
            thisItem["Runable"] = false;
            // createReviewTask_MethodInvoking later reads its assignee from this same field, so
            // the field must be filled again before the review task is created.
            thisItem["Reviewer"] = string.Empty;

            // The file is made read-only only after the field changes have been saved.
            thisItem.SystemUpdate(false);
            //Added to make the lock the qsq file
            SPCommonFunctions.MakeSPListItemReadOnly(thisItem.Web.Url, CommonFunctions.CombineUrl(thisItem.Web.Url, thisItem.Url));

            string QueryTemplatePath = string.Empty;
            //Apply same permissions to template file- Done at the time of upload
            if (thisItem["QueryTemplatePath"] != null)
            {
                // A missing field and an empty value both skip the template lock below.
                QueryTemplatePath = thisItem["QueryTemplatePath"].ToString();
            }
            if (!string.IsNullOrEmpty(QueryTemplatePath))
            {
                SPCommonFunctions.MakeSPListItemReadOnly(thisItem.Web.Url, QueryTemplatePath);
            
            }


            // This value drives the QueryApprovalRequired rule that decides whether the author
            // gets a data-collector task before the review step.
            BlnQueryApprovalRequired = ShuttleServices.GetQsqApprovalSitePrefrences(SiteURL);

            CreateWorkflowHistoryEntry("Exiting SetRunablePropertyToFalse", "Exiting SetRunablePropertyToFalse", string.Empty); 
        }


        /// <summary>
        /// Prepares the data-collector task for the item's author. GudDataTaskId is shared through
        /// the DataCollectorTaskToken with onTaskChanged1, updateTask1 and completeDataTask.
        /// </summary>
        private void createDataCollectorTask_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("createDataCollectorTask_MethodInvoking Invoked", "createDataCollectorTask_MethodInvoking Invoked", string.Empty); 
            // A new Guid is set before createDataCollectorTask runs, so the bound task id is fresh
            // for this task.
            GudDataTaskId = Guid.NewGuid();
            DatataskProperties.Title = "Data required for " + ItemName;
            DatataskProperties.Description = "Please fill the data for the file " + ItemName;
            // The author's login becomes the assignee and is kept in Author for the modification
            // context.
            Author = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author")).LoginName;
            DatataskProperties.AssignedTo = Author;
            DatataskProperties.PercentComplete = 0.0F;
            DatataskProperties.StartDate = DateTime.Today;
            // The WorkflowOutcome key starts empty; the data-task loop reads only the status
            // values.
            DatataskProperties.ExtendedProperties["WorkflowOutcome"] = string.Empty;
            DatataskProperties.HasCustomEmailBody = true;
            string emailBody = string.Empty;
            DatataskProperties.SendEmailNotification = true;
            DatataskProperties.HasCustomEmailBody = true;
            // Null becomes an empty string, and values over six characters lose their last six, as
            // for the review task.
            String supportingdocs = Convert.ToString(WorkflowProperties.Item["SupportingDocuments"]);
            if (supportingdocs.Length > 6)
            {
                supportingdocs = supportingdocs.Substring(0, supportingdocs.Length - 6);
            }
            // The mail body comes back through the ref parameter and is copied to
            // DatataskProperties.EmailBody.
            WorkFlowEmailBody_QS.QsDataCollectorTaskCreated(WorkflowProperties.Item.File.Name, Author, supportingdocs  ,WorkflowProperties.WebUrl, ref emailBody,WorkflowProperties.Web.Locale.LCID);
            DatataskProperties.EmailBody = emailBody;
            // The author is added to site users when the login does not resolve, as is done for
            // the reviewer.
            EnsureUserIsRecognized(Author);
            CreateWorkflowHistoryEntry("DataCollectorTask assigned to " + Author, "Exiting createDataCollectorTask_MethodInvoking", string.Empty);
            
        }

        private void enableWorkflowModification2_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("enableWorkflowModification2_MethodInvoking Invoked", "enableWorkflowModification2_MethodInvoking Invoked", string.Empty); 
            ReviewWorkflowData data = new ReviewWorkflowData();
            // The data-modification context carries the author in the Reviewer member of the same
            // serializable type.
            data.Reviewer = Author;
            data.Comments = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer dataSerializer = new XmlSerializer(typeof(ReviewWorkflowData));
                dataSerializer.Serialize(ms, data);
                ms.Position = 0;
                byte[] buffer = new byte[ms.Length];
                ms.Read(buffer, 0, buffer.Length);
                // The serialized XML is stored in DatamodificationContextData, which both
                // enableWorkflowModification2 and onWorkflowModified2 are bound to.
                DatamodificationContextData = System.Text.Encoding.UTF8.GetString(buffer);
            }
            CreateWorkflowHistoryEntry("Exiting enableWorkflowModification2_MethodInvoking", "Exiting enableWorkflowModification2_MethodInvoking", string.Empty); 
        }

        /// <summary>
        /// Ends whileActivity2 only when the data task reaches "Completed". The status is read from
        /// the TaskStatus field Guid, falling back to the "Status" key. This handler writes the
        /// shared TaskStatus field.
        /// </summary>
        private void onDataTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("onDataTaskChanged_Invoked Invoked", "onDataTaskChanged_Invoked Invoked", string.Empty);                 
            // Notification stays on for the data task after every change.
            DatataskProperties.SendEmailNotification = true;

            if (DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null || DatataskAfterProperties.ExtendedProperties["Status"] != null)
            {
                if (DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
                {
                    // The Guid-keyed field wins over the "Status" key, in the same order as in the
                    // review handler.
                    TaskStatus = DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    TaskStatus = DatataskAfterProperties.ExtendedProperties["Status"].ToString();
                }

                // String.Equals is ordinal and case-sensitive, so only the exact text "Completed"
                // ends the loop.
                if (TaskStatus.Equals("Completed"))
                {
                    CreateWorkflowHistoryEntry("Task status: Complete", "Task status: Complete", string.Empty); 
                    DataTaskNotComplete = false;
                }
                // logToHistoryListActivity4 follows in sequenceActivity4 and has no handler, so it
                // writes this dump as its outcome.
                HistoryOutcome = DumpHashtable(DatataskAfterProperties.ExtendedProperties);
            }
            // History entries after a data-task change are attributed to the user who made it, or
            // -1 when the name does not resolve.
            UserID = GetUserIdFromName(WorkflowProperties.Web, ExecutingUser);
            CreateWorkflowHistoryEntry("Exiting onDataTaskChanged_Invoked", "Exiting onDataTaskChanged_Invoked", string.Empty); 
        }

        private void completeDataTask_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("Exiting completeDataTask_MethodInvoking", "Exiting completeDataTask_MethodInvoking", string.Empty);  
            // completeDataTask closes the data task with this value through its TaskOutcome
            // binding.
            DatataskOutcome = "Completed";
            CreateWorkflowHistoryEntry("Task outcome set to Completed", "Data task outcome set to Completed", string.Empty); 

        }

        /// <summary>
        /// Fills the texts for logToHistoryListActivity2, which runs after completeDataTask in
        /// sequenceActivity3.
        /// </summary>
        private void logDataTaskCompleted_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = "Comments: " + WorkflowComments;
            HistoryOutcome = ItemName + " was " + WorkflowOutcome;
        }

        #region Designer generated code

        /// <summary>
        /// At the top level the tree runs activation, the start log and
        /// SetItemRunablePropertyToFalse, then the data-task if/else. After that come
        /// setStatusToReview, the review if/else and the closing mail, with cancellation and fault
        /// handlers attached. Each task loop sits inside an EventHandlingScopeActivity, so its
        /// OnWorkflowModified event can fire while the loop waits. The review activities share
        /// ReviewTaskToken, and the data-task activities use tokens named DataCollectorTaskToken.
        /// Every Duration string parses to TimeSpan.MinValue.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;

            CorrelationToken reviewTaskToken = new CorrelationToken();
            reviewTaskToken.Name = "ReviewTaskToken";
            reviewTaskToken.OwnerActivityName = "QueryReview";

            CorrelationToken workflowToken = new CorrelationToken();
            workflowToken.Name = "workflowToken";
            workflowToken.OwnerActivityName = "QueryReview";

            CorrelationToken modificationToken = new CorrelationToken();
            modificationToken.Name = "modificationToken";
            modificationToken.OwnerActivityName = "eventHandlingScopeActivity1";

            CorrelationToken dataTaskChangedToken = new CorrelationToken();
            dataTaskChangedToken.Name = "DataCollectorTaskToken";
            dataTaskChangedToken.OwnerActivityName = "QueryReview";

            CorrelationToken dataTaskUpdateToken = new CorrelationToken();
            dataTaskUpdateToken.Name = "DataCollectorTaskToken";
            dataTaskUpdateToken.OwnerActivityName = "QueryReview";

            CorrelationToken dataTaskCompleteToken = new CorrelationToken();
            dataTaskCompleteToken.Name = "DataCollectorTaskToken";
            dataTaskCompleteToken.OwnerActivityName = "QueryReview";

            CorrelationToken dataTaskCreateToken = new CorrelationToken();
            dataTaskCreateToken.Name = "DataCollectorTaskToken";
            dataTaskCreateToken.OwnerActivityName = "QueryReview";

            CorrelationToken dataModifiedToken = new CorrelationToken();
            dataModifiedToken.Name = "DatamodificationToken";
            dataModifiedToken.OwnerActivityName = "eventHandlingScopeActivity2";

            CorrelationToken dataModificationEnableToken = new CorrelationToken();
            dataModificationEnableToken.Name = "DatamodificationToken";
            dataModificationEnableToken.OwnerActivityName = "eventHandlingScopeActivity2";

            RuleConditionReference taskNotCompleteCondition = new RuleConditionReference();
            taskNotCompleteCondition.ConditionName = "Task Not Complete";
            RuleConditionReference dataTaskNotCompleteCondition = new RuleConditionReference();
            dataTaskNotCompleteCondition.ConditionName = "DataTaskNotComplete";
            RuleConditionReference approvalStatusCondition = new RuleConditionReference();
            approvalStatusCondition.ConditionName = "Approval Status Check";
            RuleConditionReference queryApprovalRequiredCondition = new RuleConditionReference();
            queryApprovalRequiredCondition.ConditionName = "QueryApprovalRequired";

            this.logTaskChanged = new LogToHistoryListActivity();
            this.onReviewTaskChanged = new OnTaskChanged();
            this.logToHistoryListActivity4 = new LogToHistoryListActivity();
            this.onTaskChanged1 = new OnTaskChanged();
            this.updateReviewTask = new UpdateTask();
            this.logModified = new LogToHistoryListActivity();
            this.onWorkflowModified1 = new OnWorkflowModified();
            this.sequenceActivity2 = new SequenceActivity();
            this.updateTask1 = new UpdateTask();
            this.logToHistoryListActivity3 = new LogToHistoryListActivity();
            this.onWorkflowModified2 = new OnWorkflowModified();
            this.sequenceActivity4 = new SequenceActivity();
            this.eventDrivenActivity1 = new EventDrivenActivity();
            this.logCompleted = new LogToHistoryListActivity();
            this.completeReviewTask = new CompleteTask();
            this.whileActivity1 = new WhileActivity();
            this.enableWorkflowModification1 = new EnableWorkflowModification();
            this.eventDrivenActivity2 = new EventDrivenActivity();
            this.logToHistoryListActivity2 = new LogToHistoryListActivity();
            this.completeDataTask = new CompleteTask();
            this.whileActivity2 = new WhileActivity();
            this.enableWorkflowModification2 = new EnableWorkflowModification();
            this.eventHandlersActivity1 = new EventHandlersActivity();
            this.sequenceActivity1 = new SequenceActivity();
            this.eventHandlersActivity2 = new EventHandlersActivity();
            this.sequenceActivity3 = new SequenceActivity();
            this.terminateActivity1 = new TerminateActivity();
            this.logError = new LogToHistoryListActivity();
            this.errorLogger = new CodeActivity();
            this.setItemStatusAndCreateMail = new CodeActivity();
            this.eventHandlingScopeActivity1 = new EventHandlingScopeActivity();
            this.logTaskCreated = new LogToHistoryListActivity();
            this.createReviewTask = new CreateTaskWithContentType();
            this.CreateMailForAutomaticApproval = new CodeActivity();
            this.eventHandlingScopeActivity2 = new EventHandlingScopeActivity();
            this.createDataCollectorTask = new CreateTaskWithContentType();
            this.faultHandlerActivity1 = new FaultHandlerActivity();
            this.logCancellation = new LogToHistoryListActivity();
            this.ifElseBranchActivity2 = new IfElseBranchActivity();
            this.ifElseBranchActivity1 = new IfElseBranchActivity();
            this.ifElseBranchActivity4 = new IfElseBranchActivity();
            this.ifElseBranchActivity3 = new IfElseBranchActivity();
            this.faultHandlersActivity1 = new FaultHandlersActivity();
            this.cancellationHandlerActivity1 = new CancellationHandlerActivity();
            this.sendEmailNotification = new SendEmail();
            this.ifElseActivity1 = new IfElseActivity();
            this.setStatusToReview = new CodeActivity();
            this.ifElseActivity2 = new IfElseActivity();
            this.SetItemRunablePropertyToFalse = new CodeActivity();
            this.logActivated = new LogToHistoryListActivity();
            this.onWorkflowActivated1 = new OnWorkflowActivated();

            // logTaskChanged
            this.logTaskChanged.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logTaskChanged.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logTaskChanged.Name = "logTaskChanged";
            this.logTaskChanged.OtherData = "";
            this.logTaskChanged.MethodInvoking += new EventHandler(this.logTaskChanged_MethodInvoking);
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // onReviewTaskChanged
            this.onReviewTaskChanged.CorrelationToken = reviewTaskToken;
            this.onReviewTaskChanged.Name = "onReviewTaskChanged";
            this.onReviewTaskChanged.Invoked += new EventHandler<ExternalDataEventArgs>(this.onReviewTaskChanged_Invoked);
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.AfterPropertiesProperty, new ActivityBind("QueryReview", "TaskAfterProperties"));
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.BeforePropertiesProperty, new ActivityBind("QueryReview", "TaskBeforeProperties"));
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.ExecutorProperty, new ActivityBind("QueryReview", "ExecutingUser"));
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.TaskIdProperty, new ActivityBind("QueryReview", "TaskId"));

            // logToHistoryListActivity4
            this.logToHistoryListActivity4.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity4.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logToHistoryListActivity4.Name = "logToHistoryListActivity4";
            this.logToHistoryListActivity4.OtherData = "";
            this.logToHistoryListActivity4.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logToHistoryListActivity4.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logToHistoryListActivity4.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // onTaskChanged1
            this.onTaskChanged1.CorrelationToken = dataTaskChangedToken;
            this.onTaskChanged1.Name = "onTaskChanged1";
            this.onTaskChanged1.Invoked += new EventHandler<ExternalDataEventArgs>(this.onDataTaskChanged_Invoked);
            this.onTaskChanged1.SetBinding(OnTaskChanged.BeforePropertiesProperty, new ActivityBind("QueryReview", "DatataskBeforeProperties"));
            this.onTaskChanged1.SetBinding(OnTaskChanged.TaskIdProperty, new ActivityBind("QueryReview", "GudDataTaskId"));
            this.onTaskChanged1.SetBinding(OnTaskChanged.ExecutorProperty, new ActivityBind("QueryReview", "ExecutingUser"));
            this.onTaskChanged1.SetBinding(OnTaskChanged.AfterPropertiesProperty, new ActivityBind("QueryReview", "DatataskAfterProperties"));

            // updateReviewTask
            SPWorkflowTaskProperties updateReviewTaskProperties = new SPWorkflowTaskProperties();
            updateReviewTaskProperties.AssignedTo = null;
            updateReviewTaskProperties.Description = null;
            updateReviewTaskProperties.DueDate = new DateTime(0L);
            updateReviewTaskProperties.EmailBody = null;
            updateReviewTaskProperties.HasCustomEmailBody = false;
            updateReviewTaskProperties.OnBehalfEmail = null;
            updateReviewTaskProperties.OnBehalfReason = null;
            updateReviewTaskProperties.PercentComplete = 0F;
            updateReviewTaskProperties.SendEmailNotification = true;
            updateReviewTaskProperties.StartDate = new DateTime(0L);
            updateReviewTaskProperties.TaskItemId = -1;
            updateReviewTaskProperties.TaskType = 0;
            updateReviewTaskProperties.Title = null;
            this.updateReviewTask.CorrelationToken = reviewTaskToken;
            this.updateReviewTask.Name = "updateReviewTask";
            this.updateReviewTask.TaskProperties = updateReviewTaskProperties;
            this.updateReviewTask.MethodInvoking += new EventHandler(this.updateReviewTask_MethodInvoking);
            this.updateReviewTask.SetBinding(UpdateTask.TaskIdProperty, new ActivityBind("QueryReview", "TaskId"));

            // logModified
            this.logModified.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logModified.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logModified.Name = "logModified";
            this.logModified.OtherData = "";
            this.logModified.MethodInvoking += new EventHandler(this.logModified_MethodInvoking);
            this.logModified.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logModified.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logModified.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // onWorkflowModified1
            this.onWorkflowModified1.CorrelationToken = modificationToken;
            this.onWorkflowModified1.ModificationId = new Guid("2cf5729a-a00e-45ca-a624-bd991bd4ab2f");
            this.onWorkflowModified1.Name = "onWorkflowModified1";
            this.onWorkflowModified1.Invoked += new EventHandler<ExternalDataEventArgs>(this.onWorkflowModified1_Invoked);
            this.onWorkflowModified1.SetBinding(OnWorkflowModified.ContextDataProperty, new ActivityBind("QueryReview", "ModificationContextData"));
            this.onWorkflowModified1.SetBinding(OnWorkflowModified.UserProperty, new ActivityBind("QueryReview", "ExecutingUser"));

            // sequenceActivity2
            this.sequenceActivity2.Activities.Add(this.onReviewTaskChanged);
            this.sequenceActivity2.Activities.Add(this.logTaskChanged);
            this.sequenceActivity2.Name = "sequenceActivity2";

            // updateTask1
            this.updateTask1.CorrelationToken = dataTaskUpdateToken;
            this.updateTask1.Name = "updateTask1";
            this.updateTask1.SetBinding(UpdateTask.TaskPropertiesProperty, new ActivityBind("QueryReview", "DatataskProperties"));
            this.updateTask1.SetBinding(UpdateTask.TaskIdProperty, new ActivityBind("QueryReview", "GudDataTaskId"));

            // logToHistoryListActivity3
            this.logToHistoryListActivity3.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity3.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logToHistoryListActivity3.Name = "logToHistoryListActivity3";
            this.logToHistoryListActivity3.OtherData = "";
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // onWorkflowModified2
            this.onWorkflowModified2.CorrelationToken = dataModifiedToken;
            this.onWorkflowModified2.ModificationId = new Guid("b6440ae2-bd11-4705-9ce2-c95213676954");
            this.onWorkflowModified2.Name = "onWorkflowModified2";
            this.onWorkflowModified2.SetBinding(OnWorkflowModified.ContextDataProperty, new ActivityBind("QueryReview", "DatamodificationContextData"));

            // sequenceActivity4
            this.sequenceActivity4.Activities.Add(this.onTaskChanged1);
            this.sequenceActivity4.Activities.Add(this.logToHistoryListActivity4);
            this.sequenceActivity4.Name = "sequenceActivity4";

            // eventDrivenActivity1
            this.eventDrivenActivity1.Activities.Add(this.onWorkflowModified1);
            this.eventDrivenActivity1.Activities.Add(this.logModified);
            this.eventDrivenActivity1.Activities.Add(this.updateReviewTask);
            this.eventDrivenActivity1.Name = "eventDrivenActivity1";

            // logCompleted
            this.logCompleted.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logCompleted.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logCompleted.Name = "logCompleted";
            this.logCompleted.OtherData = "";
            this.logCompleted.MethodInvoking += new EventHandler(this.logCompleted_MethodInvoking);
            this.logCompleted.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logCompleted.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logCompleted.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // completeReviewTask
            this.completeReviewTask.CorrelationToken = reviewTaskToken;
            this.completeReviewTask.Name = "completeReviewTask";
            this.completeReviewTask.MethodInvoking += new EventHandler(this.completeReviewTask_MethodInvoking);
            this.completeReviewTask.SetBinding(CompleteTask.TaskIdProperty, new ActivityBind("QueryReview", "TaskId"));
            this.completeReviewTask.SetBinding(CompleteTask.TaskOutcomeProperty, new ActivityBind("QueryReview", "TaskOutcome"));

            // whileActivity1
            this.whileActivity1.Activities.Add(this.sequenceActivity2);
            this.whileActivity1.Condition = taskNotCompleteCondition;
            this.whileActivity1.Name = "whileActivity1";

            // enableWorkflowModification1
            this.enableWorkflowModification1.CorrelationToken = modificationToken;
            this.enableWorkflowModification1.ModificationId = new Guid("2cf5729a-a00e-45ca-a624-bd991bd4ab2f");
            this.enableWorkflowModification1.Name = "enableWorkflowModification1";
            this.enableWorkflowModification1.SetBinding(EnableWorkflowModification.ContextDataProperty, new ActivityBind("QueryReview", "ModificationContextData"));

            // eventDrivenActivity2
            this.eventDrivenActivity2.Activities.Add(this.onWorkflowModified2);
            this.eventDrivenActivity2.Activities.Add(this.logToHistoryListActivity3);
            this.eventDrivenActivity2.Activities.Add(this.updateTask1);
            this.eventDrivenActivity2.Name = "eventDrivenActivity2";

            // logToHistoryListActivity2
            this.logToHistoryListActivity2.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity2.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logToHistoryListActivity2.Name = "logToHistoryListActivity2";
            this.logToHistoryListActivity2.OtherData = "";
            this.logToHistoryListActivity2.MethodInvoking += new EventHandler(this.logDataTaskCompleted_MethodInvoking);
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // completeDataTask
            this.completeDataTask.CorrelationToken = dataTaskCompleteToken;
            this.completeDataTask.Name = "completeDataTask";
            this.completeDataTask.MethodInvoking += new EventHandler(this.completeDataTask_MethodInvoking);
            this.completeDataTask.SetBinding(CompleteTask.TaskOutcomeProperty, new ActivityBind("QueryReview", "DatataskOutcome"));
            this.completeDataTask.SetBinding(CompleteTask.TaskIdProperty, new ActivityBind("QueryReview", "GudDataTaskId"));

            // whileActivity2
            this.whileActivity2.Activities.Add(this.sequenceActivity4);
            this.whileActivity2.Condition = dataTaskNotCompleteCondition;
            this.whileActivity2.Name = "whileActivity2";

            // enableWorkflowModification2
            this.enableWorkflowModification2.CorrelationToken = dataModificationEnableToken;
            this.enableWorkflowModification2.ModificationId = new Guid("b6440ae2-bd11-4705-9ce2-c95213676954");
            this.enableWorkflowModification2.Name = "enableWorkflowModification2";
            this.enableWorkflowModification2.SetBinding(EnableWorkflowModification.ContextDataProperty, new ActivityBind("QueryReview", "DatamodificationContextData"));

            // eventHandlersActivity1
            this.eventHandlersActivity1.Activities.Add(this.eventDrivenActivity1);
            this.eventHandlersActivity1.Name = "eventHandlersActivity1";

            // sequenceActivity1
            this.sequenceActivity1.Activities.Add(this.enableWorkflowModification1);
            this.sequenceActivity1.Activities.Add(this.whileActivity1);
            this.sequenceActivity1.Activities.Add(this.completeReviewTask);
            this.sequenceActivity1.Activities.Add(this.logCompleted);
            this.sequenceActivity1.Name = "sequenceActivity1";

            // eventHandlersActivity2
            this.eventHandlersActivity2.Activities.Add(this.eventDrivenActivity2);
            this.eventHandlersActivity2.Name = "eventHandlersActivity2";

            // sequenceActivity3
            this.sequenceActivity3.Activities.Add(this.enableWorkflowModification2);
            this.sequenceActivity3.Activities.Add(this.whileActivity2);
            this.sequenceActivity3.Activities.Add(this.completeDataTask);
            this.sequenceActivity3.Activities.Add(this.logToHistoryListActivity2);
            this.sequenceActivity3.Name = "sequenceActivity3";

            // terminateActivity1
            this.terminateActivity1.Error = "This worklfow instance has experienced an untimely death!";
            this.terminateActivity1.Name = "terminateActivity1";

            // logError
            this.logError.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logError.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logError.Name = "logError";
            this.logError.OtherData = "";
            this.logError.MethodInvoking += new EventHandler(this.logError_MethodInvoking);
            this.logError.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logError.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logError.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // errorLogger
            this.errorLogger.Name = "errorLogger";
            this.errorLogger.ExecuteCode += new EventHandler(this.errorLogger_ExecuteCode);

            // setItemStatusAndCreateMail
            this.setItemStatusAndCreateMail.Name = "setItemStatusAndCreateMail";
            this.setItemStatusAndCreateMail.ExecuteCode += new EventHandler(this.SetItemStatus_ExecuteCode);

            // eventHandlingScopeActivity1
            this.eventHandlingScopeActivity1.Activities.Add(this.sequenceActivity1);
            this.eventHandlingScopeActivity1.Activities.Add(this.eventHandlersActivity1);
            this.eventHandlingScopeActivity1.Name = "eventHandlingScopeActivity1";

            // logTaskCreated
            this.logTaskCreated.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logTaskCreated.EventId = SPWorkflowHistoryEventType.TaskCreated;
            this.logTaskCreated.Name = "logTaskCreated";
            this.logTaskCreated.OtherData = "";
            this.logTaskCreated.MethodInvoking += new EventHandler(this.logTaskCreated_MethodInvoking);
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // createReviewTask
            this.createReviewTask.ContentTypeId = "0x01080100E6994C00ED044fa1AE5AD0A419CB60AA";
            this.createReviewTask.CorrelationToken = reviewTaskToken;
            this.createReviewTask.ListItemId = -1;
            this.createReviewTask.Name = "createReviewTask";
            this.createReviewTask.SpecialPermissions = null;
            this.createReviewTask.MethodInvoking += new EventHandler(this.createReviewTask_MethodInvoking);
            this.createReviewTask.SetBinding(CreateTaskWithContentType.TaskPropertiesProperty, new ActivityBind("QueryReview", "TaskProperties"));
            this.createReviewTask.SetBinding(CreateTaskWithContentType.TaskIdProperty, new ActivityBind("QueryReview", "TaskId"));

            // CreateMailForAutomaticApproval
            this.CreateMailForAutomaticApproval.Name = "CreateMailForAutomaticApproval";
            this.CreateMailForAutomaticApproval.ExecuteCode += new EventHandler(this.CreateMailForAutomaticApproval_ExeCuteCode);

            // eventHandlingScopeActivity2
            this.eventHandlingScopeActivity2.Activities.Add(this.sequenceActivity3);
            this.eventHandlingScopeActivity2.Activities.Add(this.eventHandlersActivity2);
            this.eventHandlingScopeActivity2.Name = "eventHandlingScopeActivity2";

            // createDataCollectorTask
            this.createDataCollectorTask.ContentTypeId = "0x010801000F70095943A149789357BC659FEDC1BE";
            this.createDataCollectorTask.CorrelationToken = dataTaskCreateToken;
            this.createDataCollectorTask.ListItemId = -1;
            this.createDataCollectorTask.Name = "createDataCollectorTask";
            this.createDataCollectorTask.SpecialPermissions = null;
            this.createDataCollectorTask.MethodInvoking += new EventHandler(this.createDataCollectorTask_MethodInvoking);
            this.createDataCollectorTask.SetBinding(CreateTaskWithContentType.TaskPropertiesProperty, new ActivityBind("QueryReview", "DatataskProperties"));
            this.createDataCollectorTask.SetBinding(CreateTaskWithContentType.TaskIdProperty, new ActivityBind("QueryReview", "GudDataTaskId"));

            // faultHandlerActivity1
            this.faultHandlerActivity1.Activities.Add(this.errorLogger);
            this.faultHandlerActivity1.Activities.Add(this.logError);
            this.faultHandlerActivity1.Activities.Add(this.terminateActivity1);
            this.faultHandlerActivity1.FaultType = typeof(System.Exception);
            this.faultHandlerActivity1.Name = "faultHandlerActivity1";

            // logCancellation
            this.logCancellation.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logCancellation.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            this.logCancellation.Name = "logCancellation";
            this.logCancellation.OtherData = "";
            this.logCancellation.UserId = -1;
            this.logCancellation.MethodInvoking += new EventHandler(this.logCancellation_MethodInvoking);
            this.logCancellation.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logCancellation.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));

            // ifElseBranchActivity2
            this.ifElseBranchActivity2.Activities.Add(this.createReviewTask);
            this.ifElseBranchActivity2.Activities.Add(this.logTaskCreated);
            this.ifElseBranchActivity2.Activities.Add(this.eventHandlingScopeActivity1);
            this.ifElseBranchActivity2.Activities.Add(this.setItemStatusAndCreateMail);
            this.ifElseBranchActivity2.Name = "ifElseBranchActivity2";

            // ifElseBranchActivity1
            this.ifElseBranchActivity1.Activities.Add(this.CreateMailForAutomaticApproval);
            this.ifElseBranchActivity1.Condition = approvalStatusCondition;
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";

            // ifElseBranchActivity4
            this.ifElseBranchActivity4.Name = "ifElseBranchActivity4";

            // ifElseBranchActivity3
            this.ifElseBranchActivity3.Activities.Add(this.createDataCollectorTask);
            this.ifElseBranchActivity3.Activities.Add(this.eventHandlingScopeActivity2);
            this.ifElseBranchActivity3.Condition = queryApprovalRequiredCondition;
            this.ifElseBranchActivity3.Name = "ifElseBranchActivity3";

            // faultHandlersActivity1
            this.faultHandlersActivity1.Activities.Add(this.faultHandlerActivity1);
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";

            // cancellationHandlerActivity1
            this.cancellationHandlerActivity1.Activities.Add(this.logCancellation);
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";

            // sendEmailNotification
            this.sendEmailNotification.BCC = null;
            this.sendEmailNotification.Body = null;
            this.sendEmailNotification.CC = null;
            this.sendEmailNotification.CorrelationToken = workflowToken;
            this.sendEmailNotification.From = null;
            this.sendEmailNotification.Headers = null;
            this.sendEmailNotification.IncludeStatus = false;
            this.sendEmailNotification.Name = "sendEmailNotification";
            this.sendEmailNotification.Subject = null;
            this.sendEmailNotification.To = null;

            // ifElseActivity1
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity2);
            this.ifElseActivity1.Name = "ifElseActivity1";

            // setStatusToReview
            this.setStatusToReview.Name = "setStatusToReview";
            this.setStatusToReview.ExecuteCode += new EventHandler(this.SetItemStatusToReview);

            // ifElseActivity2
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity3);
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity4);
            this.ifElseActivity2.Name = "ifElseActivity2";

            // SetItemRunablePropertyToFalse
            this.SetItemRunablePropertyToFalse.Name = "SetItemRunablePropertyToFalse";
            this.SetItemRunablePropertyToFalse.ExecuteCode += new EventHandler(this.SetRunablePropertyToFalse);

            // logActivated
            this.logActivated.Duration = TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logActivated.EventId = SPWorkflowHistoryEventType.WorkflowStarted;
            this.logActivated.Name = "logActivated";
            this.logActivated.OtherData = "";
            this.logActivated.MethodInvoking += new EventHandler(this.logActivated_MethodInvoking);
            this.logActivated.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, new ActivityBind("QueryReview", "HistoryDescription"));
            this.logActivated.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, new ActivityBind("QueryReview", "HistoryOutcome"));
            this.logActivated.SetBinding(LogToHistoryListActivity.UserIdProperty, new ActivityBind("QueryReview", "UserID"));

            // onWorkflowActivated1
            this.onWorkflowActivated1.CorrelationToken = workflowToken;
            this.onWorkflowActivated1.EventName = "OnWorkflowActivated";
            this.onWorkflowActivated1.Name = "onWorkflowActivated1";
            this.onWorkflowActivated1.Invoked += new EventHandler<ExternalDataEventArgs>(this.onWorkflowActivated1_Invoked);
            this.onWorkflowActivated1.SetBinding(OnWorkflowActivated.WorkflowPropertiesProperty, new ActivityBind("QueryReview", "WorkflowProperties"));

            // QueryReview
            this.Activities.Add(this.onWorkflowActivated1);
            this.Activities.Add(this.logActivated);
            this.Activities.Add(this.SetItemRunablePropertyToFalse);
            this.Activities.Add(this.ifElseActivity2);
            this.Activities.Add(this.setStatusToReview);
            this.Activities.Add(this.ifElseActivity1);
            this.Activities.Add(this.sendEmailNotification);
            this.Activities.Add(this.cancellationHandlerActivity1);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Name = "QueryReview";
            this.CanModifyActivities = false;
        }

        #endregion
    }
}
