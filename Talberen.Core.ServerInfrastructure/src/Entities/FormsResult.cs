using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    /// <summary>
    /// Output of a publish or forms run; any member may stay null, since nothing here sets a
    /// default.
    /// </summary>
    public class FormsResult
    {
        /// <summary>
        /// Gets the BAPI/RFC operations and the service description
        /// </summary>
        public XDocument OperationsInfo { get; set; }

        /// <summary>
        /// Gets the Service Run result.
        /// </summary>
        public XDocument ResponseResult { get; set; }

        /// <summary>
        /// Script info
        /// Will be used when publish event occurs.
        /// </summary>
        public ScriptInfo Scriptinfo { get; set; }

        /// <summary>
        /// Gets the Service Contents
        /// </summary>
        public XDocument WsdlContents { get; set; }
    }
}
