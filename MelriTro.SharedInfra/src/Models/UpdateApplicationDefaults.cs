/*
 * Update request for one application default, found by id, with a raw byte category, a key name
 * capped at 50 characters, a value and an optional solution.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class UpdateApplicationDefaults
    {
        public Guid ApplicationDefaultsId { get; set; }
        public byte Category { get; set; }
        [StringLength(50)]
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
        public Guid? SolutionId { get; set; }
    }
}
