/*
 * Checkout request with four required strings (product family, machine signature, IP address and
 * client version), plus a one-string text form.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace MelriTro.SharedInfra.Models
{
    public class ValidateLicenseModel
    {
        [Required]
        public string ProductFamily { get; set; }

        [Required]
        public string MachineSignature { get; set; }

        [Required]
        public string IPAddress { get; set; }

        [Required]
        public string ClientVersion { get; set; }
        
        /// <summary>
        /// Joins the parts with no separators, so signature "S" and family "F" give "License
        /// Checkout InformationMachine Signature : SProduct Family : F..."; null parts render as
        /// empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder inputMessage = new StringBuilder("License Checkout Information");
            inputMessage.Append($"Machine Signature : {this.MachineSignature}");
            inputMessage.Append("Product Family : " + this.ProductFamily);
            inputMessage.Append("IPAddress : " + this.IPAddress);
            inputMessage.Append("ClientVersion : " + this.ClientVersion);
            return inputMessage.ToString();
        }
    }
}
