/*
 * Request naming a data connection and a unique label, carrying an array of
 * AsyncDataConnectionOptionFilter rows.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class AsyncDataConnectionRequestModel
    {
        public string ConnectionName { get; set; }
        public string UniqueLabel { get; set; }
        public AsyncDataConnectionOptionFilter[] Filters { get; set; }
    }
}
