/*
 * Logon methods with explicit int values 0 to 7, so reordering members keeps stored numbers
 * meaning the same.
 */
using System;

namespace MelriTro.Workflow.Shared
{
    public enum LogonType : int
    {
        SAP = 0,
        IntegratedLogon_SSO = 1,
        IntegratedSSO_Certificate = 2,
        EPLogon_Credentials = 3,
        EPLogon_SpNego = 4,
        SiteMinder = 5,
        SAP_SSO = 6,     // SAP Single signon
        CyberSafe_SSO = 7    // Cybersafe logon type
    }
}
