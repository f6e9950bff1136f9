/*
 * Values follow declaration order, so RunLaterSQL is 3, after AutoRun.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum RunJobType
    {
        RunLaterExcel,
        RunLaterSp,
        AutoRun,
        RunLaterSQL
    }
}
