namespace Talberen.Core.ClientUtility.ComRetry
{
    using System;
    using System.Runtime.InteropServices;
    using Talberen.Core.ClientData.Resources;

    /// <summary>
    /// Class ComRetryAction
    /// </summary>
    public class ComRetryAction
    {
        /// <summary>
        /// The call was rejected by the callee
        /// </summary>
        private const int RPC_E_CALL_REJECTED = -2147418111;

        /// <summary>
        /// The server is busy, retry later
        /// </summary>
        private const int RPC_E_SERVERCALL_RETRYLATER = -2147417846;

        /// <summary>
        /// The application is busy and ignored the call
        /// </summary>
        private const int VBA_E_IGNORE = -2146777998;

        /// <summary>
        /// The object has disconnected from its clients
        /// </summary>
        private const int UNKNOWN_EXCEL_ERROR = -2147417848;

        /// <summary>
        /// The server is unavailable
        /// </summary>
        private const int UNKNOWN_ECM_ERROR = -2147023174;

        /// <summary>
        /// The wait time before a retry, in milliseconds
        /// </summary>
        private const int RETRY_WAIT_TIME = 2000;

        /// <summary>
        /// The lock object
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// The action
        /// </summary>
        private static ComRetryAction action;

        /// <summary>
        /// Called when [retry notification send].
        /// </summary>
        public event EventHandler<ComRetryNotificationEventArgs> OnRetryNotificationSend;

        /// <summary>
        /// Prevents a default instance of the <see cref="ComRetryAction"/> class from being created.
        /// </summary>
        private ComRetryAction()
        {
        }

        /// <summary>
        /// Gets the ComRetryAction action.
        /// </summary>
        /// <value>The action.</value>
        public static ComRetryAction Action
        {
            // Double-checked lazy creation: the null test outside the lock skips locking once the
            // instance exists, and the test inside the lock stops two threads from each creating
            // one.
            get
            {
                if (action == null)
                {
                    lock (lockObject)
                    {
                        if (action == null)
                        {
                            action = new ComRetryAction();
                        }
                    }
                }

                return action;
            }
        }

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void Execute(Action action)
        {
            bool retry = false;

            do
            {
                try
                {
                    // The delegate may run many times, so it must be safe to repeat after a
                    // rejected call.
                    action.Invoke();
                    // Listeners hear None only after a success that followed at least one retry.
                    // This lets them clear a "busy" display.
                    if (retry)
                    {
                        this.SendRetryNotification(RetryNotifications.None);
                    }

                    retry = false;
                }
                catch (COMException ex)
                {
                    // Busy errors are retried only when someone listens to
                    // OnRetryNotificationSend. With no listener they are rethrown at once. There
                    // is no retry cap, so a server that stays busy loops forever, with a 2-second
                    // pause between tries.
                    if (this.OnRetryNotificationSend != null)
                    {
                        if (ex.ErrorCode == RPC_E_SERVERCALL_RETRYLATER || ex.ErrorCode == RPC_E_CALL_REJECTED || ex.ErrorCode == VBA_E_IGNORE)
                        {
                            this.SendRetryNotification(RetryNotifications.Retrying);
                            System.Threading.Thread.Sleep(RETRY_WAIT_TIME);
                            retry = true;
                        }
                        else
                        {
                            if (ex.ErrorCode == UNKNOWN_EXCEL_ERROR || ex.ErrorCode == UNKNOWN_ECM_ERROR)
                            {
                                // Disconnected or unavailable errors are replaced by a localized
                                // "file closed" message, and the original COMException is not kept
                                // as an inner exception.
                                throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ExcelFileClosedError"));
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    else
                    {
                        if (ex.ErrorCode == UNKNOWN_EXCEL_ERROR || ex.ErrorCode == UNKNOWN_ECM_ERROR)
                        {
                            throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ExcelFileClosedError"));
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            while (retry);
        }

        /// <summary>
        /// Sends the retry notification.
        /// </summary>
        /// <param name="retryNotification">The retry notification.</param>
        private void SendRetryNotification(RetryNotifications retryNotification)
        {
            if (this.OnRetryNotificationSend != null)
            {
                try
                {
                    // Exceptions thrown by listeners are swallowed, so a faulty handler cannot
                    // stop the retry loop or turn a successful call into a failure.
                    this.OnRetryNotificationSend(this, new ComRetryNotificationEventArgs(retryNotification));
                }
                catch
                {
                }
            }
        }
    }
}
