/*
 * Validation outcome: an error text, whether the action may run, and details XML.
 */
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class ServerValidationResult
    {
        public string Error { get; set; }

        public bool CanExecuteAction { get; set; }

        public XDocument ExecutionDetails { get; set; }
    }
}
