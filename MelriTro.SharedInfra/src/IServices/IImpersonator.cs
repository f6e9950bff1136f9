/*
 * Declares getting a Windows token as an IntPtr from a username, password and domain, then
 * impersonating with that token.
 */
#region
using System;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IImpersonator
    {
        IntPtr GetWindowsTokenForImpersonation(string username, string password, string domain);
        IDisposable Impersonate(IntPtr userToken);
    }
}
