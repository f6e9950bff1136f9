namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// Defined ReferenceData Field Types
    /// </summary>
    public enum ReferenceDataFieldTypes
    {
        /// <summary>
        /// Defines the Log field.
        /// </summary>
        LogField,

        /// <summary>
        /// Defines the Data field.
        /// </summary>
        DataField
    }
}
