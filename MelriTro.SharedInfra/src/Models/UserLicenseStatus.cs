/*
 * Per-user result entry: the user's display name, user name and id, with a status string and a
 * message.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class UserLicenseStatus
    {
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public Guid UserId { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
