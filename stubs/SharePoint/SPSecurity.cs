// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>There is no other identity here: the code runs as it is.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
