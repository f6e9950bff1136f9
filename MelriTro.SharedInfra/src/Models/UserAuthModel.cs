using System;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// The signed-in user's identity as handed to the client after authentication.
    /// </summary>
    public class UserAuthModel
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public byte DeveloperProficiency { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// A user found in the directory (LDAP / Active Directory).
    /// </summary>
    public class UserModelLdap
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A user of a task's pool, offered for reassignment.
    /// </summary>
    public class PoolUsersModel
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// A member of one of a teamspace's administrative groups.
    /// </summary>
    public class AdminModel
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// A user without a licence of a product.
    /// </summary>
    public class UnAssignedUserModel
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// A user holding a licence of a product, with that licence.
    /// </summary>
    public class AssignedUserModel : UnAssignedUserModel
    {
        public Guid LicenseId { get; set; }
    }
}
