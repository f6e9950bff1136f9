namespace Talberen.Core.ClientUtility.ComRetry
{
    /// <summary>
    /// Enum RetryNotifications
    /// </summary>
    public enum RetryNotifications
    {
        /// <summary>
        /// The none
        /// </summary>
        None,

        /// <summary>
        /// The retrying
        /// </summary>
        Retrying
    }
}
