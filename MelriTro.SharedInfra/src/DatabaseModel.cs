/*
 * Holds one database connection record: server, database name, credentials or a full connection
 * string, scope and tenant ids, audit fields and a row version. SharedInfraMap fills it from the
 * DAL Databases entity.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace MelriTro.SharedInfra
{
    public class DatabaseModel
    {
        [Key]
        [Required]
        public string ConnectionName { get; set; }

        /// <summary>
        /// The pattern is checked against the integer's string form: a digit from 1 to 4,
        /// optionally followed by ones, so 3 and 31 pass and 5 fails.
        /// </summary>
        [Required]
        [RegularExpression("^[1-4](1)*$", ErrorMessage = "ConnectionType is not correct")]
        public int ConnectionType { get; set; }

        public int ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }


        public string ServerName { get; set; }

        /// <summary>
        /// A null AuthenticationType passes because RegularExpression skips null values; for an
        /// integer, only 1, 2 or 3 match.
        /// </summary>
        [RegularExpression("^[1-3](0,1)*$", ErrorMessage = "AuthenticationType is not correct")]
        public int? AuthenticationType { get; set; }
        public string DatabaseName { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }


        public string ConnectionString { get; set; }
        public bool AppliesToSQL { get; set; }
        public bool AppliesToComposer { get; set; }
        public Guid TenantId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public byte[] RowVersion { get; set; }

    }
}
