/*
 * Run preference flags plus a nested client feature list. The two XML classes are XmlSerializer
 * shapes for that list under a lowercase root element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    public class GetRunPreference
    {
        /// <summary>
        /// Every flag reads false unless set.
        /// </summary>
        public bool SaveToFoundation { get; set; }
        public bool EnableAdaptiveThrottling { get; set; }
        public bool DesktopScheduling { get; set; }
        public bool ScheduleChangesSetting { get; set; }
        public bool ExcelQuery { get; set; }
        public bool XMLQuery { get; set; }
        public bool AccessQuery { get; set; }
        public bool TextQuery { get; set; }
        public bool TransactionScriptRunReasonRequired { get; set; }
        /// <summary>
        /// Null unless set; this class does not populate it.
        /// </summary>
        public GetClientFeature GetClientFeature { get; set; }
    }
    [XmlRoot(ElementName = "ClientFeature")]
    public class ClientFeature
    {
        [XmlElement(ElementName = "Category")]
        public string Category { get; set; }
        [XmlElement(ElementName = "ClientFeatureId")]
        public string ClientFeatureId { get; set; }
        /// <summary>
        /// The only non-string field. XmlSerializer reads it as xs:boolean, so any text other than
        /// true, false, 1 or 0 makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "ControlledByServer")]
        public bool ControlledByServer { get; set; }
        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue { get; set; }
        [XmlElement(ElementName = "Feature")]
        public string Feature { get; set; }
        [XmlElement(ElementName = "FeatureKey")]
        public string FeatureKey { get; set; }
        [XmlElement(ElementName = "ProductTypeID")]
        public string ProductTypeID { get; set; }
    }
    /// <summary>
    /// XML names are case-sensitive, so this root must be a lowercase root element, unlike the Root
    /// used by the other list shapes.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class GetClientFeature
    {
        [XmlElement(ElementName = "ClientFeature")]
        public List<ClientFeature> ClientFeature { get; set; }
    }
}
