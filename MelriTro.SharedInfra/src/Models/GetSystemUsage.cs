/*
 * XmlSerializer shapes for a list of system usage levels under a Root element in no namespace.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// All values are strings, including the limit flag, the row limits and the timeout. Numeric
    /// use therefore needs parsing, and an absent element reads as null.
    /// </summary>
    [XmlRoot(ElementName = "SystemUsageLevel", Namespace = "")]
    public class SystemUsageLevel
    {
        [XmlElement(ElementName = "SystemUsageMasterId")]
        public string SystemUsageMasterId { get; set; }
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }
        [XmlElement(ElementName = "NoLimit")]
        public string NoLimit { get; set; }
        [XmlElement(ElementName = "MaxResultRows")]
        public string MaxResultRows { get; set; }
        [XmlElement(ElementName = "MaxResultRowsLimit")]
        public string MaxResultRowsLimit { get; set; }
        [XmlElement(ElementName = "TimeOut")]
        public string TimeOut { get; set; }
    }
    [XmlRoot(ElementName = "Root", Namespace = "")]
    public class GetSystemUsage
    {
        /// <summary>
        /// Each SystemUsageLevel child of Root becomes one list entry, with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "SystemUsageLevel")]
        public List<SystemUsageLevel> SystemUsageLevel { get; set; }
    }
}
