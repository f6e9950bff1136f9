using System.ComponentModel.DataAnnotations;
using System.Linq;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// SapCredsPut class for holding additional fields for Put call on sap_creds table
    /// </summary>
    public class SapCredsPut
    {
        /// <summary>
        /// SapCredDomainCname runs on three members; its rules live in the validator.
        /// </summary>
        [Required]
        [SapCredDomainCname]
        public ConnectionDetail ConnectionDetail { get; set; }
        [SapCredDomainCname]
        public string ConnectionName { get; set; }

        /// <summary>
        /// ConnectionType descides to from where actually you are getting your credentails
        /// </summary>
        [SapCredDomainCname]
        public SapCredsType ConnectionType { get; set; }
        /// <summary>
        /// To check whether password is stored in encrypted format or not. Currently True, but in TC SME will tell us higherst security
        /// we would support.
        /// </summary>
        public bool IsEncrypted { get; set; } = true;
    }
}
