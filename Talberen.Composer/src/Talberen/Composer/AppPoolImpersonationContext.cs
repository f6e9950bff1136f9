using System;
using System.Security.Principal;

namespace Talberen.Composer
{
    /// <summary>
    /// Runs a block as the application pool's own identity instead of the impersonated caller's, so
    /// that temporary files are written and removed with the service account's rights.
    /// </summary>
    public sealed class AppPoolImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext context;

        private AppPoolImpersonationContext(WindowsImpersonationContext context)
        {
            this.context = context;
        }

        public static AppPoolImpersonationContext Impersonate()
        {
            return new AppPoolImpersonationContext(WindowsIdentity.Impersonate(IntPtr.Zero));
        }

        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
        }
    }
}
