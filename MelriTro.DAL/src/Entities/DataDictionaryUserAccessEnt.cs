/*
 * Carries a single integer Access value and no other data.
 */
namespace MelriTro.DAL.Entities
{
    public class DataDictionaryUserAccessEnt
    {
        public int Access { get; set; }
    }
}
