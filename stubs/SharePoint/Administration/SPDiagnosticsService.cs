// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The farm's trace log settings; the log folder comes from SHAREPOINT_STUB_LOGS, default %APPDATA%/SharePointStub/Logs.</summary>
    public class SPDiagnosticsService : SPService
    {
        public SPDiagnosticsService(string name, SPFarm farm) { }

        public string LogLocation
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_LOGS");
                return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SharePointStub", "Logs") : path;
            }
        }
    }
}
