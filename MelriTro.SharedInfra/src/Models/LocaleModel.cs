/*
 * Holds per-locale formatting settings, each stored as a string, such as date and time patterns
 * and the decimal, list and thousand separators.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class LocaleModel
    {
        /// <summary>
        /// Key marks LocaleId as the entity's primary key.
        /// </summary>
        [Key]
        public int LocaleId { get; set; }

        public string LocaleValue { get; set; }

        public string LocaleCode { get; set; }

        public string ShortDate { get; set; }

        public string LongDate { get; set; }

        public string ShortTime { get; set; }

        public string LongTime { get; set; }

        public string Number_DecimalSymbol { get; set; }

        public string ListSeparator { get; set; }

        public string ThousandSeparator { get; set; }
    }
}
