using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    public class FormsExecutionResult : ResultData
    {
        /// <summary>
        /// The trace root is named WfmTrace, unlike the SapTrace root in AutoRunResult, so readers
        /// must not assume a fixed root name.
        /// </summary>
        public FormsExecutionResult()
        {
            this.SapTrace = new XDocument(new XElement("WfmTrace"));

            // LicenseValues and LicenseData stay null here.
            this.RoiLog = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether Validate the transactions
        /// </summary>
        public bool Validate { get; set; }

        /// <summary>
        /// Gets the Soap Message
        /// </summary>
        public XDocument SoapMessage { get; set; }
    }
}
