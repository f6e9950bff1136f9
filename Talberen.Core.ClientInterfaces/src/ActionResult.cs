/*
 * Describes what an action returns: a success flag and error text, result XML, a source
 * connection, and a list of row layouts, each pairing a header row with ranges.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Talberen.Core.ClientInterfaces
{
    public class ActionResult
    {
        public List<StartRowEndRow> documentset { get; set; }

        public object sourceconn { get; set; }

        public XDocument ResultData { get; set; }

        public bool succesful { get; set; }

        public string errorMsg { get; set; }
    }
    public class StartRowEndRow
    {
        public int headerrow { get; set; }
        /// <summary>
        /// Row ranges tagged by Uid, each bounded by startrow and endrow.
        /// </summary>
        public List<LoopStartRowEndRow> loopdatastartend { get; set; }

    }
    public class LoopStartRowEndRow
    {
        public string Uid { get; set; }
        public int startrow { get; set; }
        public int endrow { get; set; }

    }
}
