namespace Talberen.Core.ClientUtility.ComRetry
{
    using System;

    /// <summary>
    /// Class ComRetryNotificationEventArgs.
    /// </summary>
    public class ComRetryNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// The retry notification
        /// </summary>
        private RetryNotifications retryNotification;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComRetryNotificationEventArgs"/> class.
        /// </summary>
        /// <param name="retryNotification">The retry status.</param>
        public ComRetryNotificationEventArgs(RetryNotifications retryNotification)
        {
            // The value is set only in the constructor, and there is no setter, so a handler
            // cannot change what other handlers of the same event see.
            this.retryNotification = retryNotification;
        }

        /// <summary>
        /// Gets the retry notification.
        /// </summary>
        public RetryNotifications RetryNotification
        {
            get
            {
                return this.retryNotification;
            }
        }
    }
}
