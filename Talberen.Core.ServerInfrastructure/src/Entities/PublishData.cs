using System.Xml.Linq;

namespace Talberen.Core.ServerInfrastructure.Entities
{
    /// <summary>
    /// Input for a publish; carries no execution info or server parameters because it does not
    /// derive from InputData.
    /// </summary>
    public class PublishData
    {
        /// <summary>
        /// The properites Xml
        /// </summary>
        public XDocument PropsXml { get; set; }

        /// <summary>
        /// Script Info
        /// </summary>
        public ScriptInfo Scriptinfo { get; set; }
    }
}
