/*
 * Reads a user through the real host rather than the in-memory server. FinxTestServer supplies the
 * FinxDB file, and the test seeds a tenant, a user and a teamspace and grants the admin role. It
 * then starts Program.Main on a free loopback port and sends the same signed headers that
 * SignedCall builds, over a real HttpClient. The request is retried until the listener answers, so
 * the test does not depend on how long the host takes to start.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using Talberen.Core.FinxServiceProxy.Services;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>The host (Program.Main's listener) on a free loopback port, called over HTTP as a client calls the started server.</summary>
    public class HostJobsTests
    {
        [Fact]
        public void AUserIsReadByItsDomainNameThroughTheListener()
        {
            using (var finx = new FinxTestServer())
            {
                Guid tenant = Guid.NewGuid(), ssid = Guid.NewGuid(), user = Guid.NewGuid(), teamspace = Guid.NewGuid();
                Identifiers key;
                using (var db = finx.Db())
                {
                    db.Tenant.Add(new Tenant { TenantId = tenant, Name = "Contoso", SSID = ssid, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new User { UserId = user, TenantId = tenant, UserName = "CORP\\alice", DisplayName = "Alice", FirstName = "Alice", Email = "alice@corp", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = teamspace, TenantId = tenant, Name = "Finance", Description = "Finance", SSID = Guid.NewGuid(), CreatedBy = user, ModifiedBy = user, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                    // The first Identifiers row holds the public key that the client's AES key is
                    // encrypted under, and its Id is sent as the last part of the k header.
                    key = db.Identifiers.First();
                }
                // The grant is made on the tenant's SSID, so the role applies tenant-wide to the
                // user.
                finx.Grant(tenant, user, ssid, "CentralApplicationAdmin");
                // Binding port 0 lets the operating system pick a free port; stopping the listener
                // releases it so that Program.Main can bind the same address.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                string address = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/svr/";
                port.Stop();
                // IsBackground keeps the host's thread from holding the test process open after
                // the tests end.
                new Thread(() => Program.Main(new[] { address })) { IsBackground = true }.Start();

                // The signed call of FinxTestServer.SignedCall, sent over HTTP.
                BaseService.PublicXmlIdentifier = key.PublicXmlIdentifier;
                var proxy = new TeamSpaceService(address);
                var aes = proxy.GenerateAESKey();
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("CORP\\alice:secret")));
                // The plain header carries the tenant (a), teamspace (b), user (c) and the current
                // UTC ticks (d), and is encrypted with the fresh AES key.
                client.DefaultRequestHeaders.Add("h1", Uri.EscapeDataString(proxy.EncryptedHeader(aes, "{\"O\":\"TTAIUITK\",\"H\":{\"a\":\"" + tenant + "\",\"b\":\"" + teamspace + "\",\"c\":\"" + user + "\",\"d\":\"" + DateTime.UtcNow.Ticks + "\"}}")));
                client.DefaultRequestHeaders.Add("k", Uri.EscapeDataString(proxy.EncryptSHA(aes.Key) + "#;#" + aes.IV + "#;#" + key.Id));
                HttpResponseMessage answer = null;
                // GetAsync throws an AggregateException while nothing listens yet, so SpinUntil
                // retries for up to 30 seconds and answer keeps the first response that arrives;
                // %5C is the URL-encoded backslash of the domain user name.
                Assert.True(SpinWait.SpinUntil(() => { try { answer = client.GetAsync(address + "api/v1/ug/users/username/CORP%5Calice").Result; return true; } catch (AggregateException) { return false; } }, 30000));
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                // The JSON body escapes the backslash, so the answer holds two backslashes,
                // written here as four in the C# literal.
                Assert.Contains("\"UserName\":\"CORP\\\\alice\"", answer.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
