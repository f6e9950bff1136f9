/*
 * XmlSerializer mappings for the CRM order document. Three root classes share BaseOrder's Items
 * shape, root name and namespace, so the class chosen for deserialization decides which order kind
 * the same XML becomes. Order info, account info and checksum arrive as children in Items.
 * Licensing holds foundations and licence groups, and every attribute value is kept as a string.
 */
using System.Xml.Serialization;

namespace MelriTro.UG.OrderProcessing
{
    /// <summary>
    /// The order document from CRM (root OrderFromCRM in the v2 order namespace). Items holds its
    /// OrderInfo, AccountInfo and MD5 children in document order.
    /// </summary>
    public abstract class BaseOrder
    {
        /// <summary>
        /// Every type below uses this constant, so all elements of the order must be in this
        /// namespace to be read.
        /// </summary>
        public const string OrderNamespace = "http://talberen.com/licensing/neworder/v2";

        /// <summary>
        /// Each XmlElement attribute maps a child element name to a type. The array receives
        /// OrderInfo, AccountInfo and MD5 objects in document order, so callers find a child by its
        /// type, not by its position.
        /// </summary>
        [XmlElement("OrderInfo", typeof(OrderInfo))]
        [XmlElement("AccountInfo", typeof(AccountInfo))]
        [XmlElement("MD5", typeof(MD5))]
        public object[] Items { get; set; }
    }

    /// <summary>
    /// This and the next two root classes are identical apart from their type. The serializer built
    /// for each of them reads the same OrderFromCRM element.
    /// </summary>
    [XmlRoot("OrderFromCRM", Namespace = OrderNamespace)]
    [XmlType(Namespace = OrderNamespace)]
    public class EnterpriseOnCloudOrder : BaseOrder
    {
    }

    [XmlRoot("OrderFromCRM", Namespace = OrderNamespace)]
    [XmlType(Namespace = OrderNamespace)]
    public class EnterpriseOnPremiseOrder : BaseOrder
    {
    }

    [XmlRoot("OrderFromCRM", Namespace = OrderNamespace)]
    [XmlType(Namespace = OrderNamespace)]
    public class ConnectSTSOnlyOrderV2 : BaseOrder
    {
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class OrderInfo
    {
        public Licensing Licensing { get; set; }
        [XmlAttribute] public string CRMOrderId { get; set; }
        [XmlAttribute] public string TargetEnvironment { get; set; }
        [XmlAttribute] public string Date { get; set; }
        [XmlAttribute] public string FulfillmentContactEmail { get; set; }
        [XmlAttribute] public string IsFCSuperAdmin { get; set; }
        [XmlAttribute] public string FCFunctionalArea { get; set; }
        [XmlAttribute] public string FCOrganizationalLevel { get; set; }
        [XmlAttribute] public string IdpType { get; set; }
        [XmlAttribute] public string IdpMetadata { get; set; }
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class AccountInfo
    {
        [XmlAttribute] public string CRMAccountId { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }

    /// <summary>Checksum of the order document, in the MD5 attribute.</summary>
    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class MD5
    {
        /// <summary>
        /// A member cannot have the name of its enclosing class in C#, so the attribute named MD5
        /// is mapped to Value.
        /// </summary>
        [XmlAttribute("MD5")] public string Value { get; set; }
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class Licensing
    {
        /// <summary>
        /// Without an XmlArray name, the wrapper element is named after the property. The XML holds
        /// a Foundations element containing Foundation elements.
        /// </summary>
        [XmlArrayItem("Foundation")]
        public Foundation[] Foundations { get; set; }

        /// <summary>
        /// XmlElement means repeated Licenses elements sit directly inside Licensing with no
        /// wrapper. Each group carries its own Type.
        /// </summary>
        [XmlElement("Licenses")]
        public Licenses[] Licenses { get; set; }
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class Foundation
    {
        public FoundationMetadata Metadata { get; set; }
        [XmlAttribute] public string LicenseId { get; set; }
        [XmlAttribute] public string Action { get; set; }
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public string Environment { get; set; }
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class FoundationMetadata
    {
        [XmlAttribute] public string AllowedInstances { get; set; }
    }

    /// <summary>A group of licences to "create" or to "update" (Type).</summary>
    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class Licenses
    {
        [XmlElement("License")]
        public License[] License { get; set; }
        [XmlAttribute] public string Type { get; set; }
    }

    [XmlType(Namespace = BaseOrder.OrderNamespace)]
    public class License
    {
        /// <summary>
        /// The items are read from a Capabilities wrapper element, one Capability element each.
        /// </summary>
        [XmlArrayItem("Capability")]
        public LicenseCapability[] Capabilities { get; set; }
        [XmlAttribute] public string LicenseId { get; set; }
        [XmlAttribute] public string Product { get; set; }
        [XmlAttribute] public string ProductFamily { get; set; }
        [XmlAttribute] public string LicenseType { get; set; }
        [XmlAttribute] public string LicenseCode { get; set; }
        [XmlAttribute] public string StartDate { get; set; }
        [XmlAttribute] public string ExpiryDate { get; set; }
        [XmlAttribute] public string MaintenanceExpiryDate { get; set; }
    }

    /// <summary>
    /// This XmlType name gives the type the name Capability in the schema, the same name the
    /// Capabilities items use.
    /// </summary>
    [XmlType("Capability", Namespace = BaseOrder.OrderNamespace)]
    public class LicenseCapability
    {
        [XmlAttribute] public string Name { get; set; }
    }
}
