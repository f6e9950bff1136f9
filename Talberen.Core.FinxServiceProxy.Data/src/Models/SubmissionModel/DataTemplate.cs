/*
 * A submission template item: BaseItem's fields plus a version string.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class DataTemplate : BaseItem
    {
        public string Version { get; set; }
    }
}
