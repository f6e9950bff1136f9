/*
 * Per-user preferences keyed by their own profile id. Each preference may be null, so unset
 * choices stay null; date and time formats are integer codes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class UserProfileModel
    {
        public Guid UserProfileId { get; set; }
        public Guid UserId { get; set; }
        public Guid? DefaultTeamspaceId { get; set; }
        public int? LocaleId { get; set; }
        public int? TimezoneId { get; set; }
        public int? PreferredDateFormat { get; set; }
        public int? PreferredTimeFormat { get; set; }
        public int? LanguageId { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid TenantId { get; set; }
    }
}
