/*
 * Parameters for a workflow control: binding, view, data item, assignment and process ids as
 * strings, form XML and a WFControlType.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class WFControlParameters
    {
        public string Binding { get; set; }
        public string ViewName { get; set; }
        public string DataItemId { get; set; }
        public string AssignmentId { get; set; }
        public string ProcessId { get; set; }
        public string FormXml { get; set; }
        public WFControlType ControlType { get; set; }

    }
}
