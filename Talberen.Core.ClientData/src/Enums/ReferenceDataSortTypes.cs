namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// Defined ReferenceData SortTypes
    /// </summary>
    public enum ReferenceDataSortTypes
    {
        /// <summary>
        /// Defines the None Sort.
        /// </summary>
        None,

        /// <summary>
        /// Defines the Ascending Sort.
        /// </summary>
        Ascending,

        /// <summary>
        /// Defines the Descending Sort.
        /// </summary>
        Descending
    }
}
