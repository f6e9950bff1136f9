/*
 * Defines two internal string constants, Entering and Exiting.
 */
namespace MelriTro.FR
{
    internal class FRConstants
    {
        public const string ENTERING = "Entering";
        public const string EXITING = "Exiting";
    }
}
