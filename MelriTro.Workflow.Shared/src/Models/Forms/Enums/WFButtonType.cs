namespace MelriTro.Workflow.Shared.Models.Forms.Enums
{
    /// <summary>
    /// Different Types of Button Types
    /// ApprovalForForm , RejectionForForm ,StartProcessForForm , ActivityForForm is used for Client Forms. 
    /// </summary>
    public enum WFButtonType : short
    {
        /// <summary>
        /// Short-backed with explicit values; 4 to 7 are the form variants of 1 to 3 plus
        /// rejection.
        /// </summary>
        Approval = 1,
        Activity = 2,
        StartProcess = 3,
        ApprovalForForm = 4,
        RejectionForForm = 5,
        ActivityForForm = 6,
        StartProcessForForm = 7,

        Save = 8,
        Cancel = 9,
        Lock = 10,
        Unlock = 11,
        Approve = 12,
        Reject,
        Acknowledgment,
        Route

    }
}
