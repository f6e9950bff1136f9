namespace Talberen.Core.ClientData.Enums
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Define the Run Execution Type
    /// </summary>
    public enum RunExecutionType
    {

        /// <summary>
        /// Filters the on Server
        /// </summary>
        [Description("Server")]
        Server,

        /// <summary>
        /// Filters the on Web service
        /// </summary>
        [Description("Web Service")]
        WebService,

        /// <summary>
        /// Manual Execution Type
        /// </summary>
        [Description("Manual")]
        Manual,

        /// <summary>
        /// Scripting Execution Type
        /// </summary>
        [Description("Scripting")]
        Scripting
    }
}
