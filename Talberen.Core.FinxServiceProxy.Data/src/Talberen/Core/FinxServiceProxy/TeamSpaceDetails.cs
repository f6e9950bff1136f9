/*
 * Describes one team space by its string id, name and integer type code.
 */
namespace Talberen.Core.FinxServiceProxy
{
    public class TeamSpaceDetails
    {
        public string TeamspaceId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
    }
}
