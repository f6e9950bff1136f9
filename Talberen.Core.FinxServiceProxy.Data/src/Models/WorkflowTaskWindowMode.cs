/*
 * Same names and values as BackstageTaskMode: ClientMode 0 and AddinMode 1.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum WorkflowTaskWindowMode
    {
        ClientMode = 0,
        AddinMode = 1
    }
}
