/*
 * Parameters for a QueryLOV request; ExecInfoXML and ServerParams are declared here rather than
 * inherited from InputData.
 */
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class QueryLOVParams
    {
        public string ExecInfoXML { get; set; }

        public XDocument QueryData { get; set; }

        public XDocument QueryInfo { get; set; }

        public XDocument ProductProps { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 if never set.
        /// </summary>
        public int RecordCount { get; set; }

        public XDocument ServerParams { get; set; }

        public XDocument AdditionalParameters { get; set; }
    }
}
