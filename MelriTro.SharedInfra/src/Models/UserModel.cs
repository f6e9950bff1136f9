/*
 * Full user record built on LocaleModel. It adds identity and audit fields, the display names of
 * the creator and the modifier, image bytes and the time zone. Like OdataUserModel, it is keyed by
 * UserName.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.Models
{
    public class UserModel : LocaleModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Designation { get; set; }
        public Guid? ManagerId { get; set; }
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        [Key]
        public string UserName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public short State { get; set; }
        public Guid? CreatedBy { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
        public string ModifiedByDisplayName { get; set; }
        public string CreatedByDisplayName { get; set; }
        public byte[] Image { get; set; }
        /// <summary>
        /// TimezoneId cannot be null here, so an unset value reads as 0, while LanguageId may still
        /// be null.
        /// </summary>
        public int TimezoneId { get; set; }
        public string Timezone { get; set; }
        public int? LanguageId { get; set; }
    }
}
