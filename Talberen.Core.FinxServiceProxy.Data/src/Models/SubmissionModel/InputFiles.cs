/*
 * An input file submission item with only BaseItem's fields.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class InputFiles : BaseItem
    {
    }
}
