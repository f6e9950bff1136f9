/*
 * Result shape for one nullable 64-bit team space id.
 */
namespace MelriTro.DAL
{
    public class TeamSpaceIdProjection
    {
        #region Public Properties
        public long? TeamSpaceId { get; set; }
        #endregion
    }
}
