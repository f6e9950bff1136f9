namespace Talberen.Core.ClientUtility
{
    /// <summary>
    /// Enum MailSendingState
    /// </summary>
    public enum MailSendingState
    {
        /// <summary>
        /// The send complete
        /// </summary>
        SendComplete,

        /// <summary>
        /// The sending
        /// </summary>
        Sending,

        /// <summary>
        /// The failed
        /// </summary>
        Failed
    }
}
