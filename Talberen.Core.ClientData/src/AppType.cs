using System;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// Defines the AppType
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// Defines the Addin
        /// </summary>
        Addin,

        /// <summary>
        /// Defines the Console
        /// </summary>
        Console,

        /// <summary>
        /// Defines the DesktopApp
        /// </summary>
        DesktopApp,

        /// <summary>
        /// Defines the EnterpriseApp
        /// </summary>
        EnterpriseApp,

        /// <summary>
        /// Defines the EnterpriseConsole
        /// </summary>
        EnterpriseConsole
    }
}
