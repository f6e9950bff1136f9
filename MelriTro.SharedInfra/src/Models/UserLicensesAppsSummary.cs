/*
 * Per-user counts of licenses and apps, each held in a short.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class UserLicensesAppsSummary
    {
        public Guid UserId { get; set; }
        public short LicensesCount { get; set; }
        public short AppsCount { get; set; }
    }
}
