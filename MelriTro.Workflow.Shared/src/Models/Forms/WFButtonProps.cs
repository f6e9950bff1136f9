/*
 * Pairs a WFButtonType with its button text.
 */
using MelriTro.Workflow.Shared.Models.Forms.Enums;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class WFButtonProps
    {
        public WFButtonType ButtonType { get; set; }
        public string ButtonText { get; set; }
    }
}
