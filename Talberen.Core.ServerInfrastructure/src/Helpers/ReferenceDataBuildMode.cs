/*
 * Two enums that select how reference data is made and built; Manual and Fields are the zero
 * defaults.
 */
namespace Talberen.Core.ServerInfrastructure.Helpers
{
    public enum ReferenceDataCreationMode
    {
        Manual,
        Query
    }
    public enum ReferenceDataBuildMode
    {
        Fields,
        Blob,
        ScriptInfo
    }
}
