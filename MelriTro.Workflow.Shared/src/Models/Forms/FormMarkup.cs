/*
 * Carries a form's XML and XSL, its id as text, and XPath strings of its date fields.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;

    public class FormMarkup
    {
        public string FormXml { get; set; }
        public string FormXsl { get; set; }
        public string FormId { get; set; }
        public List<string> DateFieldsXPath { get; set; }
    }
}
