namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Provider types which can be used to authenticate license information
    /// </summary>
    public enum AuthenticationProvider
    {
        /// <summary>
        /// Used for Connect applications
        /// </summary>
        Connect,

        /// <summary>
        /// Used for Active Directory applications
        /// </summary>
        ActiveDirectory,

        /// <summary>
        /// Used for applications hosted in Azure environment using Office365 account
        /// </summary>
        Office365
    }
}
