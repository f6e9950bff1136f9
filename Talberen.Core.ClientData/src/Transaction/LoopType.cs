namespace Talberen.Core.ClientData.Transaction
{
    using System;

    /// <summary>
    /// Loop Type
    /// </summary>
    public enum LoopType
    {
        /// <summary>
        /// Defines the loop based on ID
        /// </summary>
        IDBased,

        /// <summary>
        /// Defines the loop based on Range
        /// </summary>
        RangeBased,

        /// <summary>
        /// Defines the loop based on MultiSheet
        /// </summary>
        MultiSheet,

        /// <summary>
        /// Defines the loop based on Xml
        /// </summary>
        XmlBased,

        /// <summary>
        /// Defines the loop based on Table
        /// </summary>
        Table
    }
}
