/*
 * Declares an empty WFUtilities class with only a public parameterless constructor.
 */
namespace MelriTro.Workflow
{
    /**
     * Constructor
     */
    public class WFUtilities
    {
        public WFUtilities()
        {
        }
    }
}
