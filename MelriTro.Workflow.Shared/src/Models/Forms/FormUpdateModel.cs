/*
 * Input for updating a form: its XML, a description, a new-version flag, assignment id, current
 * view, base URL, participants as a raw JObject, process id and an integer tag.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using Newtonsoft.Json.Linq;

    public class FormUpdateModel
    {
        public string FormXml { get; set; }
        public string Description { get; set; }
        public bool NewVersion { get; set; }
        public string AssignmentId { get; set; }
        public string CurrentView { get; set; }
        public string BaseUrl { get; set; }
        public JObject ParticipantsInfo { get; set; }
        public string ProcessId { get; set; }
        public int InternalTag { get; set; }
    }
}
