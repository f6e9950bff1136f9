/*
 * Holds form-control processing output: WFPerformerModel entries listed as incomplete and XPath
 * strings of date fields.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;
    using MelriTro.SharedInfra.Models.WF;

    public class FormControlsProcessingInfo
    {
        public List<WFPerformerModel> IncompletePerformers { get; set; }
        public List<string> DateFieldsXPath { get; set; }
    }
}
