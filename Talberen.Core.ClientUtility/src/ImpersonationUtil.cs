/*
 * Makes the current thread act as the Windows user behind a given access token.
 * ImpersonateValidUser first reverts the thread to its own identity, duplicates the token, wraps
 * the copy in a WindowsIdentity and starts impersonation, returning the context the caller must
 * undo to end it. Win32 failures become Win32Exception with the last error code, and the token
 * handles are closed in a finally block on success and failure alike.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Talberen.Core.ClientUtility
{
    public class ImpersonationUtil
    {
        /// <summary>
        /// Logon type for LogonUser; ImpersonateValidUser also passes this value 2 to
        /// DuplicateToken as its impersonation level.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Returns nonzero on success and writes the new token into phToken; SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LogonUser(string lpszUserName,string lpszDomain,string lpszPassword,int dwLogonType,int dwLogonProvider,ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool CloseHandle(IntPtr handle);

        public static WindowsImpersonationContext ImpersonateValidUser(IntPtr token)
        {
            // This overload closes the caller's token afterwards, so the caller must not use or
            // close that handle again.
            return ImpersonateValidUser(token, true);
        }

        public static WindowsImpersonationContext ImpersonateValidUser(IntPtr token, bool blnCloseToken)
        {
            WindowsIdentity tempWindowsIdentity = null;
            IntPtr tokenDuplicate = IntPtr.Zero;
            try
            {
                // Drops any impersonation already active on the thread before the new one begins;
                // a false return becomes a Win32Exception.
                if (RevertToSelf())
                {
                    var isSuccess = DuplicateToken(token, LOGON32_LOGON_INTERACTIVE, ref tokenDuplicate);
                    if (isSuccess != 0)
                    {
                        tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                        // The returned context stays in effect until the caller calls Undo on it
                        // or disposes it.
                        return tempWindowsIdentity.Impersonate();
                    }
                    else
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The finally runs after the return value is computed, so the handles are released
                // whether impersonation succeeded or threw.
                if (blnCloseToken)
                {
                    if (token != IntPtr.Zero)
                    {
                        CloseHandle(token);
                    }
                }

                if (tokenDuplicate != IntPtr.Zero)
                {
                    CloseHandle(tokenDuplicate);
                }
            }
        }
    }
}
