/*
 * Carries form XML together with a field binding string and a view name.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class DataPostingModel
    {
        public string FormXml { get; set; }
        public string FieldBinding { get; set; }
        public string ViewName { get; set; }
    }
}
