/*
 * Result of an autorun, with one data source slot for each position the caller asks for.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class AutoRunResult : ResultData
    {
        /// <summary>
        /// Data source arry
        /// </summary>
        public DataSource[] DataSource { get; set; }


        /// <summary>
        /// arrIndex is the array length, not an index: AutoRunResult(3) yields three slots that all
        /// start null.
        /// </summary>
        public AutoRunResult(int arrIndex)
        {
            this.DataSource = new DataSource[arrIndex];
            this.RoiLog = new List<string>();
            this.SapTrace = new XDocument(new XElement("SapTrace"));
        }

    }
}
