// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The local farm. Properties live in memory and are written to a local XML file on Update(),
    /// so a value one process stores (e.g. the installer) is read by another.
    /// The file path comes from SHAREPOINT_STUB_FARM_FILE, default %APPDATA%/SharePointStub/farm.xml.
    /// </summary>
    public class SPFarm
    {
        private static SPFarm local;
        private static readonly object sync = new object();

        public Guid Id { get; private set; }
        public Hashtable Properties { get; } = new Hashtable();
        public SPTimerService TimerService { get; } = new SPTimerService();
        public SPServiceCollection Services { get; } = new SPServiceCollection { new SPWebService() };

        /// <summary>A timer job of the farm or of one of its web applications, by id; null when none.</summary>
        public object GetObject(Guid id)
        {
            return SPWebApplication.All.SelectMany(a => a.JobDefinitions).Concat(Services.SelectMany(s => s.JobDefinitions)).Concat(TimerService.JobDefinitions).FirstOrDefault(j => j.Id == id);
        }

        public static string StoreFile
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_FARM_FILE");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SharePointStub", "farm.xml");
                return path;
            }
        }

        public static SPFarm Local
        {
            get
            {
                lock (sync)
                {
                    if (local == null)
                        local = Load(StoreFile);
                    return local;
                }
            }
        }

        /// <summary>Drops the cached farm so the next Local reads the file again.</summary>
        public static void Reload()
        {
            lock (sync) { local = null; }
        }

        private static SPFarm Load(string path)
        {
            SPFarm farm = new SPFarm();
            if (File.Exists(path))
            {
                XElement root = XElement.Load(path);
                farm.Id = Guid.Parse((string)root.Attribute("id"));
                foreach (XElement p in root.Elements("property"))
                    farm.Properties[(string)p.Attribute("key")] = p.Value;
            }
            else
            {
                farm.Id = Guid.NewGuid();
            }
            return farm;
        }

        public void Update()
        {
            string path = StoreFile;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            XElement root = new XElement("farm", new XAttribute("id", Id));
            foreach (DictionaryEntry e in Properties)
                root.Add(new XElement("property", new XAttribute("key", e.Key.ToString()), Convert.ToString(e.Value)));
            root.Save(path);
        }
    }
}
