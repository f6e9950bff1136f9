/*
 * Check-in request with a required machine signature, product family and license ids, plus a
 * one-string text form.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace MelriTro.SharedInfra.Models
{
    public class CheckinLicenseModel
    {
        [Required]
        public string MachineSignature { get; set; }

        [Required]
        public string[] LicenseIds { get; set; }

        [Required]
        public string ProductFamily { get; set; }

        /// <summary>
        /// Appends the parts back to back with no separators, so ids "a" and "b" end as "...License
        /// Validation Ids : a;b". If LicenseIds is null, string.Join throws.
        /// </summary>
        public override string ToString()
        {
            StringBuilder inputMessage = new StringBuilder("License Checkin Information");
            inputMessage.Append($"Machine Signature : {this.MachineSignature}");
            inputMessage.Append("Product Family : " + this.ProductFamily);
            inputMessage.Append("License Validation Ids : " + string.Join(";", this.LicenseIds));

            return inputMessage.ToString();
        }
    }
}
