/*
 * Two modes, ClientMode 0 and AddinMode 1, matching WorkflowTaskWindowMode's numbers.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum BackstageTaskMode
    {
        ClientMode,
        AddinMode
    }
}
