/*
 * Empty class with no members, passed to BasicInputTypesComposer as its attachments argument.
 */
namespace MelriTro.Workflow.Shared.SapPosting
{
    public class FileContent
    {
        public FileContent()
        {
        }
    }
}
