/*
 * Task kinds 0 to 2, with the default int base spelled out.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum WorkflowTaskType : int
    {
        CentralTask = 0,
        WorkflowTask = 1,
        ThirdPartyTask = 2
    }
}
