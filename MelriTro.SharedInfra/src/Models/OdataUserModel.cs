/*
 * Flat user record keyed by UserName rather than UserId; its audit fields, state and proficiency
 * are kept as raw values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.SharedInfra.Models
{
    public class OdataUserModel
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
        /// <summary>
        /// The key is the user name, so two records with the same user name count as the same
        /// entity even when their UserId values differ.
        /// </summary>
        [Key]
        public string UserName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public short State { get; set; }
        public Guid? CreatedBy { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
        /// <summary>
        /// Held as a raw byte instead of EnumDeveloperProficiency.
        /// </summary>
        public byte DeveloperProficiency { get; set; }
    }
}
