// Stand-in for Windows PowerShell (System.Management.Automation.Runspaces): not that product; only the members this code base calls.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        public void Open() { }

        public void Close() { }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Dispose() { }
    }

    public class Pipeline
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        /// <summary>Runs nothing: there is no PowerShell engine.</summary>
        public Collection<PSObject> Invoke()
        {
            throw new RuntimeException("PowerShell is not available on this system; the script was not run.");
        }
    }

    public class CommandCollection : Collection<string>
    {
        public void AddScript(string scriptContents)
        {
            Add(scriptContents);
        }
    }
}
