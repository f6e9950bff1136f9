using Newtonsoft.Json;
using System;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Used licensing service version 2
    /// </summary>
    public class LicenseValidationResultDAOV2
    {
        /// <summary>
        /// Is valid checkout
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Message recieved from the server
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// The CryptoLicensing code that ProcessCheckoutResultV2 stores in the registry.
        /// </summary>
        public string LicenseCode { get; set; }
        public string CRMLicenseId { get; set; }
        public string LicenseType { get; set; }
        /// <summary>
        /// True/false
        /// </summary>
        public bool IsMaintenanceValid { get; set; }
        public DateTime LicenseValidationInstance { get; set; }
        /// <summary>
        /// Lease length as text. A non-numeric value or one below 1 makes the helper use the
        /// default of 6.
        /// </summary>
        public string ClientLoginLease { get; set; }
        /// <summary>
        /// Reference to check out
        /// </summary>
        public string LicenseValidationId { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Number of existing sessions, used for concurrency violation
        /// </summary>
        public long ExistingSessionsCount { get; set; }
        /// <summary>
        /// Not serialized, so it must be filled outside JSON deserialization for messages to be
        /// mapped.
        /// </summary>
        [JsonIgnore]
        public ConnectMessage[] NotificationMessages { get; set; }
        public string UserFirstName { get; set; }
        public string CreationVersion { get; set; }
        public string LatestVersion { get; set; }
        /// <summary>
        /// XML in the form &lt;root&gt;&lt;p k=".." v=".."/&gt;&lt;/root&gt;, as parsed by
        /// ConvertStringToDictionary.
        /// </summary>
        public string CustomValues { get; set; }
        public string ResponseCode { get; set; }
        /// <summary>
        /// Custom response attached
        /// </summary>
        [JsonIgnore]
        public LicenseValidationResponse Response { get; set; }
        /// <summary>
        /// Product capabilities separated by comma
        /// </summary>
        public string Capabilities { get; set; }
        public string SiteCollectionGUID { get; set; }
        /// <summary>
        /// Must be non-null for valid results, because it is trimmed when the registry path is
        /// built.
        /// </summary>
        public string CapabilityWeight { get; set; }
        /// <summary>
        /// Default
        /// </summary>
        public LicenseValidationResultDAOV2()
        { }
    }
}
