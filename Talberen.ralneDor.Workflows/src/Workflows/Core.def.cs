/*
 * Carries one library item through a chain of SharePoint tasks. The handlers pass data to each
 * other mostly through the workflow's own public properties: activity bindings read and write them
 * by name, and code handlers fill or read the same properties just before or after each activity
 * runs. Each task follows one pattern: a create handler assigns a fresh id, an enable-modification
 * step serializes the current assignee to XML, a while loop waits on task-changed events until a
 * "not complete" flag is cleared, and a complete handler copies the outcome. Item fields such as
 * Status, Reviewer, Runner and ApprovalDate are both durable state and output, so several handlers
 * depend on earlier ones having written them. History entries go through one helper keyed by web
 * URL and item path, and permission grants run elevated against a freshly opened copy of the item.
 */
using System;
using System.Collections;

using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

using System.Workflow.Activities;

using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;

using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.Configuration;
using System.Resources;
using System.Diagnostics;
using Talberen.ralneDor.Logging;
using System.Data;
using System.Linq.Expressions;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Microsoft.SharePoint.Utilities;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// Sequential SharePoint workflow that runs on one document-library item. It first clears run
    /// metadata and sets initial permissions. If the file needs a runner, it creates a data-entry
    /// task and then a review task. On approval it creates a run task and can queue an automatic
    /// post; on rejection it marks the item denied. Item changes go through SystemUpdate(false), so
    /// they create no new version and leave the Modified and Editor fields alone.
    /// </summary>
    public sealed class DataReview : SequentialWorkflowActivity
    {
        #region Designer generated code
        /// <summary>
        /// Runs in the ifNotValidated branch right after logvalidationFailed. It shares the "Review
        /// Task Token" correlation and the TaskId and TaskProperties bindings with the review task,
        /// so it rewrites that same task.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.UpdateTask UpdateReviewTaskOnError;
        /// <summary>
        /// The only child of ifAutoPost, which is guarded by the rule condition named "isAutpPost".
        /// When that rule is false, ifNotAutoPost runs instead, and it holds no activities, so
        /// nothing is queued.
        /// </summary>
        private System.Workflow.Activities.CodeActivity CallServerRunner;
        /// <summary>
        /// The single activity of sequenceActivity3, the body of whileActivity2. It binds RunTaskId
        /// together with the before- and after-properties, but it has no Executor binding, so
        /// ExecutingUser keeps whatever value the last review-task or data-task change left there.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.OnTaskChanged onRunTaskChanged;
        /// <summary>
        /// Second step of eventDrivenActivity2, after onWorkflowModified2. Its handler copies
        /// Assignee into RunTaskAfterProperties.AssignedTo. Its own TaskProperties object is a
        /// fixed instance built in InitializeComponent, not a binding.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.UpdateTask updateTask1;
        /// <summary>
        /// Waits for the "Modify workflow" submission inside eventHandlingScopeActivity2. It
        /// carries the same ModificationId as enableWorkflowModification2,
        /// enableWorkflowModification3 and onWorkflowModified3, and it reads its context through
        /// the ModificationContextData binding.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.OnWorkflowModified onWorkflowModified2;
        private System.Workflow.Activities.SequenceActivity sequenceActivity3;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity4;
        private System.Workflow.Activities.EventDrivenActivity eventDrivenActivity2;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity3;
        private Microsoft.SharePoint.WorkflowActions.SendEmail sendEmailNotificationRun;
        /// <summary>
        /// Closes the run task once whileActivity2 exits. RunTaskOutcome is bound as the task
        /// outcome and is filled by CompleteRunTask_MethodInvoking just before the activity
        /// executes.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CompleteTask completeRunTask;
        /// <summary>
        /// Repeats onRunTaskChanged for as long as the rule condition named "Run Task Not Complete"
        /// holds. OnRunTaskChanged_Invoked clears RunTaskNotComplete on a "Completed" status.
        /// </summary>
        private System.Workflow.Activities.WhileActivity whileActivity2;
        private Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification enableWorkflowModification2;
        private System.Workflow.Activities.EventHandlersActivity eventHandlersActivity2;
        private System.Workflow.Activities.SequenceActivity sequenceActivity4;
        /// <summary>
        /// This branch holds no activities, so a post that is not automatic leaves the run task for
        /// a person to act on.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity ifNotAutoPost;
        private System.Workflow.Activities.IfElseBranchActivity ifAutoPost;
        private System.Workflow.Activities.CodeActivity createRejectionEmail;
        private System.Workflow.Activities.CodeActivity setStatusToApprovalDenied;
        /// <summary>
        /// Runs sequenceActivity4 (enable modification, run loop, complete, mail) while
        /// eventHandlersActivity2 listens for modification events. The listeners stop when the
        /// sequence finishes.
        /// </summary>
        private System.Workflow.Activities.EventHandlingScopeActivity eventHandlingScopeActivity2;
        private System.Workflow.Activities.IfElseActivity ifElseActivity3;
        /// <summary>
        /// Created with a fixed content type id and the "RunTaskToken" correlation. Later run-task
        /// activities must use that correlation name to reach the same task.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType createRunTask;
        private System.Workflow.Activities.CodeActivity createApprovalEmail;
        private System.Workflow.Activities.CodeActivity setStatusToProduction;
        /// <summary>
        /// Has no condition, so it is the else branch of ifElseActivity1: it runs whenever the
        /// "Approval Status Check" rule is false. The status change must come before the mail text,
        /// because the mail reads ApprovalDate.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity isRejected;
        /// <summary>
        /// Guarded by the rule named "Approval Status Check". In order it marks the item ready,
        /// runs an empty mail step, creates the run task, may queue an auto post, and then waits in
        /// the run-task scope.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity isApproved;
        /// <summary>
        /// The top-level step that follows ifElseActivity5. It runs whether or not the review tasks
        /// were created, so WorkflowOutcome must hold a value by this point;
        /// CheckNoDataReviewProcess presets it.
        /// </summary>
        private System.Workflow.Activities.IfElseActivity ifElseActivity1;
        private Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity logvalidationFailed;
        private Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity logValidationSuccessful;
        /// <summary>
        /// The else branch of ifElseActivity2. It logs the failed checks and then resets the review
        /// task to "Not Started" for the reviewer.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity ifNotValidated;
        /// <summary>
        /// Guarded by the rule named "ValidationSuccessful". It only writes a history line.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity ifValidated;
        /// <summary>
        /// Runs after every onReviewTaskChanged inside the review loop, so each task change is
        /// followed by either the success log or the reset of the task.
        /// </summary>
        private System.Workflow.Activities.IfElseActivity ifElseActivity2;
        /// <summary>
        /// Binds Executor to ExecutingUser. OnReviewTaskChanged_Invoked resolves that login to a
        /// user id for the history entry.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.OnTaskChanged onReviewTaskChanged;
        /// <summary>
        /// Listens for changes to the data-entry task through "CollectorTaskToken". Its handler is
        /// OnDataTaskChanged_Invoked, which clears DataTaskNotComplete when the status is
        /// "Completed".
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.OnTaskChanged onTaskChanged1;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity4;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity5;
        private Microsoft.SharePoint.WorkflowActions.UpdateTask updateReviewTask;
        private Microsoft.SharePoint.WorkflowActions.OnWorkflowModified onWorkflowModified1;
        private System.Workflow.Activities.SequenceActivity sequenceActivity2;
        private Microsoft.SharePoint.WorkflowActions.UpdateTask updateTask2;
        private Microsoft.SharePoint.WorkflowActions.OnWorkflowModified onWorkflowModified3;
        private System.Workflow.Activities.SequenceActivity sequenceActivity6;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity3;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity2;
        private System.Workflow.Activities.EventDrivenActivity eventDrivenActivity1;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity6;
        /// <summary>
        /// Closes the review task after whileActivity1 exits. TaskOutcome is bound as its outcome
        /// and is filled from WorkflowOutcome in its MethodInvoking handler.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CompleteTask completeReviewTask;
        /// <summary>
        /// Repeats sequenceActivity2 (task change, then validation branch) for as long as the rule
        /// named "Task Not Complete" holds.
        /// </summary>
        private System.Workflow.Activities.WhileActivity whileActivity1;
        private Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification enableWorkflowModification1;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity7;
        private System.Workflow.Activities.EventDrivenActivity eventDrivenActivity3;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity5;
        /// <summary>
        /// Closes the data-entry task. Its outcome is bound to DatataskOutcome, which its handler
        /// sets to "Completed".
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CompleteTask completeDataTask;
        /// <summary>
        /// Repeats onTaskChanged1 under the rule condition named "DataTaskComplete".
        /// </summary>
        private System.Workflow.Activities.WhileActivity whileActivity3;
        /// <summary>
        /// Unlike the other two enable steps, this one binds DatamodificationContextData, so the
        /// data scope keeps its own serialized context.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification enableWorkflowModification3;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity2;
        private System.Workflow.Activities.EventHandlersActivity eventHandlersActivity1;
        private System.Workflow.Activities.SequenceActivity sequenceActivity1;
        private System.Workflow.Activities.EventHandlersActivity eventHandlersActivity3;
        private System.Workflow.Activities.SequenceActivity sequenceActivity5;
        private System.Workflow.Activities.EventHandlingScopeActivity eventHandlingScopeActivity1;
        /// <summary>
        /// Created with its own content type id under "Review Task Token". The same token is used
        /// by onReviewTaskChanged, UpdateReviewTaskOnError, updateReviewTask and
        /// completeReviewTask.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType createReviewTask;
        /// <summary>
        /// Runs after the data-entry scope ends and before createReviewTask. It caches Reviewer and
        /// the post flags and sets the item's Status to "Review".
        /// </summary>
        private System.Workflow.Activities.CodeActivity SetStatustoReview;
        private System.Workflow.Activities.EventHandlingScopeActivity eventHandlingScopeActivity3;
        /// <summary>
        /// First step of ifElseBranchActivity2. It creates the author's data-entry task under
        /// "CollectorTaskToken".
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType createDataCollectorTask;
        /// <summary>
        /// The else branch of ifElseActivity5. It holds, in order: the data task, its scope, the
        /// status change to "Review", the review task and the review scope.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity ifElseBranchActivity2;
        /// <summary>
        /// Its condition is the code method CheckNoDataReviewProcess. The branch holds no
        /// activities, so when the condition is true the whole task chain is skipped.
        /// </summary>
        private System.Workflow.Activities.IfElseBranchActivity ifElseBranchActivity1;
        /// <summary>
        /// Evaluates CheckNoDataReviewProcess once. Besides choosing the branch, that method writes
        /// DataReviewProcess onto the item and presets WorkflowOutcome.
        /// </summary>
        private System.Workflow.Activities.IfElseActivity ifElseActivity5;
        /// <summary>
        /// Second top-level activity. Its ExecuteCode handler is SetRunnerPropertyToEmpty, which
        /// clears the run metadata and resets permissions before any branch runs.
        /// </summary>
        private System.Workflow.Activities.CodeActivity SetItemRunablePropertyToFalse;
        private System.Workflow.Activities.CodeActivity errorLogger;
        /// <summary>
        /// FaultType is System.Exception, so every exception from the top-level steps is caught
        /// here. The handler runs errorLogger, then logError, then terminateActivity1.
        /// </summary>
        private System.Workflow.ComponentModel.FaultHandlerActivity faultHandlerActivity1;
        private System.Workflow.ComponentModel.FaultHandlersActivity faultHandlersActivity1;
        private Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity logError;
        /// <summary>
        /// Ends the instance with its fixed Error text after the fault has been written to history.
        /// </summary>
        private System.Workflow.ComponentModel.TerminateActivity terminateActivity1;
        /// <summary>
        /// The only activity in cancellationHandlerActivity1. Its UserId is fixed at -1 instead of
        /// being bound to UserID.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity logCancellation;
        private System.Workflow.ComponentModel.CancellationHandlerActivity cancellationHandlerActivity1;
        /// <summary>
        /// Last top-level activity. At design time its To, From, Subject and Body are null; in the
        /// shown code only CreateRejectionEmail_ExecuteCode assigns them at run time.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.SendEmail sendEmailNotification;
        /// <summary>
        /// First activity of the workflow. It fills WorkflowId and WorkflowProperties through
        /// bindings and shares its correlation token object with sendEmailNotification.
        /// </summary>
        private Microsoft.SharePoint.WorkflowActions.OnWorkflowActivated onWorkflowActivated;

        /// <summary>
        /// The top-level order is fixed: activation, then the metadata reset, then the
        /// runner-required branch, then approve or reject, then the closing e-mail. Anything thrown
        /// in these steps goes to faultHandlerActivity1, which logs the message and stack trace to
        /// history and then terminates the instance.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            System.Workflow.Runtime.CorrelationToken correlationtoken1 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind1 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind2 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind3 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind4 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind5 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind6 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind7 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind8 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference1 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind9 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind10 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken2 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind11 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind12 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind13 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind14 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind15 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind16 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind17 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken3 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind18 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind19 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken4 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind20 = new System.Workflow.ComponentModel.ActivityBind();
            Microsoft.SharePoint.Workflow.SPWorkflowTaskProperties workflowtaskproperties1 = new Microsoft.SharePoint.Workflow.SPWorkflowTaskProperties();
            System.Workflow.ComponentModel.ActivityBind activitybind21 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken5 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken6 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind22 = new System.Workflow.ComponentModel.ActivityBind();
            Microsoft.SharePoint.Workflow.SPWorkflowTaskProperties workflowtaskproperties2 = new Microsoft.SharePoint.Workflow.SPWorkflowTaskProperties();
            System.Workflow.ComponentModel.ActivityBind activitybind23 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken7 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken8 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind24 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind25 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind26 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken9 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken10 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken11 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind27 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind28 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference2 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind29 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken12 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken13 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind30 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind31 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference3 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind32 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken14 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Runtime.CorrelationToken correlationtoken15 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind33 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind34 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference4 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind35 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken16 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference5 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.ComponentModel.ActivityBind activitybind36 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind37 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind38 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken17 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind39 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind40 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken18 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind41 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind42 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Runtime.CorrelationToken correlationtoken19 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind43 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind44 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind45 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind46 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.Activities.Rules.RuleConditionReference ruleconditionreference6 = new System.Workflow.Activities.Rules.RuleConditionReference();
            System.Workflow.Activities.CodeCondition codecondition1 = new System.Workflow.Activities.CodeCondition();
            System.Workflow.Runtime.CorrelationToken correlationtoken20 = new System.Workflow.Runtime.CorrelationToken();
            System.Workflow.ComponentModel.ActivityBind activitybind47 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.ActivityBind activitybind48 = new System.Workflow.ComponentModel.ActivityBind();
            this.UpdateReviewTaskOnError = new Microsoft.SharePoint.WorkflowActions.UpdateTask();
            this.logvalidationFailed = new Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity();
            this.logValidationSuccessful = new Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity();
            this.ifNotValidated = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifValidated = new System.Workflow.Activities.IfElseBranchActivity();
            this.onRunTaskChanged = new Microsoft.SharePoint.WorkflowActions.OnTaskChanged();
            this.ifElseActivity2 = new System.Workflow.Activities.IfElseActivity();
            this.onReviewTaskChanged = new Microsoft.SharePoint.WorkflowActions.OnTaskChanged();
            this.onTaskChanged1 = new Microsoft.SharePoint.WorkflowActions.OnTaskChanged();
            this.updateTask1 = new Microsoft.SharePoint.WorkflowActions.UpdateTask();
            this.onWorkflowModified2 = new Microsoft.SharePoint.WorkflowActions.OnWorkflowModified();
            this.sequenceActivity3 = new System.Workflow.Activities.SequenceActivity();
            this.cancellationHandlerActivity4 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.faultHandlersActivity5 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.updateReviewTask = new Microsoft.SharePoint.WorkflowActions.UpdateTask();
            this.onWorkflowModified1 = new Microsoft.SharePoint.WorkflowActions.OnWorkflowModified();
            this.sequenceActivity2 = new System.Workflow.Activities.SequenceActivity();
            this.updateTask2 = new Microsoft.SharePoint.WorkflowActions.UpdateTask();
            this.onWorkflowModified3 = new Microsoft.SharePoint.WorkflowActions.OnWorkflowModified();
            this.sequenceActivity6 = new System.Workflow.Activities.SequenceActivity();
            this.faultHandlersActivity4 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.eventDrivenActivity2 = new System.Workflow.Activities.EventDrivenActivity();
            this.cancellationHandlerActivity3 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.sendEmailNotificationRun = new Microsoft.SharePoint.WorkflowActions.SendEmail();
            this.completeRunTask = new Microsoft.SharePoint.WorkflowActions.CompleteTask();
            this.whileActivity2 = new System.Workflow.Activities.WhileActivity();
            this.enableWorkflowModification2 = new Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification();
            this.CallServerRunner = new System.Workflow.Activities.CodeActivity();
            this.faultHandlersActivity3 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.cancellationHandlerActivity2 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.eventDrivenActivity1 = new System.Workflow.Activities.EventDrivenActivity();
            this.faultHandlersActivity6 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.completeReviewTask = new Microsoft.SharePoint.WorkflowActions.CompleteTask();
            this.whileActivity1 = new System.Workflow.Activities.WhileActivity();
            this.enableWorkflowModification1 = new Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification();
            this.faultHandlersActivity7 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.eventDrivenActivity3 = new System.Workflow.Activities.EventDrivenActivity();
            this.cancellationHandlerActivity5 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.completeDataTask = new Microsoft.SharePoint.WorkflowActions.CompleteTask();
            this.whileActivity3 = new System.Workflow.Activities.WhileActivity();
            this.enableWorkflowModification3 = new Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification();
            this.eventHandlersActivity2 = new System.Workflow.Activities.EventHandlersActivity();
            this.sequenceActivity4 = new System.Workflow.Activities.SequenceActivity();
            this.ifNotAutoPost = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifAutoPost = new System.Workflow.Activities.IfElseBranchActivity();
            this.faultHandlersActivity2 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.eventHandlersActivity1 = new System.Workflow.Activities.EventHandlersActivity();
            this.sequenceActivity1 = new System.Workflow.Activities.SequenceActivity();
            this.eventHandlersActivity3 = new System.Workflow.Activities.EventHandlersActivity();
            this.sequenceActivity5 = new System.Workflow.Activities.SequenceActivity();
            this.terminateActivity1 = new System.Workflow.ComponentModel.TerminateActivity();
            this.logError = new Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity();
            this.errorLogger = new System.Workflow.Activities.CodeActivity();
            this.createRejectionEmail = new System.Workflow.Activities.CodeActivity();
            this.setStatusToApprovalDenied = new System.Workflow.Activities.CodeActivity();
            this.eventHandlingScopeActivity2 = new System.Workflow.Activities.EventHandlingScopeActivity();
            this.ifElseActivity3 = new System.Workflow.Activities.IfElseActivity();
            this.createRunTask = new Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType();
            this.createApprovalEmail = new System.Workflow.Activities.CodeActivity();
            this.setStatusToProduction = new System.Workflow.Activities.CodeActivity();
            this.eventHandlingScopeActivity1 = new System.Workflow.Activities.EventHandlingScopeActivity();
            this.createReviewTask = new Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType();
            this.SetStatustoReview = new System.Workflow.Activities.CodeActivity();
            this.eventHandlingScopeActivity3 = new System.Workflow.Activities.EventHandlingScopeActivity();
            this.createDataCollectorTask = new Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType();
            this.logCancellation = new Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity();
            this.faultHandlerActivity1 = new System.Workflow.ComponentModel.FaultHandlerActivity();
            this.isRejected = new System.Workflow.Activities.IfElseBranchActivity();
            this.isApproved = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifElseBranchActivity2 = new System.Workflow.Activities.IfElseBranchActivity();
            this.ifElseBranchActivity1 = new System.Workflow.Activities.IfElseBranchActivity();
            this.cancellationHandlerActivity1 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.faultHandlersActivity1 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.sendEmailNotification = new Microsoft.SharePoint.WorkflowActions.SendEmail();
            this.ifElseActivity1 = new System.Workflow.Activities.IfElseActivity();
            this.ifElseActivity5 = new System.Workflow.Activities.IfElseActivity();
            this.SetItemRunablePropertyToFalse = new System.Workflow.Activities.CodeActivity();
            this.onWorkflowActivated = new Microsoft.SharePoint.WorkflowActions.OnWorkflowActivated();
            correlationtoken1.Name = "Review Task Token";
            correlationtoken1.OwnerActivityName = "DataReview";
            this.UpdateReviewTaskOnError.CorrelationToken = correlationtoken1;
            this.UpdateReviewTaskOnError.Name = "UpdateReviewTaskOnError";
            activitybind1.Name = "DataReview";
            activitybind1.Path = "TaskId";
            activitybind2.Name = "DataReview";
            activitybind2.Path = "TaskProperties";
            this.UpdateReviewTaskOnError.MethodInvoking += new System.EventHandler(this.UpdateReviewTaskOnError_MethodInvoking);
            this.UpdateReviewTaskOnError.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskIdProperty, activitybind1);
            this.UpdateReviewTaskOnError.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskPropertiesProperty, activitybind2);
            this.logvalidationFailed.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logvalidationFailed.EventId = Microsoft.SharePoint.Workflow.SPWorkflowHistoryEventType.WorkflowComment;
            activitybind3.Name = "DataReview";
            activitybind3.Path = "HistoryDescription";
            activitybind4.Name = "DataReview";
            activitybind4.Path = "HistoryOutcome";
            this.logvalidationFailed.Name = "logvalidationFailed";
            this.logvalidationFailed.OtherData = "";
            activitybind5.Name = "DataReview";
            activitybind5.Path = "UserID";
            this.logvalidationFailed.MethodInvoking += new System.EventHandler(this.LogvalidationFailed_MethodInvoking);
            this.logvalidationFailed.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryDescriptionProperty, activitybind3);
            this.logvalidationFailed.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryOutcomeProperty, activitybind4);
            this.logvalidationFailed.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.UserIdProperty, activitybind5);
            this.logValidationSuccessful.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logValidationSuccessful.EventId = Microsoft.SharePoint.Workflow.SPWorkflowHistoryEventType.WorkflowComment;
            activitybind6.Name = "DataReview";
            activitybind6.Path = "HistoryDescription";
            activitybind7.Name = "DataReview";
            activitybind7.Path = "HistoryOutcome";
            this.logValidationSuccessful.Name = "logValidationSuccessful";
            this.logValidationSuccessful.OtherData = "";
            activitybind8.Name = "DataReview";
            activitybind8.Path = "UserID";
            this.logValidationSuccessful.MethodInvoking += new System.EventHandler(this.LogvalidationSuccessful_MethodInvoking);
            this.logValidationSuccessful.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryDescriptionProperty, activitybind6);
            this.logValidationSuccessful.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryOutcomeProperty, activitybind7);
            this.logValidationSuccessful.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.UserIdProperty, activitybind8);
            this.ifNotValidated.Activities.Add(this.logvalidationFailed);
            this.ifNotValidated.Activities.Add(this.UpdateReviewTaskOnError);
            this.ifNotValidated.Name = "ifNotValidated";
            this.ifValidated.Activities.Add(this.logValidationSuccessful);
            ruleconditionreference1.ConditionName = "ValidationSuccessful";
            this.ifValidated.Condition = ruleconditionreference1;
            this.ifValidated.Name = "ifValidated";
            activitybind9.Name = "DataReview";
            activitybind9.Path = "RunTaskAfterProperties";
            activitybind10.Name = "DataReview";
            activitybind10.Path = "RunTaskBeforeProperties";
            correlationtoken2.Name = "RunTaskToken";
            correlationtoken2.OwnerActivityName = "DataReview";
            this.onRunTaskChanged.CorrelationToken = correlationtoken2;
            this.onRunTaskChanged.Executor = null;
            this.onRunTaskChanged.Name = "onRunTaskChanged";
            activitybind11.Name = "DataReview";
            activitybind11.Path = "RunTaskId";
            this.onRunTaskChanged.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnRunTaskChanged_Invoked);
            this.onRunTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.BeforePropertiesProperty, activitybind10);
            this.onRunTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.TaskIdProperty, activitybind11);
            this.onRunTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.AfterPropertiesProperty, activitybind9);
            this.ifElseActivity2.Activities.Add(this.ifValidated);
            this.ifElseActivity2.Activities.Add(this.ifNotValidated);
            this.ifElseActivity2.Name = "ifElseActivity2";
            activitybind12.Name = "DataReview";
            activitybind12.Path = "TaskAfterProperties";
            activitybind13.Name = "DataReview";
            activitybind13.Path = "TaskBeforeProperties";
            this.onReviewTaskChanged.CorrelationToken = correlationtoken1;
            activitybind14.Name = "DataReview";
            activitybind14.Path = "ExecutingUser";
            this.onReviewTaskChanged.Name = "onReviewTaskChanged";
            activitybind15.Name = "DataReview";
            activitybind15.Path = "TaskId";
            this.onReviewTaskChanged.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnReviewTaskChanged_Invoked);
            this.onReviewTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.BeforePropertiesProperty, activitybind13);
            this.onReviewTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.TaskIdProperty, activitybind15);
            this.onReviewTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.ExecutorProperty, activitybind14);
            this.onReviewTaskChanged.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.AfterPropertiesProperty, activitybind12);
            activitybind16.Name = "DataReview";
            activitybind16.Path = "CollectorTaskAfterProperties";
            activitybind17.Name = "DataReview";
            activitybind17.Path = "CollectorTaskBeforeProperties";
            correlationtoken3.Name = "CollectorTaskToken";
            correlationtoken3.OwnerActivityName = "DataReview";
            this.onTaskChanged1.CorrelationToken = correlationtoken3;
            activitybind18.Name = "DataReview";
            activitybind18.Path = "ExecutingUser";
            this.onTaskChanged1.Name = "onTaskChanged1";
            activitybind19.Name = "DataReview";
            activitybind19.Path = "CollectorTaskId";
            this.onTaskChanged1.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnDataTaskChanged_Invoked);
            this.onTaskChanged1.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.BeforePropertiesProperty, activitybind17);
            this.onTaskChanged1.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.TaskIdProperty, activitybind19);
            this.onTaskChanged1.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.ExecutorProperty, activitybind18);
            this.onTaskChanged1.SetBinding(Microsoft.SharePoint.WorkflowActions.OnTaskChanged.AfterPropertiesProperty, activitybind16);
            correlationtoken4.Name = "RunTaskToken";
            correlationtoken4.OwnerActivityName = "DataReview";
            this.updateTask1.CorrelationToken = correlationtoken4;
            this.updateTask1.Name = "updateTask1";
            activitybind20.Name = "DataReview";
            activitybind20.Path = "TaskId";
            workflowtaskproperties1.AssignedTo = null;
            workflowtaskproperties1.Description = null;
            workflowtaskproperties1.DueDate = new System.DateTime(((long)(0)));
            workflowtaskproperties1.EmailBody = null;
            workflowtaskproperties1.HasCustomEmailBody = false;
            workflowtaskproperties1.OnBehalfEmail = null;
            workflowtaskproperties1.OnBehalfReason = null;
            workflowtaskproperties1.PercentComplete = 0F;
            workflowtaskproperties1.SendEmailNotification = true;
            workflowtaskproperties1.StartDate = new System.DateTime(((long)(0)));
            workflowtaskproperties1.TaskItemId = -1;
            workflowtaskproperties1.TaskType = 0;
            workflowtaskproperties1.Title = null;
            this.updateTask1.TaskProperties = workflowtaskproperties1;
            this.updateTask1.MethodInvoking += new System.EventHandler(this.UpdateTask1_MethodInvoking);
            this.updateTask1.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskIdProperty, activitybind20);
            activitybind21.Name = "DataReview";
            activitybind21.Path = "ModificationContextData";
            correlationtoken5.Name = "RunmodificationToken";
            correlationtoken5.OwnerActivityName = "eventHandlingScopeActivity2";
            this.onWorkflowModified2.CorrelationToken = correlationtoken5;
            this.onWorkflowModified2.ModificationId = new System.Guid("51e16fd4-6722-43d0-b398-495d0db387cb");
            this.onWorkflowModified2.Name = "onWorkflowModified2";
            this.onWorkflowModified2.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnWorkflowModified2_Invoked);
            this.onWorkflowModified2.SetBinding(Microsoft.SharePoint.WorkflowActions.OnWorkflowModified.ContextDataProperty, activitybind21);
            this.sequenceActivity3.Activities.Add(this.onRunTaskChanged);
            this.sequenceActivity3.Name = "sequenceActivity3";
            this.cancellationHandlerActivity4.Name = "cancellationHandlerActivity4";
            this.faultHandlersActivity5.Name = "faultHandlersActivity5";
            correlationtoken6.Name = "Review Task Token";
            correlationtoken6.OwnerActivityName = "DataReview";
            this.updateReviewTask.CorrelationToken = correlationtoken6;
            this.updateReviewTask.Name = "updateReviewTask";
            activitybind22.Name = "DataReview";
            activitybind22.Path = "TaskId";
            workflowtaskproperties2.AssignedTo = null;
            workflowtaskproperties2.Description = null;
            workflowtaskproperties2.DueDate = new System.DateTime(((long)(0)));
            workflowtaskproperties2.EmailBody = null;
            workflowtaskproperties2.HasCustomEmailBody = false;
            workflowtaskproperties2.OnBehalfEmail = null;
            workflowtaskproperties2.OnBehalfReason = null;
            workflowtaskproperties2.PercentComplete = 0F;
            workflowtaskproperties2.SendEmailNotification = true;
            workflowtaskproperties2.StartDate = new System.DateTime(((long)(0)));
            workflowtaskproperties2.TaskItemId = -1;
            workflowtaskproperties2.TaskType = 0;
            workflowtaskproperties2.Title = null;
            this.updateReviewTask.TaskProperties = workflowtaskproperties2;
            this.updateReviewTask.MethodInvoking += new System.EventHandler(this.UpdateReviewTask_MethodInvoking);
            this.updateReviewTask.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskIdProperty, activitybind22);
            activitybind23.Name = "DataReview";
            activitybind23.Path = "ModificationContextData";
            correlationtoken7.Name = "modificationToken";
            correlationtoken7.OwnerActivityName = "eventHandlingScopeActivity1";
            this.onWorkflowModified1.CorrelationToken = correlationtoken7;
            this.onWorkflowModified1.ModificationId = new System.Guid("7fcf8024-9138-4e99-9772-e7bbdfa90f51");
            this.onWorkflowModified1.Name = "onWorkflowModified1";
            this.onWorkflowModified1.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnWorkflowModified1_Invoked);
            this.onWorkflowModified1.SetBinding(Microsoft.SharePoint.WorkflowActions.OnWorkflowModified.ContextDataProperty, activitybind23);
            this.sequenceActivity2.Activities.Add(this.onReviewTaskChanged);
            this.sequenceActivity2.Activities.Add(this.ifElseActivity2);
            this.sequenceActivity2.Name = "sequenceActivity2";
            correlationtoken8.Name = "CollectorTaskToken";
            correlationtoken8.OwnerActivityName = "DataReview";
            this.updateTask2.CorrelationToken = correlationtoken8;
            this.updateTask2.Name = "updateTask2";
            activitybind24.Name = "DataReview";
            activitybind24.Path = "CollectorTaskId";
            activitybind25.Name = "DataReview";
            activitybind25.Path = "CollectorTaskProperties";
            this.updateTask2.MethodInvoking += new System.EventHandler(this.UpdateDataTask_MethodInvoking);
            this.updateTask2.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskPropertiesProperty, activitybind25);
            this.updateTask2.SetBinding(Microsoft.SharePoint.WorkflowActions.UpdateTask.TaskIdProperty, activitybind24);
            activitybind26.Name = "DataReview";
            activitybind26.Path = "ModificationContextData";
            correlationtoken9.Name = "DataModificationToken";
            correlationtoken9.OwnerActivityName = "eventHandlingScopeActivity3";
            this.onWorkflowModified3.CorrelationToken = correlationtoken9;
            this.onWorkflowModified3.ModificationId = new System.Guid("51e16fd4-6722-43d0-b398-495d0db387cb");
            this.onWorkflowModified3.Name = "onWorkflowModified3";
            this.onWorkflowModified3.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnWorkflowModified2_Invoked);
            this.onWorkflowModified3.SetBinding(Microsoft.SharePoint.WorkflowActions.OnWorkflowModified.ContextDataProperty, activitybind26);
            this.sequenceActivity6.Activities.Add(this.onTaskChanged1);
            this.sequenceActivity6.Name = "sequenceActivity6";
            this.faultHandlersActivity4.Name = "faultHandlersActivity4";
            this.eventDrivenActivity2.Activities.Add(this.onWorkflowModified2);
            this.eventDrivenActivity2.Activities.Add(this.updateTask1);
            this.eventDrivenActivity2.Name = "eventDrivenActivity2";
            this.cancellationHandlerActivity3.Name = "cancellationHandlerActivity3";
            this.sendEmailNotificationRun.BCC = null;
            this.sendEmailNotificationRun.Body = null;
            this.sendEmailNotificationRun.CC = null;
            correlationtoken10.Name = "workflowToken";
            correlationtoken10.OwnerActivityName = "DataReview";
            this.sendEmailNotificationRun.CorrelationToken = correlationtoken10;
            this.sendEmailNotificationRun.From = null;
            this.sendEmailNotificationRun.Headers = null;
            this.sendEmailNotificationRun.IncludeStatus = false;
            this.sendEmailNotificationRun.Name = "sendEmailNotificationRun";
            this.sendEmailNotificationRun.Subject = null;
            this.sendEmailNotificationRun.To = null;
            this.sendEmailNotificationRun.MethodInvoking += new System.EventHandler(this.CompleteRunNotificationTask_MethodInvoking);
            correlationtoken11.Name = "RunTaskToken";
            correlationtoken11.OwnerActivityName = "DataReview";
            this.completeRunTask.CorrelationToken = correlationtoken11;
            this.completeRunTask.Name = "completeRunTask";
            activitybind27.Name = "DataReview";
            activitybind27.Path = "RunTaskId";
            activitybind28.Name = "DataReview";
            activitybind28.Path = "RunTaskOutcome";
            this.completeRunTask.MethodInvoking += new System.EventHandler(this.CompleteRunTask_MethodInvoking);
            this.completeRunTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskOutcomeProperty, activitybind28);
            this.completeRunTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskIdProperty, activitybind27);
            this.whileActivity2.Activities.Add(this.sequenceActivity3);
            ruleconditionreference2.ConditionName = "Run Task Not Complete";
            this.whileActivity2.Condition = ruleconditionreference2;
            this.whileActivity2.Name = "whileActivity2";
            activitybind29.Name = "DataReview";
            activitybind29.Path = "ModificationContextData";
            correlationtoken12.Name = "RunmodificationToken";
            correlationtoken12.OwnerActivityName = "eventHandlingScopeActivity2";
            this.enableWorkflowModification2.CorrelationToken = correlationtoken12;
            this.enableWorkflowModification2.ModificationId = new System.Guid("51e16fd4-6722-43d0-b398-495d0db387cb");
            this.enableWorkflowModification2.Name = "enableWorkflowModification2";
            this.enableWorkflowModification2.MethodInvoking += new System.EventHandler(this.EnableWorkflowModification2_MethodInvoking);
            this.enableWorkflowModification2.SetBinding(Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification.ContextDataProperty, activitybind29);
            this.CallServerRunner.Name = "CallServerRunner";
            this.CallServerRunner.ExecuteCode += new System.EventHandler(this.CallServerRunner_ExecuteCode);
            this.faultHandlersActivity3.Name = "faultHandlersActivity3";
            this.cancellationHandlerActivity2.Name = "cancellationHandlerActivity2";
            this.eventDrivenActivity1.Activities.Add(this.onWorkflowModified1);
            this.eventDrivenActivity1.Activities.Add(this.updateReviewTask);
            this.eventDrivenActivity1.Activities.Add(this.faultHandlersActivity5);
            this.eventDrivenActivity1.Activities.Add(this.cancellationHandlerActivity4);
            this.eventDrivenActivity1.Name = "eventDrivenActivity1";
            this.faultHandlersActivity6.Name = "faultHandlersActivity6";
            correlationtoken13.Name = "Review Task Token";
            correlationtoken13.OwnerActivityName = "DataReview";
            this.completeReviewTask.CorrelationToken = correlationtoken13;
            this.completeReviewTask.Name = "completeReviewTask";
            activitybind30.Name = "DataReview";
            activitybind30.Path = "TaskId";
            activitybind31.Name = "DataReview";
            activitybind31.Path = "TaskOutcome";
            this.completeReviewTask.MethodInvoking += new System.EventHandler(this.CompleteReviewTask_MethodInvoking);
            this.completeReviewTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskOutcomeProperty, activitybind31);
            this.completeReviewTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskIdProperty, activitybind30);
            this.whileActivity1.Activities.Add(this.sequenceActivity2);
            ruleconditionreference3.ConditionName = "Task Not Complete";
            this.whileActivity1.Condition = ruleconditionreference3;
            this.whileActivity1.Name = "whileActivity1";
            activitybind32.Name = "DataReview";
            activitybind32.Path = "ModificationContextData";
            correlationtoken14.Name = "modificationToken";
            correlationtoken14.OwnerActivityName = "eventHandlingScopeActivity1";
            this.enableWorkflowModification1.CorrelationToken = correlationtoken14;
            this.enableWorkflowModification1.ModificationId = new System.Guid("7fcf8024-9138-4e99-9772-e7bbdfa90f51");
            this.enableWorkflowModification1.Name = "enableWorkflowModification1";
            this.enableWorkflowModification1.MethodInvoking += new System.EventHandler(this.EnableWorkflowModification1_MethodInvoking);
            this.enableWorkflowModification1.SetBinding(Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification.ContextDataProperty, activitybind32);
            this.faultHandlersActivity7.Name = "faultHandlersActivity7";
            this.eventDrivenActivity3.Activities.Add(this.onWorkflowModified3);
            this.eventDrivenActivity3.Activities.Add(this.updateTask2);
            this.eventDrivenActivity3.Name = "eventDrivenActivity3";
            this.cancellationHandlerActivity5.Name = "cancellationHandlerActivity5";
            correlationtoken15.Name = "CollectorTaskToken";
            correlationtoken15.OwnerActivityName = "DataReview";
            this.completeDataTask.CorrelationToken = correlationtoken15;
            this.completeDataTask.Name = "completeDataTask";
            activitybind33.Name = "DataReview";
            activitybind33.Path = "CollectorTaskId";
            activitybind34.Name = "DataReview";
            activitybind34.Path = "DatataskOutcome";
            this.completeDataTask.MethodInvoking += new System.EventHandler(this.CompleteDataTask_MethodInvoking);
            this.completeDataTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskOutcomeProperty, activitybind34);
            this.completeDataTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CompleteTask.TaskIdProperty, activitybind33);
            this.whileActivity3.Activities.Add(this.sequenceActivity6);
            ruleconditionreference4.ConditionName = "DataTaskComplete";
            this.whileActivity3.Condition = ruleconditionreference4;
            this.whileActivity3.Name = "whileActivity3";
            activitybind35.Name = "DataReview";
            activitybind35.Path = "DatamodificationContextData";
            correlationtoken16.Name = "DataModificationToken";
            correlationtoken16.OwnerActivityName = "eventHandlingScopeActivity3";
            this.enableWorkflowModification3.CorrelationToken = correlationtoken16;
            this.enableWorkflowModification3.ModificationId = new System.Guid("51e16fd4-6722-43d0-b398-495d0db387cb");
            this.enableWorkflowModification3.Name = "enableWorkflowModification3";
            this.enableWorkflowModification3.MethodInvoking += new System.EventHandler(this.EnableWorkflowModification3_MethodInvoking);
            this.enableWorkflowModification3.SetBinding(Microsoft.SharePoint.WorkflowActions.EnableWorkflowModification.ContextDataProperty, activitybind35);
            this.eventHandlersActivity2.Activities.Add(this.eventDrivenActivity2);
            this.eventHandlersActivity2.Activities.Add(this.faultHandlersActivity4);
            this.eventHandlersActivity2.Name = "eventHandlersActivity2";
            this.sequenceActivity4.Activities.Add(this.enableWorkflowModification2);
            this.sequenceActivity4.Activities.Add(this.whileActivity2);
            this.sequenceActivity4.Activities.Add(this.completeRunTask);
            this.sequenceActivity4.Activities.Add(this.sendEmailNotificationRun);
            this.sequenceActivity4.Activities.Add(this.cancellationHandlerActivity3);
            this.sequenceActivity4.Name = "sequenceActivity4";
            this.ifNotAutoPost.Name = "ifNotAutoPost";
            this.ifAutoPost.Activities.Add(this.CallServerRunner);
            ruleconditionreference5.ConditionName = "isAutpPost";
            this.ifAutoPost.Condition = ruleconditionreference5;
            this.ifAutoPost.Name = "ifAutoPost";
            this.faultHandlersActivity2.Name = "faultHandlersActivity2";
            this.eventHandlersActivity1.Activities.Add(this.eventDrivenActivity1);
            this.eventHandlersActivity1.Activities.Add(this.cancellationHandlerActivity2);
            this.eventHandlersActivity1.Activities.Add(this.faultHandlersActivity3);
            this.eventHandlersActivity1.Name = "eventHandlersActivity1";
            this.sequenceActivity1.Activities.Add(this.enableWorkflowModification1);
            this.sequenceActivity1.Activities.Add(this.whileActivity1);
            this.sequenceActivity1.Activities.Add(this.completeReviewTask);
            this.sequenceActivity1.Activities.Add(this.faultHandlersActivity6);
            this.sequenceActivity1.Name = "sequenceActivity1";
            this.eventHandlersActivity3.Activities.Add(this.eventDrivenActivity3);
            this.eventHandlersActivity3.Activities.Add(this.faultHandlersActivity7);
            this.eventHandlersActivity3.Name = "eventHandlersActivity3";
            this.sequenceActivity5.Activities.Add(this.enableWorkflowModification3);
            this.sequenceActivity5.Activities.Add(this.whileActivity3);
            this.sequenceActivity5.Activities.Add(this.completeDataTask);
            this.sequenceActivity5.Activities.Add(this.cancellationHandlerActivity5);
            this.sequenceActivity5.Name = "sequenceActivity5";
            this.terminateActivity1.Error = "This worklfow instance has experienced an untimely death!";
            this.terminateActivity1.Name = "terminateActivity1";
            this.logError.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logError.EventId = Microsoft.SharePoint.Workflow.SPWorkflowHistoryEventType.WorkflowComment;
            activitybind36.Name = "DataReview";
            activitybind36.Path = "HistoryDescription";
            activitybind37.Name = "DataReview";
            activitybind37.Path = "HistoryOutcome";
            this.logError.Name = "logError";
            this.logError.OtherData = "";
            activitybind38.Name = "DataReview";
            activitybind38.Path = "UserID";
            this.logError.MethodInvoking += new System.EventHandler(this.LogError_MethodInvoking);
            this.logError.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryDescriptionProperty, activitybind36);
            this.logError.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryOutcomeProperty, activitybind37);
            this.logError.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.UserIdProperty, activitybind38);
            this.errorLogger.Name = "errorLogger";
            this.errorLogger.ExecuteCode += new System.EventHandler(this.ErrorLogger_ExecuteCode);
            this.createRejectionEmail.Name = "createRejectionEmail";
            this.createRejectionEmail.ExecuteCode += new System.EventHandler(this.CreateRejectionEmail_ExecuteCode);
            this.setStatusToApprovalDenied.Name = "setStatusToApprovalDenied";
            this.setStatusToApprovalDenied.ExecuteCode += new System.EventHandler(this.SetStatusToApprovalDenied_ExecuteCode);
            this.eventHandlingScopeActivity2.Activities.Add(this.sequenceActivity4);
            this.eventHandlingScopeActivity2.Activities.Add(this.eventHandlersActivity2);
            this.eventHandlingScopeActivity2.Name = "eventHandlingScopeActivity2";
            this.ifElseActivity3.Activities.Add(this.ifAutoPost);
            this.ifElseActivity3.Activities.Add(this.ifNotAutoPost);
            this.ifElseActivity3.Name = "ifElseActivity3";
            this.createRunTask.ContentTypeId = "0x01080100BA8100FB5D84425dAC276B01BA1442B2";
            correlationtoken17.Name = "RunTaskToken";
            correlationtoken17.OwnerActivityName = "DataReview";
            this.createRunTask.CorrelationToken = correlationtoken17;
            this.createRunTask.ListItemId = -1;
            this.createRunTask.Name = "createRunTask";
            this.createRunTask.SpecialPermissions = null;
            activitybind39.Name = "DataReview";
            activitybind39.Path = "RunTaskId";
            activitybind40.Name = "DataReview";
            activitybind40.Path = "RunTaskProperties";
            this.createRunTask.MethodInvoking += new System.EventHandler(this.CreateRunTask_MethodInvoking);
            this.createRunTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskPropertiesProperty, activitybind40);
            this.createRunTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskIdProperty, activitybind39);
            this.createApprovalEmail.Name = "createApprovalEmail";
            this.createApprovalEmail.ExecuteCode += new System.EventHandler(this.CreateApprovalEmail_ExecuteCode);
            this.setStatusToProduction.Name = "setStatusToProduction";
            this.setStatusToProduction.ExecuteCode += new System.EventHandler(this.SetStatusToProduction_ExecuteCode);
            this.eventHandlingScopeActivity1.Activities.Add(this.sequenceActivity1);
            this.eventHandlingScopeActivity1.Activities.Add(this.eventHandlersActivity1);
            this.eventHandlingScopeActivity1.Activities.Add(this.faultHandlersActivity2);
            this.eventHandlingScopeActivity1.Name = "eventHandlingScopeActivity1";
            this.createReviewTask.ContentTypeId = "0x010801007A95C51BA37A4E70BEF78613594AADC0";
            correlationtoken18.Name = "Review Task Token";
            correlationtoken18.OwnerActivityName = "DataReview";
            this.createReviewTask.CorrelationToken = correlationtoken18;
            this.createReviewTask.ListItemId = -1;
            this.createReviewTask.Name = "createReviewTask";
            this.createReviewTask.SpecialPermissions = null;
            activitybind41.Name = "DataReview";
            activitybind41.Path = "TaskId";
            activitybind42.Name = "DataReview";
            activitybind42.Path = "TaskProperties";
            this.createReviewTask.MethodInvoking += new System.EventHandler(this.CreateReviewTask_MethodInvoking);
            this.createReviewTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskPropertiesProperty, activitybind42);
            this.createReviewTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskIdProperty, activitybind41);
            this.SetStatustoReview.Name = "SetStatustoReview";
            this.SetStatustoReview.ExecuteCode += new System.EventHandler(this.SetItemStatusToReview);
            this.eventHandlingScopeActivity3.Activities.Add(this.sequenceActivity5);
            this.eventHandlingScopeActivity3.Activities.Add(this.eventHandlersActivity3);
            this.eventHandlingScopeActivity3.Name = "eventHandlingScopeActivity3";
            this.createDataCollectorTask.ContentTypeId = "0x01080100C0A286C619074f97851F1FACF3A91752";
            correlationtoken19.Name = "CollectorTaskToken";
            correlationtoken19.OwnerActivityName = "DataReview";
            this.createDataCollectorTask.CorrelationToken = correlationtoken19;
            this.createDataCollectorTask.ListItemId = -1;
            this.createDataCollectorTask.Name = "createDataCollectorTask";
            this.createDataCollectorTask.SpecialPermissions = null;
            activitybind43.Name = "DataReview";
            activitybind43.Path = "CollectorTaskId";
            activitybind44.Name = "DataReview";
            activitybind44.Path = "CollectorTaskProperties";
            this.createDataCollectorTask.MethodInvoking += new System.EventHandler(this.CreateDataCollectorTask_MethodInvoking);
            this.createDataCollectorTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskPropertiesProperty, activitybind44);
            this.createDataCollectorTask.SetBinding(Microsoft.SharePoint.WorkflowActions.CreateTaskWithContentType.TaskIdProperty, activitybind43);
            this.logCancellation.Duration = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.logCancellation.EventId = Microsoft.SharePoint.Workflow.SPWorkflowHistoryEventType.WorkflowComment;
            activitybind45.Name = "DataReview";
            activitybind45.Path = "HistoryDescription";
            activitybind46.Name = "DataReview";
            activitybind46.Path = "HistoryOutcome";
            this.logCancellation.Name = "logCancellation";
            this.logCancellation.OtherData = "";
            this.logCancellation.UserId = -1;
            this.logCancellation.MethodInvoking += new System.EventHandler(this.LogCancellation_MethodInvoking);
            this.logCancellation.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryDescriptionProperty, activitybind45);
            this.logCancellation.SetBinding(Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity.HistoryOutcomeProperty, activitybind46);
            this.faultHandlerActivity1.Activities.Add(this.errorLogger);
            this.faultHandlerActivity1.Activities.Add(this.logError);
            this.faultHandlerActivity1.Activities.Add(this.terminateActivity1);
            this.faultHandlerActivity1.FaultType = typeof(System.Exception);
            this.faultHandlerActivity1.Name = "faultHandlerActivity1";
            this.isRejected.Activities.Add(this.setStatusToApprovalDenied);
            this.isRejected.Activities.Add(this.createRejectionEmail);
            this.isRejected.Name = "isRejected";
            this.isApproved.Activities.Add(this.setStatusToProduction);
            this.isApproved.Activities.Add(this.createApprovalEmail);
            this.isApproved.Activities.Add(this.createRunTask);
            this.isApproved.Activities.Add(this.ifElseActivity3);
            this.isApproved.Activities.Add(this.eventHandlingScopeActivity2);
            ruleconditionreference6.ConditionName = "Approval Status Check";
            this.isApproved.Condition = ruleconditionreference6;
            this.isApproved.Name = "isApproved";
            this.ifElseBranchActivity2.Activities.Add(this.createDataCollectorTask);
            this.ifElseBranchActivity2.Activities.Add(this.eventHandlingScopeActivity3);
            this.ifElseBranchActivity2.Activities.Add(this.SetStatustoReview);
            this.ifElseBranchActivity2.Activities.Add(this.createReviewTask);
            this.ifElseBranchActivity2.Activities.Add(this.eventHandlingScopeActivity1);
            this.ifElseBranchActivity2.Name = "ifElseBranchActivity2";
            codecondition1.Condition += new System.EventHandler<System.Workflow.Activities.ConditionalEventArgs>(this.CheckNoDataReviewProcess);
            this.ifElseBranchActivity1.Condition = codecondition1;
            this.ifElseBranchActivity1.Description = "CheckNoDataReviewProcess";
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";
            this.cancellationHandlerActivity1.Activities.Add(this.logCancellation);
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";
            this.faultHandlersActivity1.Activities.Add(this.faultHandlerActivity1);
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            this.sendEmailNotification.BCC = null;
            this.sendEmailNotification.Body = null;
            this.sendEmailNotification.CC = null;
            correlationtoken20.Name = "workflowToken";
            correlationtoken20.OwnerActivityName = "DataReview";
            this.sendEmailNotification.CorrelationToken = correlationtoken20;
            this.sendEmailNotification.From = null;
            this.sendEmailNotification.Headers = null;
            this.sendEmailNotification.IncludeStatus = false;
            this.sendEmailNotification.Name = "sendEmailNotification";
            this.sendEmailNotification.Subject = null;
            this.sendEmailNotification.To = null;
            this.ifElseActivity1.Activities.Add(this.isApproved);
            this.ifElseActivity1.Activities.Add(this.isRejected);
            this.ifElseActivity1.Name = "ifElseActivity1";
            this.ifElseActivity5.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity5.Activities.Add(this.ifElseBranchActivity2);
            this.ifElseActivity5.Name = "ifElseActivity5";
            this.SetItemRunablePropertyToFalse.Name = "SetItemRunablePropertyToFalse";
            this.SetItemRunablePropertyToFalse.ExecuteCode += new System.EventHandler(this.SetRunnerPropertyToEmpty);
            activitybind47.Name = "DataReview";
            activitybind47.Path = "WorkflowId";
            this.onWorkflowActivated.CorrelationToken = correlationtoken20;
            this.onWorkflowActivated.EventName = "OnWorkflowActivated";
            this.onWorkflowActivated.Name = "onWorkflowActivated";
            activitybind48.Name = "DataReview";
            activitybind48.Path = "WorkflowProperties";
            this.onWorkflowActivated.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.OnWorkflowActivated1_Invoked);
            this.onWorkflowActivated.SetBinding(Microsoft.SharePoint.WorkflowActions.OnWorkflowActivated.WorkflowIdProperty, activitybind47);
            this.onWorkflowActivated.SetBinding(Microsoft.SharePoint.WorkflowActions.OnWorkflowActivated.WorkflowPropertiesProperty, activitybind48);
            this.Activities.Add(this.onWorkflowActivated);
            this.Activities.Add(this.SetItemRunablePropertyToFalse);
            this.Activities.Add(this.ifElseActivity5);
            this.Activities.Add(this.ifElseActivity1);
            this.Activities.Add(this.sendEmailNotification);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Activities.Add(this.cancellationHandlerActivity1);
            this.Name = "DataReview";
            this.CanModifyActivities = false;
        }
        #endregion

        /// <summary>
        /// All activity wiring happens in InitializeComponent, so activities added at run time need
        /// CanModifyActivities set first.
        /// </summary>
        public DataReview()
        {
            // Builds the whole activity tree. InitializeComponent sets CanModifyActivities back to
            // false at its end, which locks the tree against further changes.
            InitializeComponent();
        }

        #region Private Variables
        /// <summary>
        /// The file name, or the Title when the item has no file. It is used in task titles,
        /// descriptions and history lines.
        /// </summary>
        private string _itemName;
        /// <summary>
        /// Set by CheckNoDataReviewProcess, by SetWorkflowPropertiesFromTaskChanges and by a
        /// completed run-task change. It is copied into the review and run task outcomes.
        /// </summary>
        private string _workflowOutcome;
        /// <summary>
        /// Taken from the task's "ralneDorComments" key. It is written to the item's Comments field
        /// and used in several e-mail bodies.
        /// </summary>
        private string _workflowComments;
        /// <summary>
        /// Assigned only in SetItemStatusToReview, so on the path that skips the review tasks it
        /// keeps its default value of false.
        /// </summary>
        private bool _isAutoPost;
        private bool _isSystemPost;
        private bool _isValidationSuccessful;
        /// <summary>
        /// SetErrorString reads this field and the three after it. Each non-empty one adds its own
        /// text to the validation-failure outcome.
        /// </summary>
        private string _strDataPostStatus;
        private string _strCanExecuteActionError;
        private string _strCredentialsExistsError;
        private string _strShuttleUserExistsError;
        private string _strSystemPostUserError;
        private int _transactionPerRun;
        private bool _isPostComplete;
        private string _serverRunnerException;

        private string _reviewer;
        private string _historyDescription;
        private string _historyOutcome;
        /// <summary>
        /// -1 stands for "no resolved user", which is also the value GetUserIdFromName returns on
        /// failure. It is bound to the UserId of the history activities.
        /// </summary>
        private int _userID = -1;
        /// <summary>
        /// Filled through the Executor binding of the review-task and data-task change events. It
        /// is resolved to a user id before each change is logged.
        /// </summary>
        private string _executingUser;

        private string _runTaskOutcome;
        private string _runTaskStatus;
        /// <summary>
        /// Starts true, so the first pass of whileActivity2 waits for a run-task change. A
        /// "Completed" change clears it.
        /// </summary>
        bool _runTaskNotComplete = true;
        SPListItem _runTaskItem;
        /// <summary>
        /// Stays empty until CreateRunTask_MethodInvoking assigns a new id. The run-task activities
        /// bind to it through RunTaskId.
        /// </summary>
        Guid _runTaskId = Guid.Empty;
        string _taskOutcome;
        string _taskStatus;
        /// <summary>
        /// Starts true, so the review loop waits for at least one task change. The "Approval In
        /// Progress" and "Rejected" branches clear it.
        /// </summary>
        bool _taskNotComplete = true;
        SPListItem _taskItem;
        /// <summary>
        /// The review task id, bound by createReviewTask, onReviewTaskChanged,
        /// UpdateReviewTaskOnError, updateReviewTask, updateTask1 and completeReviewTask.
        /// </summary>
        Guid _taskId = Guid.Empty;
        /// <summary>
        /// Shared by the review scope and the run scope. Each enable step overwrites it, and each
        /// modification handler reads it back.
        /// </summary>
        string _modificationContextData;
        string _modificationData;
        Guid _workflowId = Guid.Empty;
        string _assignee;
        /// <summary>
        /// Compared with Guid.Empty in CheckGuidPresence.
        /// </summary>
        Guid _serverRunnerGuid = Guid.Empty;

        /// <summary>
        /// The data scope's serialized context. It is written by
        /// EnableWorkflowModification3_MethodInvoking and read by OnWorkflowModified3_Invoked.
        /// </summary>
        private string _datamodificationContextData;
        /// <summary>
        /// Set when the data-entry task is created, and later serialized as the "Reviewer" value of
        /// the data scope's modification form.
        /// </summary>
        private string _author;

        /// <summary>
        /// Defaults to false, so CompleteWorkflow calls AutoPostCompleted unless a run-task change
        /// has set it.
        /// </summary>
        bool _blnIsOutOfBoxWorkflow;
        string _collectortaskStatus;

        String _datataskOutcome;
        /// <summary>
        /// Starts true. OnDataTaskChanged_Invoked clears it only for the exact status "Completed".
        /// </summary>
        bool _dataTaskNotComplete = true;

        /// <summary>
        /// Assigned directly through this field in CreateDataCollectorTask_MethodInvoking. It is
        /// bound to the create, change, update and complete activities of the data-entry task.
        /// </summary>
        Guid _collectorTaskId = Guid.Empty;
        #endregion

        #region Public Variables
        /// <summary>
        /// Public properties like this one are binding targets: each ActivityBind in
        /// InitializeComponent names a property of DataReview by its Path string, so renaming one
        /// breaks that binding at run time.
        /// </summary>
        public string CollectortaskStatus
        {
            get { return _collectortaskStatus; }
            set { _collectortaskStatus = value; }
        }

        public bool DataTaskNotComplete
        {
            get
            {
                return _dataTaskNotComplete;
            }
            set
            {
                _dataTaskNotComplete = value;
            }
        }

        public bool IsOutOfBoxWorkflow
        {
            get { return _blnIsOutOfBoxWorkflow; }
            set { _blnIsOutOfBoxWorkflow = value; }
        }

        /// <summary>
        /// Bound as the TaskOutcome of completeDataTask.
        /// </summary>
        public String DatataskOutcome
        {
            get { return _datataskOutcome; }
            set { _datataskOutcome = value; }
        }

        /// <summary>
        /// Bound as the context data of enableWorkflowModification3.
        /// </summary>
        public String DatamodificationContextData
        {
            get { return _datamodificationContextData; }
            set { _datamodificationContextData = value; }
        }

        public Guid CollectorTaskId
        {
            get { return _collectorTaskId; }
            set { _collectorTaskId = value; }
        }

        /// <summary>
        /// Replaced through the BeforeProperties binding each time onTaskChanged1 fires. The object
        /// created here only serves until the first change.
        /// </summary>
        SPWorkflowTaskProperties _collectorTaskBeforeProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties CollectorTaskBeforeProperties
        {
            get { return this._collectorTaskBeforeProperties; }
            set { this._collectorTaskBeforeProperties = value; }
        }

        /// <summary>
        /// Replaced on every data-task change. OnDataTaskChanged_Invoked reads its status keys, and
        /// UpdateDataTask_MethodInvoking sets its AssignedTo.
        /// </summary>
        SPWorkflowTaskProperties _collectorTaskAfterProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties CollectorTaskAfterProperties
        {
            get { return this._collectorTaskAfterProperties; }
            set { this._collectorTaskAfterProperties = value; }
        }

        /// <summary>
        /// Bound to both createDataCollectorTask and updateTask2.
        /// CreateDataCollectorTask_MethodInvoking fills this same object through the backing field.
        /// </summary>
        SPWorkflowTaskProperties _collectorTaskProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties CollectorTaskProperties
        {
            get { return this._collectorTaskProperties; }
            set { this._collectorTaskProperties = value; }
        }

        /// <summary>
        /// Bound to OnWorkflowActivated.WorkflowId; the activation handler also copies the id from
        /// WorkflowProperties.
        /// </summary>
        public Guid WorkflowId
        {
            get
            {
                return _workflowId;
            }
            set
            {
                _workflowId = value;
            }
        }

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
            }
        }

        public string WorkflowOutcome
        {
            get
            {
                return _workflowOutcome;
            }
            set
            {
                _workflowOutcome = value;
            }
        }

        public string WorkflowComments
        {
            get
            {
                return _workflowComments;
            }
            set
            {
                _workflowComments = value;
            }
        }

        public bool IsAutoPost
        {
            get
            {
                return _isAutoPost;
            }
            set
            {
                _isAutoPost = value;
            }
        }

        public bool IsSystemPost
        {
            get
            {
                return _isSystemPost;
            }
            set
            {
                _isSystemPost = value;
            }
        }

        public bool IsValidationSuccessful
        {
            get
            {
                return _isValidationSuccessful;
            }
            set
            {
                _isValidationSuccessful = value;
            }
        }

        public string StrDataPostStatus
        {
            get
            {
                return _strDataPostStatus;
            }
            set
            {
                _strDataPostStatus = value;
            }
        }

        public string StrCanExecuteActionError
        {
            get { return _strCanExecuteActionError; }
            set { _strCanExecuteActionError = value; }
        }

        public string StrCredentialsExistsError
        {
            get { return _strCredentialsExistsError; }
            set { _strCredentialsExistsError = value; }
        }

        public string StrShuttleUserExistsError
        {
            get { return _strShuttleUserExistsError; }
            set { _strShuttleUserExistsError = value; }
        }

        public string StrSystemPostUserError
        {
            get { return _strSystemPostUserError; }
            set { _strSystemPostUserError = value; }
        }

        public int TransactionPerRun
        {
            get { return _transactionPerRun; }
            set { _transactionPerRun = value; }
        }

        public bool IsPostComplete
        {
            get { return _isPostComplete; }
            set { _isPostComplete = value; }
        }

        public Guid ServerRunnerGuid
        {
            get { return _serverRunnerGuid; }
            set { _serverRunnerGuid = value; }
        }

        public string ServerRunnerException
        {
            get { return _serverRunnerException; }
            set { _serverRunnerException = value; }
        }

        /// <summary>
        /// The reviewer's login name. It is refreshed from the item before the review task,
        /// replaced from modification XML, and reused as an assignee by several update handlers.
        /// </summary>
        public String Reviewer
        {
            get { return this._reviewer; }
            set { this._reviewer = value; }
        }
        /// <summary>
        /// Bound to the HistoryDescription of logError, logCancellation and both validation log
        /// activities. Their MethodInvoking handlers set it just before each write.
        /// </summary>
        public String HistoryDescription
        {
            get { return this._historyDescription; }
            set { this._historyDescription = value; }
        }
        /// <summary>
        /// Bound as the outcome of the same history activities. The task-change handlers also
        /// overwrite it with DumpHashtable output, so the next history activity that does not reset
        /// it uses that dump.
        /// </summary>
        public String HistoryOutcome
        {
            get { return this._historyOutcome; }
            set { this._historyOutcome = value; }
        }
        /// <summary>
        /// Bound as the UserId of logError and the two validation log activities. It is reassigned
        /// after every task change and after activation.
        /// </summary>
        public int UserID
        {
            get { return this._userID; }
            set { this._userID = value; }
        }
        public String ExecutingUser
        {
            get { return this._executingUser; }
            set { this._executingUser = value; }
        }

        /// <summary>
        /// Bound by createRunTask, onRunTaskChanged and completeRunTask. The create handler must
        /// set it before the task exists.
        /// </summary>
        public Guid RunTaskId
        {
            get { return this._runTaskId; }
            set { this._runTaskId = value; }
        }
        /// <summary>
        /// Bound as the outcome of completeRunTask and copied from WorkflowOutcome in its
        /// MethodInvoking handler.
        /// </summary>
        public String RunTaskOutcome
        {
            get { return this._runTaskOutcome; }
            set { this._runTaskOutcome = value; }
        }
        public String RunTaskStatus
        {
            get { return this._runTaskStatus; }
            set { this._runTaskStatus = value; }
        }
        /// <summary>
        /// Cleared by OnRunTaskChanged_Invoked on "Completed" and by CompleteTask1_MethodInvoking.
        /// </summary>
        public bool RunTaskNotComplete
        {
            get { return this._runTaskNotComplete; }
            set { this._runTaskNotComplete = value; }
        }
        public SPListItem RunTaskItem
        {
            get { return this._runTaskItem; }
            set { this._runTaskItem = value; }
        }

        /// <summary>
        /// Bound as the review task id. CreateReviewTask_MethodInvoking assigns a new value on each
        /// call.
        /// </summary>
        public Guid TaskId
        {
            get { return this._taskId; }
            set { this._taskId = value; }
        }
        public String TaskOutcome
        {
            get { return this._taskOutcome; }
            set { this._taskOutcome = value; }
        }
        public String TaskStatus
        {
            get { return this._taskStatus; }
            set { this._taskStatus = value; }
        }
        public bool TaskNotComplete
        {
            get { return this._taskNotComplete; }
            set { this._taskNotComplete = value; }
        }
        public SPListItem TaskItem
        {
            get { return this._taskItem; }
            set { this._taskItem = value; }
        }

        /// <summary>
        /// Bound to enableWorkflowModification1 and 2 and to onWorkflowModified1 and 2, so the
        /// review scope and the run scope share one serialized string.
        /// </summary>
        public string ModificationContextData
        {
            get
            {
                return _modificationContextData;
            }
            set
            {
                _modificationContextData = value;
            }
        }
        public string ModificationData
        {
            get
            {
                return _modificationData;
            }
            set
            {
                _modificationData = value;
            }
        }
        public string Assignee
        {
            get { return this._assignee; }
            set { this._assignee = value; }
        }

        /// <summary>
        /// The instance created here is replaced by the OnWorkflowActivated binding. Every handler
        /// that reads Item or Web depends on that having happened first.
        /// </summary>
        SPWorkflowActivationProperties _workflowProperties = new SPWorkflowActivationProperties();
        public SPWorkflowActivationProperties WorkflowProperties
        {
            get { return this._workflowProperties; }
            set { this._workflowProperties = value; }
        }

        /// <summary>
        /// Bound as the task properties of createRunTask. CreateRunTask_MethodInvoking fills this
        /// object before the task is created.
        /// </summary>
        SPWorkflowTaskProperties _runTaskProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties RunTaskProperties
        {
            get { return this._runTaskProperties; }
            set { this._runTaskProperties = value; }
        }

        SPWorkflowTaskProperties _runTaskBeforeProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to onRunTaskChanged's before-properties. On "Reassigned" the handler copies this
        /// reference into RunTaskAfterProperties, so both names point to one object until the next
        /// change rebinds them.
        /// </summary>
        public SPWorkflowTaskProperties RunTaskBeforeProperties
        {
            get { return this._runTaskBeforeProperties; }
            set { this._runTaskBeforeProperties = value; }
        }

        SPWorkflowTaskProperties _runTaskAfterProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties RunTaskAfterProperties
        {
            get { return this._runTaskAfterProperties; }
            set { this._runTaskAfterProperties = value; }
        }

        /// <summary>
        /// This is the same field id as TaskStatusFieldId. Run-task and review-task status are
        /// therefore read from the same field, and only the correlation token tells the two tasks
        /// apart.
        /// </summary>
        private Guid _runTaskStatusFieldId = new Guid("c15b34c3-ce7d-490a-b133-3f4de8801b76");
        public Guid RunTaskStatusFieldId
        {
            get { return this._runTaskStatusFieldId; }
            set { this._runTaskStatusFieldId = value; }
        }

        SPWorkflowTaskProperties _taskProperties = new SPWorkflowTaskProperties();
        /// <summary>
        /// Bound to createReviewTask and UpdateReviewTaskOnError. Handlers change AssignedTo, the
        /// status keys and SendEmailNotification on this object.
        /// </summary>
        public SPWorkflowTaskProperties TaskProperties
        {
            get { return this._taskProperties; }
            set { this._taskProperties = value; }
        }
        SPWorkflowTaskProperties _taskBeforeProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties TaskBeforeProperties
        {
            get { return this._taskBeforeProperties; }
            set { this._taskBeforeProperties = value; }
        }

        SPWorkflowTaskProperties _taskAfterProperties = new SPWorkflowTaskProperties();
        public SPWorkflowTaskProperties TaskAfterProperties
        {
            get { return this._taskAfterProperties; }
            set { this._taskAfterProperties = value; }
        }

        /// <summary>
        /// The task status is looked up under this field id first and under the display key
        /// "Status" second, because either key can be the one filled in a task change.
        /// </summary>
        private Guid _taskStatusFieldId = new Guid("c15b34c3-ce7d-490a-b133-3f4de8801b76");
        public Guid TaskStatusFieldId
        {
            get { return this._taskStatusFieldId; }
            set { this._taskStatusFieldId = value; }
        }

        #endregion
        #region workflow
        /// <summary>
        /// Fires once, when the instance starts. Everything later reads WorkflowProperties, so this
        /// must run before any other handler.
        /// </summary>
        void OnWorkflowActivated1_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Stored in its own property so bindings and handlers can read the id without going
            // through WorkflowProperties.
            this.WorkflowId = this.WorkflowProperties.WorkflowId;
            // First attribution of history entries: the user who started the workflow.
            this.UserID = this.WorkflowProperties.OriginatorUser.ID;

            // Items that are not documents have no SPFile. Their Title is used as the display name
            // instead.
            if (this.WorkflowProperties.Item.File != null)
            {
                this.ItemName = this.WorkflowProperties.Item.File.Name;
            }
            else
            {
                this.ItemName = this.WorkflowProperties.Item.Title;
            }

            // Writes the activation entry to history once the item name is known.
            LogWorkflowActivated();
        }

        private void LogWorkflowActivated()
        {
            string outcome = "Workflow activated";
            string description = "Data Review Workflow created on " + this.ItemName;

            CreateWorkflowHistoryEntry(description, outcome, string.Empty);

            // The originator's id is set here again, after the history write, so later history
            // entries are attributed to the person who started the workflow.
            this.UserID = this.WorkflowProperties.OriginatorUser.ID;
        }
        #endregion
        #region ReviewTaskMethods

        /// <summary>
        /// This step caches the reviewer login and the AutoPost and SystemPost flags, which later
        /// branches depend on. Convert.ToBoolean throws on any text other than "True" or "False"
        /// (case ignored), so a malformed flag faults the workflow.
        /// </summary>
        private void SetItemStatusToReview(object sender, EventArgs e)
        {

            // SetRunnerPropertyToEmpty cleared Reviewer when the workflow started, so the value
            // read here is one written to the item after that clean-up.
            this.Reviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;

            if (this.WorkflowProperties.Item["AutoPost"] != null)
            {
                IsAutoPost = Convert.ToBoolean(this.WorkflowProperties.Item["AutoPost"].ToString());
            }
            else
            {
                IsAutoPost = false;
            }

            if (this.WorkflowProperties.Item["SystemPost"] != null)
            {
                IsSystemPost = Convert.ToBoolean(this.WorkflowProperties.Item["SystemPost"].ToString());
            }
            else
            {
                IsSystemPost = false;
            }

            // The review status is saved with SystemUpdate right away, apart from the later task
            // creation.
            SPListItem item = this.WorkflowProperties.Item;
            // The item is marked "Review" before the review task exists, so the library shows the
            // state even if task creation fails.
            item["Status"] = "Review";
            item.SystemUpdate(false);
        }

        /// <summary>
        /// Builds the review task. A fresh TaskId is created on every call, and the same id drives
        /// onReviewTaskChanged, updateReviewTask and completeReviewTask through the "Review Task
        /// Token" correlation.
        /// </summary>
        private void CreateReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            TaskId = System.Guid.NewGuid();

            this.TaskProperties.Title = "Review required for " + this.ItemName;
            this.TaskProperties.Description = "Please review the file " + this.ItemName;
            this.TaskProperties.AssignedTo = this.Reviewer;
            this.TaskProperties.PercentComplete = 0;
            this.TaskProperties.StartDate = DateTime.Today;
            // The outcome starts empty, so a stale value from an earlier run cannot be read as the
            // new decision.
            this.TaskProperties.ExtendedProperties["WorkflowOutcome"] = String.Empty;
            this.TaskProperties.SendEmailNotification = true;

            this.TaskProperties.SendEmailNotification = true;
            // With a custom body set, the task notification uses EmailBody instead of a standard
            // text.
            this.TaskProperties.HasCustomEmailBody = true;

            //Set Email Properties
            SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            SPUser reviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // Reads File.Name without the null check used on activation, so this step needs an
            // item that has a file.
            string strFileName = this.WorkflowProperties.Item.File.Name;
            string userInformation = string.Empty;

            // ContainsField guards the read, so a list without a SupportingDocuments column takes
            // the empty default instead of throwing.
            if (this.WorkflowProperties.Item.Fields.ContainsField("SupportingDocuments") && this.WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                userInformation = this.WorkflowProperties.Item["SupportingDocuments"].ToString();
                // The last six characters of the supporting-documents text are dropped. A value of
                // exactly six characters becomes empty here; the other two copies of this code
                // need more than six characters before they trim.
                if (userInformation.Length >= 6)
                    userInformation = userInformation.Substring(0, userInformation.Length - 6);
            }
            string emailBody = string.Empty;
            // The TaskCreated template fills emailBody through the ref parameter. It gets the file
            // name, the author login, the trimmed supporting-documents text, the web URL and the
            // web's locale id.
            WorkFlowEmailBody_DataReview.TaskCreated(strFileName, author.LoginName, userInformation, this.WorkflowProperties.WebUrl, ref emailBody,this.WorkflowProperties.Web.Locale .LCID );
            this.TaskProperties.EmailBody = emailBody;

            string serverRelativeUrl = this.WorkflowProperties.Web.Url;
            // Item-level permissions are only set when the site preference asks for them. Even
            // then, only files whose source metadata has RunnerRequired=true give the reviewer
            // access.
            if (ShuttleServices.GetItemLevelPermissionPreference(serverRelativeUrl))
            {
                if (this.WorkflowProperties.Item["ShuttleFilePath"] !=null)
                {

                    var shuttleFilePath = this.WorkflowProperties.Item["ShuttleFilePath"].ToString();

                    ArrayList aryMetaDataFields = new ArrayList();
                    aryMetaDataFields.Add("RunnerRequired");

                    // Reads the source file's metadata at the web URL without a version argument,
                    // whereas CheckNoDataReviewProcess passes ShuttleFileVersion.
                    Hashtable hashMetaData = SPCommonFunctions.GetListItemMetaInfo(this.WorkflowProperties.Web.Url, shuttleFilePath, aryMetaDataFields);
                    bool isRunnerRequired = false;
                    // A missing RunnerRequired value counts as false here, so no reviewer
                    // permission is added.
                    if (hashMetaData["RunnerRequired"] != null)
                        isRunnerRequired = Convert.ToBoolean(hashMetaData["RunnerRequired"].ToString());
                    if (isRunnerRequired)
                        SetItemLevelPermissions(WorkflowTasks.CreateReviewTask);
                }
            }

            // Sets TaskStatus to "Not Started" and logs who received the review task.
            LogReviewTaskCreated();
        }

        /// <summary>
        /// Runs when validation fails. It puts the review task back to "Not Started" and reassigns
        /// it to the reviewer on the item. The item's Reviewer value must be set, otherwise
        /// ToString throws.
        /// </summary>
        void UpdateReviewTaskOnError_MethodInvoking(object sender, EventArgs e)
        {
            // Writes the display key and the field id together, matching
            // OnReviewTaskChanged_Invoked, which reads the field id first and "Status" second.
            this.TaskProperties.ExtendedProperties["Status"] = "Not Started";
            this.TaskProperties.ExtendedProperties[TaskStatusFieldId] = "Not Started";
            // Item["Reviewer"] already holds the "id;#login" text. GetFormattedSPUser is called on
            // that whole string.
            string strReviewer = this.WorkflowProperties.Item["Reviewer"].ToString();
            string userInfo = GetFormattedSPUser(strReviewer);
            this.TaskProperties.AssignedTo = userInfo;
            // Keeps the in-memory status in step with the reset task, so the next history line
            // shows "Not Started".
            this.TaskStatus = "Not Started";
            // The after-properties are changed as well, so the same "Not Started" state and
            // assignee are held in both objects.
            this.TaskAfterProperties.AssignedTo = userInfo;
            this.TaskAfterProperties.ExtendedProperties["Status"] = "Not Started";
            this.TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] = "Not Started";
            // No task mail goes out for this reset.
            this.TaskProperties.SendEmailNotification = false;
        }

        void LogReviewTaskCreated()
        {
            // TaskStatus is set to "Not Started" before the description is built, so the entry
            // reads "Task status: Not Started".
            string outcome = "Review task assigned to " + this.Reviewer;
            TaskStatus = "Not Started";
            string description = "Task status: " + TaskStatus;             
                       
            CreateWorkflowHistoryEntry(outcome, description, string.Empty);
        }

        /// <summary>
        /// Copies the reviewer's decision into WorkflowOutcome and the comments, then writes the
        /// task's new status under both the field id and the "Status" key, so the task list and the
        /// loop condition see the same value.
        /// </summary>
        private void SetWorkflowPropertiesFromTaskChanges(string state, string status, bool sendEmail)
        {
            // Each named branch of OnReviewTaskChanged_Invoked passes false here, which turns off
            // the task notification for that update.
            this.TaskProperties.SendEmailNotification = sendEmail;
            this.TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"] = state;
            // The value is read back from the hashtable instead of using state directly. That
            // keeps WorkflowOutcome equal to what is stored on the task.
            this.WorkflowOutcome = this.TaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"].ToString();

            // Comments are only overwritten when the task supplies the key, so earlier comments
            // survive a change that has none.
            if (this.TaskAfterProperties.ExtendedProperties["ralneDorComments"] != null)
            {
                this.WorkflowComments = this.TaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();
            }

            // The status in the after-properties is what the caller asked for, not the status the
            // user picked. For example, "Approval In Progress" is stored as "Completed".
            this.TaskAfterProperties.ExtendedProperties["Status"] = status;
            this.TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] = status;

        
        }

        /// <summary>
        /// Called each time the review task changes. Only "Approval In Progress" and "Rejected" end
        /// the review loop by clearing TaskNotComplete. "Reassigned" keeps it true, so the loop
        /// waits for the new reviewer.
        /// </summary>
        void OnReviewTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("Review Task changed invoked", "Review Task changed invoked", string.Empty);
            SPListItem item = this.WorkflowProperties.Item;

            // Switched on at the start of each change. The named branches below turn it off again
            // through SetWorkflowPropertiesFromTaskChanges.
            this.TaskProperties.SendEmailNotification = true;

            // Nothing in the branch runs unless one of the two status keys is present. With
            // neither key, the change is only logged and attributed to the user.
            if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] !=null
                || TaskAfterProperties.ExtendedProperties["Status"] != null)
            {
                if (TaskAfterProperties.ExtendedProperties[TaskStatusFieldId] !=null)
                {
                    // The field-id key wins when both keys are present.
                    TaskStatus = TaskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    TaskStatus = TaskAfterProperties.ExtendedProperties["Status"].ToString();
                }
                CreateWorkflowHistoryEntry("Task Status changed to: " + TaskStatus, "Task Status changed to: " + TaskStatus, string.Empty);
                // The status text is compared exactly and case-sensitively. These strings must
                // match the choice values of the task content type.
                if (TaskStatus.Equals("Approval In Progress"))
                {
                    CreateWorkflowHistoryEntry("File is Approval In Progress", "File is Approval In Progress", string.Empty);
                    this.TaskNotComplete = false;
                    // IsValidationSuccessful is set true in all three named branches; the fallback
                    // branch further down leaves it as it was.
                    this.IsValidationSuccessful = true;
                    SetWorkflowPropertiesFromTaskChanges("Approval In Progress", "Completed", false);
                }
                else if (TaskStatus.Equals("Rejected"))
                {
                    CreateWorkflowHistoryEntry("File is Rejected", "File is Rejected", string.Empty);
                    IsValidationSuccessful = true;
                    this.TaskNotComplete = false;
                    SetWorkflowPropertiesFromTaskChanges("Rejected", "Completed", false);

                }
                else if (TaskStatus.Equals("Reassigned"))
                {
                    CreateWorkflowHistoryEntry("File is Reassigned", "File is Reassigned", string.Empty);
                    TaskProperties.SendEmailNotification = false;

                    IsValidationSuccessful = true;

                    this.TaskNotComplete = true;
                    // AssignedTo must be set on the changed task, otherwise ToString throws.
                    string strAssignedTo = TaskAfterProperties.AssignedTo.ToString();
                    string userInfo = GetFormattedSPUser(strAssignedTo);
                    // The old reviewer is read before Reviewer is overwritten on the next lines,
                    // because the reassign mail and the permission removal both need the previous
                    // user.
                    SPUser oldReviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
                    item["Reviewer"] = userInfo;
                    // Saved before the permission step, because the elevated grant reopens the
                    // item and reads Reviewer from it.
                    item.SystemUpdate(false);

                    string serverRelativeUrl = this.WorkflowProperties.Web.Url;
                    if (ShuttleServices.GetItemLevelPermissionPreference(serverRelativeUrl))
                    {
                        SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
                        // When the author was also the old reviewer, no assignment is removed, so
                        // the author keeps access. Only the new reviewer is granted Reader.
                        if (!author.LoginName.Equals(oldReviewer.LoginName, StringComparison.InvariantCultureIgnoreCase))
                            SetItemLevelPermissions(oldReviewer);
                        else
                            SetItemLevelPermissions(WorkflowTasks.CreateReviewTask);

                    }
                    // Logs the new assignee as it came from the task, before it was reformatted.
                    CreateWorkflowHistoryEntry("File is Reassigned to " + strAssignedTo, "File is Reassigned", string.Empty);
                    // The task goes back to "Not Started" for the new assignee, and the task's own
                    // notification is turned off because SendReassignMail sends a custom message.
                    SetWorkflowPropertiesFromTaskChanges("Reassigned", "Not Started", false);
                    // The mail is sent after the item was updated, so SendReassignMail reads the
                    // new reviewer from the item and receives the old login as an argument.
                    SendReassignMail(oldReviewer.LoginName);
                }
                else
                {
                    // Any other status is treated as a plain reassignment. The review task is
                    // reset to "Not Started" and a "Not Started" status is also written into
                    // RunTaskAfterProperties.
                    string strAssignedTo = TaskAfterProperties.AssignedTo.ToString();
                    string userInfo = GetFormattedSPUser(strAssignedTo);
                    item["Reviewer"] = userInfo;
                    item.SystemUpdate(false);
                    TaskAfterProperties.ExtendedProperties["Status"] = "Not Started";
                    RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] = "Not Started";
                }
                // History keeps a readable dump of the task properties. Keys that are GUIDs are
                // left out; see DumpHashtable.
                HistoryOutcome = DumpHashtable(TaskAfterProperties.ExtendedProperties);
            }

            // The history entry is attributed to the user who changed the task. If the name cannot
            // be resolved, UserID becomes -1.
            UserID = GetUserIdFromName(this.WorkflowProperties.Web, ExecutingUser);
            // The entry says "Review task updated" and gives the status read at the start of this
            // handler.
            LogReviewTaskChanged();
        }

        /// <summary>
        /// Sends the reassignment notice to the new reviewer's e-mail address. The body and From
        /// address come from the localized template for the web's locale.
        /// </summary>
        private void SendReassignMail(string strOldReviewer)
        {
            CreateWorkflowHistoryEntry("Exiting: SendReassignMail", "Exiting: SendReassignMail", string.Empty);
            SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            SPUser reviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            string strFileName = this.WorkflowProperties.Item.File.Name;
            string userInformation = string.Empty;

            // Unlike CreateReviewTask_MethodInvoking, this read has no ContainsField guard. The
            // trim needs more than six characters: ten characters keep the first four, and six or
            // fewer are kept whole.
            if (this.WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                userInformation = this.WorkflowProperties.Item["SupportingDocuments"].ToString();
                if (userInformation.Length > 6)
                    userInformation = userInformation.Substring(0, userInformation.Length - 6);

            }
            SPWeb objWeb = this.WorkflowProperties.Web;
            string strFromEmail = string.Empty;
            string emailBody=string.Empty;
            // Passed to the template as the review date text.
            string strDateReviewTime = DateTime.Today.ToShortDateString();
            // strDateReviewTime is the server's current date in short format for the current
            // thread culture.
            WorkFlowEmailBody_DataReview.TaskReassigned(strFileName, reviewer.LoginName, userInformation, this.WorkflowProperties.WebUrl, WorkflowComments, ref emailBody, ref strFromEmail, strOldReviewer, strDateReviewTime, this.WorkflowProperties.Web.Locale.LCID);
            // The boolean arguments wrap the body in HTML tags and leave it unencoded. The
            // recipient is the reviewer now on the item.
            SPUtility.SendEmail(objWeb, true, false, reviewer.Email, strFromEmail, emailBody);
            CreateWorkflowHistoryEntry("Exiting: SendReassignMail", "Exiting: SendReassignMail", string.Empty);

        }

        /// <summary>
        /// Builds a summary of the validation errors for the history outcome. The separators are
        /// not uniform. For example, when the policy and credential checks both fail, the result is
        /// "Policy/Role Check Failed;SAP Credentials missing;". "License Error" and "System Account
        /// User missing" are appended with no separator, so both together read "License ErrorSystem
        /// Account User missing".
        /// </summary>
        private string SetErrorString()
        {
            // Returns an empty string when all four error fields are empty, which leaves the
            // failure outcome blank.
            string strError = string.Empty;
            if (!string.IsNullOrEmpty(StrCanExecuteActionError))
            {
                strError += "Policy/Role Check Failed;";
            }

            if (!string.IsNullOrEmpty(StrCredentialsExistsError))
            {
                strError += "SAP Credentials missing;";
            }

            if (!string.IsNullOrEmpty(StrShuttleUserExistsError))
            {
                strError += "License Error";
            }

            if (!string.IsNullOrEmpty(StrSystemPostUserError))
            {
                strError += "System Account User missing";
            }
            return strError;
        }

        void LogReviewTaskChanged()
        {
            string outcome = "Review task updated";
            string description = "Task status: " + TaskStatus;
            // Logs the status that the change handler just parsed.
            CreateWorkflowHistoryEntry(description, outcome, string.Empty);
        }

        void LogDataTaskChanged()
        {
            CreateWorkflowHistoryEntry("Data task updated", "Data task updated", string.Empty);
        }


        /// <summary>
        /// The review task closes with the outcome taken from the last task change, such as
        /// "Approval In Progress" or "Rejected".
        /// </summary>
        void CompleteReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            TaskOutcome = this.WorkflowOutcome;
            LogCompleted();
        }

        void LogCompleted()
        {
            // For ItemName "Sales.csv" and WorkflowOutcome "Rejected", the outcome reads
            // "Sales.csv was Rejected".
            string outcome = this.ItemName + " was " + this.WorkflowOutcome;
            string description = "Comments: " + this.WorkflowComments;

            CreateWorkflowHistoryEntry(outcome, description, string.Empty);
        }

        /// <summary>
        /// Runs after a workflow modification; Reviewer has just been reloaded from the
        /// modification data.
        /// </summary>
        void UpdateReviewTask_MethodInvoking(object sender, EventArgs e)
        {
            // updateReviewTask writes its own fixed TaskProperties instance, so the assignee has
            // to be set on the sender's object for the change to reach the task.
            TaskAfterProperties.AssignedTo = this.Reviewer;
            ((UpdateTask)sender).TaskProperties.AssignedTo = this.Reviewer;
        }

        #endregion
        #region runFlowMethods

        /// <summary>
        /// Marks the item "Ready to Run" and picks the Runner. With SystemPost, the Runner is the
        /// configured system account. Otherwise, "Review and Post - Separately" uses the reviewer
        /// and "No Review Required" uses the author. For any other process, Runner is written as an
        /// empty string. Each exception thrown here ends the workflow through the fault handler.
        /// </summary>
        void SetStatusToProduction_ExecuteCode(object sender, EventArgs e)
        {
            SPListItem item = this.WorkflowProperties.Item;
            item["Status"] = "Ready to Run";
            // The reviewer's comments are kept on the item and are saved with the Runner change
            // below.
            item["Comments"] = WorkflowComments;
            
            string strDataReviewProcess = string.Empty;
            if (item["DataReviewProcess"] != null)
            {
                // An empty DataReviewProcess does not throw. strDataReviewProcess stays empty and
                // is handed to GetDataReviewProcessFromName as it is.
                if (!string.IsNullOrEmpty(item["DataReviewProcess"].ToString()))
                {
                    strDataReviewProcess = item["DataReviewProcess"].ToString();
                }
            }
            else
            {
                throw new Exception(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_DataReviewNotFound));
            }


            string strShuttleId = string.Empty;
            // The process name is turned into an enum. The two process branches below compare
            // against its result, and SystemPost is tested first, ahead of the process.
            EnuDataReviewProcess enuDataReviewSelected = CommonFunctions.GetDataReviewProcessFromName(strDataReviewProcess);

            if (IsSystemPost)
            {
                ShuttleServices objShuttleServices = new ShuttleServices();
                // Reads the server-runner settings for this item's web URL.
                DataTable dtbConfig = objShuttleServices.GetServerRunnerConfiguration(item.Web.Url);
                // Only the first row of the server-runner configuration is used. No rows, or a
                // null table, is an error. A null SYSTEMPOSTUSER column value skips both inner
                // branches and leaves strShuttleId empty.
                if (dtbConfig != null && dtbConfig.Rows.Count > 0)
                {
                    if (dtbConfig.Rows[0]["SYSTEMPOSTUSER"] != null)
                    {
                        if (!string.IsNullOrEmpty(dtbConfig.Rows[0]["SYSTEMPOSTUSER"].ToString()))
                        {
                            strShuttleId = dtbConfig.Rows[0]["SYSTEMPOSTUSER"].ToString();
                            // Stored in "id;#login" lookup form, because Runner is a user field.
                            strShuttleId = GetFormattedSPUser(strShuttleId);
                        }
                        else
                        {
                            throw new Exception(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_SystemAccountUserNotFound));
                        }
                    }
                }
                else
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ServerRunnerConfigNotFound));
                }
                // ApprovalDate is the server's local time. The rejection e-mail and the
                // run-complete mail read it back as text.
                item["ApprovalDate"] = DateTime.Now;
            }
            else if (enuDataReviewSelected == EnuDataReviewProcess.RunAndReviewSeparately)
            {
                // ApprovalDate is assigned before the reviewer check. A throw below therefore
                // leaves it unsaved, along with the other changes.
                item["ApprovalDate"] = DateTime.Now;
                if (item["Reviewer"] != null)
                {
                    if (!string.IsNullOrEmpty(item["Reviewer"].ToString()))
                    {
                        // Reviewer is already stored in lookup form, so it is copied without
                        // reformatting.
                        strShuttleId = item["Reviewer"].ToString();
                    }
                }
                else
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_ReviewerNotFound));
                }
            }
            else if (enuDataReviewSelected == EnuDataReviewProcess.NoDataReview)
            {
                item["ApprovalDate"] = DateTime.Now;
                // A null Author throws. An empty one leaves strShuttleId empty without an error.
                if (item["Author"] != null)
                {
                    if (!string.IsNullOrEmpty(item["Author"].ToString()))
                        strShuttleId = item["Author"].ToString();
                }
                else
                {
                    throw new Exception(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_AuthorNotFound));
                }
            }
            // Runner and ApprovalDate are saved together in one SystemUpdate. A throw before this
            // point leaves the earlier Status change unsaved.
            item["Runner"] = strShuttleId;
            item.SystemUpdate(false);
        }

        /// <summary>
        /// The rejection path stamps ApprovalDate as well. CreateRejectionEmail reads it right
        /// after, so this step has to come first.
        /// </summary>
        void SetStatusToApprovalDenied_ExecuteCode(object sender, EventArgs e)
        {
            SPListItem item = this.WorkflowProperties.Item;
            item["Status"] = "Approval Denied";
            item["ApprovalDate"] = DateTime.Now;
            // Comments and ApprovalDate are saved in the same SystemUpdate as the denial status.
            item["Comments"] = WorkflowComments;
            item.SystemUpdate(false);
        }

        void CreateApprovalEmail_ExecuteCode(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fills the fields of the shared sendEmailNotification activity, which is the last
        /// top-level step. A rejection therefore sends the message only after the if/else finishes.
        /// The recipient is the file's author.
        /// </summary>
        void CreateRejectionEmail_ExecuteCode(object sender, EventArgs e)
        {
            SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            SPUser reviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer"));
            // From uses the item's Author field while To uses the SPFile's author, so the two
            // addresses are looked up separately.
            sendEmailNotification.From = author.Email;
            sendEmailNotification.To = this.WorkflowProperties.Item.File.Author.Email;
            string strSubject = String.Empty;
            string strBody = string.Empty;
            string fileName = this.WorkflowProperties.Item.File.Name;
            // ApprovalDate must be set on the item, otherwise ToString throws.
            // SetStatusToApprovalDenied sets it first.
            WorkFlowEmailBody_DataReview.TaskRejected(this.WorkflowProperties.Web.Url, fileName, reviewer.LoginName, this.WorkflowProperties.Item["ApprovalDate"].ToString(), WorkflowComments, ref strSubject, ref strBody, this.WorkflowProperties.Web.Locale.LCID);
            sendEmailNotification.Subject = strSubject;
            // These values are read only when sendEmailNotification, the last top-level activity,
            // executes.
            sendEmailNotification.Body = strBody;
        }

       

        /// <summary>
        /// Stores the current reviewer as XML in the modification context data, so the "Modify
        /// workflow" form can show it and send changes back.
        /// </summary>
        void EnableWorkflowModification1_MethodInvoking(object sender, EventArgs e)
        {
            ReviewWorkflowData data = new ReviewWorkflowData();
            data.Reviewer = this.Reviewer;
            // Only Reviewer is carried in the modification data. Comments always start empty.
            data.Comments = String.Empty;
            // Serialize the object to XML, then convert it to a string and store it where
            // we can read it later.
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
                serializer.Serialize(stream, data);
                // The stream is rewound before reading; without it, Read would start at the end
                // and return nothing.
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                // The XML text, not an object, is what the modification form receives.
                this.ModificationContextData = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// Reads the reviewer back from the modification form. With DTDs prohibited, an XML payload
        /// that carries a DTD raises an exception instead of being processed.
        /// </summary>
        void OnWorkflowModified1_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Retrieve the serialized context data and use it to update the variables used here.
            string data = this.ModificationContextData;
            XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
            XmlTextReader textReader = new XmlTextReader(new StringReader(data));
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            ReviewWorkflowData wdata = (ReviewWorkflowData)serializer.Deserialize(textReader);
            // Only Reviewer is taken from the form. updateReviewTask, the next step in
            // eventDrivenActivity1, writes it onto the task.
            this.Reviewer = wdata.Reviewer;
        }

        /// <summary>
        /// Same serialization as the review-scope modification, but for the run-task scope. Both
        /// write to ModificationContextData, so the latest enable call wins.
        /// </summary>
        void EnableWorkflowModification2_MethodInvoking(object sender, EventArgs e)
        {
            ReviewWorkflowData data = new ReviewWorkflowData();
            data.Reviewer = this.Reviewer;
            data.Comments = String.Empty;
            // Serialize the object to XML, then convert it to a string and store it where
            // we can read it later.
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
                serializer.Serialize(stream, data);
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                // Overwrites the review scope's context, because both scopes bind to
                // ModificationContextData.
                this.ModificationContextData = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// This handler serves both onWorkflowModified2 and onWorkflowModified3, and it always
        /// reads ModificationContextData. The data-task scope's own context is stored in
        /// DatamodificationContextData.
        /// </summary>
        void OnWorkflowModified2_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Retrieve the serialized context data and use it to update the variables used here.
            string data = this.ModificationContextData;
            XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
            XmlTextReader textReader = new XmlTextReader(new StringReader(data));
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            ReviewWorkflowData wdata = (ReviewWorkflowData)serializer.Deserialize(textReader);
            // Both the run-scope and the data-scope modification events reach this handler, and
            // each sets Reviewer from the shared context.
            this.Reviewer = wdata.Reviewer;
        }

        void LogCancellation_MethodInvoking(object sender, EventArgs e)
        {
            // Read by the bound logCancellation activity, which runs in the cancellation handler.
            HistoryDescription = "Workflow cancelled";
            HistoryOutcome = "Cancelled";
        }


        /// <summary>
        /// The fault message and stack trace go to history before terminateActivity1 ends the
        /// instance.
        /// </summary>
        void LogError_MethodInvoking(object sender, EventArgs e)
        {
            // The message becomes the history description and the stack trace the outcome.
            HistoryDescription = faultHandlerActivity1.Fault.Message;
            HistoryOutcome = faultHandlerActivity1.Fault.StackTrace;
        }

        void ErrorLogger_ExecuteCode(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses who gets the run task. "Review and Post - Separately" goes to the file author.
        /// "Review and Post - One Step" goes to the reviewer. Any other process goes to the author,
        /// who also gets Reader permission. DataReviewProcess must be set, otherwise ToString
        /// throws.
        /// </summary>
        private void CreateRunTask_MethodInvoking(object sender, EventArgs e)
        {
            SPListItem item = this.WorkflowProperties.Item;
            // File.Author.ToString() yields the user's login name, which is the form AssignedTo
            // accepts.
            Assignee = this.WorkflowProperties.Item.File.Author.ToString();
            // The comparison is exact and case-sensitive. A value of "review and post -
            // separately" therefore falls through to the final branch and also grants the author
            // permission.
            if (item["DataReviewProcess"].ToString() == "Review and Post - Separately")
            {
                Assignee = this.WorkflowProperties.Item.File.Author.ToString();
            }
            else if (item["DataReviewProcess"].ToString() == "Review and Post - One Step")
            {
                // Reviewer is re-read from the item here, replacing any value set by a
                // modification, and then becomes the assignee.
                Reviewer = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;
                Assignee = Reviewer;

            }
            else
            {
                Assignee = this.WorkflowProperties.Item.File.Author.ToString();
                // CreateAutoApproveRunTask maps to the item's Author in SetItemLevelPermissions,
                // so the author receives Reader.
                SetItemLevelPermissions(WorkflowTasks.CreateAutoApproveRunTask);
            }

            // A new id for every run task, tied to the RunTaskToken correlation used by
            // onRunTaskChanged and completeRunTask.
            RunTaskId = System.Guid.NewGuid();

            this.RunTaskProperties.Title = "Run required for " + this.ItemName;
            this.RunTaskProperties.Description = "Please run the file " + this.ItemName;
            this.RunTaskProperties.AssignedTo = this.Assignee;
            this.RunTaskProperties.PercentComplete = 0;
            this.RunTaskProperties.StartDate = DateTime.Today;
            // Starts off and is switched on below only for a manual run under a review process.
            this.RunTaskProperties.SendEmailNotification =false;
            this.RunTaskProperties.HasCustomEmailBody = true;

            //Set Email Properties

            string outEmailSubject = string.Empty;
            string outEmailBody = string.Empty;
            string fileName = this.WorkflowProperties.Item.File.Name;

            // This check ignores case, unlike the process comparisons above.
            if (!this.WorkflowProperties.Item["DataReviewProcess"].ToString().Equals("No Data Review Process",
                StringComparison.InvariantCultureIgnoreCase))
            {
                // Auto or system posting needs no person to act, so no task mail is sent.
                if (IsAutoPost || IsSystemPost)
                {
                    this.RunTaskProperties.SendEmailNotification = false;
                }
                else
                {
                    this.RunTaskProperties.SendEmailNotification = true;
                    // The RunRequired template fills the subject and body through ref parameters;
                    // only the body is put on the task.
                    WorkFlowEmailBody_DataReview.RunRequired(this.WorkflowProperties.Web.Url, fileName, WorkflowComments, ref outEmailSubject, ref outEmailBody,this.WorkflowProperties.Web.Locale .LCID);
                    this.RunTaskProperties.EmailBody = outEmailBody;
                }
            }
            else
            {
                SPWeb objWeb = this.WorkflowProperties.Web;
                SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
                this.RunTaskProperties.SendEmailNotification = false;
                // Needs ShuttleFilePath to be set, otherwise ToString throws.
                var shuttleFilePath = this.WorkflowProperties.Item["ShuttleFilePath"].ToString();

                // Only the file name of the shuttle path is kept. For "a/b/c.txt", LastIndexOf
                // gives 3 and the result is "c.txt". With no '/', the index is -1 and the whole
                // string is kept.
                int strFilePathPosition = shuttleFilePath.LastIndexOf('/');
                shuttleFilePath = shuttleFilePath.Substring(strFilePathPosition + 1);
                // The run-complete text built here is kept in local variables only.
                WorkFlowEmailBody_DataReview.RunComplete(this.WorkflowProperties.Web.Url, fileName, string.Empty, shuttleFilePath, ref outEmailSubject, ref outEmailBody, this.WorkflowProperties.Web.Locale.LCID);
            }
            // Logs the run-task assignment to history.
            LogRunTaskCreated();
        }
        void OnTaskCreated1_Invoked(object sender, ExternalDataEventArgs e)
        {
        }

        /// <summary>
        /// The "Task status" text reads RunTaskStatus. The "Not Started" assignment goes to
        /// TaskStatus.
        /// </summary>
        void LogRunTaskCreated()
        {
            string outcome = "Run task assigned to " + this.Reviewer;
            TaskStatus = "Not Started";
            string description = "Task status: " + RunTaskStatus;   
            CreateWorkflowHistoryEntry(description, outcome, string.Empty);
        }

        /// <summary>
        /// Called each time the run task changes. Only "Completed" clears RunTaskNotComplete and
        /// lets whileActivity2 finish.
        /// </summary>
        void OnRunTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("Run Task changed invoked", "Run Task changed invoked", string.Empty);
            // Switched on for every change. The "In Progress" and "Completed" branches turn it
            // off.
            this.RunTaskProperties.SendEmailNotification = true;
            SPListItem listItem = null;
            // A new helper object is created on each change, so it carries nothing between
            // changes.
            AutoPost objAutoPost = new AutoPost();
            string currentListItemPath = string.Empty;


            // An explicit OutOfTheBoxWorkFlow value on the task wins. When the key is absent or
            // null, the value is worked out from the item's URL through AutoPost.
            if (RunTaskAfterProperties.ExtendedProperties.Contains("OutOfTheBoxWorkFlow"))
            {
                if (RunTaskAfterProperties.ExtendedProperties["OutOfTheBoxWorkFlow"] != null)
                {
                    // Convert.ToBoolean throws on text other than "True" or "False", which faults
                    // the workflow.
                    this.IsOutOfBoxWorkflow = Convert.ToBoolean(RunTaskAfterProperties.ExtendedProperties["OutOfTheBoxWorkFlow"].ToString());
                }
                else
                {
                    listItem = this.WorkflowProperties.Item;
                    // Builds the full item URL that CheckIfOutOfBoxWorkflow expects.
                    currentListItemPath = CommonFunctions.CombineUrl(listItem.Web.Url, listItem.Url);
                    IsOutOfBoxWorkflow = objAutoPost.CheckIfOutOfBoxWorkflow(currentListItemPath);
                }
            }
            else
            {
                listItem = this.WorkflowProperties.Item;
                currentListItemPath = CommonFunctions.CombineUrl(listItem.Web.Url, listItem.Url);
                IsOutOfBoxWorkflow = objAutoPost.CheckIfOutOfBoxWorkflow(currentListItemPath);
            }

            SPListItem item = this.WorkflowProperties.Item;

            if (RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] != null
                || RunTaskAfterProperties.ExtendedProperties["Status"] != null)

            {
                if (RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] != null)
                {
                    // The field-id key wins when both keys are present.
                    RunTaskStatus = RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId].ToString();
                }
                else
                {
                    RunTaskStatus = RunTaskAfterProperties.ExtendedProperties["Status"].ToString();
                }
                // "In Progress" is mirrored onto the item as "Run In Progress" and written back
                // under both status keys.
                if (RunTaskStatus.Equals("In Progress"))
                {
                    RunTaskProperties.SendEmailNotification = false;
                    item["Status"] = "Run In Progress";
                    // Saved right away, so the library shows that the run has started.
                    item.SystemUpdate(false);
                    RunTaskAfterProperties.ExtendedProperties["Status"] = "In Progress";
                    RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] = "In Progress";
                }
                else if (RunTaskStatus.Equals("Completed"))
                {
                    RunTaskProperties.SendEmailNotification = false;
                    // Only "Ready to Run" moves to "Completed". Any other current status is kept,
                    // so a status set elsewhere during the run is not overwritten.
                    if (item["Status"] != null)
                    {
                        if (item["Status"].ToString().Equals("Ready to Run"))
                        {
                            item["Status"] = "Completed";
                        }
                    }
                    else
                    {
                        var fileUrl = CommonFunctions.CombineUrl(this.WorkflowProperties.Web.Url, this.WorkflowProperties.Item.Url);
                        // The error text gets the full file URL and the field name "Status" as its
                        // two format arguments.
                        throw new Exception(string.Format(SPResources.GetLocalizedString<string>(Talberen.ralneDor.Localization.Resources.Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_MetaDataNotFound),
                            fileUrl, "Status"));
                    }
                    // Saved even when the current status was not "Ready to Run" and so was left as
                    // it was.
                    item.SystemUpdate(false);
                    RunTaskNotComplete = false;
                    RunTaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"] = "Completed";
                    // Read back from the task properties, as in the review path, so
                    // WorkflowOutcome matches the stored value: "Completed".
                    WorkflowOutcome = RunTaskAfterProperties.ExtendedProperties["CentralWorkflowOutcome"].ToString();

                    // Comments from the runner replace the reviewer's only when the key is
                    // present.
                    if (RunTaskAfterProperties.ExtendedProperties["ralneDorComments"] !=null)
                        WorkflowComments = RunTaskAfterProperties.ExtendedProperties["ralneDorComments"].ToString();

                    RunTaskAfterProperties.ExtendedProperties["Status"] = "Completed";
                    RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] = "Completed";
                }
                else if (RunTaskStatus.Equals("Reassigned"))
                {
                    // A reassignment of the run task is undone: the after-properties are replaced
                    // by the before-properties. That drops the new assignee, and the task is set
                    // back to "In Progress".
                    RunTaskAfterProperties = RunTaskBeforeProperties;

                    RunTaskAfterProperties.ExtendedProperties["Status"] = "In Progress";
                    RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId] = "In Progress";
                }
                // Records the named keys of the run task's properties as the history outcome.
                HistoryOutcome = DumpHashtable(RunTaskAfterProperties.ExtendedProperties);
            }
            // Attributes the history entry to ExecutingUser. onRunTaskChanged does not bind
            // Executor, so this is the login left by an earlier task change.
            UserID = GetUserIdFromName(this.WorkflowProperties.Web, ExecutingUser);

            LogRunTaskChanged();
        }

        void LogRunTaskChanged()
        {
            string outcome = "Run task updated";
            // Reads "Status" from the after-properties, falling back to the field-id key. With
            // neither key present, the status text is empty.
            TaskStatus = Convert.ToString(RunTaskAfterProperties.ExtendedProperties["Status"] ?? RunTaskAfterProperties.ExtendedProperties[RunTaskStatusFieldId]);
            string description = "Task status: " + TaskStatus;  
            CreateWorkflowHistoryEntry(description, outcome, string.Empty);
        }

        /// <summary>
        /// RunTaskOutcome is the outcome taken from the completed task change.
        /// </summary>
        void CompleteRunTask_MethodInvoking(object sender, EventArgs e)
        {
            RunTaskOutcome = WorkflowOutcome;
            CompleteWorkflow();
        }

        /// <summary>
        /// Completion handling from AutoPost runs only for items not handled by the out-of-the-box
        /// workflow. IsOutOfBoxWorkflow is set in OnRunTaskChanged_Invoked.
        /// </summary>
        void CompleteWorkflow()
        {
            // Takes the item the workflow runs on.
            SPListItem listItem = this.WorkflowProperties.Item;
            var currentListItemPath = CommonFunctions.CombineUrl(listItem.Web.Url, listItem.Url);
            
            // A fresh helper object, as in OnRunTaskChanged_Invoked.
            AutoPost objAutoPost = new AutoPost();
            if (!IsOutOfBoxWorkflow)           
                objAutoPost.AutoPostCompleted(this.WorkflowProperties.Item);
        }

        /// <summary>
        /// Builds the run-complete mail for the given item from its Runner, ApprovalDate and
        /// ShuttleFilePath fields, then sends it.
        /// </summary>
        void SendWorkflowCompleteEmail(SPListItem pobjSPListItem)
        {
            string strSubject = string.Empty;
            string strEmailBody = string.Empty;
            SPUser objRunnerSPUser = null;
            string strFrom = string.Empty;
            string strRunDateTime = string.Empty;

            // A missing runner leaves the From address empty, and the mail is still built.
            objRunnerSPUser = SPCommonFunctions.GetUser(pobjSPListItem, pobjSPListItem.Fields.GetFieldByInternalName("Runner"));
            if (objRunnerSPUser != null)
            {
                strFrom = objRunnerSPUser.Email;
            }
            // An empty or missing ApprovalDate leaves strRunDateTime empty.
            if (pobjSPListItem["ApprovalDate"] != null && !string.IsNullOrEmpty(pobjSPListItem["ApprovalDate"].ToString()))
            {
                strRunDateTime = pobjSPListItem["ApprovalDate"].ToString();
            }

            string filePathForRunner = string.Empty;
            // A missing ShuttleFilePath is passed to the template as an empty string.
            if (pobjSPListItem["ShuttleFilePath"] != null)
            {
                filePathForRunner = pobjSPListItem["ShuttleFilePath"].ToString();
            }

            WorkFlowEmailBody_DataReview.RunComplete(this.WorkflowProperties.Web.Url, pobjSPListItem.File.Name, this.WorkflowComments, filePathForRunner, ref strSubject, ref strEmailBody, this.WorkflowProperties.Web.Locale.LCID);
            // In this SendEmail overload, the runner's address held in strFrom is the recipient
            // argument, and the final false leaves out the footer.
            SPUtility.SendEmail(pobjSPListItem.Web, true, false, strFrom, strSubject, strEmailBody,false);
        }


        void LogRunTaskComplete()
        {
            // For ItemName "Sales.csv" and WorkflowOutcome "Completed", the outcome reads
            // "Sales.csv was Completed".
            string outcome = this.ItemName + " was " + this.WorkflowOutcome;
            string description = "Comments: " + this.WorkflowComments;

            CreateWorkflowHistoryEntry(outcome, description, string.Empty);
        }

        void CompleteRunNotificationTask_MethodInvoking(object sender, EventArgs e)
        {
        }

        void UpdateTask1_MethodInvoking(object sender, EventArgs e)
        {
            // Assignee still holds the value CreateRunTask_MethodInvoking chose, so the run task
            // keeps the same assignee after a modification.
            RunTaskAfterProperties.AssignedTo = Assignee;
        }

        /// <summary>
        /// Adds the login to the site users when it cannot be resolved, so later lookups return a
        /// real id instead of -1.
        /// </summary>
        void EnsureUserIsRecognized(string user)
        {
            if (this.GetUserIdFromName(this.WorkflowProperties.Web, user) == -1)
            {
                // Adds the login with empty e-mail, name and notes.
                this.WorkflowProperties.Web.SiteUsers.Add(user, string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Resolves users, groups and external principals from every source. Returns -1 when
        /// nothing is found, and callers pass that on unchanged.
        /// </summary>
        private int GetUserIdFromName(SPWeb site, string puserName)
        {
            // All principal types and all sources are searched with no user collection, and the
            // final false means the input is not treated as an e-mail address only.
            SPPrincipalInfo principalInfo = SPUtility.ResolvePrincipal(site, puserName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
            if (principalInfo == null) { return -1; }
            return principalInfo.PrincipalId;
        }

        /// <summary>
        /// Flattens the task properties into "key=value | " pairs. Keys that contain '-' are
        /// skipped, which leaves out GUID field ids such as the status field and keeps only named
        /// keys. For example, {Status=Completed} gives "Status=Completed | ".
        /// </summary>
        private string DumpHashtable(Hashtable table)
        {
            string stringentry = string.Empty;
            foreach (DictionaryEntry entry in table)
            {
                // A Guid key's ToString contains hyphens, so field-id keys are skipped while named
                // keys such as "Status" are kept.
                if (!entry.Key.ToString().Contains("-"))
                {
                    // Hashtable order is not defined, so the order of the pairs can differ between
                    // dumps of the same data.
                    stringentry += entry.Key.ToString() + "=" + entry.Value + " | ";
                }
            }
            return stringentry;
        }

        private string GetFormattedSPUser(string pstrAssignedTo)
        {
            string userId = GetUserIdFromName(this.WorkflowProperties.Web, pstrAssignedTo).ToString();
            return userId + ";#" + pstrAssignedTo;
        }

        /// <summary>
        /// Runs elevated on a new SPSite and SPWeb, so the item can be changed even when the
        /// workflow user lacks rights. The using blocks dispose only these elevated objects, not
        /// the workflow's own web.
        /// </summary>
        private void SetItemLevelPermissions(WorkflowTasks penuWorkflowTask)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Objects opened inside the elevated delegate run as the elevated account; objects
                // opened outside it would keep the workflow user's rights.
                using (SPSite spSite = new SPSite(this.WorkflowProperties.Web.Url))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        // Reopens the workflow's item by its full URL in the elevated web.
                        SPListItem spListItem = spWeb.GetListItem(spWeb.Url + "/" + this.WorkflowProperties.Item.Url);
                        SPUser spUserPermissions = null;
                        // Any other WorkflowTasks value leaves spUserPermissions null, and no one
                        // is granted access.
                        switch (penuWorkflowTask)
                        {
                            case WorkflowTasks.ListItemPermissionInitial:
                            case WorkflowTasks.CreateAutoApproveRunTask:
                                spUserPermissions = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Author"));
                                break;
                            case WorkflowTasks.CreateReviewTask:
                                spUserPermissions = SPCommonFunctions.GetUser(spListItem, spListItem.Fields.GetFieldByInternalName("Reviewer"));
                                break;
                        }

                        // BreakRoleInheritance(false) copies none of the inherited assignments.
                        // After the first break, only explicitly added users have access.
                        if (!spListItem.HasUniqueRoleAssignments)
                        {
                            spListItem.BreakRoleInheritance(false);
                        }

                        // When the author or reviewer field is empty, no one is granted access,
                        // but inheritance is still broken.
                        if (spUserPermissions != null)
                        {
                            SPRoleAssignment roleAssignment = new SPRoleAssignment(spUserPermissions);
                            // The granted role is Reader only, so the named user can open the item
                            // but not change it.
                            SPRoleDefinition roleDefinition = spWeb.RoleDefinitions.GetByType(SPRoleType.Reader);
                            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                            // Adds the user's Reader binding to the item, which now has its own
                            // role assignments.
                            spListItem.RoleAssignments.Add(roleAssignment);
                        }

                        // Saves the permission change without a new version and without changing
                        // Modified or Editor.
                        spListItem.SystemUpdate(false);
                    }
                }
            });
        }

        /// <summary>
        /// Removes the old reviewer's assignment on the item held by the workflow, then grants
        /// Reader to the reviewer now on the item. The grant reopens the item elevated, so the
        /// Reviewer field must already be updated.
        /// </summary>
        private void SetItemLevelPermissions(SPUser pobjRemoveUsersPermissions)
        {
            if (!this.WorkflowProperties.Item.HasUniqueRoleAssignments)
            {
                this.WorkflowProperties.Item.BreakRoleInheritance(false);
            }
            // This removal runs in the workflow's own context, not the elevated one. Only the
            // grant that follows runs elevated.
            this.WorkflowProperties.Item.RoleAssignments.Remove(pobjRemoveUsersPermissions);
            SetItemLevelPermissions(WorkflowTasks.CreateReviewTask);
        }

        /// <summary>
        /// Closes the run loop and marks the item "Completed", clearing ApprovalError, as the
        /// elevated user.
        /// </summary>
        void CompleteTask1_MethodInvoking(object sender, EventArgs e)
        {
            // Clears the run loop flag before the item update.
            RunTaskNotComplete = false;
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite spSite = new SPSite(this.WorkflowProperties.Web.Url))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        SPListItem spListItem = spWeb.GetListItem(spWeb.Url + "/" + this.WorkflowProperties.Item.Url);
                        spListItem["Status"] = "Completed";
                        // ApprovalError is emptied in the same elevated update that sets
                        // "Completed".
                        spListItem["ApprovalError"] = string.Empty;
                        spListItem.SystemUpdate(false);
                    }
                }
            });
        }


        /// <summary>
        /// Runs right after activation, so each run starts from clean metadata. Optional fields are
        /// cleared only if the list has them. Status and Reviewer are always cleared.
        /// </summary>
        void SetRunnerPropertyToEmpty(object sender, EventArgs e)
        {

            CreateWorkflowHistoryEntry("Empty existing metadata", "Empty existing metadata", string.Empty);
            SPListItem item = this.WorkflowProperties.Item;
            // Each optional field is checked with ContainsField first, so lists without it do not
            // throw on the assignment.
            if (item.Fields.ContainsField("Runner"))
                item["Runner"] = string.Empty;

            if (item.Fields.ContainsField("RunOnErrorTxrName"))
                item["RunOnErrorTxrName"] = string.Empty;

            if (item.Fields.ContainsField("DataPostStatus"))
                item["DataPostStatus"] = string.Empty;

            if (item.Fields.ContainsField("ErrorRows"))
                item["ErrorRows"] = string.Empty;

            // RunDateTime is a date field, so it is cleared with null instead of an empty string.
            if (item.Fields.ContainsField("RunDateTime"))
                item["RunDateTime"] = null;

            if (item.Fields.ContainsField("TotalRows"))
                item["TotalRows"] = string.Empty;

            // Status and Reviewer are written without that check, so the list must have both
            // fields.
            item["Status"] = string.Empty;
            item["Reviewer"] = string.Empty;
            // All cleared values are saved in one update before the permissions are reset.
            item.SystemUpdate(false);

            // Permissions are reset after the clean-up: either Reader for the author through
            // item-level permissions, or read-only for everyone through MakeSPListItemReadOnly.
            SetItemLevelPermissionInitial();
        }

        void SetItemLevelPermissionInitial()
        {
            if (ShuttleServices.GetItemLevelPermissionPreference(this.WorkflowProperties.WebUrl))
            {
                // ListItemPermissionInitial maps to the item's Author in the elevated overload.
                SetItemLevelPermissions(WorkflowTasks.ListItemPermissionInitial);
            }
            else
            {
                // Without item-level permissions, the item is passed by its full URL to the
                // read-only helper.
                SPCommonFunctions.MakeSPListItemReadOnly(this.WorkflowProperties.WebUrl, CommonFunctions.CombineUrl(this.WorkflowProperties.WebUrl, this.WorkflowProperties.ItemUrl));
            }
        }
        #endregion
        #region dataReviewMethods

        /// <summary>
        /// Data-entry task for the author. It runs before the review task, in the branch where the
        /// file needs a runner.
        /// </summary>
        private void CreateDataCollectorTask_MethodInvoking(object sender, EventArgs e)
        {
            CreateWorkflowHistoryEntry("Create Data Collector Task", "Create Data Collector Task", string.Empty);
            // Written to the field directly; CollectorTaskId reads the same field, and it must be
            // set before the task is created.
            _collectorTaskId = System.Guid.NewGuid();

            this._collectorTaskProperties.Title = "Data required for " + this.ItemName;
            this._collectorTaskProperties.Description = "Please fill the data for the file " + this.ItemName;

            // Keeps the author's login for the task assignee and for the data scope's modification
            // XML.
            this._author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author")).LoginName;

            this._collectorTaskProperties.AssignedTo = this._author;
            this._collectorTaskProperties.PercentComplete = 0;
            this._collectorTaskProperties.StartDate = DateTime.Today;
            // The outcome key starts empty, as on the review task.
            this._collectorTaskProperties.ExtendedProperties["WorkflowOutcome"] = String.Empty;
            this._collectorTaskProperties.SendEmailNotification = true;
            this._collectorTaskProperties.HasCustomEmailBody = true;

            //Set Email Properties
            SPUser author = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author"));
            string strFileName = this.WorkflowProperties.Item.File.Name;
            string userInformation = string.Empty;

            // There is no ContainsField guard here. The trim works as in SendReassignMail: only
            // values longer than six characters lose their last six.
            if (this.WorkflowProperties.Item["SupportingDocuments"] != null)
            {
                userInformation = this.WorkflowProperties.Item["SupportingDocuments"].ToString();
                if (userInformation.Length > 6)
                    userInformation = userInformation.Substring(0, userInformation.Length - 6);
            }

            string emailBody = string.Empty;
            // The DataCollectorTaskCreated template fills emailBody through the ref parameter for
            // the web's locale.
            WorkFlowEmailBody_DataReview.DataCollectorTaskCreated(strFileName, author.LoginName, userInformation, 
                this.WorkflowProperties.WebUrl, ref emailBody,this.WorkflowProperties.Web.Locale .LCID );
            this._collectorTaskProperties.EmailBody = emailBody;

            string serverRelativeUrl = this.WorkflowProperties.Web.Url;
            // When item-level permissions are on, the author gets Reader again before the task
            // goes out.
            if (ShuttleServices.GetItemLevelPermissionPreference(serverRelativeUrl))
            {
                SetItemLevelPermissions(WorkflowTasks.ListItemPermissionInitial);
            }

            // The outcome text names the author login chosen above.
            CreateWorkflowHistoryEntry("Data Collector Task Created", "Data Collector Task Created for " + _author, string.Empty);

        }

        /// <summary>
        /// Puts the author, not the reviewer, into the data-task scope's modification data.
        /// </summary>
        void EnableWorkflowModification3_MethodInvoking(object sender, EventArgs e)
        {
            ReviewWorkflowData data = new ReviewWorkflowData();
            data.Reviewer = this._author;
            data.Comments = String.Empty;
            // Serialize the object to XML, then convert it to a string and store it where
            // we can read it later.
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
                serializer.Serialize(stream, data);
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                // Written to the backing field; the DatamodificationContextData binding reads it
                // through the property.
                this._datamodificationContextData = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// Called each time the data task changes. Only the exact status "Completed" clears
        /// DataTaskNotComplete.
        /// </summary>
        void OnDataTaskChanged_Invoked(object sender, ExternalDataEventArgs e)
        {
            CreateWorkflowHistoryEntry("Data Collector Task changed invoked", "Data Collector Task changed invoked", string.Empty);
            SPListItem item = this.WorkflowProperties.Item;
            // Switched on for every data-task change.
            CollectorTaskProperties.SendEmailNotification = true;

            if (CollectorTaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null || CollectorTaskAfterProperties.ExtendedProperties["Status"] != null)
            {
                if (CollectorTaskAfterProperties.ExtendedProperties[TaskStatusFieldId] != null)
                {
                    // The field-id key wins when both are present, as in the review and run
                    // handlers.
                    this._collectortaskStatus = CollectorTaskAfterProperties.ExtendedProperties[TaskStatusFieldId].ToString();
                }
                else
                {
                    this._collectortaskStatus = CollectorTaskAfterProperties.ExtendedProperties["Status"].ToString();
                }

                // The comparison is exact and case-sensitive; any other status keeps the task
                // open.
                if (this._collectortaskStatus.Equals("Completed"))
                {
                    this.DataTaskNotComplete = false;
                }

                // Records the task's named keys as the history outcome.
                HistoryOutcome = DumpHashtable(CollectorTaskAfterProperties.ExtendedProperties);
            }

            // Attributes the next history entry to the user who changed the data task.
            UserID = GetUserIdFromName(this.WorkflowProperties.Web, ExecutingUser);
            LogDataTaskChanged();
        }


        /// <summary>
        /// The data task always closes as "Completed". The history line that follows uses
        /// WorkflowOutcome, which CheckNoDataReviewProcess sets to "Approval In Progress".
        /// </summary>
        void CompleteDataTask_MethodInvoking(object sender, EventArgs e)
        {
            DatataskOutcome = "Completed";
            LogDataTaskCompleted();
        }

        void LogDataTaskCompleted()
        {
            // WorkflowOutcome still holds the value CheckNoDataReviewProcess set, so the line
            // reads, for example, "Sales.csv was Approval In Progress".
            string outcome = this.ItemName + " was " + this.WorkflowOutcome;
            string description = "Comments: " + this.WorkflowComments;

            CreateWorkflowHistoryEntry(outcome, description, string.Empty);
        }

        void OnWorkflowModified3_Invoked(object sender, ExternalDataEventArgs e)
        {
            // Retrieve the serialized context data and use it to update the variables used here.
            string data = this.DatamodificationContextData;
            XmlSerializer serializer = new XmlSerializer(typeof(ReviewWorkflowData));
            XmlTextReader textReader = new XmlTextReader(new StringReader(data));
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            ReviewWorkflowData wdata = (ReviewWorkflowData)serializer.Deserialize(textReader);
            // The data scope's XML carries the author in its Reviewer element, so the author's
            // login lands in Reviewer.
            this.Reviewer = wdata.Reviewer;
        }

        void UpdateDataTask_MethodInvoking(object sender, EventArgs e)
        {
            // Reviewer was just reloaded from the modification XML, so the task is reassigned to
            // that login.
            CollectorTaskAfterProperties.AssignedTo = this.Reviewer;
        }

        #endregion

        #region AutoPost
        /// <summary>
        /// Queues an auto-post job instead of posting inline. The job runs at RunDateTime when that
        /// field is set, and otherwise at the current UTC time.
        /// </summary>
        private void CallServerRunner_ExecuteCode(object sender, EventArgs e)
        {
            TimerJob objTimerJobTask = new TimerJob();
            AutoPost objAutoPost = new AutoPost();

            //Read the DateTime value
            DateTime objRunDateTime = DateTime.Now.ToUniversalTime();
            if (this.WorkflowProperties.Item["RunDateTime"] != null)
            {
                // DateTime.Parse uses the current culture, and the parsed value has no UTC marker.
                // The task forms store RunDateTime already converted to UTC, so it is queued as it
                // is, like the UTC default a few lines up.
                objRunDateTime = DateTime.Parse(this.WorkflowProperties.Item["RunDateTime"].ToString());
            }
            //Read the Data Review Process value
            string strDataReviewProcess = string.Empty;

            // A missing process leaves the string empty. It is read here but not passed to the
            // queue call.
            if (this.WorkflowProperties.Item["DataReviewProcess"] != null)
                strDataReviewProcess = this.WorkflowProperties.Item["DataReviewProcess"].ToString();

            string requestedBy = string.Empty;
            // requestedBy stays empty when the list has no Author field.
            if (this.WorkflowProperties.Item.Fields.ContainsField("Author"))
                requestedBy = SPCommonFunctions.GetUser(this.WorkflowProperties.Item,
                    this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Author")).LoginName;

            string requestedfor = string.Empty;
            // requestedfor stays empty when no reviewer is set. requestedBy is filled whenever the
            // list has an Author field.
            if (this.WorkflowProperties.Item["Reviewer"] != null)
                requestedfor = SPCommonFunctions.GetUser(this.WorkflowProperties.Item,
                    this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Reviewer")).LoginName;

            // SystemPost is re-read from the item rather than taken from IsSystemPost. The same
            // Convert.ToBoolean rule applies: unparseable text throws.
            bool blnIsSystemPost = false;
            if (this.WorkflowProperties.Item["SystemPost"] != null)
                blnIsSystemPost = Convert.ToBoolean(this.WorkflowProperties.Item["SystemPost"].ToString());
            else
                blnIsSystemPost = false;

            //Get Runner
            string outError = string.Empty;
            // outError is not read; the runner string is queued as it is.
            string strRunner = objAutoPost.GetRunner(this.WorkflowProperties.Item, blnIsSystemPost, this.WorkflowProperties.Web.Url, ref outError);

            // Full item URL, used as the file key of the queued job.
            var fileUrl = CommonFunctions.CombineUrl(this.WorkflowProperties.Web.Url, this.WorkflowProperties.Item.Url);

            // The job is queued with status InQueue and scheduled for objRunDateTime. The
            // remaining literal arguments are passed as they stand, including two DateTime.Now
            // local times.
            objTimerJobTask.AddUpdateJobToQueue(this.WorkflowProperties.Web.Url, fileUrl,
                this.WorkflowProperties.Item.Name, 
                this.WorkflowProperties.Item,
                0, DateTime.Now, System.Guid.Empty, TimerJobStatus.InQueue, objRunDateTime,
                this.WorkflowProperties.Web.Site.WebApplication.Id,
                SPResources.GetPropertyName<string>(() => Talberen_Common._TimerJobType_IDS_AutoPost__),
                strRunner, requestedBy, requestedfor, false, DateTime.Now, string.Empty, string.Empty, string.Empty,
                (int)ProductId.SPDataReview, 0, string.Empty);
        }
        /// <summary>
        /// Adds site, process id and runner columns to a log table, and fills row 0, so the table
        /// must already hold at least one row. The TxrTitle and DATAFILE columns must already
        /// exist.
        /// </summary>
        private void EditLogDataSet(System.Data.DataTable dtbLog)
        {
            // Adding a column that already exists throws, so this runs once per table.
            dtbLog.Columns.Add("SiteUrl");
            dtbLog.Columns.Add("PID");
            dtbLog.Columns.Add("ShuttleUserName");
            // The runner comes from the item's Runner user field. A null result throws at the
            // LoginName read below.
            SPUser objRunnerSPUser = SPCommonFunctions.GetUser(this.WorkflowProperties.Item, this.WorkflowProperties.Item.Fields.GetFieldByInternalName("Runner"));

            dtbLog.Rows[0]["SiteUrl"] = this.WorkflowProperties.Web.Url;
            // The process id is stored as the enum's integer text.
            dtbLog.Rows[0]["PID"] = Convert.ToInt32(TimerJobProcessID.AutoPost).ToString();
            dtbLog.Rows[0]["ShuttleUserName"] = objRunnerSPUser.LoginName;
            
            var shuttleFilePath = this.WorkflowProperties.Item["ShuttleFilePath"].ToString();
            dtbLog.Rows[0]["TxrTitle"] = shuttleFilePath;
            // The data file path joins the web URL and the item URL with '/'.
            dtbLog.Rows[0]["DATAFILE"] = this.WorkflowProperties.Web.Url + "/" + this.WorkflowProperties.Item.Url;
        }


         void LogvalidationSuccessful_MethodInvoking(object sender, EventArgs e)
        {
            // Read by the bound logValidationSuccessful activity.
            HistoryDescription = "Approve Validation Successful";
            HistoryOutcome = "Approve Validation Successful";
        }

        /// <summary>
        /// The history outcome lists every failed check through SetErrorString.
        /// </summary>
        void LogvalidationFailed_MethodInvoking(object sender, EventArgs e)
        {
            HistoryDescription = "Approve Validation Failed";
            
           // Example: with only the credential check failing, the outcome reads "SAP Credentials
           // missing;".
           string strError = SetErrorString();                

            HistoryOutcome = strError;
        }

        

        /// <summary>
        /// The condition is true while no server-runner id is set, that is, while ServerRunnerGuid
        /// equals Guid.Empty.
        /// </summary>
        void CheckGuidPresence(object sender, ConditionalEventArgs e)
        {
            // CompareTo returning 0 is the same as equality with Guid.Empty.
            e.Result = ServerRunnerGuid.CompareTo(Guid.Empty) == 0;
        }

        void LogServerRunnerComplete_MethodInvoking(object sender, EventArgs e)
        {
            // For RunTaskStatus "Completed", the outcome reads "Task status: Completed".
            string outcome = "Task status: " + RunTaskStatus;
            string description = "Talberen SERVER for TRANSACTION Completed Execution";
            // Any non-empty ServerRunnerException replaces the success text with the exception
            // text.
            if (!string.IsNullOrEmpty(ServerRunnerException))
            {
                description = "Talberen SERVER for TRANSACTION returned with an exception: " + ServerRunnerException;
            }
            CreateWorkflowHistoryEntry(outcome, description, string.Empty);
        }

        
        #endregion

        #region reviewPersistedCode

        /// <summary>
        /// Writes to workflow history through a helper addressed by web URL and item path. Note the
        /// parameter order: the outcome comes first, then the description.
        /// </summary>
        private void CreateWorkflowHistoryEntry(string outcome, string description, string otherData)
        {
            // The helper addresses the item by its full URL under the web.
            string itemPath = CommonFunctions.CombineUrl(this.WorkflowProperties.Web.Url, this.WorkflowProperties.Item.Url);

            SPCommonFunctions.WriteToWorkflowHistory(this.WorkflowProperties.Web.Url, itemPath, outcome, description, otherData);
        }

        /// <summary>
        /// Decides whether the data and review tasks are skipped. It reads RunnerRequired and
        /// DataReviewProcess from the source file at the given shuttle version. ShuttleFilePath and
        /// ShuttleFileVersion must be set, otherwise ToString throws.
        /// </summary>
        private void CheckNoDataReviewProcess(object sender, ConditionalEventArgs e)
        {
            CreateWorkflowHistoryEntry("Check No Data Review Process Code condition started.", "Check No Data Review Process Code condition started.", string.Empty);
            SPListItem item = this.WorkflowProperties.Item;
            // The source file path and version both come from the item and select which file's
            // metadata is read.
            string filename = item["ShuttleFilePath"].ToString();
            string strFileVersion = item["ShuttleFileVersion"].ToString();

            ArrayList aryMetaDataFields = new ArrayList();
            aryMetaDataFields.Add("RunnerRequired");
            aryMetaDataFields.Add("DataReviewProcess");

            // The version argument reads RunnerRequired and DataReviewProcess as they were in that
            // version of the source file.
            Hashtable hashMetaData = SPCommonFunctions.GetListItemMetaInfo(this.WorkflowProperties.Web.Url, filename, aryMetaDataFields, strFileVersion);
            // Stays true unless the source file states otherwise.
            bool blnRunnerRequired = true;
            // A missing RunnerRequired key counts as true, so the tasks are created. A key present
            // with a null value throws.
            if (hashMetaData.ContainsKey("RunnerRequired"))
                blnRunnerRequired = Convert.ToBoolean(hashMetaData["RunnerRequired"].ToString());

            if (!blnRunnerRequired)
            {
                // When no runner is needed, the source file's process is copied onto the item,
                // because SetStatusToProduction and CreateRunTask both read it next. It is not
                // saved with SystemUpdate here.
                item["DataReviewProcess"] = hashMetaData["DataReviewProcess"].ToString();
            }

            // True means no runner is needed: the empty first branch is taken and the workflow
            // goes straight to approval handling.
            e.Result = !blnRunnerRequired;
            // The outcome is preset, so a skipped review still reaches the approval branch with a
            // defined value.
            this._workflowOutcome = "Approval In Progress";

            // Concatenating a bool gives "True" or "False" with no space before it, for example
            // "File Runner Required isFalse".
            CreateWorkflowHistoryEntry("File Runner Required is" + blnRunnerRequired, "File Runner Required is" + blnRunnerRequired, string.Empty);
        }

        /// <summary>
        /// Pauses for the number of milliseconds in AutoPostSleepMilliSec. A missing or non-numeric
        /// setting throws.
        /// </summary>
        private void SleepForAutoPostCheck_ExecuteCode(object sender, EventArgs e)
        {
            // Logs the start time in the server's local time and culture.
            string outcome = "Sleep called at: " + DateTime.Now.ToString();
            string description = "Sleep called at: " + DateTime.Now.ToString();
            CreateWorkflowHistoryEntry(outcome, description, string.Empty);

            //Delay the workflow by config value
            int miliSec = Convert.ToInt32(ConfigurationSettings.AppSettings["AutoPostSleepMilliSec"].ToString());
            // Blocks this workflow thread for the configured time.
            DelayTime(miliSec);

            // Logs the end time so the actual pause shows in history.
            outcome = "Sleep over at: " + DateTime.Now.ToString();
            description = "Sleep over at: " + DateTime.Now.ToString();
            CreateWorkflowHistoryEntry(outcome, description, string.Empty);

        }

        /// <summary>
        /// The wait keeps the thread busy until ms milliseconds have passed; nothing is yielded.
        /// TickCount wraps about every 24.9 days, and the int subtraction still gives the elapsed
        /// time across the wrap because overflow is unchecked by default. A value of zero or less
        /// returns after one check.
        /// </summary>
        void DelayTime(int ms)
        {
            // Example: with ms = 500 and a start tick of 1000, the loop ends at the first check
            // where TickCount has reached 1500.
            int startTickCount = System.Environment.TickCount;
            bool check = true;
            while (check)
            {
                //timer is in milliseconds
                if ((System.Environment.TickCount - startTickCount) >= ms)
                    check = false;
            }
        }
        #endregion
    }
}
