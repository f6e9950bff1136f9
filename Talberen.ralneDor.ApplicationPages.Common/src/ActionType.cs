using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// The possible activation action..
    /// </summary>
    public enum ActionType
    {
            /// <summary>
            /// None means no action is requested.
            /// </summary>
            None,
            Backup,
            Restore
    };
}
