// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;

namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType { None = 0, WorkflowStarted = 1, TaskCreated = 5, WorkflowComment = 11 }

    /// <summary>What a workflow instance was started on: the item, its web and the starting user.</summary>
    public class SPWorkflowActivationProperties
    {
        public Guid WorkflowId { get; set; }
        public SPWeb Web { get; set; }
        public SPListItem Item { get; set; }
        public SPUser OriginatorUser { get; set; }
        public string WebUrl { get { return Web == null ? null : Web.Url; } }
        public string ItemUrl { get { return Item == null ? null : Item.Url; } }
    }

    /// <summary>The values of a workflow task; fields not named here go to ExtendedProperties.</summary>
    public class SPWorkflowTaskProperties
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string AssignedTo { get; set; }
        public float PercentComplete { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public int TaskItemId { get; set; } = -1;
        public int TaskType { get; set; }
        public bool SendEmailNotification { get; set; }
        public bool HasCustomEmailBody { get; set; }
        public string EmailBody { get; set; }
        public string OnBehalfEmail { get; set; }
        public string OnBehalfReason { get; set; }
        public Hashtable ExtendedProperties { get; } = new Hashtable();
    }
}
