namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// SortType enum 
    /// </summary>
    public enum SortTypeEnum
    {
        /// <summary>
        /// None type.
        /// </summary>
        None,

        /// <summary>
        /// Ascending type.
        /// </summary>
        Ascending,

        /// <summary>
        /// Descending type.
        /// </summary>
        Descending
    }
}
