/*
 * Extends CentralTaskData with workflow task settings: the review process name, whether the task
 * is an approval step, the comment requirement, and flags for requiring review and for allowing
 * reassignment, replacement and team addition. All of these flags default to false, and
 * CommentRequirement defaults to the zero value of CommentType. The inherited defaults, such as
 * TaskStatus DataRequired and TaskAction Assigned, still apply.
 */
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class WorkflowTaskData : CentralTaskData
    {
        public string DataReviewProcessName { get; set; }

        private bool isApproval;
        public bool IsApproval
        {
            get { return isApproval; }
            set { isApproval = value; }
        }

        private CommentType commentRequirement;
        public CommentType CommentRequirement
        {
            get { return commentRequirement; }
            set { commentRequirement = value; }
        }

        private bool requireReview;
        public bool RequireReview
        {
            get { return requireReview; }
            set { requireReview = value; }
        }

        private bool allowReassignment;
        public bool AllowReassignment
        {
            get { return allowReassignment; }
            set { allowReassignment = value; }
        }

        private bool allowReplacement;
        public bool AllowReplacement
        {
            get { return allowReplacement; }
            set { allowReplacement = value; }
        }

        private bool allowTeamAddition;
        public bool AllowTeamAddition
        {
            get { return allowTeamAddition; }
            set { allowTeamAddition = value; }
        }
    }
}
