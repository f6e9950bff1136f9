/*
 * Connection authentication options. Each string field is capped at 200 characters, and the two
 * enum fields are range-checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class AuthOptions
    {
        [StringLength(200)]
        public string SNCName { get; set; }

        [StringLength(200)]
        public string User { get; set; }

        /// <summary>
        /// Checks the enum's underlying value against 0 to 3. A null value passes, because only
        /// Required rejects null.
        /// </summary>
        [Range(0, 3)]
        [Display(Name = "SNCQOP")]
        public EnumSNCQOP? SNCQOP { get; set; }

        public bool? SNC_logon_with_user_password { get; set; }

        [StringLength(200)]
        public string EPURL { get; set; }

        [Range(1, 2)]
        [Display(Name = "EP_Logon_Using")]
        public EnumEPLogonUsing? EP_Logon_Using { get; set; }

        [StringLength(200)]
        public string SMURL { get; set; }

        [StringLength(200)]
        public string Partner { get; set; }

        [StringLength(200)]
        public string SystemUser { get; set; }

    }
}
