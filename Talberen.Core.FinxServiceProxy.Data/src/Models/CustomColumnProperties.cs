/*
 * Describes one custom column: runtime id, name, data type, length limit, required flag, display
 * and sync flags, and its current value.
 */
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class CustomColumnProperties
    {
        public string RuntimeId { get; set; }
        public string Name { get; set; }
        public ColumnDataType DataType { get; set; }
        public int MaxLength { get; set; }
        public bool Required { get; set; }
        public bool DisplayContent { get; set; }
        public bool DisplayTask { get; set; }
        public bool Sync { get; set; }
        /// <summary>
        /// Typed as object, so consumers must cast it according to DataType.
        /// </summary>
        public object Value { get; set; }
    }
}
