namespace Talberen.Core.ClientData.Enums
{
    using System;

    /// <summary>
    /// Enum DataSourceVisibility
    /// </summary>
    public enum DataSourceVisibility
    {
        /// <summary>
        /// None mode
        /// </summary>
        None,

        /// <summary>
        /// Visible mode
        /// </summary>
        Visible,

        /// <summary>
        /// Hidden mode
        /// </summary>
        Hidden,

        /// <summary>
        /// Minimized mode
        /// </summary>
        Minimized,

        /// <summary>
        /// Maximized mode
        /// </summary>
        Maximized
    }
}
