/*
 * Wraps one DataDictionaryWithFileEnt, exposed through its single DataDictionary property.
 */
namespace MelriTro.DAL.Entities
{
    public class DataDictionaryProjectionEnt
    {
        public DataDictionaryWithFileEnt DataDictionary { get; set; }
    }
}
