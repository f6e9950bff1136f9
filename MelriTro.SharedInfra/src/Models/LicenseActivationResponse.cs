/*
 * Outcome of a license activation: a success flag and message text.
 */
namespace MelriTro.SharedInfra.Models
{
    public class LicenseActivationResponse
    {
        public bool IsProvisioningSuccessful { get; set; }
        public string ProvisioningMessage { get; set; }
    }
}
