namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// Defined ReferenceData LogFields
    /// </summary>
    public enum ReferenceDataLogFields
    {
        /// <summary>
        /// Defines the RunLog.
        /// </summary>
        RunLog,

        /// <summary>
        /// Defines the ValidateLog.
        /// </summary>
        ValidateLog
    }
}
