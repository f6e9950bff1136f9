/*
 * Teamspace input naming admins, system post designers and query users, each by name and id. Only
 * AdminUsers is required; the other two user lists and LanguageId may be omitted.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ShortUserModel
    {
        public string UserName { get; set; }
        public Guid UserId { get; set; }
    }
    public class BaseTeamspace_Model
    {
        [Required, StringLength(230)]
        public string Name { get; set; }
        [Required, StringLength(2000)]
        public string Description { get; set; }
        [Required]
        public ShortUserModel[] AdminUsers { get; set; }
        public ShortUserModel[] SystemPostDesignerUsers { get; set; }
        public ShortUserModel[] QueryDDAUsers { get; set; }
        public string LanguageId { get; set; }

    }
}
