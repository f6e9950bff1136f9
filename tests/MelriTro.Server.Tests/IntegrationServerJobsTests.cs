/*
 * Runs the integration server's publish, WSDL and execute routes against a FinxTestServer. The
 * test first creates a connection and then publishes a script against it. It reads the generated
 * WSDL from the returned service URL, then sends two execute calls: one shows that a missing
 * stored credential is reported, and the other shows that credentials sent in the call get past
 * that check and stop at the licence check.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>The integration server's own routes through the started server (README "FinX jobs", group 9).</summary>
    public class IntegrationServerJobsTests
    {
        /// <summary>
        /// These ids are shared by the class, while each test's FinxDB is new.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        /// <summary>
        /// Every call here is a signed POST as the class's user.
        /// </summary>
        private static HttpResponseMessage Call(FinxTestServer finx, string path, string json) => finx.SignedCall(HttpMethod.Post, path, Tenant, Teamspace, User, json);

        private static string Body(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;

        [Fact]
        public void PublishedScriptsWsdlIsReadFromTheServiceUrlAndARunWithCredentialsInTheCallStopsAtTheLicenceCheck()
        {
            using (var finx = new FinxTestServer())
            {
                using (var db = finx.Db())
                {
                    // The tenant's SSID is Guid.Empty and the teamspace's SSID is its own id,
                    // which makes the two grants below tenant-wide and teamspace-wide.
                    db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", SSID = Guid.Empty, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, TenantId = Tenant, Name = "Finance", Description = "Finance", SSID = Teamspace, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                    db.SaveChanges();
                }
                finx.Grant(Tenant, User, Guid.Empty, "CentralApplicationAdmin");
                finx.Grant(Tenant, User, Teamspace, "TeamSpaceUser");
                // The connection named DEV is scoped to the teamspace (ScopeId 1 with the
                // teamspace as ScopeRefId), and the publish and policy below refer to it by that
                // name.
                Assert.Equal(HttpStatusCode.Created, Call(finx, "api/v1/ug/sap", "{\"ConnectionName\":\"DEV\",\"ScopeId\":1,\"ScopeRefId\":\"" + Teamspace + "\",\"ServerTypeId\":0,\"SystemId\":\"DEV\",\"Client\":\"100\",\"LogonType\":1,\"LogonOptions\":{\"ApplicationServerHost\":\"sap.corp.example\",\"InstanceNo\":\"00\"}}").StatusCode);
                // The script is base64-encoded XML declaring one required field, SOLD_TO, and one
                // read field, ORDER_NO, which the WSDL checks below look for.
                string script = Convert.ToBase64String(Encoding.UTF8.GetBytes("<ScriptInfo><BapiName>BAPI_SALESORDER_CREATEFROMDAT2</BapiName><Field><Name>SOLD_TO</Name><IsRequired>true</IsRequired></Field><Field><Name>ORDER_NO</Name><Read>true</Read></Field></ScriptInfo>"));
                string published = Body(Call(finx, "api/v1/is/Publish", "{\"PublishProperties\":{\"ServiceName\":\"CreateOrder\",\"ConnectionName\":\"DEV\"},\"Scripts\":[{\"ScriptBlob\":\"" + script + "\",\"ScriptProps\":{\"ScriptName\":\"order\",\"ScriptType\":\"SapUpload\"}}]}"));
                string serviceUrl = "/svr/api/v1/is/t/" + Tenant + "/a/" + Teamspace + "?name=CreateOrder";
                // The PublishUrl is built from the tenant, the teamspace and the service name.
                Assert.Contains("\"PublishUrl\":\"" + serviceUrl + "\"", published);
                // Send prefixes Address, which already ends in /svr/, so that prefix is cut from
                // the path. The WSDL is fetched with the Basic sign-in only, without the signed
                // headers.
                string wsdl = Body(finx.Send(HttpMethod.Get, serviceUrl.Substring("/svr/".Length), "CORP\\alice"));
                // IsRequired true shows up as minOccurs="1" on SOLD_TO.
                Assert.Contains("minOccurs=\"1\" maxOccurs=\"1\" name=\"SOLD_TO\"", wsdl);
                Assert.Contains("name=\"ORDER_NO\"", wsdl);

                // A transaction policy on the DEV connection names the user, so the execute calls
                // below get past the policy step.
                Assert.Equal(HttpStatusCode.Created, Call(finx, "api/v1/ug/teamspaces/policies/create", "{\"Name\":\"Orders\",\"PolicyType\":1,\"ServerType\":0,\"ConnectionName\":\"DEV\",\"UserIds\":[\"" + User + "\"],\"TransactionPolicyRule\":{\"TransactionsPerRun\":100},\"PolicySchedule\":{\"AccessType\":4,\"AppliesToEntireScheduleType\":true,\"Schedules\":[]}}").StatusCode);
                // The run text is left without its closing brace so that it can be finished either
                // plain or with SAPCreds added.
                string run = "{\"ServiceName\":\"CreateOrder\",\"UserId\":\"" + User + "\",\"RunParameter\":{\"SOLD_TO\":\"1000\"}";
                // Without credentials in the call and none stored, the execute answers the
                // missing-credential message.
                Assert.Contains("SAP Credential doesn't exists", Body(Call(finx, "api/v1/is/ExecuteJson", run + "}")));
                // Credentials in the call take the place of stored ones.
                var execute = Call(finx, "api/v1/is/ExecuteJson", run + ",\"SAPCreds\":{\"SAPUser\":\"TESTER\",\"SAPPassword\":\"secret\"}}");
                // With credentials supplied, the run fails later, at the licence check, and
                // answers 400.
                Assert.Equal(HttpStatusCode.BadRequest, execute.StatusCode);
                Assert.Contains("No License found for the user", Body(execute));
            }
        }
    }
}
