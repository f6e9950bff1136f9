// Stand-in for WiX DTF (Microsoft.Deployment.Compression): not that product; only the members this code base calls.
using System.IO;

namespace Microsoft.Deployment.Compression
{
    /// <summary>A cabinet could not be made.</summary>
    public class ArchiveException : IOException
    {
        public ArchiveException(string message) : base(message) { }
    }
}
