/*
 * Three-level chain of field settings. PutPPF holds the runtime id plus display and sync flags.
 * GetPPF adds requiredness, data type, name, length and value. PropertyPromotionFields adds the
 * design id, field type and status.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class PropertyPromotionFields : GetPPF
    {
        public Guid designId { get; set; }
        public ComposerFieldType type { get; set; }
        public ComposerFieldStatus status { get; set; }
    }

    public class GetPPF : PutPPF
    {
        public bool required { get; set; }
        public ComposerDataType dataType { get; set; }
        public string name { get; set; }
        /// <summary>
        /// maxLength is text, not a number.
        /// </summary>
        public string maxLength { get; set; }
        public object value { get; set; }
    }

    public class PutPPF
    {
        public string RuntimeId { get; set; }
        public bool displayContent { get; set; }
        public bool displayTask { get; set; }
        public bool sync { get; set; }
    }
}
