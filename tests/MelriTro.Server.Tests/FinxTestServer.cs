using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using Talberen.Core.FinxServiceProxy.Services;
using Xunit;

// One FinxDB file at a time: the FinX code and EF read FinxDB through the one connection string of the config.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// A FinX server (Program.CreateServer with the real registrations) over a fresh SQLite FinxDB in a temporary
    /// folder, with the tables and configuration rows the replacement (stubs/FinxDB) makes at start.
    /// Use: <c>using (var finx = new FinxTestServer()) { using (var db = finx.Db()) { db.User.Add(...); db.SaveChanges(); }
    /// var answer = finx.Send(HttpMethod.Post, "api/v1/ug/auth/login", "CORP\\alice", new StringContent("{...}", Encoding.UTF8, "application/json")); }</c>
    /// Send's user goes as a Basic Authorization header (the host's Windows sign-in); null sends none.
    /// Each server starts the scheduler's minute timer (023 WebTrigger), which outlives its test and then reads the current test's FinxDB
    /// (|DataDirectory|) through its disposed container, holding the static running flag that Execute checks: a test runs the scheduler's
    /// pass itself (SchedulerManager.PickAndExecuteJobs).
    /// </summary>
    public sealed class FinxTestServer : IDisposable
    {
        public const string Address = "http://127.0.0.1:8080/svr/";

        public HttpServer Server { get; }

        /// <summary>The temporary folder of FinxDB.sqlite (|DataDirectory| of the FinxDB connection string).</summary>
        public string Folder { get; }

        /// <summary>
        /// Under the test runner's AppDomain, Mono's System.Web (its HttpRuntime, started by the first HttpContext) installs a
        /// configuration that doesn't read the test's config file, so that inside a request FinxDB's connection string and the
        /// appSettings were missing; the server exe reads its own. ConfigurationManager goes back to the client configuration, as in the exe.
        /// </summary>
        static FinxTestServer()
        {
            RuntimeHelpers.RunClassConstructor(typeof(System.Web.HttpRuntime).TypeHandle);
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
        }

        public FinxTestServer()
        {
            Folder = Path.Combine(Path.GetTempPath(), "finxdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
            using (var db = new FinxDbContext())
                db.Database.Initialize(true);
            // WFPluginFactory keeps the plug-ins it reads at a server's first action in a static list; each test's server starts without it, as a started exe does.
            typeof(MelriTro.Plugins.WFPluginFactory).GetField("_plugins", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Server = Program.CreateServer(Address);
        }

        /// <summary>A FinxDbContext on the same FinxDB file, to add or read rows.</summary>
        public FinxDbContext Db() => new FinxDbContext();

        public HttpResponseMessage Send(HttpMethod method, string path, string user = null, HttpContent content = null, string h1 = null, string k = null)
        {
            var request = new HttpRequestMessage(method, Address + path) { Content = content };
            if (user != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":secret")));
            if (h1 != null)
            {
                request.Headers.Add("h1", h1);
                request.Headers.Add("k", k);
            }
            using (var client = new HttpMessageInvoker(Server, false))
                return client.SendAsync(request, CancellationToken.None).Result;
        }

        /// <summary>
        /// A call of the signed-in user (CORP\alice unless named) as the 008 client makes it: the Basic sign-in, and the tenant, teamspace and user
        /// in the h1 header, encrypted by the client's own BaseService with a key that the k header carries under the replacement's public key.
        /// The body is the json, or else the content.
        /// </summary>
        public HttpResponseMessage SignedCall(HttpMethod method, string path, Guid tenant, Guid teamspace, Guid user, string json = null, HttpContent content = null, string name = "CORP\\alice")
        {
            Identifiers key;
            using (var db = Db())
                key = db.Identifiers.First();
            BaseService.PublicXmlIdentifier = key.PublicXmlIdentifier;
            var client = new TeamSpaceService(Address);
            var aes = client.GenerateAESKey();
            string header = "{\"O\":\"TTAIUITK\",\"H\":{\"a\":\"" + tenant + "\",\"b\":\"" + teamspace + "\",\"c\":\"" + user + "\",\"d\":\"" + DateTime.UtcNow.Ticks + "\"}}";
            return Send(method, path, name, json == null ? content : new StringContent(json, Encoding.UTF8, "application/json"),
                Uri.EscapeDataString(client.EncryptedHeader(aes, header)), Uri.EscapeDataString(client.EncryptSHA(aes.Key) + "#;#" + aes.IV + "#;#" + key.Id));
        }

        /// <summary>
        /// Gives the user a role (a RoleMask row of FinxDB's, by name) on an SSID the product's way: a group of the tenant that
        /// holds the role there (GroupRoleMap), with the user in it. FinxDB's view UserPermissionMaskDetails then holds the role's bits.
        /// </summary>
        public void Grant(Guid tenant, Guid user, Guid ssid, string role)
        {
            using (var db = Db())
            {
                var group = new Group { GroupId = Guid.NewGuid(), Name = role + " of " + ssid, TenantId = tenant, SSID = ssid, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                    Users = new[] { db.User.Find(user) } };
                db.Group.Add(group);
                db.GroupRoleMap.Add(new GroupRoleMap { GroupID = group.GroupId, RoleID = db.RoleMask.Single(r => r.RoleName == role).RoleID, SSID = ssid });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
