/*
 * Swap request holding two required Guids, Swap1 and Swap2.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class SwapDelegationModel
    {
        [Required]
        public Guid Swap1 { get; set; }
        [Required]
        public Guid Swap2 { get; set; }

    }
}
