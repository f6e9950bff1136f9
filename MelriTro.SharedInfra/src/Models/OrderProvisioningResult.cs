/*
 * Outcome of provisioning an order keyed by CRMOrderId: a success flag, a message, fault and error
 * code text, and six further bool flags, each false unless set.
 */
namespace MelriTro.SharedInfra.Models
{
    public class OrderProvisioningResult
    {
        public string CRMOrderId { get; set; }
        public bool IsProvisioningSuccessful { get; set; }
        public string Message { get; set; }
        public string FaultCodes { get; set; }
        public string ErrorCode { get; set; }
        public bool IsLicenseFileTampered { get; set; }
        public bool HasExceptionOccured { get; set; }
        public bool IsCustomerNew { get; set; }
        public bool IsUserNew { get; set; }
        public bool IsFunctionalArea { get; set; }
        public bool IsOrganizationalLevel { get; set; }
    }
}
