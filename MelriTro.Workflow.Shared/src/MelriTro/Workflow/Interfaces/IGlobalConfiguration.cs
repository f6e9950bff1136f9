using System.Collections;

namespace MelriTro.Workflow.Interfaces
{
    /// <summary>
    /// A tenant's global settings (key and value), as GlobalConfigurationFactory hands them out.
    /// </summary>
    public interface IGlobalConfiguration
    {
        string GetValue(string theKey);
        string GetValue(string theKey, string theDefault);
        string GetPValue(string theKey);
        Hashtable GetHashtable();
        bool IsValid();
    }
}
