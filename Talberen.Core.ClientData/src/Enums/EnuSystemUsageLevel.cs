/*
 * Ranks usage from NotDefined (0) through High (3), each carrying a Description text.
 */
using System.ComponentModel;

namespace Talberen.Core.ClientData.Enums
{
    public enum EnuSystemUsageLevel
    {
        [Description("Not Defined")]
        NotDefined = 0,

        [Description("Low")]
        Low = 1,

        [Description("Medium")]
        Medium = 2,

        [Description("High")]
        High = 3
    }
}
