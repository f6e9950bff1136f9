/*
 * Read model of one activation code: its text, state, type, summary, audit times and people, keyed
 * by ActivationCodeId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class GetActivationCodeModel
    {
        [Key]
        public Guid ActivationCodeId { get; set; }
        public string Code { get; set; }
        public ActivationProcessState Status { get; set; }
        public string Summary { get; set; }
        public ActivationCodeType Type { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Non-nullable, so when left unset it holds DateTime.MinValue rather than null;
        /// ActivatedBy likewise holds Guid.Empty.
        /// </summary>
        public DateTime ActivatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public Guid ActivatedBy { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ModifiedBy { get; set; }
        public string Description { get; set; }
    }
}
