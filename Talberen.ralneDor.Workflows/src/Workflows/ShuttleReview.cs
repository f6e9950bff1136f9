/*
 * Runs a SharePoint sequential workflow on a library item that either publishes it directly or
 * takes it through data collection and review. onWorkflowActivated1 binds WorkflowProperties, and
 * every later handler reads the item and web from it. ifElseActivity3 then chooses the MSAccess
 * branch or the main branch. The main branch resets and locks the item, may run a data-collection
 * task, sets the item to Review or Production, and may run a review task whose changes loop until
 * approval or rejection. Handlers share state through fields that ActivityBind ties to activity
 * properties, and each LogToHistoryListActivity writes whatever HistoryDescription, HistoryOutcome
 * and IntUserID hold when it runs.
 */
using System;
using System.Text;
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
using System.IO;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Security.Principal;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WorkflowActions;
using System.Xml.Serialization;
using System.Xml;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;

using Talberen.ralneDor.Workflows.WSSiteConfiguration;

namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// Document-library workflow. After activation, MSAccess items are set straight to production.
    /// All other items are reset and made read-only, then may get a data-collection task
    /// (ifElseActivity2) and a review task (ifElseActivity1). Any exception is logged and the
    /// instance is terminated.
    /// </summary>
    public sealed class ShuttleReview : SequentialWorkflowActivity
    {
        /// <summary>
        /// The activity tree and all of its bindings are built by InitializeComponent, which ends
        /// by setting CanModifyActivities to false, so the tree is fixed once construction returns.
        /// </summary>
        public ShuttleReview()
        {
            InitializeComponent();
        }

        #region Global Declarations

        /// <summary>
        /// Login of the item's author, set by CreateDataCollectorTask_MethodInvoking. It is used as
        /// the data task's assignee and as the default reviewer in the data modification form.
        /// </summary>
        public string Author;
        /// <summary>
        /// Bound to completeDataTask's TaskOutcome and set to "Completed" just before that activity
        /// completes the data task.
        /// </summary>
        public string DatataskOutcome;

        /// <summary>
        /// Set at activation and again in SetItemStatusToReview; the approval preference lookups
        /// read it.
        /// </summary>
        private string _siteURL = string.Empty;
        private string _approvalRequired = true.ToString();
        /// <summary>
        /// Copied from the activation properties in OnWorkflowActivated1_Invoked.
        /// </summary>
        private Guid _workflowId = default(System.Guid);
        /// <summary>
        /// The empty instance is only a placeholder until onWorkflowActivated1 binds the real
        /// properties, so no handler that reads Item or Web can run before activation.
        /// </summary>
        private SPWorkflowActivationProperties _workflowProperties = new SPWorkflowActivationProperties();
        /// <summary>
        /// -1 stands for no user until activation stores the originator's ID.
        /// </summary>
        private int _intUserID = -1;

        public string SiteURL
        {
            get { return _siteURL; }
            set { _siteURL = value; }
        }

        public string ApprovalRequired
        {
            get { return _approvalRequired; }
            set { _approvalRequired = value; }
        }

        public Guid WorkflowId
        {
            get { return _workflowId; }
            set { _workflowId = value; }
        }

        /// <summary>
        /// Bound to onWorkflowActivated1's WorkflowProperties through workflowPropertiesBind.
        /// </summary>
        public SPWorkflowActivationProperties WorkflowProperties
        {
            get { return _workflowProperties; }
            set { _workflowProperties = value; }
        }

        private string _itemName;
        /// <summary>
        /// The file name, or the item's Title when there is no file; it is used in task titles,
        /// descriptions and history text.
        /// </summary>
        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        private string _workflowOutcome;
        /// <summary>
        /// Holds "Approval In Progress", "Rejected" or "Reassigned" from the review task, or
        /// "Approval In Progress" from automatic approval. SetItemStatus_ExecuteCode compares it
        /// exactly with "Approval In Progress".
        /// </summary>
        public string WorkflowOutcome
        {
            get { return _workflowOutcome; }
            set { _workflowOutcome = value; }
        }

        private string _workflowComments;
        /// <summary>
        /// Filled from the task's ralneDorComments extended property or set to "Automatic
        /// Approval". SetItemStatus_ExecuteCode writes it to the item's Comments field.
        /// </summary>
        public string WorkflowComments
        {
            get { return _workflowComments; }
            set { _workflowComments = value; }
        }

        private string _reviewer;
        /// <summary>
        /// Login the review task is assigned to. It is set in CreateReviewTask_MethodInvoking and
        /// replaced by OnWorkflowModified1_Invoked when the modification form is submitted.
        /// </summary>
        public string Reviewer
        {
            get { return _reviewer; }
            set { _reviewer = value; }
        }

        private string _historyDescription;
        /// <summary>
        /// Bound as the description of every LogToHistoryListActivity in the tree, so a log writes
        /// whatever text the most recent handler left here.
        /// </summary>
        public string HistoryDescription
        {
            get { return _historyDescription; }
            set { _historyDescription = value; }
        }

        private string _historyOutcome;
        /// <summary>
        /// Bound as the outcome of every LogToHistoryListActivity. The task-changed handlers fill
        /// it with a DumpHashtable listing of the task's extended properties.
        /// </summary>
        public string HistoryOutcome
        {
            get { return _historyOutcome; }
            set { _historyOutcome = value; }
        }

        public int IntUserID
        {
            get { return _intUserID; }
            set { _intUserID = value; }
        }

        private string _executingUser;
        /// <summary>
        /// Bound as the Executor of both OnTaskChanged activities and as the User of
        /// onWorkflowModified1. The change handlers resolve it to a numeric ID for IntUserID.
        /// </summary>
        public string ExecutingUser
        {
            get { return _executingUser; }
            set { _executingUser = value; }

        }

        //**************************** Task Properties ***************************//

        private Guid _taskId = default(System.Guid);
        /// <summary>
        /// Shared by createReviewTask, onReviewTaskChanged, updateReviewTask and
        /// completeReviewTask, which all use the "Review Task Token", so each of them acts on the
        /// same task.
        /// </summary>
        public Guid TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }
        private SPWorkflowTaskProperties _taskProperties = new SPWorkflowTaskProperties();

        /// <summary>
        /// Bound as createReviewTask's TaskProperties and filled in CreateReviewTask_MethodInvoking
        /// before the task is created.
        /// </summary>
        public SPWorkflowTaskProperties TaskProperties
        {
            get { return _taskProperties; }
            set { _taskProperties = value; }
        }

        private SPWorkflowTaskProperties _taskBeforeProperties = new SPWorkflowTaskProperties();

        /// <summary>
        /// Bound to onReviewTaskChanged's BeforeProperties.
        /// </summary>
        public SPWorkflowTaskProperties TaskBeforeProperties
        {
            get { return _taskBeforeProperties; }
            set { _taskBeforeProperties = value; }
        }
        private SPWorkflowTaskProperties _taskAfterProperties = new SPWorkflowTaskProperties();

        /// <summary>
        /// Bound to onReviewTaskChanged's AfterProperties. The handlers read status and comments
        /// from its ExtendedProperties and write the outcome and status back into it.
        /// </summary>
        public SPWorkflowTaskProperties TaskAfterProperties
        {
            get { return _taskAfterProperties; }
            set { _taskAfterProperties = value; }
        }

        /// <summary>
        /// Used as a Hashtable key in ExtendedProperties next to the text key "Status". Both keys
        /// are read and both are written.
        /// </summary>
        private Guid _taskStatusFieldId = new Guid("c15b34c3-ce7d-490a-b133-3f4de8801b76");

        public Guid TaskStatusFieldId
        {
            get { return _taskStatusFieldId; }
            set { _taskStatusFieldId = value; }
        }

        private string _taskStatus;
        /// <summary>
        /// Shared by the review and data task handlers and by LogTaskCreated_MethodInvoking, so it
        /// holds the status from whichever of them wrote last.
        /// </summary>
        public string TaskStatus
        {
            get { return _taskStatus; }
            set { _taskStatus = value; }
        }

        private bool _taskNotComplete = true;

        /// <summary>
        /// Starts true and is set false only by an "Approval In Progress" or "Rejected" status in
        /// OnReviewTaskChanged_Invoked.
        /// </summary>
        public bool TaskNotComplete
        {
            get { return _taskNotComplete; }
            set { _taskNotComplete = value; }
        }

        //**************************** Data Task Properties **********************//

        public bool DataTaskNotComplete = true;
        /// <summary>
        /// Bound as the task ID of createDataCollectorTask, onTaskChanged1, updateTask1 and
        /// completeDataTask, which all use "DataTaskToken".
        /// </summary>
        public Guid GudDataTaskId = default(System.Guid);
        /// <summary>
        /// Bound as the TaskProperties of createDataCollectorTask and updateTask1.
        /// </summary>
        public SPWorkflowTaskProperties DatataskProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to onTaskChanged1's BeforeProperties.
        /// </summary>
        public SPWorkflowTaskProperties DatataskBeforeProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to onTaskChanged1's AfterProperties; OnDataTaskChanged_Invoked reads the data
        /// task's status from it.
        /// </summary>
        public SPWorkflowTaskProperties DatataskAfterProperties = new SPWorkflowTaskProperties();

        //************************************************************************//
        private string _strTaskOutcome;
        /// <summary>
        /// Bound to completeReviewTask's TaskOutcome and copied from WorkflowOutcome in
        /// CompleteReviewTask_MethodInvoking.
        /// </summary>
        public string StrTaskOutcome
        {
            get { return _strTaskOutcome; }
            set { _strTaskOutcome = value; }
        }

        //**************************Count Declarations**************************//
        public bool BlnCreateDataCollectorTask = true;

        //****************************Workflow Modification**********************//
        private string _modificationContextData;

        /// <summary>
        /// Bound both as the outgoing ContextData of enableWorkflowModification1 and as the
        /// incoming ContextData of onWorkflowModified1. When the form is submitted, its reply
        /// overwrites the serialized default.
        /// </summary>
        public string ModificationContextData
        {
            get { return _modificationContextData; }
            set { _modificationContextData = value; }
        }

        /// <summary>
        /// Bound as the ContextData of onWorkflowModified2, so it receives the reply of the data
        /// modification form.
        /// </summary>
        public string StrModificationContextData;

        private string _modificationData;

        public string ModificationData
        {
            get { return _modificationData; }
            set { _modificationData = value; }
        }

        //****************************Data Workflow Modification**********************//

        public string DatamodificationContextData;

        public string DataModificationData;

        /// <summary>
        /// Filled from GetTxrApprovalSitePrefrences in SetRunablePropertyToFalse and
        /// SetItemStatusToReview; false sends the item straight to Production.
        /// </summary>
        public bool BlnShuttleApprovalRequired;

        /// <summary>
        /// Set only in OnWorkflowActivated1_Invoked; it stays false unless DataSourceName matches
        /// MSAccess.
        /// </summary>
        public bool BlnIsMSAccessDataSource;

        #endregion

        #region Main Worflow Designer Calls

        private void OnWorkflowActivated1_Invoked(object sender, ExternalDataEventArgs e)
        {
            // This history write already reads WorkflowProperties.Web and Item, so it depends on
            // the activity having bound WorkflowProperties before Invoked fires.
            CreateWorkflowHistoryEntry("Workflow activated", "Workflow activated", string.Empty);
            // Copies the workflow ID from the activation data.
            WorkflowId = WorkflowProperties.WorkflowId;
            // Every LogToHistoryListActivity binds UserId to IntUserID, so history rows are
            // attributed to the originator until a task handler replaces it with the executing
            // user.
            IntUserID = WorkflowProperties.OriginatorUser.ID;
            // Items without a file, such as plain list items, fall back to Title for the name used
            // in task titles and history.
            if (WorkflowProperties.Item.File != null)
                ItemName = WorkflowProperties.Item.File.Name;
            else
                ItemName = WorkflowProperties.Item.Title;
            // Stored so that the site-preference lookups later in the run have the web URL.
            SiteURL = WorkflowProperties.WebUrl;

            // Checks the field exists before reading it, so libraries without a DataSourceName
            // column don't throw. The match ignores case, so "msaccess" also selects the MSAccess
            // branch.
            if (WorkflowProperties.Item.Fields.ContainsField("DataSourceName") && WorkflowProperties.Item["DataSourceName"] != null && WorkflowProperties.Item["DataSourceName"].ToString().Equals("MSAccess", StringComparison.InvariantCultureIgnoreCase))
            {
                BlnIsMSAccessDataSource = true;
            }

            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: onworkflow activated", "Exiting: onworkflow activated", string.Empty);
        }

        private void LogActivated_MethodInvoking(object sender, EventArgs e)
        {
            // Example: an item named "a.txr" gives "Shuttle Review Workflow created on a.txr".
            HistoryDescription = "Shuttle Review Workflow created on " + ItemName;
            HistoryOutcome = "Workflow activated";
            // Set again here because logActivated binds to IntUserID, and this handler runs just
            // before that log is written.
            IntUserID = WorkflowProperties.OriginatorUser.ID;
        }

        /// <summary>
        /// Sets Status to Review, but when the site preference says approval is not needed, the
        /// item goes straight to Production. Both values are written by the single SystemUpdate
        /// below, so only the final status is stored.
        /// </summary>
        private void SetItemStatusToReview(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: SetItemToReview", "Entering: SetItemToReview", string.Empty);
            SPListItem item = this.WorkflowProperties.Item;
            // Set first, and overwritten with Production when SetItemStatusToProduction runs
            // below.
            item["Status"] = "Review";
            // Refreshed from WebUrl so the preference lookup on the next line uses the current
            // web.
            this.SiteURL = WorkflowProperties.WebUrl;
            // This result replaces the value SetRunablePropertyToFalse stored earlier in the run.
            this.BlnShuttleApprovalRequired = ShuttleServices.GetTxrApprovalSitePrefrences(this.SiteURL);
            // With no approval, SetItemStatusToProduction also records an automatic approval
            // outcome in WorkflowOutcome and WorkflowComments.
            if (!this.BlnShuttleApprovalRequired)
            {
                SetItemStatusToProduction(item);
            }
            // SystemUpdate(false) saves the fields without changing Modified/Editor and without
            // creating a new version.
            item.SystemUpdate(false);
            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: SetItemToReview", "Exiting: SetItemToReview", string.Empty);
        }

        /// <summary>
        /// Marks the item runnable in production. For TXR/UTXR, RunnerRequired follows the
        /// DataReviewProcess: it is false when that maps to NONE. UTXR and LTXR files also push
        /// RunnerRequired to every file listed in their XML. The caller must call SystemUpdate on
        /// item afterwards.
        /// </summary>
        private void SetItemStatusToProduction(SPListItem item)
        {
            // The caller's SystemUpdate stores this value together with the other fields set here.
            item["Status"] = "Production";
            // Stamped with the server's local time.
            item["ApprovalDate"] = DateTime.Now;
            // SetItemStatus_ExecuteCode later writes this value to the item's Comments field.
            WorkflowComments = "Automatic Approval";
            WorkflowOutcome = "Approval In Progress";
            // Runable is true for every file type, while RunnerRequired below depends on the type.
            item["Runable"] = true;

            // The file type is taken from the item's full URL, combined from the web URL and the
            // item's site-relative URL.
            EnuFileType enuFileType = CommonFunctions.GetFileType(CommonFunctions.CombineUrl(item.Web.Url, item.Url));

            if (enuFileType == EnuFileType.TXR || enuFileType == EnuFileType.UTXR)
            {
                // Starts true and is cleared below when the review process maps to
                // DeveloperDefined.
                item["RunnerRequired"] = true;

                // ToString() needs DataReviewProcess to hold a value; a null field throws here.
                if (CommonFunctions.GetDataReviewProcessFromName(item["DataReviewProcess"].ToString()) == EnuDataReviewProcess.DeveloperDefined)
                {
                    item["RunnerRequired"] = false;
                }
                if (enuFileType == EnuFileType.UTXR)
                {
                    // Linked files are saved before the caller's SystemUpdate stores this item.
                    UpdateMultipleOrLinkedFilesMetadata();
                }
            }
            else if (enuFileType == EnuFileType.LTXR)
            {
                // LTXR files only update their linked files; RunnerRequired on the LTXR item
                // itself is left as it was.
                UpdateMultipleOrLinkedFilesMetadata();
            }

        }

        /// <summary>
        /// MSAccess data sources skip review entirely. The item goes to Production with all review
        /// and posting fields cleared, and then it is made read-only.
        /// </summary>
        private void SetToRunableForAccess(object sender, EventArgs e)
        {
            // Logs the entry of the MSAccess step.
            CreateWorkflowHistoryEntry("Entering: SetRunnabletoTrue for MSAccess", "Entering: SetRunnabletoTrue for MSAccess", string.Empty);
            // The item under the workflow; its fields are all set before the single SystemUpdate
            // below.
            SPListItem item = this.WorkflowProperties.Item;
            // Unlike the main branch, no status of Review is ever set here.
            item["Status"] = "Production";
            // Clears the same review and posting fields that SetRunablePropertyToFalse clears, but
            // leaves the item runnable.
            item["DataReviewProcess"] = string.Empty;
            item["Runable"] = true;
            item["RunnerRequired"] = false;
            item["Reviewer"] = string.Empty;
            item["AutoPost"] = string.Empty;
            item["SystemPost"] = string.Empty;
            item["SAPSystemID"] = string.Empty;
            item["SAPClient"] = string.Empty;
            // Saves every field at once without a new version or a change to Modified/Editor.
            item.SystemUpdate(false);
            // Locking happens after SystemUpdate, so the cleared values are already stored when
            // the item turns read-only.
            SPCommonFunctions.MakeSPListItemReadOnly(item.Web.Url, CommonFunctions.CombineUrl(item.Web.Url, item.Url));
            // Logs the exit of the MSAccess step.
            CreateWorkflowHistoryEntry("Exiting: SetRunnabletoTrue for MSAccess", "Exiting: SetRunnabletoTrue for MSAccess", string.Empty);
        }

        /// <summary>
        /// Resets every review and posting field before any task is created. It then decides
        /// whether the data-collector task is still needed, setting BlnCreateDataCollectorTask for
        /// the later branch.
        /// </summary>
        private void SetRunablePropertyToFalse(object sender, EventArgs e)
        {
            // Logs the entry of this step, which is the first activity of the main branch.
            CreateWorkflowHistoryEntry("Entering: SetRunnabletoFalse", "Entering: SetRunnabletoFalse", string.Empty);

            // Get the item that is under workflow.

            SPListItem item = this.WorkflowProperties.Item;

            // Set runable property to false.
            item["Status"] = string.Empty;
            // These resets and the status reset above are saved by the single SystemUpdate further
            // down.
            item["DataReviewProcess"] = string.Empty;
            item["Runable"] = false;
            item["RunnerRequired"] = false;
            item["Reviewer"] = string.Empty;
            item["AutoPost"] = string.Empty;
            item["SystemPost"] = string.Empty;
            item["SAPSystemID"] = string.Empty;
            item["SAPClient"] = string.Empty;

            // Reads the TransactionShuttle preferences for this web; only the first row of the
            // first table is used.
            DataSet ds = ShuttleServices.GetSitePrefrences(WorkflowProperties.Web.Url, EnuProductType.TransactionShuttle);
            // Assumes the site-preference service returns at least one row; an empty table throws
            // here, and the fault handler then terminates the workflow.
            DataRow sitePrefrence = ds.Tables[0].Rows[0];

            // A DBNull ReviewProcessId makes Convert.ToInt32 throw InvalidCastException, which the
            // fault handler catches.
            int reviewProcess = Convert.ToInt32(sitePrefrence["ReviewProcessId"]);

            // Uses SiteURL, which OnWorkflowActivated1_Invoked set from WorkflowProperties.WebUrl,
            // so this step must run after activation.
            this.BlnShuttleApprovalRequired = ShuttleServices.GetTxrApprovalSitePrefrences(this.SiteURL);

            // Becomes true only for the XMLForms data source.
            bool isXMLFormsFile = false;
            // The file type decides both the auto-post rule and whether linked files are updated.
            EnuFileType enuFileType = CommonFunctions.GetFileType(CommonFunctions.CombineUrl(item.Web.Url, item.Url));

            // Auto-post is allowed only when all three hold: ReviewProcessId is above 1, the
            // site's ALLOWAUTOPOST is true, and the file is not LTXR. Example: ReviewProcessId 2
            // with ALLOWAUTOPOST "True" on a TXR file gives true, while the same settings on an
            // LTXR file give false.
            bool siteAllowsAutoPost = reviewProcess > 1  && Convert.ToBoolean(sitePrefrence["ALLOWAUTOPOST"].ToString()) && enuFileType != EnuFileType.LTXR;

            // A missing DataSourceName becomes an empty string, so the XMLForms test below never
            // sees null.
            string strDataSourceName = (WorkflowProperties.Item["DataSourceName"] != null) ? WorkflowProperties.Item["DataSourceName"].ToString() : string.Empty;

            // The comparison ignores case, so "xmlforms" also counts.
            if (strDataSourceName.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase))
            {
                isXMLFormsFile = true;
            }

            // Only when there is no auto-post path, no approval is required, the file is not
            // XMLForms and the site's review process is not 0 is the site's review process name
            // copied onto the item. In that case the data-collector task is skipped.
            if (reviewProcess == 1 || !siteAllowsAutoPost)
            {
                // Example: ReviewProcessId 1, no approval required and a TXR file that is not
                // XMLForms copies REVIEWPROCESSNAME and clears the flag. ReviewProcessId 2 with
                // ALLOWAUTOPOST "True" on a TXR file makes siteAllowsAutoPost true, so this block
                // is skipped and the flag stays true.
                if (!this.BlnShuttleApprovalRequired && !isXMLFormsFile)
                {
                    // With ReviewProcessId 0, siteAllowsAutoPost is false and this block is
                    // entered, but this test stops the copy, so the flag stays true.
                    if (reviewProcess != 0)
                    {
                        item["DataReviewProcess"] = sitePrefrence["REVIEWPROCESSNAME"].ToString();
                        // UTXR and LTXR files carry a list of other files, and those receive the
                        // same review process name so all of them stay in step.
                        if (enuFileType == EnuFileType.UTXR || enuFileType == EnuFileType.LTXR)
                        {
                            // Each listed file is saved on its own, before this item's own
                            // SystemUpdate below.
                            UpdateMultipleOrLinkedFilesDataReviewProcess(sitePrefrence["REVIEWPROCESSNAME"].ToString());
                        }
                        // The field starts true and is set false only here.
                        this.BlnCreateDataCollectorTask = false;
                    }
                }
            }

            // Update that item to ensure that new values are updated in DB
            item.SystemUpdate(false);

            // Make the item readonly
            SPCommonFunctions.MakeSPListItemReadOnly(item.Web.Url, CommonFunctions.CombineUrl(item.Web.Url, item.Url));
            // Empty unless the item names a data template.
            string dataTemplatePath = string.Empty;
            // Only items that name a data template lock it too; an empty path is skipped.
            if (item["DataTemplatePath"] != null)
            {
                // The stored value is used as a path passed to MakeSPListItemReadOnly.
                dataTemplatePath = item["DataTemplatePath"].ToString();
            }
            if (!string.IsNullOrEmpty(dataTemplatePath))
            {
                // Make DataTemplate readonly
                SPCommonFunctions.MakeSPListItemReadOnly(item.Web.Url, dataTemplatePath);
            }
            // Logs the exit of this step.
            CreateWorkflowHistoryEntry("Exiting: SetRunnabletoFalse", "Exiting: SetRunnabletoFalse", string.Empty);
        }


        /// <summary>
        /// Runs as the MethodInvoking of createDataCollectorTask, so everything set here is in
        /// place before the task is created.
        /// </summary>
        private void CreateDataCollectorTask_MethodInvoking(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: CreateDataTask", "Entering: CreateDataTask", string.Empty);
            // A fresh GUID per task. The create, change, update and complete activities for this
            // task all bind to GudDataTaskId under the DataTaskToken.
            GudDataTaskId = Guid.NewGuid();
            // Example: item "a.txr" gives the title "Data required for a.txr".
            DatataskProperties.Title = "Data required for " + ItemName;
            // The description uses the same ItemName as the title.
            DatataskProperties.Description = "Please fill the data for the file " + ItemName;
            // Resolves the Author field to a user and keeps only the login.
            Author = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author")).LoginName;
            // The data-collection task goes to the item's author; EnsureUserIsRecognized below
            // adds that login to the site users if it cannot be resolved.
            DatataskProperties.AssignedTo = Author;
            // The new task starts at zero percent, dated today.
            DatataskProperties.PercentComplete = 0.0F;
            DatataskProperties.StartDate = DateTime.Today;
            // The WorkflowOutcome extended property starts empty.
            DatataskProperties.ExtendedProperties["WorkflowOutcome"] = string.Empty;
            // Enables the notification mail, and the custom body below replaces the default text.
            DatataskProperties.SendEmailNotification = true;
            DatataskProperties.HasCustomEmailBody = true;
            // The same author user, kept as an object so its login can go into the mail body.
            SPUser itemAuthor = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            // Uses Item.File directly, so this step needs a document item; a list item without a
            // file throws here.
            string strItemName = WorkflowProperties.Item.File.Name;
            // Stays empty when SupportingDocuments is null.
            string supportingDocuments = string.Empty;
            if (WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                supportingDocuments = WorkflowProperties.Item["SupportingDocuments"].ToString();
                // Drops the last six characters when the value is longer than six. Example: a
                // value of length 10 keeps its first 4 characters. Values of six characters or
                // fewer are kept whole.
                if (supportingDocuments.Length > 6)
                {
                    supportingDocuments = supportingDocuments.Substring(0, supportingDocuments.Length - 6);
                }
            }
            // WorkFlowEmailBody fills this through ref, using the web's locale LCID for the
            // language.
            string strMailBody = string.Empty;
            WorkFlowEmailBody.DataCollectorTaskCreated(strItemName, itemAuthor.LoginName, supportingDocuments, WorkflowProperties.WebUrl, ref strMailBody, WorkflowProperties.Web.Locale.LCID);
            // The custom body is only used because HasCustomEmailBody is true.
            DatataskProperties.EmailBody = strMailBody;
            // The login is checked against the site after AssignedTo is set, but still before the
            // activity creates the task.
            EnsureUserIsRecognized(Author);
            // The assignee's login goes into the history entry's outcome text.
            CreateWorkflowHistoryEntry("CreateDataTask Assigned to " + this.Author, "Exiting: CreateDataTask", string.Empty);

        }

        /// <summary>
        /// Runs as the MethodInvoking of createReviewTask, which uses the content type set in
        /// InitializeComponent.
        /// </summary>
        private void CreateReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: CreateReviewTask", "Entering: CreateReviewTask", string.Empty);
            // A fresh GUID for the review task. Create, change, update and complete all bind to
            // TaskId under the "Review Task Token".
            TaskId = Guid.NewGuid();

            // Example: item "a.txr" gives the title "Review required for a.txr".
            TaskProperties.Title = "Review required for " + ItemName;
            TaskProperties.Description = "Please review the file " + ItemName;

            // The reviewer comes from the item's Reviewer field, so that field must hold a user
            // before this task is created.
            Reviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;
            // Assigned by login. EnsureUserIsRecognized below adds this login to the site users
            // when it cannot be resolved.
            TaskProperties.AssignedTo = Reviewer;

            // The new task starts at zero percent, dated today.
            TaskProperties.PercentComplete = 0.0F;
            TaskProperties.StartDate = DateTime.Today;
            // The WorkflowOutcome extended property starts empty.
            TaskProperties.ExtendedProperties["WorkflowOutcome"] = string.Empty;
            TaskProperties.HasCustomEmailBody = true;
            TaskProperties.SendEmailNotification = true;
            TaskProperties.HasCustomEmailBody = true;

            // The author is needed here only for its login in the mail body.
            SPUser itemAuthor = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            // Resolves the same Reviewer field that gave the assignee above.
            SPUser reviewerName = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // Reads Item.File directly, so this step needs a document item.
            string strItemName = WorkflowProperties.Item.File.Name;
            string supportingDocuments = string.Empty;
            if (WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                supportingDocuments = WorkflowProperties.Item["SupportingDocuments"].ToString();
                // The same trim as in the data task: a value longer than six characters loses its
                // last six.
                if (supportingDocuments.Length > 6)
                {
                    supportingDocuments = supportingDocuments.Substring(0, supportingDocuments.Length - 6);
                }
            }
            string strMailBody = string.Empty;
            // Fills the review mail body through ref, in the web's locale LCID.
            WorkFlowEmailBody.TaskCreated(strItemName, itemAuthor.LoginName, supportingDocuments, WorkflowProperties.WebUrl, ref strMailBody, WorkflowProperties.Web.Locale.LCID);
            TaskProperties.EmailBody = strMailBody;
            // Checks the reviewer's login against the site users, adding it when it cannot be
            // resolved.
            EnsureUserIsRecognized(Reviewer);
            // The reviewer's login goes into the history entry's outcome text.
            CreateWorkflowHistoryEntry("Review Task assigned to " + this.Reviewer, "Exiting: CreateReviewTask", string.Empty);

        }

        private void LogTaskCreated_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = "Review task assigned to " + Reviewer;
            // Overwrites the shared TaskStatus with the status a new task starts in.
            TaskStatus = "Not Started";
            // Example: the outcome text becomes "Task status: Not Started".
            HistoryOutcome = "Task status: " + TaskStatus;
        }


        #endregion

        #region Custom Workflow Methods


        //Private function to set Workflow Properties
        private void SetWorkflowPropertiesFromTaskChanges(string state, string status, bool sendEmail)
        {
            // The state and status are passed in the outcome position, and the description is left
            // empty.
            CreateWorkflowHistoryEntry("Entering: SetWrkflwproperties,state: " + state + "status: " + status, string.Empty, string.Empty);


            // Every call in this class passes false here, and it changes TaskProperties, not the
            // after-change values.
            TaskProperties.SendEmailNotification = sendEmail;
            TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"] = state;
            // Reads back the value just written, so WorkflowOutcome always equals state. Example:
            // a call with "Rejected" leaves WorkflowOutcome at "Rejected".
            WorkflowOutcome = TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"].ToString();
            // The comments are kept only when the task carries them, otherwise the earlier value
            // stays.
            if (TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
            {
                WorkflowComments = TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
            }
            // The status is written under both the text key and the field GUID, so a reader that
            // checks either key finds the same value.
            TaskAfterProperties.ExtendedProperties["Status"] = status;
            TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] = status;
            CreateWorkflowHistoryEntry("Exiting: SetWrkflwproperties", "Exiting: SetWrkflwproperties", string.Empty);

        }

        /// <summary>
        /// Sends the reassignment mail directly through SPUtility to the reviewer currently in the
        /// item's Reviewer field. Call this only after that field has been updated to the new
        /// reviewer.
        /// </summary>
        private void SendReassignMail(string strOldReviewer)
        {
            // Logs this step before the mail is built.
            CreateWorkflowHistoryEntry("Exiting: SendReassignMail", "Exiting: SendReassignMail", string.Empty);

            SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            // Because the caller has already saved the item, this is the new reviewer.
            SPUser reviewerUser = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            string strItemName = WorkflowProperties.Item.File.Name;
            // Stays empty when SupportingDocuments is null.
            string supportingDocuments = string.Empty;
            if (WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                supportingDocuments = WorkflowProperties.Item["SupportingDocuments"].ToString();
                // A value longer than six characters loses its last six, as in the task handlers.
                if (supportingDocuments.Length > 6)
                {
                    supportingDocuments = supportingDocuments.Substring(0, supportingDocuments.Length - 6);
                }
            }
            SPWeb web = WorkflowProperties.Web;
            String strSubject = string.Empty;
            String strMailBody = string.Empty;
            // Formats the date as a short date in the thread's culture.
            string strCurrentDate = DateTime.Today.ToShortDateString();
            // Both the subject and the body are filled through ref. The old reviewer and the
            // current comments are included.
            WorkFlowEmailBody.TaskReassigned(strItemName, reviewerUser.LoginName, supportingDocuments, this.WorkflowComments, WorkflowProperties.WebUrl, ref strMailBody, ref strSubject, strOldReviewer, strCurrentDate, WorkflowProperties.Web.Locale.LCID);

            // The second argument, true, escapes the subject and body for HTML; the third, false,
            // leaves the body as it is without appending a footer.
            SPUtility.SendEmail(web, true, false, reviewerUser.Email, strSubject, strMailBody);
            // Logs the end of the mail step.
            CreateWorkflowHistoryEntry("Exiting: SendReassignMail", "Exiting: SendReassignMail", string.Empty);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on every change to the review task while whileActivity1 loops. The status is read
        /// from the TaskStatusFieldId key first, then from "Status"; changes that carry neither key
        /// only update the executing user.
        /// </summary>
        private void OnReviewTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: OnReviewTaskChanged_Invoked", "Entering: OnReviewTaskChanged_Invoked", string.Empty);

            // Filled by the WorkFlowEmailBody calls below.
            string strSubject = string.Empty;
            string strBody = string.Empty;

            // Only the Reassigned and the default branches write to this item.
            SPListItem currentItem = this.WorkflowProperties.Item;
            // Notification is enabled again on every change; SetWorkflowPropertiesFromTaskChanges
            // may switch it off later in the same call.
            TaskProperties.SendEmailNotification = true;
            TaskProperties.HasCustomEmailBody = true;
            // Changes that carry neither status key skip straight to the IntUserID update.
            if ((TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null) || (TaskAfterProperties.ExtendedProperties["Status"] != null))
            {
                if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
                {
                    // The GUID key wins when both keys are present.
                    TaskStatus = TaskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    TaskStatus = TaskAfterProperties.ExtendedProperties["Status"].ToString();
                }
                // Get Additional Values
                if (TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
                {
                    // The comments are taken before the branches, so the approve and reject mails
                    // include them.
                    WorkflowComments = TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
                }
                // Read before any branch rewrites the Reviewer field, so it names the reviewer who
                // acted on the task.
                string strAssignedTo = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;

                // Records the status that was found, in the outcome position.
                CreateWorkflowHistoryEntry("Task Status found: " + TaskStatus, string.Empty, string.Empty);

                // The match is exact and case-sensitive, so any other casing falls through to the
                // final else branch.
                if (TaskStatus.Equals("Approval In Progress"))
                {
                    // Clearing TaskNotComplete is what lets whileActivity1, which runs under the
                    // "Task Not Complete" rule, stop waiting. Reassigned keeps it true so the loop
                    // waits for the new reviewer.
                    this.TaskNotComplete = false;
                    // The mail text names the item's file, the acting reviewer, the current time
                    // and the comments.
                    WorkFlowEmailBody.TaskApproved(WorkflowProperties.Web.Url, WorkflowProperties.Item.File.Name, strAssignedTo, DateTime.Now.ToString(), WorkflowComments, string.Empty, string.Empty, ref strSubject, ref strBody, WorkflowProperties.Web.Locale.LCID);
                    // Only fills sendEmailNotification's subject and body; the sender and
                    // recipients are set later in SetItemStatus_ExecuteCode.
                    sendEmailNotification.Subject = strSubject;
                    sendEmailNotification.Body = strBody;
                    // The task is marked Completed and WorkflowOutcome becomes "Approval In
                    // Progress", which SetItemStatus_ExecuteCode turns into Production.
                    SetWorkflowPropertiesFromTaskChanges("Approval In Progress", "Completed", false);
                }


                else if (TaskStatus.Equals("Rejected"))
                {
                    // Ends whileActivity1 in the same way as an approval.
                    this.TaskNotComplete = false;
                    // Builds the rejection mail with the same inputs as the approval mail.
                    WorkFlowEmailBody.TaskRejected(WorkflowProperties.Web.Url, WorkflowProperties.Item.File.Name, strAssignedTo, DateTime.Now.ToString(), WorkflowComments, string.Empty, string.Empty, ref strSubject, ref strBody, WorkflowProperties.Web.Locale.LCID);
                    sendEmailNotification.Subject = strSubject;
                    sendEmailNotification.Body = strBody;
                    // WorkflowOutcome becomes "Rejected", which SetItemStatus_ExecuteCode maps to
                    // "Approval Denied".
                    SetWorkflowPropertiesFromTaskChanges("Rejected", "Completed", false);
                }
                else if (TaskStatus.Equals("Reassigned"))
                {
                    // Reassignment keeps the loop waiting for the new reviewer's change.
                    this.TaskNotComplete = true;
                    // The new assignee login is taken from the task's after-change values.
                    string strNewReviewer = TaskAfterProperties.AssignedTo.ToString();
                    // Example: a login that resolves to ID 12 becomes "12;#" followed by that
                    // login.
                    string strReviewer = GetFormattedSPUser(strNewReviewer);
                    // The old reviewer must be read before the item's Reviewer field is
                    // overwritten on the next lines.
                    string strOldReviewer = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                    // The user field takes the "id;#login" form built by GetFormattedSPUser.
                    currentItem["Reviewer"] = strReviewer;
                    if (TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
                    {
                        // The reassignment comments are stored on the item before the single
                        // SystemUpdate.
                        currentItem["Comments"] = TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
                    }
                    // Saves the new reviewer and the comments without a new version.
                    currentItem.SystemUpdate(false);
                    // Logs the new assignee.
                    CreateWorkflowHistoryEntry("Review Task Reassigned to" + strNewReviewer, "ReviewTask Reassigned", string.Empty);
                    // The task is set back to "Not Started" so it opens again for the new
                    // reviewer.
                    SetWorkflowPropertiesFromTaskChanges("Reassigned", "Not Started", false);
                    // Sent after SystemUpdate, so SendReassignMail already reads the new reviewer
                    // from the item.
                    SendReassignMail(strOldReviewer);
                }
                else
                {
                    // Any other status, such as a plain edit, only syncs the item's Reviewer with
                    // the task's current assignee.
                    string strNewReviewer = TaskAfterProperties.AssignedTo.ToString();
                    // Uses the same "id;#login" form as the reassignment branch.
                    string strReviewer = GetFormattedSPUser(strNewReviewer);
                    currentItem["Reviewer"] = strReviewer;
                    // Saves only the Reviewer field change.
                    currentItem.SystemUpdate(false);
                }

                // Replaces HistoryOutcome, so logTaskChanged records the task's extended
                // properties.
                HistoryOutcome = DumpHashtable(TaskAfterProperties.ExtendedProperties);
            }
            // Switches history attribution to whoever changed the task. If the name cannot be
            // resolved this becomes -1.
            IntUserID = GetUserIdFromName(WorkflowProperties.Web, ExecutingUser);
            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: OnReviewTaskChanged_Invoked", "Exiting: OnReviewTaskChanged_Invoked", string.Empty);

        }

        private void OnDataTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: onDataTaskChanged_Invoked", "Entering: onDataTaskChanged_Invoked", string.Empty);

            // Read here but never written to in this handler.
            SPListItem currentItem = this.WorkflowProperties.Item;
            // Enables notification for later updates of the data task.
            DatataskProperties.SendEmailNotification = true;
            // Changes that carry neither status key only update IntUserID below.
            if ((DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null) || (DatataskAfterProperties.ExtendedProperties["Status"] != null))
            {
                if (DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
                {
                    // The GUID key wins when both keys are present, as in the review handler.
                    TaskStatus = DatataskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    // Falls back to the text "Status" key.
                    TaskStatus = DatataskAfterProperties.ExtendedProperties["Status"].ToString();
                }
                // Only the exact status "Completed" ends whileActivity2; any other status keeps it
                // waiting.
                if (TaskStatus.Equals("Completed"))
                {

                    // Once this is false, whileActivity2 can exit, after which completeDataTask
                    // runs.
                    DataTaskNotComplete = false;

                }


                // Shown in the history by logToHistoryListActivity3, which follows in
                // sequenceActivity4.
                HistoryOutcome = DumpHashtable(DatataskAfterProperties.ExtendedProperties);
            }

            // Switches history attribution to whoever changed the data task; -1 when the name
            // cannot be resolved.
            IntUserID = GetUserIdFromName(WorkflowProperties.Web, ExecutingUser);
            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: onDataTaskChanged_Invoked", "Exiting: onDataTaskChanged_Invoked", string.Empty);
        }

        private void LogTaskChanged_MethodInvoking(object sender, EventArgs e)
        {
            // Sets the fixed description text for a review task change.
            HistoryDescription = "Review task updated";
            // Example: status "Rejected" gives "Task status: Rejected".
            HistoryOutcome = "Task status: " + TaskStatus;
        }

        private void CompleteDataTask_MethodInvoking(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: completeDataTask_MethodInvoking", "Entering: completeDataTask_MethodInvoking", string.Empty);
            // Runs as completeDataTask's MethodInvoking, so this outcome is stored with the
            // completed task.
            this.DatataskOutcome = "Completed";

            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: completeDataTask_MethodInvoking", "Exiting: completeDataTask_MethodInvoking", string.Empty);
        }

        private void LogDataTaskCompleted_MethodInvoking(object sender, EventArgs e)
        {
            // Wired to logToHistoryListActivity1, which follows completeDataTask in
            // sequenceActivity3.
            HistoryDescription = "Comments: " + WorkflowComments;
            // Example: item "a.txr" with outcome "Rejected" gives "a.txr was Rejected".
            HistoryOutcome = ItemName + " was " + WorkflowOutcome;
        }

        private void CompleteReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: CompleteReviewTask_MethodInvoking", "Entering: CompleteReviewTask_MethodInvoking", string.Empty);
            // Copied just before completeReviewTask runs, so the task records the final review
            // outcome.
            StrTaskOutcome = WorkflowOutcome;
            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: CompleteReviewTask_MethodInvoking", "Exiting: CompleteReviewTask_MethodInvoking", string.Empty);
        }

        private void LogCompleted_MethodInvoking(object sender, EventArgs e)
        {
            // Sets the comments as the history description.
            HistoryDescription = "Comments: " + WorkflowComments;
            // Example: "a.txr was Approval In Progress" after an approval.
            HistoryOutcome = ItemName + " was " + WorkflowOutcome;
        }

        //*************************UpdateTask for Modification*************************************//

        private void UpdateReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            // Logs the entry of this handler.
            CreateWorkflowHistoryEntry("Entering: UpdateReviewTask_MethodInvoking", "Entering: UpdateReviewTask_MethodInvoking", string.Empty);
            // Runs after OnWorkflowModified1_Invoked in eventDrivenActivity1, so the task is
            // reassigned to the Reviewer taken from the modification form.
            TaskAfterProperties.AssignedTo = Reviewer;
            ((UpdateTask)sender).TaskProperties.AssignedTo = Reviewer;
            // Logs the exit of this handler.
            CreateWorkflowHistoryEntry("Exiting: UpdateReviewTask_MethodInvoking", "Exiting: UpdateReviewTask_MethodInvoking", string.Empty);

        }
        /// <summary>
        /// Serializes the author as the default reviewer into the context data for the data-task
        /// modification form.
        /// </summary>
        private void EnableWorkflowModification2_MethodInvoking(object sender, EventArgs e)
        {
            // Prefills the data modification form with the item's author as the reviewer and no
            // comments.
            ReviewWorkflowData reviewdata = new ReviewWorkflowData();
            reviewdata.Reviewer = Author;
            reviewdata.Comments = string.Empty;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Serializes ReviewWorkflowData to XML in memory.
                XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
                serializer.Serialize(memoryStream, reviewdata);

                // Rewinds after Serialize left the position at the end; otherwise Read would copy
                // nothing.
                memoryStream.Position = 0;
                // The buffer is sized to the whole stream, so one Read copies the full XML.
                byte[] bytes = new byte[memoryStream.Length];

                memoryStream.Read(bytes, 0, bytes.Length);

                // Decodes the serialized bytes as UTF-8 into the context string that
                // enableWorkflowModification2 sends.
                DatamodificationContextData = System.Text.Encoding.UTF8.GetString(bytes);
            }

        }
        private void EnableWorkflowModification1_MethodInvoking(object sender, EventArgs e)
        {
            // Prefills the review modification form with the current reviewer.
            ReviewWorkflowData reviewdata = new ReviewWorkflowData();
            reviewdata.Reviewer = Reviewer;
            reviewdata.Comments = string.Empty;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
                // Same serialization steps as the data form.
                serializer.Serialize(memoryStream, reviewdata);

                // Rewinds so the following Read starts at the beginning.
                memoryStream.Position = 0;
                byte[] bytes = new byte[memoryStream.Length];

                memoryStream.Read(bytes, 0, bytes.Length);

                // Stored in the field that enableWorkflowModification1 sends as its context data.
                ModificationContextData = System.Text.Encoding.UTF8.GetString(bytes);
            }

        }

        /// <summary>
        /// Reads the modification form's reply and replaces Reviewer, and updateReviewTask then
        /// assigns the task to it. Malformed XML throws, and the fault handler then terminates the
        /// workflow.
        /// </summary>
        private void OnWorkflowModified1_Invoked(object sender, ExternalDataEventArgs e)
        {
            // By now this field holds the form's reply, because onWorkflowModified1 binds its
            // ContextData to it.
            string strModifiedContent = ModificationContextData;
            // The reply must deserialize as ReviewWorkflowData.
            XmlSerializer currentSerializer = new XmlSerializer(typeof(ReviewWorkflowData));
            XmlTextReader reader = new XmlTextReader(new StringReader(strModifiedContent));
            // With a null resolver, external entities and DTDs referenced by the form data are not
            // fetched.
            reader.XmlResolver = null;
            // Only the Reviewer of the reply is used; its Comments are ignored.
            ReviewWorkflowData item = (ReviewWorkflowData)currentSerializer.Deserialize(reader);
            // updateReviewTask, the last activity of eventDrivenActivity1, reads this value.
            Reviewer = item.Reviewer;

        }

        private void LogModified_MethodInvoking(object sender, EventArgs e)
        {
        }

        private void LogCancellation_MethodInvoking(object sender, EventArgs e)
        {
            // Sets the fixed description and outcome for a cancellation.
            HistoryDescription = "Workflow cancelled";
            HistoryOutcome = "Cancelled";
        }

        private void LogError_MethodInvoking(object sender, EventArgs e)
        {
            // Fault details go into the history: the message as the description and the stack
            // trace as the outcome.
            HistoryDescription = faultHandlerActivity1.Fault.Message;
            // The stack trace can be long, and it is stored whole as the outcome.
            HistoryOutcome = faultHandlerActivity1.Fault.StackTrace;
        }
        #endregion

        #region Private Helpers

        private void ErrorLogger_ExecuteCode(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Assigning a task to a login the site cannot resolve would fail, so an unresolved login
        /// is first added to the site users with an empty e-mail, name and notes.
        /// </summary>
        private void EnsureUserIsRecognized(string user)
        {
            // -1 means ResolvePrincipal found no principal for this login.
            if (GetUserIdFromName(WorkflowProperties.Web, user) == -1)
            {
                // Adds the login with an empty e-mail, name and notes.
                WorkflowProperties.Web.SiteUsers.Add(user, string.Empty, string.Empty, string.Empty);
            }
        }

        private int GetUserIdFromName(SPWeb site, string pstrUserName)
        {

            // Searches all principal types and sources without adding the principal. A null result
            // becomes -1, which callers treat as "not found".
            SPPrincipalInfo objSpPrincipal = SPUtility.ResolvePrincipal(site, pstrUserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);

            // An unresolved name gives -1 rather than throwing.
            if (objSpPrincipal == null)
                return -1;

            // Returns the ID of the resolved principal.
            return objSpPrincipal.PrincipalId;
        }

        /// <summary>
        /// Builds a "key=value | " list for the history outcome. Keys containing "-", such as field
        /// GUIDs like TaskStatusFieldId, are left out. Example: {Status=Completed} gives
        /// "Status=Completed | ".
        /// </summary>
        private string DumpHashtable(Hashtable table)
        {
            // An empty table gives an empty string.
            string dump = string.Empty;
            // Entries come in Hashtable enumeration order, which need not match the order of
            // insertion.
            foreach (DictionaryEntry entry in table)
            {
                if (!entry.Key.ToString().Contains("-"))
                {
                    // A null value is appended as empty text, so the entry reads "key= | ".
                    dump += entry.Key.ToString() + "=" + entry.Value + " | ";
                }
            }

            return dump;
        }

        #endregion

        #region SetItem Helpers

        private string GetFormattedSPUser(string pstrAssignedTo)
        {

            // The ID comes from ResolvePrincipal on the workflow's web.
            string strUserId = GetUserIdFromName(WorkflowProperties.Web, pstrAssignedTo).ToString();
            // Lookup/user field form "id;#login". An unresolved login gives "-1;#login".
            return strUserId + ";#" + pstrAssignedTo;

        }

        #region Item Status Methods

        /// <summary>
        /// Any outcome other than "Approval In Progress" leaves the item at "Approval Denied" and
        /// not runnable. The approval date and comments are stamped either way. The mail is then
        /// set to go from the reviewer to the file's author.
        /// </summary>
        private void SetItemStatus_ExecuteCode(object sender, EventArgs e)
        {
            // Logs the entry of this step.
            CreateWorkflowHistoryEntry("Entering: SetItemStatus_ExecuteCode", "Entering: SetItemStatus_ExecuteCode", string.Empty);
            SPListItem currentItem = this.WorkflowProperties.Item;
            string itemStatus = string.Empty;
            // Starts at denial and not runnable; only an exact "Approval In Progress" outcome
            // changes both.
            itemStatus = "Approval Denied";
            currentItem["Runable"] = false;
            if (WorkflowOutcome == "Approval In Progress")
            {
                // Example: an approved task gives Production and Runable true, while "Rejected"
                // gives Approval Denied and Runable false.
                itemStatus = "Production";
                currentItem["Runable"] = true;
            }

            // The same file-type rules as SetItemStatusToProduction.
            EnuFileType enuFileType = CommonFunctions.GetFileType(CommonFunctions.CombineUrl(currentItem.Web.Url, currentItem.Url));

            if (enuFileType == EnuFileType.TXR || enuFileType == EnuFileType.UTXR)
            {
                // Set for TXR and UTXR whatever the outcome, and cleared below when the review
                // process maps to DeveloperDefined.
                currentItem["RunnerRequired"] = true;

                // ToString() needs DataReviewProcess to hold a value; null throws.
                if (CommonFunctions.GetDataReviewProcessFromName(currentItem["DataReviewProcess"].ToString()) == EnuDataReviewProcess.DeveloperDefined)
                {
                    currentItem["RunnerRequired"] = false;
                }
                if (enuFileType == EnuFileType.UTXR)
                {
                    // Linked files are saved before this item's SystemUpdate below.
                    UpdateMultipleOrLinkedFilesMetadata();
                }
            }
            else if (enuFileType == EnuFileType.LTXR)
            {
                // The LTXR item's own RunnerRequired is left as it is.
                UpdateMultipleOrLinkedFilesMetadata();
            }

            // Records the chosen status in the outcome position.
            CreateWorkflowHistoryEntry("Item status set to: " + itemStatus, string.Empty, string.Empty);
            // The status, the approval date and the comments go into the single SystemUpdate
            // below.
            currentItem["Status"] = itemStatus;
            currentItem["ApprovalDate"] = DateTime.Now;
            currentItem["Comments"] = WorkflowComments;
            // Saves the fields without a new version and without changing Modified/Editor.
            currentItem.SystemUpdate(false);
            SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            // The reviewer in the item's Reviewer field becomes the sender.
            SPUser reviewerSPUser = SPCommonFunctions.GetUser(WorkflowProperties.Item, WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // sendEmailNotification runs later as the last top-level activity, using these
            // addresses.
            sendEmailNotification.From = reviewerSPUser.Email;
            // Uses File.Author, so this needs a document item.
            sendEmailNotification.To = WorkflowProperties.Item.File.Author.Email;
            // Logs the exit of this step.
            CreateWorkflowHistoryEntry("Exiting: SetItemStatus_ExecuteCode", "Exiting: SetItemStatus_ExecuteCode", string.Empty);
        }


        //This method is only for Multiple SHTTLS or Link files
        private void UpdateMultipleOrLinkedFilesMetadata()
        {
            // Logs the entry of this step.
            CreateWorkflowHistoryEntry("Entering: UpdateMultipleOrLinkedFilesMetadata", "Entering: UpdateMultipleOrLinkedFilesMetadata", string.Empty);
            // Parses the workflow item's own file, which lists the files linked to it.
            XmlDocument xmlDocument = ReadXML();

            string strXPath = string.Empty;

            // Relative to the document node, this selects the MultiplralneDorFiles children of a
            // DocumentElement root.
            strXPath = "DocumentElement/MultiplralneDorFiles";

            // Returns an empty list when no node matches, and the loop then does nothing.
            XmlNodeList docNodes = xmlDocument.SelectNodes(strXPath);

            string strFilePath = string.Empty;
            SPListItem currentListItem = null;

            foreach (XmlNode pxmlChildNode in docNodes)
            {
                // Entries with no child nodes are skipped. An entry that has children but no
                // FilePath element throws on the next line.
                if (pxmlChildNode.ChildNodes.Count != 0)
                {
                    // The FilePath element's inner text is the path passed to GetListItem.
                    strFilePath = pxmlChildNode["FilePath"].InnerText;
                    if (!string.IsNullOrEmpty(strFilePath))
                    {
                        // GetListItem throws if the listed path does not exist in this web.
                        currentListItem = WorkflowProperties.Web.GetListItem(strFilePath);
                        // Each listed file gets the same RunnerRequired rule as a TXR item.
                        currentListItem["RunnerRequired"] = true;
                        // The listed file's DataReviewProcess must hold a value, because
                        // ToString() throws on null.
                        if (CommonFunctions.GetDataReviewProcessFromName(currentListItem["DataReviewProcess"].ToString()) == EnuDataReviewProcess.DeveloperDefined)
                        {
                            currentListItem["RunnerRequired"] = false;
                        }
                        // Each linked file is saved one by one, so a later throw leaves earlier
                        // files already updated.
                        currentListItem.SystemUpdate(false);

                        // Cleared so each iteration starts without a previous item.
                        currentListItem = null;
                    }

                }

            }
            // Logs the exit of this step.
            CreateWorkflowHistoryEntry("Exiting: UpdateMultipleOrLinkedFilesMetadata", "Exiting: UpdateMultipleOrLinkedFilesMetadata", string.Empty);
        }

        /// <summary>
        /// Copies one review process name onto every file listed in the item's XML. The XML rules
        /// are the same as in UpdateMultipleOrLinkedFilesMetadata.
        /// </summary>
        private void UpdateMultipleOrLinkedFilesDataReviewProcess(string pstrDataReviewProcess)
        {
            // This entry is logged with the same text as UpdateMultipleOrLinkedFilesMetadata.
            CreateWorkflowHistoryEntry("Entering: UpdateMultipleOrLinkedFilesMetadata", "Entering: UpdateMultipleOrLinkedFilesMetadata", string.Empty);
            // Parses the workflow item's own file, as in UpdateMultipleOrLinkedFilesMetadata.
            XmlDocument xmlDocument = ReadXML();

            string strXPath = string.Empty;

            strXPath = "DocumentElement/MultiplralneDorFiles";

            // Returns an empty list when no node matches.
            XmlNodeList docNodes = xmlDocument.SelectNodes(strXPath);

            string strFilePath = string.Empty;
            SPListItem currentListItem = null;

            foreach (XmlNode pxmlChildNode in docNodes)
            {
                if (pxmlChildNode.ChildNodes.Count != 0)
                {
                    // The FilePath element's inner text is the path passed to GetListItem.
                    strFilePath = pxmlChildNode["FilePath"].InnerText;
                    if (!string.IsNullOrEmpty(strFilePath))
                    {
                        // GetListItem throws if the path does not exist in this web.
                        currentListItem = WorkflowProperties.Web.GetListItem(strFilePath);
                        // Overwrites any review process name the linked file had before.
                        currentListItem["DataReviewProcess"] = pstrDataReviewProcess;
                        // Saves each linked file on its own.
                        currentListItem.SystemUpdate(false);

                        currentListItem = null;
                    }

                }

            }

        }

        //This method is only for Multiple SHTTLS or Link files
        private XmlDocument ReadXML()
        {
            // Logs the entry of this step.
            CreateWorkflowHistoryEntry("Entering: ReadXML", "Entering: ReadXML", string.Empty);
            // The full URL of the workflow item, from which its file content is read.
            string strFilePath = CommonFunctions.CombineUrl(WorkflowProperties.Web.Url, WorkflowProperties.Item.Url);
            // The stream comes from SPCommonFunctions.GetFile for that URL.
            Stream fileStream = SPCommonFunctions.GetFile(WorkflowProperties.Web.Url, strFilePath);
            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities named in the
            // uploaded file.
            xmlDocument.XmlResolver = null;
            // Content that is not well-formed XML throws here, and the fault handler catches it.
            xmlDocument.Load(fileStream);
            // Logs the exit of this step.
            CreateWorkflowHistoryEntry("Exiting: ReadXML", "Exiting: ReadXML", string.Empty);
            return xmlDocument;
        }
        #endregion
        #endregion

        #region SendEmail

        private void InvokeWebserviceGetSitePrefrence_Invoking(object sender, InvokeWebServiceEventArgs e)
        {
            // The proxy URL is set under elevated privileges so the service call runs as the
            // application-pool account rather than the current user.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                WSSiteConfiguration.WSSiteConfiguration currenctContext = (WSSiteConfiguration.WSSiteConfiguration)e.WebServiceProxy;
                // Points the proxy at the service under this site's _vti_bin, so the call goes to
                // the current site's service rather than a fixed default address.
                currenctContext.Url = this.CombineUrl(this.SiteURL, "/_vti_bin/Talberen.ralneDor/WSSiteConfiguration.asmx");

            });
        }

        private void CreateMailForAutomaticApproval_ExeCuteCode(object sender, EventArgs e)
        {
        }

        private string CombineUrl(string path1, string path2)
        {
            return (path1.TrimEnd('/') + '/' + path2.TrimStart('/'));
        }
        #endregion

        #region "5.3.4.1 Audit Logging"

        /// <summary>
        /// Purpose: Create the workflow history entry
        /// </summary>
        private void CreateWorkflowHistoryEntry(string outcome, string description, string otherData)
        {
            // Every history entry is written against the item's full URL. Each call makes a
            // service round trip, so the Entering/Exiting pairs add cost on every step.
            string destFileURL = CommonFunctions.CombineUrl(WorkflowProperties.Web.Url, WorkflowProperties.Item.Url);
            // The arguments are passed in the order outcome, description, otherData, and most
            // callers pass the same text for the first two.
            SPCommonFunctions.WriteToWorkflowHistory(WorkflowProperties.Web.Url, destFileURL, outcome, description, otherData);
        }
        #endregion

        #region Designer generated code

        /// <summary>
        /// The root runs onWorkflowActivated1, then ifElseActivity3, then sendEmailNotification,
        /// with a cancellation handler and fault handlers attached. In the main branch,
        /// ifElseActivity2 runs the data task only when its rule branch does not hold, and
        /// ifElseActivity1 runs the review task only when the CheckSitePrefrence branch does not
        /// hold. Each task scope enables a modification form, loops on task changes, completes the
        /// task and logs the completion. The task activities share "Review Task Token" or
        /// "DataTaskToken".
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            ActivityBind logTaskChangedDescriptionBind = new ActivityBind();
            ActivityBind logTaskChangedOutcomeBind = new ActivityBind();
            ActivityBind logTaskChangedUserBind = new ActivityBind();
            ActivityBind reviewTaskAfterBind = new ActivityBind();
            ActivityBind reviewTaskBeforeBind = new ActivityBind();
            CorrelationToken reviewTaskToken = new CorrelationToken();
            ActivityBind reviewTaskExecutorBind = new ActivityBind();
            ActivityBind reviewTaskChangedIdBind = new ActivityBind();
            ActivityBind logDataTaskChangedDescriptionBind = new ActivityBind();
            ActivityBind logDataTaskChangedOutcomeBind = new ActivityBind();
            ActivityBind logDataTaskChangedUserBind = new ActivityBind();
            ActivityBind dataTaskAfterBind = new ActivityBind();
            ActivityBind dataTaskBeforeBind = new ActivityBind();
            CorrelationToken dataTaskChangedToken = new CorrelationToken();
            ActivityBind dataTaskExecutorBind = new ActivityBind();
            ActivityBind dataTaskChangedIdBind = new ActivityBind();
            ActivityBind updateReviewTaskIdBind = new ActivityBind();
            SPWorkflowTaskProperties updateReviewTaskProperties = new SPWorkflowTaskProperties();
            ActivityBind logModifiedDescriptionBind = new ActivityBind();
            ActivityBind logModifiedOutcomeBind = new ActivityBind();
            ActivityBind logModifiedUserBind = new ActivityBind();
            ActivityBind modifiedUserBind = new ActivityBind();
            ActivityBind modifiedContextBind = new ActivityBind();
            CorrelationToken modificationToken = new CorrelationToken();
            CorrelationToken updateDataTaskToken = new CorrelationToken();
            ActivityBind updateDataTaskIdBind = new ActivityBind();
            ActivityBind updateDataTaskPropertiesBind = new ActivityBind();
            ActivityBind logDataModifiedDescriptionBind = new ActivityBind();
            ActivityBind logDataModifiedOutcomeBind = new ActivityBind();
            ActivityBind logDataModifiedUserBind = new ActivityBind();
            ActivityBind dataModifiedContextBind = new ActivityBind();
            CorrelationToken dataModifiedToken = new CorrelationToken();
            ActivityBind logCompletedDescriptionBind = new ActivityBind();
            ActivityBind logCompletedOutcomeBind = new ActivityBind();
            ActivityBind logCompletedUserBind = new ActivityBind();
            ActivityBind completeReviewTaskIdBind = new ActivityBind();
            ActivityBind completeReviewTaskOutcomeBind = new ActivityBind();
            RuleConditionReference taskNotCompleteCondition = new RuleConditionReference();
            ActivityBind enableModificationContextBind = new ActivityBind();
            ActivityBind logDataTaskCompletedDescriptionBind = new ActivityBind();
            ActivityBind logDataTaskCompletedOutcomeBind = new ActivityBind();
            ActivityBind logDataTaskCompletedUserBind = new ActivityBind();
            CorrelationToken completeDataTaskToken = new CorrelationToken();
            ActivityBind completeDataTaskIdBind = new ActivityBind();
            ActivityBind completeDataTaskOutcomeBind = new ActivityBind();
            RuleConditionReference dataTaskCompleteCondition = new RuleConditionReference();
            ActivityBind enableDataModificationContextBind = new ActivityBind();
            CorrelationToken enableDataModificationToken = new CorrelationToken();
            ActivityBind logTaskCreatedDescriptionBind = new ActivityBind();
            ActivityBind logTaskCreatedOutcomeBind = new ActivityBind();
            ActivityBind logTaskCreatedUserBind = new ActivityBind();
            ActivityBind createReviewTaskIdBind = new ActivityBind();
            ActivityBind createReviewTaskPropertiesBind = new ActivityBind();
            CorrelationToken createDataTaskToken = new CorrelationToken();
            ActivityBind createDataTaskIdBind = new ActivityBind();
            ActivityBind createDataTaskPropertiesBind = new ActivityBind();
            RuleConditionReference checkSitePreferenceCondition = new RuleConditionReference();
            RuleConditionReference checkDataReviewCondition = new RuleConditionReference();
            ActivityBind logErrorDescriptionBind = new ActivityBind();
            ActivityBind logErrorOutcomeBind = new ActivityBind();
            ActivityBind logErrorUserBind = new ActivityBind();
            ActivityBind logActivatedDescriptionBind = new ActivityBind();
            ActivityBind logActivatedOutcomeBind = new ActivityBind();
            ActivityBind logActivatedUserBind = new ActivityBind();
            ActivityBind logCancellationDescriptionBind = new ActivityBind();
            ActivityBind logCancellationOutcomeBind = new ActivityBind();
            RuleConditionReference msAccessCondition = new RuleConditionReference();
            CorrelationToken workflowToken = new CorrelationToken();
            ActivityBind workflowPropertiesBind = new ActivityBind();
            this.logTaskChanged = new LogToHistoryListActivity();
            this.onReviewTaskChanged = new OnTaskChanged();
            this.logToHistoryListActivity3 = new LogToHistoryListActivity();
            this.onTaskChanged1 = new OnTaskChanged();
            this.updateReviewTask = new UpdateTask();
            this.logModified = new LogToHistoryListActivity();
            this.onWorkflowModified1 = new OnWorkflowModified();
            this.sequenceActivity2 = new SequenceActivity();
            this.updateTask1 = new UpdateTask();
            this.logToHistoryListActivity2 = new LogToHistoryListActivity();
            this.onWorkflowModified2 = new OnWorkflowModified();
            this.sequenceActivity4 = new SequenceActivity();
            this.eventDrivenActivity1 = new EventDrivenActivity();
            this.logCompleted = new LogToHistoryListActivity();
            this.completeReviewTask = new CompleteTask();
            this.whileActivity1 = new WhileActivity();
            this.enableWorkflowModification1 = new EnableWorkflowModification();
            this.eventDrivenActivity2 = new EventDrivenActivity();
            this.logToHistoryListActivity1 = new LogToHistoryListActivity();
            this.completeDataTask = new CompleteTask();
            this.whileActivity2 = new WhileActivity();
            this.enableWorkflowModification2 = new EnableWorkflowModification();
            this.eventHandlersActivity1 = new EventHandlersActivity();
            this.sequenceActivity1 = new SequenceActivity();
            this.eventHandlersActivity2 = new EventHandlersActivity();
            this.sequenceActivity3 = new SequenceActivity();
            this.setItemStatusAndCreateMail = new CodeActivity();
            this.eventHandlingScopeActivity1 = new EventHandlingScopeActivity();
            this.logTaskCreated = new LogToHistoryListActivity();
            this.createReviewTask = new CreateTaskWithContentType();
            this.CreateMailForAutomaticApproval = new CodeActivity();
            this.eventHandlingScopeActivity2 = new EventHandlingScopeActivity();
            this.createDataCollectorTask = new CreateTaskWithContentType();
            this.ifElseBranchActivity2 = new IfElseBranchActivity();
            this.ifElseBranchActivity1 = new IfElseBranchActivity();
            this.ifElseBranchActivity4 = new IfElseBranchActivity();
            this.ifElseBranchActivity3 = new IfElseBranchActivity();
            this.terminateActivity1 = new TerminateActivity();
            this.logError = new LogToHistoryListActivity();
            this.errorLogger = new CodeActivity();
            this.ifElseActivity1 = new IfElseActivity();
            this.setStatusToReview = new CodeActivity();
            this.ifElseActivity2 = new IfElseActivity();
            this.logActivated = new LogToHistoryListActivity();
            this.SetItemRunablePropertyToFalse = new CodeActivity();
            this.SetRunableForAccess = new CodeActivity();
            this.faultHandlerActivity1 = new FaultHandlerActivity();
            this.logCancellation = new LogToHistoryListActivity();
            this.ifElseBranchActivity6 = new IfElseBranchActivity();
            this.ifElseBranchActivity5 = new IfElseBranchActivity();
            this.faultHandlersActivity1 = new FaultHandlersActivity();
            this.cancellationHandlerActivity1 = new CancellationHandlerActivity();
            this.sendEmailNotification = new SendEmail();
            this.ifElseActivity3 = new IfElseActivity();
            this.onWorkflowActivated1 = new OnWorkflowActivated();
            // 
            // logTaskChanged
            // 
            this.logTaskChanged.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logTaskChanged.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logTaskChangedDescriptionBind.Name = "ShuttleReview";
            logTaskChangedDescriptionBind.Path = "HistoryDescription";
            logTaskChangedOutcomeBind.Name = "ShuttleReview";
            logTaskChangedOutcomeBind.Path = "HistoryOutcome";
            this.logTaskChanged.Name = "logTaskChanged";
            this.logTaskChanged.OtherData = "";
            logTaskChangedUserBind.Name = "ShuttleReview";
            logTaskChangedUserBind.Path = "IntUserID";
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logTaskChangedDescriptionBind);
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logTaskChangedOutcomeBind);
            this.logTaskChanged.SetBinding(LogToHistoryListActivity.UserIdProperty, logTaskChangedUserBind);
            // 
            // onReviewTaskChanged
            // 
            reviewTaskAfterBind.Name = "ShuttleReview";
            reviewTaskAfterBind.Path = "TaskAfterProperties";
            reviewTaskBeforeBind.Name = "ShuttleReview";
            reviewTaskBeforeBind.Path = "TaskBeforeProperties";
            reviewTaskToken.Name = "Review Task Token";
            reviewTaskToken.OwnerActivityName = "ShuttleReview";
            this.onReviewTaskChanged.CorrelationToken = reviewTaskToken;
            reviewTaskExecutorBind.Name = "ShuttleReview";
            reviewTaskExecutorBind.Path = "ExecutingUser";
            this.onReviewTaskChanged.Name = "onReviewTaskChanged";
            reviewTaskChangedIdBind.Name = "ShuttleReview";
            reviewTaskChangedIdBind.Path = "TaskId";
            this.onReviewTaskChanged.Invoked += new System.EventHandler<ExternalDataEventArgs>(this.OnReviewTaskChanged_Invoked);
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.AfterPropertiesProperty, reviewTaskAfterBind);
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.BeforePropertiesProperty, reviewTaskBeforeBind);
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.ExecutorProperty, reviewTaskExecutorBind);
            this.onReviewTaskChanged.SetBinding(OnTaskChanged.TaskIdProperty, reviewTaskChangedIdBind);
            // 
            // logToHistoryListActivity3
            // 
            this.logToHistoryListActivity3.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity3.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logDataTaskChangedDescriptionBind.Name = "ShuttleReview";
            logDataTaskChangedDescriptionBind.Path = "HistoryDescription";
            logDataTaskChangedOutcomeBind.Name = "ShuttleReview";
            logDataTaskChangedOutcomeBind.Path = "HistoryOutcome";
            this.logToHistoryListActivity3.Name = "logToHistoryListActivity3";
            this.logToHistoryListActivity3.OtherData = "";
            logDataTaskChangedUserBind.Name = "ShuttleReview";
            logDataTaskChangedUserBind.Path = "IntUserID";
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logDataTaskChangedDescriptionBind);
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logDataTaskChangedOutcomeBind);
            this.logToHistoryListActivity3.SetBinding(LogToHistoryListActivity.UserIdProperty, logDataTaskChangedUserBind);
            // 
            // onTaskChanged1
            // 
            dataTaskAfterBind.Name = "ShuttleReview";
            dataTaskAfterBind.Path = "DatataskAfterProperties";
            dataTaskBeforeBind.Name = "ShuttleReview";
            dataTaskBeforeBind.Path = "DatataskBeforeProperties";
            dataTaskChangedToken.Name = "DataTaskToken";
            dataTaskChangedToken.OwnerActivityName = "ShuttleReview";
            this.onTaskChanged1.CorrelationToken = dataTaskChangedToken;
            dataTaskExecutorBind.Name = "ShuttleReview";
            dataTaskExecutorBind.Path = "ExecutingUser";
            this.onTaskChanged1.Name = "onTaskChanged1";
            dataTaskChangedIdBind.Name = "ShuttleReview";
            dataTaskChangedIdBind.Path = "GudDataTaskId";
            this.onTaskChanged1.Invoked += new System.EventHandler<ExternalDataEventArgs>(this.OnDataTaskChanged_Invoked);
            this.onTaskChanged1.SetBinding(OnTaskChanged.BeforePropertiesProperty, dataTaskBeforeBind);
            this.onTaskChanged1.SetBinding(OnTaskChanged.ExecutorProperty, dataTaskExecutorBind);
            this.onTaskChanged1.SetBinding(OnTaskChanged.TaskIdProperty, dataTaskChangedIdBind);
            this.onTaskChanged1.SetBinding(OnTaskChanged.AfterPropertiesProperty, dataTaskAfterBind);
            // 
            // updateReviewTask
            // 
            this.updateReviewTask.CorrelationToken = reviewTaskToken;
            this.updateReviewTask.Name = "updateReviewTask";
            updateReviewTaskIdBind.Name = "ShuttleReview";
            updateReviewTaskIdBind.Path = "TaskId";
            updateReviewTaskProperties.AssignedTo = null;
            updateReviewTaskProperties.Description = null;
            updateReviewTaskProperties.DueDate = new System.DateTime(((long)(0)));
            updateReviewTaskProperties.EmailBody = null;
            updateReviewTaskProperties.HasCustomEmailBody = false;
            updateReviewTaskProperties.OnBehalfEmail = null;
            updateReviewTaskProperties.OnBehalfReason = null;
            updateReviewTaskProperties.PercentComplete = 0F;
            updateReviewTaskProperties.SendEmailNotification = true;
            updateReviewTaskProperties.StartDate = new System.DateTime(((long)(0)));
            updateReviewTaskProperties.TaskItemId = -1;
            updateReviewTaskProperties.TaskType = 0;
            updateReviewTaskProperties.Title = null;
            this.updateReviewTask.TaskProperties = updateReviewTaskProperties;
            this.updateReviewTask.MethodInvoking += new System.EventHandler(this.UpdateReviewTask_MethodInvoking);
            this.updateReviewTask.SetBinding(UpdateTask.TaskIdProperty, updateReviewTaskIdBind);
            // 
            // logModified
            // 
            this.logModified.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logModified.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logModifiedDescriptionBind.Name = "ShuttleReview";
            logModifiedDescriptionBind.Path = "HistoryDescription";
            logModifiedOutcomeBind.Name = "ShuttleReview";
            logModifiedOutcomeBind.Path = "HistoryOutcome";
            this.logModified.Name = "logModified";
            this.logModified.OtherData = "";
            logModifiedUserBind.Name = "ShuttleReview";
            logModifiedUserBind.Path = "IntUserID";
            this.logModified.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logModifiedDescriptionBind);
            this.logModified.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logModifiedOutcomeBind);
            this.logModified.SetBinding(LogToHistoryListActivity.UserIdProperty, logModifiedUserBind);
            // 
            // onWorkflowModified1
            // 
            modifiedUserBind.Name = "ShuttleReview";
            modifiedUserBind.Path = "ExecutingUser";
            modifiedContextBind.Name = "ShuttleReview";
            modifiedContextBind.Path = "ModificationContextData";
            modificationToken.Name = "modificationToken";
            modificationToken.OwnerActivityName = "eventHandlingScopeActivity1";
            this.onWorkflowModified1.CorrelationToken = modificationToken;
            this.onWorkflowModified1.ModificationId = new System.Guid("2cf5729a-a00e-45ca-a624-bd991bd4ab2f");
            this.onWorkflowModified1.Name = "onWorkflowModified1";
            this.onWorkflowModified1.Invoked += new System.EventHandler<ExternalDataEventArgs>(this.OnWorkflowModified1_Invoked);
            this.onWorkflowModified1.SetBinding(OnWorkflowModified.ContextDataProperty, modifiedContextBind);
            this.onWorkflowModified1.SetBinding(OnWorkflowModified.UserProperty, modifiedUserBind);
            // 
            // sequenceActivity2
            // 
            this.sequenceActivity2.Activities.Add(this.onReviewTaskChanged);
            this.sequenceActivity2.Activities.Add(this.logTaskChanged);
            this.sequenceActivity2.Name = "sequenceActivity2";
            // 
            // updateTask1
            // 
            updateDataTaskToken.Name = "DataTaskToken";
            updateDataTaskToken.OwnerActivityName = "ShuttleReview";
            this.updateTask1.CorrelationToken = updateDataTaskToken;
            this.updateTask1.Name = "updateTask1";
            updateDataTaskIdBind.Name = "ShuttleReview";
            updateDataTaskIdBind.Path = "GudDataTaskId";
            updateDataTaskPropertiesBind.Name = "ShuttleReview";
            updateDataTaskPropertiesBind.Path = "DatataskProperties";
            this.updateTask1.SetBinding(UpdateTask.TaskPropertiesProperty, updateDataTaskPropertiesBind);
            this.updateTask1.SetBinding(UpdateTask.TaskIdProperty, updateDataTaskIdBind);
            // 
            // logToHistoryListActivity2
            // 
            this.logToHistoryListActivity2.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity2.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logDataModifiedDescriptionBind.Name = "ShuttleReview";
            logDataModifiedDescriptionBind.Path = "HistoryDescription";
            logDataModifiedOutcomeBind.Name = "ShuttleReview";
            logDataModifiedOutcomeBind.Path = "HistoryOutcome";
            this.logToHistoryListActivity2.Name = "logToHistoryListActivity2";
            this.logToHistoryListActivity2.OtherData = "";
            logDataModifiedUserBind.Name = "ShuttleReview";
            logDataModifiedUserBind.Path = "IntUserID";
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logDataModifiedDescriptionBind);
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logDataModifiedOutcomeBind);
            this.logToHistoryListActivity2.SetBinding(LogToHistoryListActivity.UserIdProperty, logDataModifiedUserBind);
            // 
            // onWorkflowModified2
            // 
            dataModifiedContextBind.Name = "ShuttleReview";
            dataModifiedContextBind.Path = "StrModificationContextData";
            dataModifiedToken.Name = "DatamodificationToken";
            dataModifiedToken.OwnerActivityName = "eventHandlingScopeActivity2";
            this.onWorkflowModified2.CorrelationToken = dataModifiedToken;
            this.onWorkflowModified2.ModificationId = new System.Guid("72c24046-4011-4c00-a5b0-fff44ff085d9");
            this.onWorkflowModified2.Name = "onWorkflowModified2";
            this.onWorkflowModified2.SetBinding(OnWorkflowModified.ContextDataProperty, dataModifiedContextBind);
            // 
            // sequenceActivity4
            // 
            this.sequenceActivity4.Activities.Add(this.onTaskChanged1);
            this.sequenceActivity4.Activities.Add(this.logToHistoryListActivity3);
            this.sequenceActivity4.Name = "sequenceActivity4";
            // 
            // eventDrivenActivity1
            // 
            this.eventDrivenActivity1.Activities.Add(this.onWorkflowModified1);
            this.eventDrivenActivity1.Activities.Add(this.logModified);
            this.eventDrivenActivity1.Activities.Add(this.updateReviewTask);
            this.eventDrivenActivity1.Name = "eventDrivenActivity1";
            // 
            // logCompleted
            // 
            this.logCompleted.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logCompleted.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logCompletedDescriptionBind.Name = "ShuttleReview";
            logCompletedDescriptionBind.Path = "HistoryDescription";
            logCompletedOutcomeBind.Name = "ShuttleReview";
            logCompletedOutcomeBind.Path = "HistoryOutcome";
            this.logCompleted.Name = "logCompleted";
            this.logCompleted.OtherData = "";
            logCompletedUserBind.Name = "ShuttleReview";
            logCompletedUserBind.Path = "IntUserID";
            this.logCompleted.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logCompletedDescriptionBind);
            this.logCompleted.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logCompletedOutcomeBind);
            this.logCompleted.SetBinding(LogToHistoryListActivity.UserIdProperty, logCompletedUserBind);
            // 
            // completeReviewTask
            // 
            this.completeReviewTask.CorrelationToken = reviewTaskToken;
            this.completeReviewTask.Name = "completeReviewTask";
            completeReviewTaskIdBind.Name = "ShuttleReview";
            completeReviewTaskIdBind.Path = "TaskId";
            completeReviewTaskOutcomeBind.Name = "ShuttleReview";
            completeReviewTaskOutcomeBind.Path = "StrTaskOutcome";
            this.completeReviewTask.MethodInvoking += new System.EventHandler(this.CompleteReviewTask_MethodInvoking);
            this.completeReviewTask.SetBinding(CompleteTask.TaskIdProperty, completeReviewTaskIdBind);
            this.completeReviewTask.SetBinding(CompleteTask.TaskOutcomeProperty, completeReviewTaskOutcomeBind);
            // 
            // whileActivity1
            // 
            this.whileActivity1.Activities.Add(this.sequenceActivity2);
            taskNotCompleteCondition.ConditionName = "Task Not Complete";
            this.whileActivity1.Condition = taskNotCompleteCondition;
            this.whileActivity1.Name = "whileActivity1";
            // 
            // enableWorkflowModification1
            // 
            enableModificationContextBind.Name = "ShuttleReview";
            enableModificationContextBind.Path = "ModificationContextData";
            this.enableWorkflowModification1.CorrelationToken = modificationToken;
            this.enableWorkflowModification1.ModificationId = new System.Guid("2cf5729a-a00e-45ca-a624-bd991bd4ab2f");
            this.enableWorkflowModification1.Name = "enableWorkflowModification1";
            this.enableWorkflowModification1.MethodInvoking += new System.EventHandler(this.EnableWorkflowModification1_MethodInvoking);
            this.enableWorkflowModification1.SetBinding(EnableWorkflowModification.ContextDataProperty, enableModificationContextBind);
            // 
            // eventDrivenActivity2
            // 
            this.eventDrivenActivity2.Activities.Add(this.onWorkflowModified2);
            this.eventDrivenActivity2.Activities.Add(this.logToHistoryListActivity2);
            this.eventDrivenActivity2.Activities.Add(this.updateTask1);
            this.eventDrivenActivity2.Name = "eventDrivenActivity2";
            // 
            // logToHistoryListActivity1
            // 
            this.logToHistoryListActivity1.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logToHistoryListActivity1.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logDataTaskCompletedDescriptionBind.Name = "ShuttleReview";
            logDataTaskCompletedDescriptionBind.Path = "HistoryDescription";
            logDataTaskCompletedOutcomeBind.Name = "ShuttleReview";
            logDataTaskCompletedOutcomeBind.Path = "HistoryOutcome";
            this.logToHistoryListActivity1.Name = "logToHistoryListActivity1";
            this.logToHistoryListActivity1.OtherData = "";
            logDataTaskCompletedUserBind.Name = "ShuttleReview";
            logDataTaskCompletedUserBind.Path = "IntUserID";
            this.logToHistoryListActivity1.MethodInvoking += new System.EventHandler(this.LogDataTaskCompleted_MethodInvoking);
            this.logToHistoryListActivity1.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logDataTaskCompletedDescriptionBind);
            this.logToHistoryListActivity1.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logDataTaskCompletedOutcomeBind);
            this.logToHistoryListActivity1.SetBinding(LogToHistoryListActivity.UserIdProperty, logDataTaskCompletedUserBind);
            // 
            // completeDataTask
            // 
            completeDataTaskToken.Name = "DataTaskToken";
            completeDataTaskToken.OwnerActivityName = "ShuttleReview";
            this.completeDataTask.CorrelationToken = completeDataTaskToken;
            this.completeDataTask.Name = "completeDataTask";
            completeDataTaskIdBind.Name = "ShuttleReview";
            completeDataTaskIdBind.Path = "GudDataTaskId";
            completeDataTaskOutcomeBind.Name = "ShuttleReview";
            completeDataTaskOutcomeBind.Path = "DatataskOutcome";
            this.completeDataTask.MethodInvoking += new System.EventHandler(this.CompleteDataTask_MethodInvoking);
            this.completeDataTask.SetBinding(CompleteTask.TaskOutcomeProperty, completeDataTaskOutcomeBind);
            this.completeDataTask.SetBinding(CompleteTask.TaskIdProperty, completeDataTaskIdBind);
            // 
            // whileActivity2
            // 
            this.whileActivity2.Activities.Add(this.sequenceActivity4);
            dataTaskCompleteCondition.ConditionName = "DataTaskComplete";
            this.whileActivity2.Condition = dataTaskCompleteCondition;
            this.whileActivity2.Name = "whileActivity2";
            // 
            // enableWorkflowModification2
            // 
            enableDataModificationContextBind.Name = "ShuttleReview";
            enableDataModificationContextBind.Path = "DatamodificationContextData";
            enableDataModificationToken.Name = "DatamodificationToken";
            enableDataModificationToken.OwnerActivityName = "eventHandlingScopeActivity2";
            this.enableWorkflowModification2.CorrelationToken = enableDataModificationToken;
            this.enableWorkflowModification2.ModificationId = new System.Guid("72c24046-4011-4c00-a5b0-fff44ff085d9");
            this.enableWorkflowModification2.Name = "enableWorkflowModification2";
            this.enableWorkflowModification2.MethodInvoking += new System.EventHandler(this.EnableWorkflowModification2_MethodInvoking);
            this.enableWorkflowModification2.SetBinding(EnableWorkflowModification.ContextDataProperty, enableDataModificationContextBind);
            // 
            // eventHandlersActivity1
            // 
            this.eventHandlersActivity1.Activities.Add(this.eventDrivenActivity1);
            this.eventHandlersActivity1.Name = "eventHandlersActivity1";
            // 
            // sequenceActivity1
            // 
            this.sequenceActivity1.Activities.Add(this.enableWorkflowModification1);
            this.sequenceActivity1.Activities.Add(this.whileActivity1);
            this.sequenceActivity1.Activities.Add(this.completeReviewTask);
            this.sequenceActivity1.Activities.Add(this.logCompleted);
            this.sequenceActivity1.Name = "sequenceActivity1";
            // 
            // eventHandlersActivity2
            // 
            this.eventHandlersActivity2.Activities.Add(this.eventDrivenActivity2);
            this.eventHandlersActivity2.Name = "eventHandlersActivity2";
            // 
            // sequenceActivity3
            // 
            this.sequenceActivity3.Activities.Add(this.enableWorkflowModification2);
            this.sequenceActivity3.Activities.Add(this.whileActivity2);
            this.sequenceActivity3.Activities.Add(this.completeDataTask);
            this.sequenceActivity3.Activities.Add(this.logToHistoryListActivity1);
            this.sequenceActivity3.Name = "sequenceActivity3";
            // 
            // setItemStatusAndCreateMail
            // 
            this.setItemStatusAndCreateMail.Name = "setItemStatusAndCreateMail";
            this.setItemStatusAndCreateMail.ExecuteCode += new System.EventHandler(this.SetItemStatus_ExecuteCode);
            // 
            // eventHandlingScopeActivity1
            // 
            this.eventHandlingScopeActivity1.Activities.Add(this.sequenceActivity1);
            this.eventHandlingScopeActivity1.Activities.Add(this.eventHandlersActivity1);
            this.eventHandlingScopeActivity1.Name = "eventHandlingScopeActivity1";
            // 
            // logTaskCreated
            // 
            this.logTaskCreated.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logTaskCreated.EventId = SPWorkflowHistoryEventType.TaskCreated;
            logTaskCreatedDescriptionBind.Name = "ShuttleReview";
            logTaskCreatedDescriptionBind.Path = "HistoryDescription";
            logTaskCreatedOutcomeBind.Name = "ShuttleReview";
            logTaskCreatedOutcomeBind.Path = "HistoryOutcome";
            this.logTaskCreated.Name = "logTaskCreated";
            this.logTaskCreated.OtherData = "";
            logTaskCreatedUserBind.Name = "ShuttleReview";
            logTaskCreatedUserBind.Path = "IntUserID";
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logTaskCreatedDescriptionBind);
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logTaskCreatedOutcomeBind);
            this.logTaskCreated.SetBinding(LogToHistoryListActivity.UserIdProperty, logTaskCreatedUserBind);
            // 
            // createReviewTask
            // 
            this.createReviewTask.ContentTypeId = "0x010801007A95C51BA37A4E70BEF78613594AADC0";
            this.createReviewTask.CorrelationToken = reviewTaskToken;
            this.createReviewTask.ListItemId = -1;
            this.createReviewTask.Name = "createReviewTask";
            this.createReviewTask.SpecialPermissions = null;
            createReviewTaskIdBind.Name = "ShuttleReview";
            createReviewTaskIdBind.Path = "TaskId";
            createReviewTaskPropertiesBind.Name = "ShuttleReview";
            createReviewTaskPropertiesBind.Path = "TaskProperties";
            this.createReviewTask.MethodInvoking += new System.EventHandler(this.CreateReviewTask_MethodInvoking);
            this.createReviewTask.SetBinding(CreateTaskWithContentType.TaskIdProperty, createReviewTaskIdBind);
            this.createReviewTask.SetBinding(CreateTaskWithContentType.TaskPropertiesProperty, createReviewTaskPropertiesBind);
            // 
            // CreateMailForAutomaticApproval
            // 
            this.CreateMailForAutomaticApproval.Name = "CreateMailForAutomaticApproval";
            this.CreateMailForAutomaticApproval.ExecuteCode += new System.EventHandler(this.CreateMailForAutomaticApproval_ExeCuteCode);
            // 
            // eventHandlingScopeActivity2
            // 
            this.eventHandlingScopeActivity2.Activities.Add(this.sequenceActivity3);
            this.eventHandlingScopeActivity2.Activities.Add(this.eventHandlersActivity2);
            this.eventHandlingScopeActivity2.Name = "eventHandlingScopeActivity2";
            // 
            // createDataCollectorTask
            // 
            this.createDataCollectorTask.ContentTypeId = "0x01080100C0A286C619074f97851F1FACF3A91752";
            createDataTaskToken.Name = "DataTaskToken";
            createDataTaskToken.OwnerActivityName = "ShuttleReview";
            this.createDataCollectorTask.CorrelationToken = createDataTaskToken;
            this.createDataCollectorTask.ListItemId = -1;
            this.createDataCollectorTask.Name = "createDataCollectorTask";
            this.createDataCollectorTask.SpecialPermissions = null;
            createDataTaskIdBind.Name = "ShuttleReview";
            createDataTaskIdBind.Path = "GudDataTaskId";
            createDataTaskPropertiesBind.Name = "ShuttleReview";
            createDataTaskPropertiesBind.Path = "DatataskProperties";
            this.createDataCollectorTask.MethodInvoking += new System.EventHandler(this.CreateDataCollectorTask_MethodInvoking);
            this.createDataCollectorTask.SetBinding(CreateTaskWithContentType.TaskPropertiesProperty, createDataTaskPropertiesBind);
            this.createDataCollectorTask.SetBinding(CreateTaskWithContentType.TaskIdProperty, createDataTaskIdBind);
            // 
            // ifElseBranchActivity2
            // 
            this.ifElseBranchActivity2.Activities.Add(this.createReviewTask);
            this.ifElseBranchActivity2.Activities.Add(this.logTaskCreated);
            this.ifElseBranchActivity2.Activities.Add(this.eventHandlingScopeActivity1);
            this.ifElseBranchActivity2.Activities.Add(this.setItemStatusAndCreateMail);
            this.ifElseBranchActivity2.Name = "ifElseBranchActivity2";
            // 
            // ifElseBranchActivity1
            // 
            this.ifElseBranchActivity1.Activities.Add(this.CreateMailForAutomaticApproval);
            checkSitePreferenceCondition.ConditionName = "CheckSitePrefrence";
            this.ifElseBranchActivity1.Condition = checkSitePreferenceCondition;
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";
            // 
            // ifElseBranchActivity4
            // 
            this.ifElseBranchActivity4.Activities.Add(this.createDataCollectorTask);
            this.ifElseBranchActivity4.Activities.Add(this.eventHandlingScopeActivity2);
            this.ifElseBranchActivity4.Name = "ifElseBranchActivity4";
            // 
            // ifElseBranchActivity3
            // 
            checkDataReviewCondition.ConditionName = "CheckDataReviewSitePreference";
            this.ifElseBranchActivity3.Condition = checkDataReviewCondition;
            this.ifElseBranchActivity3.Name = "ifElseBranchActivity3";
            // 
            // terminateActivity1
            // 
            this.terminateActivity1.Error = "This worklfow instance has experienced an untimely death!";
            this.terminateActivity1.Name = "terminateActivity1";
            // 
            // logError
            // 
            this.logError.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logError.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logErrorDescriptionBind.Name = "ShuttleReview";
            logErrorDescriptionBind.Path = "HistoryDescription";
            logErrorOutcomeBind.Name = "ShuttleReview";
            logErrorOutcomeBind.Path = "HistoryOutcome";
            this.logError.Name = "logError";
            this.logError.OtherData = "";
            logErrorUserBind.Name = "ShuttleReview";
            logErrorUserBind.Path = "IntUserID";
            this.logError.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logErrorDescriptionBind);
            this.logError.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logErrorOutcomeBind);
            this.logError.SetBinding(LogToHistoryListActivity.UserIdProperty, logErrorUserBind);
            // 
            // errorLogger
            // 
            this.errorLogger.Name = "errorLogger";
            this.errorLogger.ExecuteCode += new System.EventHandler(this.ErrorLogger_ExecuteCode);
            // 
            // ifElseActivity1
            // 
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity2);
            this.ifElseActivity1.Name = "ifElseActivity1";
            // 
            // setStatusToReview
            // 
            this.setStatusToReview.Name = "setStatusToReview";
            this.setStatusToReview.ExecuteCode += new System.EventHandler(this.SetItemStatusToReview);
            // 
            // ifElseActivity2
            // 
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity3);
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity4);
            this.ifElseActivity2.Name = "ifElseActivity2";
            // 
            // logActivated
            // 
            this.logActivated.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logActivated.EventId = SPWorkflowHistoryEventType.WorkflowStarted;
            logActivatedDescriptionBind.Name = "ShuttleReview";
            logActivatedDescriptionBind.Path = "HistoryDescription";
            logActivatedOutcomeBind.Name = "ShuttleReview";
            logActivatedOutcomeBind.Path = "HistoryOutcome";
            this.logActivated.Name = "logActivated";
            this.logActivated.OtherData = "";
            logActivatedUserBind.Name = "ShuttleReview";
            logActivatedUserBind.Path = "IntUserID";
            this.logActivated.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logActivatedDescriptionBind);
            this.logActivated.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logActivatedOutcomeBind);
            this.logActivated.SetBinding(LogToHistoryListActivity.UserIdProperty, logActivatedUserBind);
            // 
            // SetItemRunablePropertyToFalse
            // 
            this.SetItemRunablePropertyToFalse.Name = "SetItemRunablePropertyToFalse";
            this.SetItemRunablePropertyToFalse.ExecuteCode += new System.EventHandler(this.SetRunablePropertyToFalse);
            // 
            // SetRunableForAccess
            // 
            this.SetRunableForAccess.Name = "SetRunableForAccess";
            this.SetRunableForAccess.ExecuteCode += new System.EventHandler(this.SetToRunableForAccess);
            // 
            // faultHandlerActivity1
            // 
            this.faultHandlerActivity1.Activities.Add(this.errorLogger);
            this.faultHandlerActivity1.Activities.Add(this.logError);
            this.faultHandlerActivity1.Activities.Add(this.terminateActivity1);
            this.faultHandlerActivity1.FaultType = typeof(System.Exception);
            this.faultHandlerActivity1.Name = "faultHandlerActivity1";
            // 
            // logCancellation
            // 
            this.logCancellation.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logCancellation.EventId = SPWorkflowHistoryEventType.WorkflowComment;
            logCancellationDescriptionBind.Name = "ShuttleReview";
            logCancellationDescriptionBind.Path = "HistoryDescription";
            logCancellationOutcomeBind.Name = "ShuttleReview";
            logCancellationOutcomeBind.Path = "HistoryOutcome";
            this.logCancellation.Name = "logCancellation";
            this.logCancellation.OtherData = "";
            this.logCancellation.UserId = -1;
            this.logCancellation.SetBinding(LogToHistoryListActivity.HistoryDescriptionProperty, logCancellationDescriptionBind);
            this.logCancellation.SetBinding(LogToHistoryListActivity.HistoryOutcomeProperty, logCancellationOutcomeBind);
            // 
            // ifElseBranchActivity6
            // 
            this.ifElseBranchActivity6.Activities.Add(this.SetItemRunablePropertyToFalse);
            this.ifElseBranchActivity6.Activities.Add(this.logActivated);
            this.ifElseBranchActivity6.Activities.Add(this.ifElseActivity2);
            this.ifElseBranchActivity6.Activities.Add(this.setStatusToReview);
            this.ifElseBranchActivity6.Activities.Add(this.ifElseActivity1);
            this.ifElseBranchActivity6.Name = "ifElseBranchActivity6";
            // 
            // ifElseBranchActivity5
            // 
            this.ifElseBranchActivity5.Activities.Add(this.SetRunableForAccess);
            msAccessCondition.ConditionName = "CheckIf MSAccessDataSource";
            this.ifElseBranchActivity5.Condition = msAccessCondition;
            this.ifElseBranchActivity5.Name = "ifElseBranchActivity5";
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Activities.Add(this.faultHandlerActivity1);
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // cancellationHandlerActivity1
            // 
            this.cancellationHandlerActivity1.Activities.Add(this.logCancellation);
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";
            // 
            // sendEmailNotification
            // 
            this.sendEmailNotification.BCC = null;
            this.sendEmailNotification.Body = null;
            this.sendEmailNotification.CC = null;
            workflowToken.Name = "workflowToken";
            workflowToken.OwnerActivityName = "ShuttleReview";
            this.sendEmailNotification.CorrelationToken = workflowToken;
            this.sendEmailNotification.From = null;
            this.sendEmailNotification.Headers = null;
            this.sendEmailNotification.IncludeStatus = false;
            this.sendEmailNotification.Name = "sendEmailNotification";
            this.sendEmailNotification.Subject = null;
            this.sendEmailNotification.To = null;
            // 
            // ifElseActivity3
            // 
            this.ifElseActivity3.Activities.Add(this.ifElseBranchActivity5);
            this.ifElseActivity3.Activities.Add(this.ifElseBranchActivity6);
            this.ifElseActivity3.Name = "ifElseActivity3";
            // 
            // onWorkflowActivated1
            // 
            this.onWorkflowActivated1.CorrelationToken = workflowToken;
            this.onWorkflowActivated1.EventName = "OnWorkflowActivated";
            this.onWorkflowActivated1.Name = "onWorkflowActivated1";
            workflowPropertiesBind.Name = "ShuttleReview";
            workflowPropertiesBind.Path = "WorkflowProperties";
            this.onWorkflowActivated1.Invoked += new System.EventHandler<ExternalDataEventArgs>(this.OnWorkflowActivated1_Invoked);
            this.onWorkflowActivated1.SetBinding(OnWorkflowActivated.WorkflowPropertiesProperty, workflowPropertiesBind);
            // 
            // ShuttleReview
            // 
            this.Activities.Add(this.onWorkflowActivated1);
            this.Activities.Add(this.ifElseActivity3);
            this.Activities.Add(this.sendEmailNotification);
            this.Activities.Add(this.cancellationHandlerActivity1);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Name = "ShuttleReview";
            this.CanModifyActivities = false;
        }

        /// <summary>
        /// The only activity of the MSAccess branch.
        /// </summary>
        private CodeActivity SetRunableForAccess;
        /// <summary>
        /// The main branch runs the reset, logActivated, the data-task decision, setStatusToReview
        /// and the review decision, in that order.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity6;
        /// <summary>
        /// Taken when the "CheckIf MSAccessDataSource" rule holds.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity5;
        /// <summary>
        /// The first decision after activation, with the MSAccess branch listed first and the main
        /// branch second.
        /// </summary>
        private IfElseActivity ifElseActivity3;
        private LogToHistoryListActivity logToHistoryListActivity3;
        /// <summary>
        /// Waits for changes to the data task identified by GudDataTaskId under "DataTaskToken".
        /// </summary>
        private OnTaskChanged onTaskChanged1;
        /// <summary>
        /// Sends DatataskProperties to the data task after a data modification arrives.
        /// </summary>
        private UpdateTask updateTask1;
        private LogToHistoryListActivity logToHistoryListActivity2;
        /// <summary>
        /// Shares its modification ID and "DatamodificationToken" with enableWorkflowModification2,
        /// so it receives that form's reply.
        /// </summary>
        private OnWorkflowModified onWorkflowModified2;
        private SequenceActivity sequenceActivity4;
        private EventDrivenActivity eventDrivenActivity2;
        private LogToHistoryListActivity logToHistoryListActivity1;
        private CompleteTask completeDataTask;
        /// <summary>
        /// Repeats sequenceActivity4, which waits for a change and then logs it, under the
        /// "DataTaskComplete" rule.
        /// </summary>
        private WhileActivity whileActivity2;
        private EnableWorkflowModification enableWorkflowModification2;
        private EventHandlersActivity eventHandlersActivity2;
        private SequenceActivity sequenceActivity3;
        /// <summary>
        /// Runs sequenceActivity3 while eventHandlersActivity2 listens for the data modification.
        /// </summary>
        private EventHandlingScopeActivity eventHandlingScopeActivity2;
        /// <summary>
        /// Creates the data task with its content type and the properties filled in its
        /// MethodInvoking handler.
        /// </summary>
        private CreateTaskWithContentType createDataCollectorTask;
        /// <summary>
        /// The else branch of ifElseActivity2, which creates the data task and then waits for it to
        /// finish.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity4;
        /// <summary>
        /// Has the "CheckDataReviewSitePreference" rule and no child activities, so when the rule
        /// holds, the data-task step is skipped.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity3;
        private IfElseActivity ifElseActivity2;
        /// <summary>
        /// Creates the review task under "Review Task Token".
        /// </summary>
        private CreateTaskWithContentType createReviewTask;
        private CodeActivity SetItemRunablePropertyToFalse;
        private LogToHistoryListActivity logActivated;
        /// <summary>
        /// The review path runs createReviewTask, logTaskCreated, the event handling scope, and
        /// setItemStatusAndCreateMail, in that order.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity2;
        /// <summary>
        /// Under the "CheckSitePrefrence" rule it runs only CreateMailForAutomaticApproval.
        /// </summary>
        private IfElseBranchActivity ifElseBranchActivity1;
        private IfElseActivity ifElseActivity1;
        private CodeActivity CreateMailForAutomaticApproval;
        private CodeActivity setItemStatusAndCreateMail;
        /// <summary>
        /// The last top-level activity, so it runs after whichever branch ifElseActivity3 took.
        /// </summary>
        private SendEmail sendEmailNotification;
        /// <summary>
        /// Uses a fixed TaskProperties instance, which UpdateReviewTask_MethodInvoking reassigns.
        /// </summary>
        private UpdateTask updateReviewTask;
        /// <summary>
        /// The last activity of the fault handler; it ends the instance with a fixed error text.
        /// </summary>
        private TerminateActivity terminateActivity1;
        private LogToHistoryListActivity logError;
        /// <summary>
        /// Its FaultType is System.Exception, so it catches every exception and runs errorLogger,
        /// logError and terminateActivity1 in order.
        /// </summary>
        private FaultHandlerActivity faultHandlerActivity1;
        private FaultHandlersActivity faultHandlersActivity1;
        private CodeActivity errorLogger;
        /// <summary>
        /// Writes with a fixed UserId of -1 instead of binding to IntUserID.
        /// </summary>
        private LogToHistoryListActivity logCancellation;
        private CancellationHandlerActivity cancellationHandlerActivity1;
        private LogToHistoryListActivity logCompleted;
        private LogToHistoryListActivity logModified;
        /// <summary>
        /// Runs onWorkflowModified1, logModified and updateReviewTask in order each time the review
        /// form is submitted.
        /// </summary>
        private EventDrivenActivity eventDrivenActivity1;
        private EventHandlersActivity eventHandlersActivity1;
        private OnWorkflowModified onWorkflowModified1;
        private CompleteTask completeReviewTask;
        private LogToHistoryListActivity logTaskChanged;
        /// <summary>
        /// Repeats sequenceActivity2, which waits for a review change and then logs it, under the
        /// "Task Not Complete" rule.
        /// </summary>
        private WhileActivity whileActivity1;
        private OnTaskChanged onReviewTaskChanged;
        private SequenceActivity sequenceActivity2;
        private EnableWorkflowModification enableWorkflowModification1;
        private SequenceActivity sequenceActivity1;
        /// <summary>
        /// Owns "modificationToken", so the review modification can only be submitted while this
        /// scope is running.
        /// </summary>
        private EventHandlingScopeActivity eventHandlingScopeActivity1;
        private LogToHistoryListActivity logTaskCreated;
        private CodeActivity setStatusToReview;
        /// <summary>
        /// Uses "workflowToken", which sendEmailNotification also uses.
        /// </summary>
        private OnWorkflowActivated onWorkflowActivated1;

        #endregion
    }
}
