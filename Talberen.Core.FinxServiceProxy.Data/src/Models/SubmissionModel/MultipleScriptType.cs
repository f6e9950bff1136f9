/*
 * Single is 0, Link 1 and Multi 2, with Single as the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public enum MultipleScriptType
    {
        Single = 0,
        Link = 1,
        Multi = 2
    }
}
