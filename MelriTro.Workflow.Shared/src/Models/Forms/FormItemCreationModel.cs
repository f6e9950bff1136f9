/*
 * Input for creating a form item: its XML, name, current view, a base URL and participant details
 * as a raw Newtonsoft JObject.
 */
using MelriTro.SharedInfra.Models.WF;
using Newtonsoft.Json.Linq;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class FormItemCreationModel
    {
        public string FormXml { get; set; }
        public string Name { get; set; }
        public string CurrentViewName { get; set; }
        public string BaseUrl { get; set; }
        public JObject ParticipantsInfo { get; set; }
    }
}
