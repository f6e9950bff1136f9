namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for Destination constants
    /// </summary>
    public struct DestinationType
    {
        /// <summary>
        /// The value of XMLforms is XMLForms, with a capital F.
        /// </summary>
        public const string MSAccess = "MSAccess";
        public const string MSExcel = "MSExcel";
        public const string XMLforms = "XMLForms";
    }
}
