/*
 * Pairs a field name with its data type, both kept as text.
 */
namespace MelriTro.SharedInfra.Models
{
    public class DataViewFields
    {
        public string FieldName { get; set; }
        public string FieldDataType { get; set; }
    }
}
