using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    /// <summary>
    /// Read-only shape over the UserPermissionMask table, keyed by user, SSID and role, so that a
    /// user with several rows (one per role or resource) gets one object per row.
    /// </summary>
    [Table("UserPermissionMask")]
    public class GetUserByRoleOnResource
    {
        [Key]
        [Column(Order = 0)]
        public Guid UserId { get; set; }
        public string FirstName{ get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid? SSID { get; set; }
        [Key]
        [Column(Order = 2)]
        public string RoleCodeName { get; set; }
        /// <summary>
        /// Permission bits as a 64-bit mask; null when no mask is stored for the row.
        /// </summary>
        public long? Mask { get; set; }
        public Guid? TenantId { get; set; }
    }
}
