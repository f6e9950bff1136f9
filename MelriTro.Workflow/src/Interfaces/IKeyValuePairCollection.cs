namespace MelriTro.Workflow.Interfaces
{
    /// <summary>
    /// Named arguments, each key holding one or more string values.
    /// </summary>
    public interface IKeyValuePairCollection
    {
        string[] GetKeys();
        string[] GetValues(string theKey);
        string GetValue(string theKey);
        string GetFormattedValue(string theKey);
    }
}
