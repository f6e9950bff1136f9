/*
 * Records whether a schema was edited and which workflow was selected.
 */
namespace MelriTro.SharedInfra.Models.FR
{
    public class SchemaStatus
    {
        public bool IsEdited { get; set; }

        public string SelectedWorkflow { get; set; }
    }
}
