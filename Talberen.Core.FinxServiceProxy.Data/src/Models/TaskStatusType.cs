namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    
    /// <summary>
    /// Process status
    /// </summary>
    public enum TaskStatusType
    {
        /// <summary>
        /// The task is started
        /// </summary>
        Started,
        /// <summary>
        /// The task approved, but is not complete.  
        ///             This status is used only in approval workflows that have more than 
        ///             one approver.
        /// </summary>
        ApprovalInProgress,
        /// <summary>
        /// The task has been rejected.
        /// </summary>
        Rejected,
        /// <summary>
        /// The task has been reassigned.
        /// </summary>     
        Reassigned,
        /// <summary>
        /// The task has been deferred.
        /// </summary>
        Deferred,
        /// <summary>
        /// The task is waiting on someone else.
        /// </summary>
        WaitingOnSomeoneElse,
        /// <summary>
        /// The task is completed.
        /// </summary>
        Completed,
        /// <summary>
        /// Not Started 
        /// </summary>        
        NotStarted,
        /// <summary>
        /// InProgress 
        /// </summary>        
        InProgress,
        /// <summary>
        /// Due Date
        /// </summary>        
        DueDate
    }
    
    /// <summary>
    /// Assignment status
    /// </summary>
    public enum WFAssignmentStatusCode
    {
        /// <summary>
        /// The task is has been saved as draft
        /// </summary>
        Draft,
        /// <summary>
        /// The task has been assigned
        /// </summary>
        Assigned,
        /// <summary>
        /// The task is active
        /// </summary>
        Active,
        /// <summary>
        /// The task is completed.
        /// </summary>
        Completed,
        /// <summary>
        /// The task approved.
        ///             This status is used only in approval workflows that have more than 
        ///             one approver.
        /// </summary>        
        Approved,
        /// <summary>
        /// The task has been rejected.
        /// </summary>
        Rejected,
        /// <summary>
        /// The task was cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// The task is pending
        /// </summary>
        Pending,
        /// <summary>
        /// The task has been blocked
        /// </summary>
        Blocked,
        /// <summary>
        /// The task has been reassigned.
        /// </summary> 
        ReAssignment
    }

    /// <summary>
    /// Contains the possible status values of a workflow process.
    /// </summary>
    public enum WFProcessCompletionStatus
    {
        /// <summary>
        /// Subsystem status, we don't know the value and it is assumed it is draft
        /// </summary>
        Undefined,
        /// <summary>
        /// The item has been saved as draft
        /// </summary>
        Draft,
        /// <summary>
        /// The workflow process is running.
        /// </summary>
        Running,
        /// <summary>
        /// The workflow process is completed.
        /// </summary>
        Completed,
        /// <summary>
        /// The workflow process was cancelled.
        /// </summary>        
        Cancelled,
        /// <summary>
        /// The workflow process is approved.
        /// </summary>
        Approved,
        /// <summary>
        /// The workflow process is rejected.
        /// </summary>
        Rejected,
        /// <summary>
        /// The workflow process is blocked.
        /// </summary>
        Blocked,
        /// <summary>
        /// The workflow process is faulted.
        /// </summary>
        Faulting = 91,
        /// <summary>
        /// The workflow process is terminated.
        /// </summary>
        Terminated,
        /// <summary>
        /// The workflow is suspended.
        /// </summary>
        Suspended,
        /// <summary>
        /// The workflow is orphaned.
        /// </summary>
        Orphaned,
        /// <summary>
        /// The workflow process is not yet started.
        /// </summary>
        NotStarted,
        /// <summary>
        /// The task is created differently as this status is only set when periodic
        /// retrieval is done : after next retrieval the process will be definitely in a final state.
        /// </summary>
        HasNewEvents,
        /// <summary>
        /// the workflow process is expiring
        /// </summary>       
        Expiring,
        /// <summary>
        /// the workflow process is expired
        /// </summary>
        Expired,
        /// <summary>
        /// The workflow process is in any other terminated state.
        /// </summary>
        Anyotherstatus
    }

    /// <summary>
    /// CentralWorkFlow is -1, so default(WorkflowProcessType), which is 0, is WorkflowProcess.
    /// </summary>
    public enum WorkflowProcessType
    {
        CentralWorkFlow = -1,
        WorkflowProcess = 0,
        Adhoc = 1
    }

    /// <summary>
    /// Stored as a byte and numbered from 1, so 0 is not a named activity type.
    /// </summary>
    public enum WFActivityType : byte
    {
        /// <summary>
        /// Start 
        /// </summary>
        Start = 1,
        /// <summary>
        /// End
        /// </summary>
        End = 2,
        /// <summary>
        /// Activity
        /// </summary>
        Activity = 3,
        /// <summary>
        /// Approval
        /// </summary>
        Approval = 4,
        /// <summary>
        /// Decision
        /// </summary>
        Decision = 5,
        /// <summary>
        /// Notification
        /// </summary>
        Notification = 6,
        /// <summary>
        /// "AND"
        /// </summary>
        And = 7,
        /// <summary>
        /// "X-OR"
        /// </summary>
        Xor = 8,
        /// <summary>
        /// "Loop"
        /// </summary>
        Loop = 9,
        /// <summary>
        /// "Action"
        /// </summary>
        Action = 10,
        /// <summary>
        /// "Data Assignment"
        /// </summary>
        Set = 11,
    }
}
