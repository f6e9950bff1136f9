namespace Talberen.Core.ServerInfrastructure
{
    /// <summary>
    /// Element names read from the script properties.
    /// </summary>
    public enum XmlTags
    {
        CreationMode,
        OutputMode
    }
}
