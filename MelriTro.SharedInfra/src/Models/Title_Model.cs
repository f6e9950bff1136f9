/*
 * Stored title: the validated TitlePost name plus its key and its owning tenant.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System;

namespace MelriTro.SharedInfra.Models
{
    public class Title_Model : TitlePost
    {
        [Key]
        public Guid TitleId { get; set; }
        public Guid TenantId { get; set; }
    }
}
