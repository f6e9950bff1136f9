/*
 * Lists the actions on a file; a default-initialized value holds 0, which is Submit.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum ActionOnFile
    {
        Submit,
        Run,
        Revise,
        Test,
        Debug,
        Schedule,
        Validate,
    }
}
