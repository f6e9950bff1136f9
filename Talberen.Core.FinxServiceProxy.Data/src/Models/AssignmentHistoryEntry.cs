using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Used to display assignment history in Script Properties form.
    /// </summary>
    public class AssignmentHistoryEntry : IAssignmentHistoryEntry
    {
        /// <summary>
        /// Values such as Approval or Review.
        /// </summary>
        public string ActivityName   // Approval, Review
        {
            get;
            set;
        }

        /// <summary>
        /// Dates here are strings and are passed through unparsed.
        /// </summary>
        public string AssignedDate  // Date when assignment was Assigned
        {
            get;
            set;
        }

        public string AssignedActor // who this script assigned to ( Reviewer/Approver username)
        {
            get;
            set;
        }

        /// <summary>
        /// What this date means depends on AssignmentStatusCode, for example the review or approval
        /// date.
        /// </summary>
        public string AssignmentCompletionDate // Date when this Script Review/Approve ( depends upon assignment status)
        {
            get;
            set;
        }

        public string AssignmentNote //Note passed by the sender
        {
            get;
            set;
        }

        /// <summary>
        /// For example Pending, Approved or Rejected.
        /// </summary>
        public WFAssignmentStatusCode AssignmentStatusCode // Status of this step Pending/ Approved, Rejected
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the last modified date of the file, not the date of this step.
        /// </summary>
        public string ReviewDate // Last Modified Date of this file.
        {
            get;
            set;
        }
    }
}
