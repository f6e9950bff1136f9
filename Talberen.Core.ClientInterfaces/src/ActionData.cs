/*
 * Bundles the inputs of one action: script and run-settings XML, untyped source and destination
 * connections, the previous action's result and an error text.
 */
using System.Xml.Linq;

namespace Talberen.Core.ClientInterfaces
{
    public class ActionData
    {
        public XDocument scriptinfo { get; set; }
        public object SourceConnection { get; set; }

        public object DestinationConnection { get; set; }

        public XDocument runsettings { get; set; }

        public ActionResult prevactResult { get; set; }

        public string errorMsg { get; set; }

    }
}
