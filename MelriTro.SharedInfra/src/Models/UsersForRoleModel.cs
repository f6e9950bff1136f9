using System;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// A user holding a role (or a member of a group), as returned to callers.
    /// </summary>
    public class UsersForRoleModel
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public Guid? SSID { get; set; }
    }

    /// <summary>
    /// A user holding a role found by its description, with the user's profile fields.
    /// </summary>
    public class UsersForRoleDefModel
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Designation { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
        public Int16 State { get; set; }
        public Guid? ManagerId { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// A user holding a permission, with the user's profile fields.
    /// </summary>
    public class UsersForPermissionModel
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Designation { get; set; }
        public Guid? ManagerId { get; set; }
        public Guid TenantId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public Int16 State { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
    }
}
