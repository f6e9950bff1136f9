/*
 * Explicit values 0 to 7 carry display text in Description attributes. ErrorFromSAPWhilePosting
 * and ErrorsWhilePosting share the same text, so the text alone cannot tell those two apart.
 * Review is 0 here, while TStatus.Review is 1.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{

    using System.ComponentModel;


    public enum DataFileStatus
    {
        [Description("Review")]
        Review = 0,
        [Description("Ready to Run")]
        ReadyToRun = 1,
        [Description("Approval Denied")]
        ApprovalDenied = 2,
        [Description("Completed")]
        Completed = 3,
        [Description("ERROR(S) RETURNED FROM SAP WHILE POSTING")]
        ErrorFromSAPWhilePosting = 4,
        [Description("ERROR(S) RETURNED FROM SAP WHILE POSTING")]
        ErrorsWhilePosting = 5,
        [Description("JOB CANCELLED")]
        Error = 6,
        [Description("TALBEREN SERVER ERROR")]
        TalberenServerError = 7,
    }

}
