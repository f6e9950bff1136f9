namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// The Data Types for a Process Attribute
    /// </summary>
    public enum WFAttributeType : byte
    {
        /// <summary>
        /// String Type Data represents attribute with Text and Multi Line Text Format
        /// </summary>
        StringType = 1,

        /// <summary>
        /// Number Type Data represents attribute with Numeric Format
        /// </summary>
        NumberType = 2,

        /// <summary>
        /// Boolean Type represents attribute with Boolean (True, False) value
        /// </summary>
        BooleanType = 3,

        /// <summary>
        /// Date Type Data represents attribute with Date Format
        /// </summary>
        DateType = 4
    }
}
