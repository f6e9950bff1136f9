// Stand-in for WiX DTF (Microsoft.Deployment.Compression.Cab): not that product; only the members this code base calls.
// Packing is handed to Debian's gcab (MSZIP compression), found on PATH.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.Deployment.Compression.Cab
{
    /// <summary>A cabinet file on disk.</summary>
    public class CabInfo
    {
        public CabInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }

        /// <summary>
        /// Packs the named files of sourceDirectory into this cabinet, each stored under its name in
        /// fileNames (or its source name when fileNames is null).
        /// </summary>
        public void PackFiles(string sourceDirectory, IList<string> sourceFileNames, IList<string> fileNames)
        {
            string dir = sourceDirectory;
            string staging = null;
            if (fileNames != null)
            {
                staging = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(staging);
                for (int i = 0; i < sourceFileNames.Count; i++)
                    File.Copy(Path.Combine(sourceDirectory, sourceFileNames[i]), Path.Combine(staging, fileNames[i]));
                dir = staging;
            }
            try
            {
                StringBuilder args = new StringBuilder("-c -z \"" + FullName + "\"");
                foreach (string name in fileNames ?? sourceFileNames)
                    args.Append(" \"" + name + "\"");
                ProcessStartInfo psi = new ProcessStartInfo("gcab", args.ToString())
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (Process p = Process.Start(psi))
                {
                    string err = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new ArchiveException("gcab failed for " + FullName + ": " + err);
                }
            }
            finally
            {
                if (staging != null) Directory.Delete(staging, true);
            }
        }
    }
}
