using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    // Base class for all input classes, containing mandatory input parameters
    public class InputData
    {
        /// <summary>
        /// Kept as a raw string, unlike the parsed server parameters beside it.
        /// </summary>
        public string ExecutionInfoXML { get; set; }

        public XDocument ServerParams { get; set; }
    }
}
