namespace Talberen.Core.FinxServiceProxy.Models
{
    /// <summary>
    /// Teamspace type as the server sends it in TeamSpaceDetails.Type
    /// </summary>
    public enum TeamspaceType
    {
        Private = 1,
        TeamApp = 2
    }
}
