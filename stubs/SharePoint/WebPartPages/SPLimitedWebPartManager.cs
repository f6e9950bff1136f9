// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>The web parts of one page, kept in memory per web and page.</summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private static readonly Dictionary<string, SPLimitedWebPartManager> pages = new Dictionary<string, SPLimitedWebPartManager>(StringComparer.OrdinalIgnoreCase);
        private readonly List<WebPart> parts = new List<WebPart>();

        private SPLimitedWebPartManager(SPWeb web) { Web = web; }

        internal static SPLimitedWebPartManager For(SPWeb web, string pageUrl)
        {
            SPLimitedWebPartManager manager;
            lock (pages)
                if (!pages.TryGetValue(web.Url + "/" + pageUrl, out manager))
                    pages[web.Url + "/" + pageUrl] = manager = new SPLimitedWebPartManager(web);
            return manager;
        }

        public SPWeb Web { get; private set; }
        public SPLimitedWebPartCollection WebParts { get { return new SPLimitedWebPartCollection(parts); } }

        /// <summary>
        /// zoneId is ignored, since all parts share one list and zoneIndex is only a position in
        /// it, capped at the end; SharePoint places the part in the named zone.
        /// </summary>
        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex) { parts.Insert(Math.Min(zoneIndex, parts.Count), webPart); }

        public void DeleteWebPart(WebPart webPart) { parts.Remove(webPart); }

        public void Dispose() { }
    }

    public class SPLimitedWebPartCollection : IEnumerable
    {
        private readonly List<WebPart> parts;

        internal SPLimitedWebPartCollection(List<WebPart> parts) { this.parts = parts; }

        public int Count { get { return parts.Count; } }
        public WebPart this[int index] { get { return parts[index]; } }

        public IEnumerator GetEnumerator() { return parts.GetEnumerator(); }
    }

    public class ListViewWebPart : WebPart
    {
        public string ListName { get; set; }
        public string ViewGuid { get; set; }
    }

    public class ErrorWebPart : WebPart
    {
    }
}
