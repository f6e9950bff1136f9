/*
 * Returns form XML along with a list of XPath strings marked as updated.
 */
using System.Collections.Generic;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class DataPostingResultModel
    {
        public string FormXml { get; set; }
        public List<string> UpdatedXPaths { get; set; }
    }
}
