// Stand-in for Windows PowerShell (System.Management.Automation): not that product; only the members this code base calls.
namespace System.Management.Automation
{
    /// <summary>One output object of a pipeline.</summary>
    public class PSObject
    {
        private readonly object baseObject;

        public PSObject(object obj)
        {
            baseObject = obj;
        }

        public override string ToString()
        {
            return baseObject == null ? string.Empty : baseObject.ToString();
        }
    }

    /// <summary>Thrown when a pipeline is invoked: no PowerShell engine is available here.</summary>
    public class RuntimeException : SystemException
    {
        public RuntimeException(string message) : base(message) { }
    }
}
