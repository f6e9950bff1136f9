/*
 * Time zone lookup row keyed by an integer id, holding its display value and an integer offset
 * from UTC.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class TimeZoneModel
    {
        [Key]
        public int TimeZoneId { get; set; }
        public string TimeZoneValue { get; set; }
        public int OffsetFromUTC { get; set; }
    }
}
