/*
 * Gets a Windows logon token for given credentials and runs code under it.
 * GetWindowsTokenForImpersonation first ends any current thread impersonation, logs the user on
 * interactively, duplicates that token at impersonation level and closes the original. It returns
 * the duplicate, or IntPtr.Zero if any step fails. Impersonate passes such a token to the ASP.NET
 * hosting environment, and disposing the object it returns ends the impersonation.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.Hosting;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.SharedInfra
{
    public class Impersonator : IImpersonator
    {
        // Constants
        public const int Logon_LogonTypeInteractive = 2;
        public const int Logon_ProviderDefault = 0;
        public const int Duplicate_ImpersonationLevelImpersonate = 2;
      

        [DllImport("advapi32.dll", EntryPoint = "LogonUser")]
        public static extern bool LogonUser(
            string lpszUserName,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken

        );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(
            IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken

        );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(
            IntPtr handle

        );


        // PUBLIC METHODS 
        public IntPtr GetWindowsTokenForImpersonation(
            string username,
            string password,
            string domain
        )
        {
            IntPtr tokenHandle = new
                IntPtr(0);
            IntPtr dupeTokenHandle = new
                IntPtr(0);

            // Reverting first makes the logon call run under the process identity rather than a
            // thread token left over from an earlier impersonation.
            if (!RevertToSelf()) return IntPtr.Zero;

            if (!LogonUser(username, domain, password,
                Logon_LogonTypeInteractive, Logon_ProviderDefault, ref tokenHandle))
            {
                return IntPtr.Zero;
            }

            // LogonUser yields a primary token; DuplicateToken turns it into an impersonation
            // token at the level named by the constant, and that copy is what callers get.
            if (!DuplicateToken(tokenHandle, Duplicate_ImpersonationLevelImpersonate, ref dupeTokenHandle))
            {
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);
                return IntPtr.Zero;
            }


            // The duplicate is not closed here, so closing it with CloseHandle is left to the
            // caller.
            CloseHandle(tokenHandle);
            return dupeTokenHandle;
        }

        
        public IDisposable Impersonate(IntPtr userToken)
        {
            return HostingEnvironment.Impersonate(userToken);
        }
    }
}
