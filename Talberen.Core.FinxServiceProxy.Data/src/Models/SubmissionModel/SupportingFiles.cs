/*
 * A supporting file submission item: BaseItem's fields plus one ExistingFile flag.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class SupportingFiles : BaseItem
    {
        public bool ExistingFile { get; set; }
    }
}
