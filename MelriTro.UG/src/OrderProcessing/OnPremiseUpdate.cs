/*
 * XmlSerializer mappings for an on-premise update document in its own namespace. Every type
 * repeats that namespace, so child elements are read and written in it as well as the root. All
 * attribute values stay strings, so the code that uses moves, block flags, leases or periods must
 * parse them itself.
 */
using System.Xml.Serialization;

namespace MelriTro.UG.OrderProcessing.OnPremiseUpdate
{
    /// <summary>
    /// Update of an on-premise account sent after activation: licence moves/blocking (Licenses) or
    /// account settings (Settings), each with the AccountDetails of the account.
    /// </summary>
    [XmlRoot("OnPremiseUpdate", Namespace = Namespace)]
    [XmlType(Namespace = Namespace)]
    public class OnPremiseUpdate
    {
        public const string Namespace = "http://talberen.com/licensing/onpremiseupdate/v1";

        /// <summary>
        /// The three XmlElement attributes map each element name to a type. The serializer fills
        /// this array with AccountDetails, Licenses and Settings instances in document order. An
        /// element whose name is not listed is not added to the array.
        /// </summary>
        [XmlElement("AccountDetails", typeof(AccountDetails))]
        [XmlElement("Licenses", typeof(Licenses))]
        [XmlElement("Settings", typeof(Settings))]
        public object[] Items { get; set; }
    }

    [XmlType(Namespace = OnPremiseUpdate.Namespace)]
    public class AccountDetails
    {
        [XmlAttribute] public string CRMAccountId { get; set; }
        [XmlAttribute] public string CRMAccountName { get; set; }
    }

    [XmlType(Namespace = OnPremiseUpdate.Namespace)]
    public class Licenses
    {
        /// <summary>
        /// License elements sit directly inside Licenses with no wrapper element, because
        /// XmlElement is used on the array.
        /// </summary>
        [XmlElement("License")]
        public License[] License { get; set; }
    }

    [XmlType(Namespace = OnPremiseUpdate.Namespace)]
    public class License
    {
        [XmlAttribute] public string CRMLicenseId { get; set; }
        [XmlAttribute] public string Moves { get; set; }
        [XmlAttribute] public string AvailableMoves { get; set; }
        [XmlAttribute] public string Block { get; set; }
        [XmlAttribute] public string Deactivate { get; set; }
    }

    [XmlType(Namespace = OnPremiseUpdate.Namespace)]
    public class Settings
    {
        [XmlAttribute] public string ClientLoginLease { get; set; }
        [XmlAttribute] public string ConcurrentSessions { get; set; }
        [XmlAttribute] public string LicenseMovePeriod { get; set; }
        [XmlAttribute] public string SecureMode { get; set; }
    }
}
