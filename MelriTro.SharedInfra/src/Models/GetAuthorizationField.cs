/*
 * XmlSerializer shapes for an XML list of authorization fields under a Root element in no
 * namespace.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Every field, the id included, is read as text. This root name applies only when a single
    /// entry is serialized on its own.
    /// </summary>
    [XmlRoot(ElementName = "AuthorizationField", Namespace = "")]
    public class AuthorizationField
    {
        [XmlElement(ElementName = "AuthorizationFieldId")]
        public string AuthorizationFieldId { get; set; }
        [XmlElement(ElementName = "TableName")]
        public string TableName { get; set; }
        [XmlElement(ElementName = "ObjectName")]
        public string ObjectName { get; set; }
        [XmlElement(ElementName = "FieldName")]
        public string FieldName { get; set; }
        [XmlElement(ElementName = "FieldText")]
        public string FieldText { get; set; }
        [XmlElement(ElementName = "AuthoText")]
        public string AuthoText { get; set; }
    }

    [XmlRoot(ElementName = "Root", Namespace = "")]
    public class GetAuthorizationField
    {
        /// <summary>
        /// XmlElement on the list makes each AuthorizationField element a direct child of Root,
        /// with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "AuthorizationField")]
        public List<AuthorizationField> AuthorizationField { get; set; }
    }
}
