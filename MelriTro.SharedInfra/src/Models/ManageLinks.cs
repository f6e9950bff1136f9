/*
 * ManageLinks adds an IsEditable flag to the update payload, so the update payload cannot carry
 * that flag.
 */
namespace MelriTro.SharedInfra.Models
{
    public class ManageLinks : UpdateManageLinks
    {
        public bool IsEditable { get; set; }
    }

    public class UpdateManageLinks
    {
        public string LinkCodeName { get; set; }

        public string LinkName { get; set; }

        public string Value { get; set; }

        public bool IsVisible { get; set; }
    }
}
