// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
// The SharePoint workflow service that carries out these activities is not part of this stand-in:
// they hold the values the workflows set and bind (WF 3 dependency properties) and raise their events.
using System;
using System.Collections.Specialized;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowActions
{
    /// <summary>
    /// No InterfaceType or EventName is set here, while SharePoint's event activities set them in
    /// their constructors to the interface of the workflow service they listen on.
    /// </summary>
    public sealed class OnWorkflowActivated : HandleExternalEventActivity
    {
        public static DependencyProperty WorkflowIdProperty = DependencyProperty.Register("WorkflowId", typeof(Guid), typeof(OnWorkflowActivated));
        public static DependencyProperty WorkflowPropertiesProperty = DependencyProperty.Register("WorkflowProperties", typeof(SPWorkflowActivationProperties), typeof(OnWorkflowActivated));

        public Guid WorkflowId { get { return (Guid)GetValue(WorkflowIdProperty); } set { SetValue(WorkflowIdProperty, value); } }
        public SPWorkflowActivationProperties WorkflowProperties { get { return (SPWorkflowActivationProperties)GetValue(WorkflowPropertiesProperty); } set { SetValue(WorkflowPropertiesProperty, value); } }
    }

    public sealed class OnWorkflowModified : HandleExternalEventActivity
    {
        public static DependencyProperty ContextDataProperty = DependencyProperty.Register("ContextData", typeof(string), typeof(OnWorkflowModified));
        public static DependencyProperty UserProperty = DependencyProperty.Register("User", typeof(string), typeof(OnWorkflowModified));

        public Guid ModificationId { get; set; }
        public string ContextData { get { return (string)GetValue(ContextDataProperty); } set { SetValue(ContextDataProperty, value); } }
        public string User { get { return (string)GetValue(UserProperty); } set { SetValue(UserProperty, value); } }
    }

    public sealed class OnTaskChanged : HandleExternalEventActivity
    {
        public static DependencyProperty TaskIdProperty = DependencyProperty.Register("TaskId", typeof(Guid), typeof(OnTaskChanged));
        public static DependencyProperty BeforePropertiesProperty = DependencyProperty.Register("BeforeProperties", typeof(SPWorkflowTaskProperties), typeof(OnTaskChanged));
        public static DependencyProperty AfterPropertiesProperty = DependencyProperty.Register("AfterProperties", typeof(SPWorkflowTaskProperties), typeof(OnTaskChanged));
        public static DependencyProperty ExecutorProperty = DependencyProperty.Register("Executor", typeof(string), typeof(OnTaskChanged));

        public Guid TaskId { get { return (Guid)GetValue(TaskIdProperty); } set { SetValue(TaskIdProperty, value); } }
        public SPWorkflowTaskProperties BeforeProperties { get { return (SPWorkflowTaskProperties)GetValue(BeforePropertiesProperty); } set { SetValue(BeforePropertiesProperty, value); } }
        public SPWorkflowTaskProperties AfterProperties { get { return (SPWorkflowTaskProperties)GetValue(AfterPropertiesProperty); } set { SetValue(AfterPropertiesProperty, value); } }
        public string Executor { get { return (string)GetValue(ExecutorProperty); } set { SetValue(ExecutorProperty, value); } }
    }

    /// <summary>
    /// No InterfaceType or MethodName is set here either, while SharePoint's task activities set
    /// them to its task service.
    /// </summary>
    public sealed class CreateTaskWithContentType : CallExternalMethodActivity
    {
        public static DependencyProperty TaskIdProperty = DependencyProperty.Register("TaskId", typeof(Guid), typeof(CreateTaskWithContentType));
        public static DependencyProperty TaskPropertiesProperty = DependencyProperty.Register("TaskProperties", typeof(SPWorkflowTaskProperties), typeof(CreateTaskWithContentType));

        public string ContentTypeId { get; set; }
        public int ListItemId { get; set; }
        public HybridDictionary SpecialPermissions { get; set; }
        public Guid TaskId { get { return (Guid)GetValue(TaskIdProperty); } set { SetValue(TaskIdProperty, value); } }
        public SPWorkflowTaskProperties TaskProperties { get { return (SPWorkflowTaskProperties)GetValue(TaskPropertiesProperty); } set { SetValue(TaskPropertiesProperty, value); } }
    }

    public sealed class UpdateTask : CallExternalMethodActivity
    {
        public static DependencyProperty TaskIdProperty = DependencyProperty.Register("TaskId", typeof(Guid), typeof(UpdateTask));
        public static DependencyProperty TaskPropertiesProperty = DependencyProperty.Register("TaskProperties", typeof(SPWorkflowTaskProperties), typeof(UpdateTask));

        public Guid TaskId { get { return (Guid)GetValue(TaskIdProperty); } set { SetValue(TaskIdProperty, value); } }
        public SPWorkflowTaskProperties TaskProperties { get { return (SPWorkflowTaskProperties)GetValue(TaskPropertiesProperty); } set { SetValue(TaskPropertiesProperty, value); } }
    }

    public sealed class CompleteTask : CallExternalMethodActivity
    {
        public static DependencyProperty TaskIdProperty = DependencyProperty.Register("TaskId", typeof(Guid), typeof(CompleteTask));
        public static DependencyProperty TaskOutcomeProperty = DependencyProperty.Register("TaskOutcome", typeof(string), typeof(CompleteTask));

        public Guid TaskId { get { return (Guid)GetValue(TaskIdProperty); } set { SetValue(TaskIdProperty, value); } }
        public string TaskOutcome { get { return (string)GetValue(TaskOutcomeProperty); } set { SetValue(TaskOutcomeProperty, value); } }
    }

    public sealed class EnableWorkflowModification : CallExternalMethodActivity
    {
        public static DependencyProperty ContextDataProperty = DependencyProperty.Register("ContextData", typeof(string), typeof(EnableWorkflowModification));

        public Guid ModificationId { get; set; }
        public string ContextData { get { return (string)GetValue(ContextDataProperty); } set { SetValue(ContextDataProperty, value); } }
    }

    /// <summary>
    /// Every property here is a plain one, while SharePoint's SendEmail registers dependency
    /// properties for them, so in this stub none of them can be bound with an ActivityBind.
    /// </summary>
    public sealed class SendEmail : CallExternalMethodActivity
    {
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public StringDictionary Headers { get; set; }
        public bool IncludeStatus { get; set; }
    }

    /// <summary>Raises MethodInvoking; no history list is written here.</summary>
    public sealed class LogToHistoryListActivity : Activity
    {
        public static DependencyProperty HistoryDescriptionProperty = DependencyProperty.Register("HistoryDescription", typeof(string), typeof(LogToHistoryListActivity));
        public static DependencyProperty HistoryOutcomeProperty = DependencyProperty.Register("HistoryOutcome", typeof(string), typeof(LogToHistoryListActivity));
        public static DependencyProperty UserIdProperty = DependencyProperty.Register("UserId", typeof(int), typeof(LogToHistoryListActivity), new PropertyMetadata(-1));

        public event EventHandler MethodInvoking;

        public TimeSpan Duration { get; set; }
        public SPWorkflowHistoryEventType EventId { get; set; }
        public string OtherData { get; set; }
        public string HistoryDescription { get { return (string)GetValue(HistoryDescriptionProperty); } set { SetValue(HistoryDescriptionProperty, value); } }
        public string HistoryOutcome { get { return (string)GetValue(HistoryOutcomeProperty); } set { SetValue(HistoryOutcomeProperty, value); } }
        public int UserId { get { return (int)GetValue(UserIdProperty); } set { SetValue(UserIdProperty, value); } }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            if (MethodInvoking != null)
                MethodInvoking(this, EventArgs.Empty);
            return ActivityExecutionStatus.Closed;
        }
    }
}
