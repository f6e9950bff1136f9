/*
 * Usage levels 0 to 3 with display text in Description attributes; NotDefined covers the default
 * value 0.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    using System.ComponentModel;

    public enum EnuQuerySystemUsageLevel
    {
        [Description("Not Defined")]
        NotDefined = 0,
        [Description("Low")]
        Low = 1,
        [Description("Medium")]
        Medium = 2,
        [Description("High")]
        High = 3,
    }
}
