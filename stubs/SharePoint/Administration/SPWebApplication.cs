// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        private static readonly Dictionary<string, SPWebApplication> apps = new Dictionary<string, SPWebApplication>(StringComparer.OrdinalIgnoreCase);

        protected SPWebApplication(string name)
        {
            Name = name;
            Features = new SPFeatureCollection(this);
        }

        /// <summary>The web application of a URL's host, kept in memory.</summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            string key = requestUri.GetLeftPart(UriPartial.Authority);
            lock (apps)
            {
                SPWebApplication app;
                if (!apps.TryGetValue(key, out app))
                    apps[key] = app = new SPWebApplication(key);
                return app;
            }
        }

        internal static List<SPWebApplication> All { get { lock (apps) return apps.Values.ToList(); } }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; private set; }
        public SPFarm Farm { get { return SPFarm.Local; } }
        public SPFeatureCollection Features { get; private set; }
        public SPJobDefinitionCollection JobDefinitions { get; } = new SPJobDefinitionCollection();
        public Hashtable Properties { get; } = new Hashtable();
        public bool UseClaimsAuthentication { get; set; }
        public SPWebService WebService { get { return SPWebService.ContentService; } }

        /// <summary>
        /// Empty in this stub, so changes to Properties or UseClaimsAuthentication last only in
        /// this process; SharePoint's Update writes the web application to the configuration
        /// database.
        /// </summary>
        public void Update() { }
    }

    /// <summary>Central administration; its outbound mail settings come from SHAREPOINT_STUB_SMTP_HOST and SHAREPOINT_STUB_MAIL_FROM.</summary>
    public class SPAdministrationWebApplication : SPWebApplication
    {
        private SPAdministrationWebApplication() : base("Central Administration") { }

        public static SPAdministrationWebApplication Local { get; } = new SPAdministrationWebApplication();

        public string OutboundMailSenderAddress
        {
            get { return Environment.GetEnvironmentVariable("SHAREPOINT_STUB_MAIL_FROM") ?? "sharepoint@localhost"; }
        }

        public SPOutboundMailServiceInstance OutboundMailServiceInstance
        {
            get { return new SPOutboundMailServiceInstance(Environment.GetEnvironmentVariable("SHAREPOINT_STUB_SMTP_HOST") ?? "localhost"); }
        }
    }

    public class SPOutboundMailServiceInstance
    {
        internal SPOutboundMailServiceInstance(string address) { Server = new SPServer(address); }

        public SPServer Server { get; private set; }
    }

    public class SPServer
    {
        internal SPServer(string address) { Address = address; Name = address; }

        public string Address { get; private set; }
        public string Name { get; private set; }
    }

    public class SPJobDefinition
    {
        public SPJobDefinition() { }

        /// <summary>
        /// server and lockType are ignored in this stub, and so is the server in the overload
        /// below; SharePoint keeps them with the job.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            WebApplication = webApplication;
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Service = service;
        }

        public SPService Service { get; private set; }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsDisabled { get; set; }
        public SPWebApplication WebApplication { get; private set; }
        public Hashtable Properties { get; } = new Hashtable();
        public SPSchedule Schedule { get; set; }
        public SPFarm Farm { get { return SPFarm.Local; } }

        /// <summary>No timer service runs jobs here, so this stays DateTime.MinValue.</summary>
        public DateTime LastRunTime { get; internal set; }

        private SPJobDefinitionCollection Owner
        {
            get { return WebApplication != null ? WebApplication.JobDefinitions : Service != null ? Service.JobDefinitions : null; }
        }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>
        /// In this stub this only adds the job to its owner's in-memory list, once; SharePoint's
        /// Update saves the job with its Schedule and Properties to the configuration database.
        /// </summary>
        public void Update()
        {
            if (Owner != null && !Owner.Contains(this))
                Owner.Add(this);
        }

        public void Delete()
        {
            if (Owner != null)
                Owner.Remove(this);
        }
    }

    /// <summary>A farm service a job can belong to instead of a web application.</summary>
    public class SPService
    {
        public SPJobDefinitionCollection JobDefinitions { get; } = new SPJobDefinitionCollection();
        public SPFarm Farm { get { return SPFarm.Local; } }
    }

    public class SPTimerService : SPService
    {
    }

    /// <summary>The web service of the farm. There is no other server to copy application content to.</summary>
    public class SPWebService : SPService
    {
        public static SPWebService ContentService { get { return SPFarm.Local.Services.GetValue<SPWebService>(); } }

        public void ApplyApplicationContentToLocalServer() { }
    }

    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService { return this.OfType<T>().FirstOrDefault(); }
    }

    public enum SPJobLockType { None = 0, ContentDatabase = 1, Job = 2 }

    public class SPJobDefinitionCollection : List<SPJobDefinition>
    {
    }
}
