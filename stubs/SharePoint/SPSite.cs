// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint
{
    /// <summary>A site collection, kept in memory per URL for the life of the process.</summary>
    public class SPSite : IDisposable
    {
        private static readonly Dictionary<string, SPSite> sites = new Dictionary<string, SPSite>(StringComparer.OrdinalIgnoreCase);
        private readonly SPSite data;
        private SPWeb rootWeb;

        public SPSite(string requestUrl)
        {
            string url = (requestUrl ?? string.Empty).TrimEnd('/');
            lock (sites)
            {
                if (!sites.TryGetValue(url, out data))
                {
                    sites[url] = this;
                    data = this;
                    Url = url;
                    ID = Guid.NewGuid();
                }
            }
        }

        public Guid ID { get; private set; }
        public string Url { get; private set; }

        private SPSite Data { get { return data; } }

        public SPWeb RootWeb
        {
            get
            {
                SPSite d = data;
                if (d.rootWeb == null)
                    d.rootWeb = new SPWeb(d, d.Url);
                return d.rootWeb;
            }
        }

        public SPWeb OpenWeb()
        {
            return RootWeb;
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string url)
        {
            Site = site;
            Url = url;
            ID = Guid.NewGuid();
            Locale = CultureInfo.CurrentCulture;
        }

        public Guid ID { get; private set; }
        public string Url { get; private set; }
        public SPSite Site { get; private set; }
        public CultureInfo Locale { get; set; }

        public void Dispose() { }
    }
}
