/*
 * Carries form XML together with a list of assembly names and a list of class names.
 */
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class FormValidationModel
    {
        public string FormXml { get; set; }
        public List<string> AssemblyNames { get; set; }
        public List<string> ClassNames { get; set; }
    }
}
