namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// A default-initialised value is NotAuthorized, which is 0.
    /// </summary>
    public enum AuthorizationResult
    {
        NotAuthorized = 0,

        Authorized = 1,

        ObjectNotSupplied = 2,

        /// <summary>
        /// Indicates user cancelled SAP logoffmanager to open.
        /// </summary>
        SAPLogOnCancelled = 3,
    }
}
