// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// Folder of the farm's resource files ({file}.resx, {file}.{culture}.resx); from
        /// SHAREPOINT_STUB_RESOURCES, default %APPDATA%/SharePointStub/Resources.
        /// </summary>
        public static string ResourcesFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_STUB_RESOURCES");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SharePointStub", "Resources");
                return path;
            }
        }

        /// <summary>
        /// Resolves "$Resources:file,key" from the resource file of the language, then the neutral one;
        /// anything not found is given back unchanged.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith("$Resources:", StringComparison.OrdinalIgnoreCase))
                return source;
            string[] parts = source.Substring("$Resources:".Length).Split(new[] { ',' }, 2);
            string file = parts.Length == 2 ? parts[0] : defaultResourceFile;
            string key = parts[parts.Length - 1];
            string culture = string.Empty;
            try { culture = CultureInfo.GetCultureInfo((int)language).Name; } catch (CultureNotFoundException) { }
            foreach (string name in new[] { file + "." + culture + ".resx", file + ".resx" })
            {
                string path = Path.Combine(ResourcesFolder, name);
                if (!File.Exists(path))
                    continue;
                XElement data = XElement.Load(path).Elements("data").FirstOrDefault(d => (string)d.Attribute("name") == key);
                if (data != null)
                    return (string)data.Element("value");
            }
            return source;
        }
    }
}
