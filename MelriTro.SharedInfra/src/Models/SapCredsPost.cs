using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Credentials saved for an SAP connection (SAP logon) or for Windows (domain logon).
    /// </summary>
    public class SapCredsPost
    {
        [Required]
        [StringLength(150)]
        public string ConnectionName { get; set; }

        [Required]
        public ConnectionDetail ConnectionDetail { get; set; }

        public SapCredsType ConnectionType { get; set; }

        /// <summary>
        /// Whether the passwords in ConnectionDetail arrive encrypted.
        /// </summary>
        public bool IsEncrypted { get; set; } = true;
    }

    /// <summary>
    /// The logon data of a credential; stored as JSON.
    /// </summary>
    public class ConnectionDetail
    {
        public string SAPUserName { get; set; }
        public string SAPPassWord { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string Domain { get; set; }
        public string Language { get; set; }
    }
}
