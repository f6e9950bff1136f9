/*
 * Describes one workflow history entry; all five fields, including the date and user id, are
 * strings.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IItemWorkFlowHistoryInfo
    {

        string OutCome { get; set; }

        string EventType { get; set; }

        string UserId { get; set; }

        string Description { get; set; }
        string DateOccurred { get; set; }
    }
}
