/*
 * Forms run input: one script, a SOAP input message and output schema, plus InputData fields.
 */
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class FormsData : InputData
    {
        public ScriptInfo Scriptinfo { get; set; }

        public XDocument SoapInputMessage { get; set; }

        public XDocument SoapOutputSchema { get; set; }
    }
}
