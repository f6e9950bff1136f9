/*
 * Values are implicit, from 0 to 13, so inserting a member shifts every later number; for example,
 * ErrorInPostingData is 11. Only the last three members carry Description text.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    using System.ComponentModel;
    public enum TStatus
    {
        Production,
        Review,
        DataRequired,
        ApprovalDenied,
        LocalFile,
        ReadyToRun,
        DataTemplate,
        QueryTemplate,
        Completed,
        RunRequired,
        WFActivityApproval,
        [Description("Error(s) returned from SAP while Posting")]
        ErrorInPostingData,
        [Description("Talberen Server Error")]
        TalberenServerError,
        [Description("Job Cancelled")]
        JobCancelled
    }
}
