using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    /// <summary>
    /// Read-only shape over the UserPermissionMask table, keyed by UserId alone. If a user has
    /// several rows (one per role or resource), a tracked Entity Framework query gives every row
    /// with the same UserId as the same object instance.
    /// </summary>
    [Table("UserPermissionMask")]
    public class GetUserByRoleOnResource
    {
        [Key]
        public Guid UserId { get; set; }
        public string FirstName{ get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public Guid? SSID { get; set; }
        public string RoleCodeName { get; set; }
        /// <summary>
        /// Permission bits as a 64-bit mask; null when no mask is stored for the row.
        /// </summary>
        public long? Mask { get; set; }
        public Guid? TenantId { get; set; }
    }
}
