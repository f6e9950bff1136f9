/*
 * XmlSerializer shapes for a list of DevProfLevel records read from XML under a Root element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Every value arrives as a string, including the enable flags and the table limit, so using
    /// one as a number or flag needs parsing. An absent element leaves its property null.
    /// </summary>
    [XmlRoot(ElementName = "DevProfLevel")]
    public class DevProfLevel
    {
        [XmlElement(ElementName = "DevProfLevelMasterID")]
        public string DevProfLevelMasterID { get; set; }
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }
        [XmlElement(ElementName = "EnableJoinsCreationDeletion")]
        public string EnableJoinsCreationDeletion { get; set; }
        [XmlElement(ElementName = "EnableClusterPoolJoins")]
        public string EnableClusterPoolJoins { get; set; }
        /// <summary>
        /// Held as text, so a value such as "5" must be converted before numeric comparison.
        /// </summary>
        [XmlElement(ElementName = "MaxTablesInQB")]
        public string MaxTablesInQB { get; set; }
        [XmlElement(ElementName = "EnableQueryCreationOnInfoset")]
        public string EnableQueryCreationOnInfoset { get; set; }
        [XmlElement(ElementName = "EnableLeftOuterJoin")]
        public string EnableLeftOuterJoin { get; set; }
        [XmlElement(ElementName = "EnableManualJoinMismatchField")]
        public string EnableManualJoinMismatchField { get; set; }
    }

    [XmlRoot(ElementName = "Root")]
    public class GetdevProflevel
    {
        /// <summary>
        /// Each repeated DevProfLevel element under Root becomes one list entry, in document order,
        /// with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "DevProfLevel")]
        public List<DevProfLevel> DevProfLevel { get; set; }
    }
}
