/*
 * Holds the "Entering" and "Exiting" strings as shared constants.
 */
namespace Talberen.IntSvr.Business.Common
{
    public class ISConstants    {

        public ISConstants() { }

        public const string ENTERING = "Entering";
        public const string EXITING = "Exiting";
    }
}
