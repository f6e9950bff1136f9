/*
 * Drives the server end to end from xUnit, with each test opening its own FinxTestServer in a
 * using block so it is disposed when the test ends. Three tests call routes through the test
 * server's Send, seeding Tenant and User rows through Db() first where sign-in needs a known user.
 * The fourth test starts Program.Main on a background thread, reaches it over real HTTP with a
 * credentialed HttpClient, and then signs in through UserAuthenticateService. Bodies are compared
 * as raw strings, so serializer field order and value formats matter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Talberen.Core.FinxServiceProxy.Services;
using Xunit;

namespace MelriTro.Server.Tests
{
    public class ServerTests
    {
        [Fact]
        public void UnknownRouteIs404UnsignedCallIsRefusedAndTheODataModelHoldsTheModules()
        {
            using (var finx = new FinxTestServer())
            {
                // Together with the next assert, this shows that an unmatched path answers 404
                // even without an identity, while a real route called without one answers 401.
                Assert.Equal(HttpStatusCode.NotFound, finx.Send(HttpMethod.Get, "api/v1/nothing").StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, finx.Send(HttpMethod.Get, "api/v1/masterdata/timezones").StatusCode);
                // The metadata document names each entity set of the OData model. The checks below
                // only look for three names, so extra sets do not fail the test.
                var metadata = finx.Send(HttpMethod.Get, "odata/v1/$metadata");
                Assert.Equal(HttpStatusCode.OK, metadata.StatusCode);
                string model = metadata.Content.ReadAsStringAsync().Result;
                Assert.Contains("EntitySet Name=\"OdataUG\"", model);
                Assert.Contains("EntitySet Name=\"LibraryOdata\"", model);
                Assert.Contains("EntitySet Name=\"OdataWF\"", model);
            }
        }

        [Fact]
        public void ControllerAnswersWithTheRequestQueryThroughTheHost()
        {
            using (var finx = new FinxTestServer())
            {
                var answer = finx.Send(HttpMethod.Get, "api/v1/ug/hostdetails?HostName=node1");
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                // The body is compared exactly: the query value must come back as HostName and
                // AuthType must serialize as the number 0. Reordering properties or writing enums
                // as names breaks this check.
                Assert.Equal("{\"HostName\":\"node1\",\"AuthType\":0}", answer.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void BasicSignInReturnsTheUserOfFinxDBAndRefusesANameFinxDBDoesNotKnow()
        {
            using (var finx = new FinxTestServer())
            {
                // New Guids on each run mean the Contains checks on the body can only match the
                // rows seeded here.
                Guid tenant = Guid.NewGuid(), user = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.Tenant.Add(new MelriTro.DAL.Tenant { TenantId = tenant, Name = "Contoso", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new MelriTro.DAL.User { UserId = user, TenantId = tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // The name argument is the identity the request carries. It matches the seeded
                // UserName exactly, domain prefix and backslash included.
                var answer = finx.Send(HttpMethod.Post, "api/v1/ug/auth/login", "CORP\\alice", new StringContent("{\"ApplicationName\":\"Studio\"}", Encoding.UTF8, "application/json"));
                string body = answer.Content.ReadAsStringAsync().Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains(user.ToString(), body);
                Assert.Contains(tenant.ToString(), body);
                // A name with no User row must not answer OK, and its body must not carry the
                // seeded user's id.
                var refused = finx.Send(HttpMethod.Post, "api/v1/ug/auth/login", "CORP\\mallory", new StringContent("{\"ApplicationName\":\"Studio\"}", Encoding.UTF8, "application/json"));
                Assert.NotEqual(HttpStatusCode.OK, refused.StatusCode);
                Assert.DoesNotContain(user.ToString(), refused.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void HostServesTheStartOverHttpAndTheClientSignsInWithItsCredentials()
        {
            string server = "http://127.0.0.1:18473";
            using (var finx = new FinxTestServer())
            using (var client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential("alice", "secret", "CORP") }))
            {
                Guid tenant = Guid.NewGuid(), user = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.Tenant.Add(new MelriTro.DAL.Tenant { TenantId = tenant, Name = "Contoso", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new MelriTro.DAL.User { UserId = user, TenantId = tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // Main keeps serving rather than returning, so it runs on its own thread.
                // IsBackground lets the test process end without joining that thread.
                new System.Threading.Thread(() => Program.Main(new[] { server + "/svr/" })) { IsBackground = true }.Start();
                // Polls until the host is listening. A refused connection surfaces from .Result as
                // AggregateException, which is caught while i is below 50, with 200 ms between
                // tries, so about ten seconds in all. At i = 50 the filter is false and the
                // exception fails the test. An assertion failure is not an AggregateException, so
                // it fails at once.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        var answer = client.GetAsync(server + "/svr/api/v1/ug/hostdetails?HostName=web1").Result;
                        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                        Assert.Equal("{\"HostName\":\"web1\",\"AuthType\":0}", answer.Content.ReadAsStringAsync().Result);
                        break;
                    }
                    catch (AggregateException) when (i < 50)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                // The proxy posts the domain credentials with the application name. Its result is
                // indexed by UserId and TenantId, and both must equal the seeded row's ids.
                var signIn = new UserAuthenticateService(server).Post(server,
                    new Dictionary<string, string> { ["UserName"] = "alice", ["Password"] = "secret", ["Domain"] = "CORP" }, "Studio");
                Assert.Equal(user.ToString(), signIn["UserId"]);
                Assert.Equal(tenant.ToString(), signIn["TenantId"]);
            }
        }
    }
}
