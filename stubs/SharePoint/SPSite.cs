// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>A site collection, kept in memory per URL for the life of the process.</summary>
    public class SPSite : IDisposable
    {
        private static readonly Dictionary<string, SPSite> sites = new Dictionary<string, SPSite>(StringComparer.OrdinalIgnoreCase);
        private readonly SPSite data;
        private SPWeb rootWeb;
        private SPWorkflowManager workflowManager;

        /// <summary>
        /// Any URL gives a site here: the first instance made for a URL becomes the shared data and
        /// is cached. SharePoint's SPSite constructor throws FileNotFoundException when no site
        /// collection exists at the URL.
        /// </summary>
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
                    WebApplication = SPWebApplication.Lookup(new Uri(url.Length == 0 ? "http://localhost" : url));
                }
            }
        }

        public SPSite(Guid id) : this(sites.Values.First(s => s.ID == id).Url) { }

        /// <summary>
        /// The user token is ignored, so the site is not opened as that user, unlike SharePoint,
        /// which applies that user's rights.
        /// </summary>
        public SPSite(Guid id, SPUserToken userToken) : this(id) { }

        /// <summary>
        /// The user token is ignored here too.
        /// </summary>
        public SPSite(string requestUrl, SPUserToken userToken) : this(requestUrl) { }

        public Guid ID { get { return data.id; } private set { id = value; } }
        private Guid id;
        public string Url { get { return data.url; } private set { url = value; } }
        private string url;
        public SPWebApplication WebApplication { get { return data.webApplication; } private set { webApplication = value; } }
        private SPWebApplication webApplication;
        public bool AllowUnsafeUpdates { get; set; }
        public SPUserToken SystemAccount { get { return new SPUserToken(); } }
        public SPUserToken UserToken { get { return new SPUserToken(); } }
        public string ServerRelativeUrl { get { return new Uri(Url).AbsolutePath; } }

        public SPWeb RootWeb
        {
            get
            {
                if (data.rootWeb == null)
                    data.rootWeb = new SPWeb(data, data.Url);
                return data.rootWeb;
            }
        }

        public SPWorkflowManager WorkflowManager
        {
            get { return data.workflowManager ?? (data.workflowManager = new SPWorkflowManager()); }
        }

        /// <summary>The features activated on the site collection (the root web has its own).</summary>
        public SPFeatureCollection Features { get { return data.features ?? (data.features = new SPFeatureCollection(data)); } }
        private SPFeatureCollection features;

        public SPAudit Audit { get { return data.audit ?? (data.audit = new SPAudit()); } }
        private SPAudit audit;

        public SPWeb OpenWeb() { return RootWeb; }

        public SPWeb OpenWeb(string strUrl) { return RootWeb.FindWeb(strUrl); }

        public SPWeb OpenWeb(Guid gWebId) { return RootWeb.AllWebs().First(w => w.ID == gWebId); }

        /// <summary>
        /// Dispose does nothing and the site stays in the static cache. SharePoint's Dispose
        /// releases the site's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPUserToken { }

    public class SPWeb : SPSecurableObject, IDisposable
    {
        private readonly List<SPWeb> webs = new List<SPWeb>();

        internal SPWeb(SPSite site, string url)
        {
            Site = site;
            Url = url;
            ID = Guid.NewGuid();
            Locale = CultureInfo.CurrentCulture;
            Lists = new SPListCollection(this);
            Fields = new SPFieldCollection(null);
            SiteUsers = new SPUserCollection(this);
            SiteGroups = new SPGroupCollection(this);
            RoleDefinitions = new SPRoleDefinitionCollection(this);
            Features = new SPFeatureCollection(this);
            ContentTypes = new SPContentTypeCollection();
            RegionalSettings = new SPRegionalSettings();
            Properties = new SPPropertyBag();
            WorkflowTemplates = new SPWorkflowTemplateCollection();
        }

        public Guid ID { get; private set; }
        public string Url { get; private set; }
        public string Title { get; set; }
        public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }
        public string ServerRelativeUrl { get { try { return new Uri(Url).AbsolutePath; } catch (UriFormatException) { return Url; } } }
        public SPSite Site { get; private set; }
        public CultureInfo Locale { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
        public bool HasUniqueRoleDefinitions { get; set; }
        public SPListCollection Lists { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPContentTypeCollection AvailableContentTypes { get { return ContentTypes; } }
        public SPUserCollection SiteUsers { get; private set; }
        public SPUserCollection AllUsers { get { return SiteUsers; } }
        public SPUserCollection Users { get { return SiteUsers; } }
        public SPGroupCollection SiteGroups { get; private set; }
        public SPGroupCollection Groups { get { return SiteGroups; } }
        public SPRoleDefinitionCollection RoleDefinitions { get; private set; }
        public SPFeatureCollection Features { get; private set; }
        public SPRegionalSettings RegionalSettings { get; private set; }
        public SPPropertyBag Properties { get; private set; }
        public SPWorkflowTemplateCollection WorkflowTemplates { get; private set; }
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();
        public Navigation.SPNavigation Navigation { get; } = new Navigation.SPNavigation();
        public SPListTemplateCollection ListTemplates { get; } = new SPListTemplateCollection();
        public string MasterUrl { get; set; }
        public string CustomMasterUrl { get; set; }
        public string CustomJavaScriptFileUrl { get; set; }
        public int UIVersion { get; set; } = 15;

        /// <summary>The web's owners group: the first group whose name ends in " Owners", else null.</summary>
        public SPGroup AssociatedOwnerGroup { get { return SiteGroups.FirstOrDefault(g => g.Name.EndsWith(" Owners", StringComparison.OrdinalIgnoreCase)); } }
        /// <summary>
        /// Always true, even for a web that FindWeb has just made up.
        /// </summary>
        public bool Exists { get { return true; } }
        public SPWeb ParentWeb { get; private set; }
        public bool IsRootWeb { get { return ParentWeb == null; } }
        public IList<SPWeb> Webs { get { return webs; } }

        /// <summary>The user of the process (there is no request here).</summary>
        public SPUser CurrentUser
        {
            get { return EnsureUser(Environment.UserDomainName + "\\" + Environment.UserName); }
        }

        /// <summary>
        /// Any login is added as a new user without being checked. SharePoint's EnsureUser throws
        /// when the login can't be resolved.
        /// </summary>
        public SPUser EnsureUser(string logonName)
        {
            SPUser user = SiteUsers.FirstOrDefault(u => string.Equals(u.LoginName, logonName, StringComparison.OrdinalIgnoreCase));
            return user ?? SiteUsers.Add(logonName, string.Empty, logonName, string.Empty);
        }

        /// <summary>
        /// Every check passes whatever the login and mask. SharePoint checks the user's actual
        /// rights.
        /// </summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask) { return true; }

        internal IEnumerable<SPWeb> AllWebs()
        {
            yield return this;
            foreach (SPWeb w in webs)
                foreach (SPWeb c in w.AllWebs())
                    yield return c;
        }

        /// <summary>
        /// An unknown URL creates a child web under this one, so OpenWeb(string) never fails.
        /// SharePoint's OpenWeb does not create webs.
        /// </summary>
        internal SPWeb FindWeb(string strUrl)
        {
            if (string.IsNullOrEmpty(strUrl))
                return this;
            string rel = strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? strUrl : Site.Url + "/" + strUrl.Trim('/');
            SPWeb web = AllWebs().FirstOrDefault(w => string.Equals(w.Url, rel.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (web == null)
            {
                web = new SPWeb(Site, rel.TrimEnd('/')) { ParentWeb = this };
                webs.Add(web);
            }
            return web;
        }

        private string Relative(string url)
        {
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                url = new Uri(url).AbsolutePath;
            string root = ServerRelativeUrl.TrimEnd('/');
            if (root.Length > 0 && url.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                url = url.Substring(root.Length);
            return url.Trim('/');
        }

        public SPList GetList(string strUrl)
        {
            string rel = Relative(strUrl);
            SPList list = Lists.FirstOrDefault(l => rel.Equals(l.RootFolder.Name, StringComparison.OrdinalIgnoreCase)
                || rel.StartsWith(l.RootFolder.Name + "/", StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new System.IO.FileNotFoundException("List not found: " + strUrl);
            return list;
        }

        public SPList GetListFromUrl(string pageUrl) { return GetList(pageUrl); }

        public SPListItem GetListItem(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            if (!file.Exists)
                throw new System.IO.FileNotFoundException("Item not found: " + strUrl);
            return file.Item;
        }

        public SPFile GetFile(string strUrl)
        {
            string rel = Relative(strUrl);
            foreach (SPList list in Lists)
                foreach (SPListItem item in list.Items)
                    if (item.File != null && string.Equals(item.Url, rel, StringComparison.OrdinalIgnoreCase))
                        return item.File;
            return new SPFile(null, rel);
        }

        public SPFolder GetFolder(string strUrl)
        {
            string rel = Relative(strUrl);
            foreach (SPList list in Lists)
            {
                if (string.Equals(list.RootFolder.Name, rel, StringComparison.OrdinalIgnoreCase))
                    return list.RootFolder;
                foreach (SPFolder f in list.RootFolder.AllFolders())
                    if (string.Equals(f.Url, rel, StringComparison.OrdinalIgnoreCase))
                        return f;
            }
            return new SPFolder(null, null, rel);
        }

        public SPFileCollection Files { get { return new SPFileCollection(null, this); } }

        public SPListCollection GetListsOfType(SPBaseType baseType)
        {
            SPListCollection result = new SPListCollection(this);
            foreach (SPList l in Lists.Where(l => l.BaseType == baseType))
                result.AddExisting(l);
            return result;
        }

        public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string fullOrRelativeUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return WebPartPages.SPLimitedWebPartManager.For(this, Relative(fullOrRelativeUrl));
        }

        /// <summary>
        /// Does nothing: changes to this web take effect in memory at once, without needing an
        /// Update call.
        /// </summary>
        public void Update() { }

        public void Dispose() { }
    }

    public class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update() { }
    }

    public class SPContext
    {
        /// <summary>No request reaches this process, so there is no current context unless one is set.</summary>
        public static SPContext Current { get; set; }

        public SPContext(SPWeb web) { Web = web; }

        public SPWeb Web { get; private set; }
        public SPSite Site { get { return Web.Site; } }
        public SPListItem ListItem { get; set; }
        public SPList List { get; set; }
    }
}
