/*
 * Returns the id and name of a form item with its FormControlsProcessingInfo result.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System;

    public class FormItemResponseModel
    {
        public Guid ItemId { get; set; }
        public string ItemName { get; set; }
        public FormControlsProcessingInfo ControlsProcessingResult { get; set; }
    }
}
