/*
 * Selects which processes a delegation covers: all of them, by name prefix, suffix or substring,
 * or by extended attribute match.
 */
namespace MelriTro.Workflow.Shared
{
    public enum WFDelegationType : byte
    {
        /// <summary>
        /// Indicates All Processes
        /// </summary>
        All = 0,
        NameStartsWith = 1,
        NameEndsWith = 2,
        NameContains = 3,
        ExtendedAttributesMatch = 4
    }
}
