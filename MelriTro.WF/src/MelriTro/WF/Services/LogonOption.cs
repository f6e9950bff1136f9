namespace MelriTro.WF.Services
{
    /// <summary>
    /// Codes of SAPLogonTypeInfo (SVCoreUtility.ResolveLogonTypes) for which a web service runs
    /// with the user's SAP credentials: SSOType 0 is a plain SAP logon (no single sign-on), SSOType 2
    /// with EPLogonType 1 a portal logon with credentials.
    /// </summary>
    internal static class LogonOption
    {
        public const int Default = 0;
        public const int Specify = Default;
        public const int None = 2;
        public const int Create = 1;
    }
}
