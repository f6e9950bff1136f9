/*
 * Tests that drive the server through signed HTTP calls for three things: a SAP connection scoped
 * to a teamspace and the credentials stored for it, a workflow key posted and then read back by
 * name, and the CompanyBranding setting read for the tenant. Each test gets a new FinxTestServer
 * from Start, which seeds one tenant, user, teamspace and user profile and grants the user two
 * roles. Call sends every request as that user, tenant and teamspace and returns only the body.
 * The checks look for JSON fragments in that body, so they depend on the exact property names and
 * spelling of the serialized output.
 */
using System;
using System.Linq;
using System.Net.Http;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>UG's SAP connection scopes, workflow keys and the tenant settings made from the master ones (README "FinX jobs", groups 6 and 9).</summary>
    public class UgScopesWorkflowKeysAndMasterDefaultsTests
    {
        /// <summary>
        /// These ids are created once for the class and shared by every test, by Start and by Call,
        /// which must all agree on them for the signed identity to match the seeded rows.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        /// <summary>A started server with the user alice of Contoso, who may work in its teamspace Finance.</summary>
        private static FinxTestServer Start()
        {
            var finx = new FinxTestServer();
            using (var db = finx.Db())
            {
                // The tenant, user, teamspace and profile rows reference each other by these ids
                // and are saved together in one SaveChanges.
                db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", SSID = Guid.Empty, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, TenantId = Tenant, Name = "Finance", Description = "Finance", SSID = Teamspace, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                db.SaveChanges();
            }
            // Two grants: the first is not tied to a teamspace, and the second is bound to the
            // seeded teamspace.
            finx.Grant(Tenant, User, Guid.Empty, "CentralApplicationAdmin");
            finx.Grant(Tenant, User, Teamspace, "TeamSpaceUser");
            return finx;
        }

        /// <summary>
        /// Blocks on Result and ignores the status code, so a failed call only shows up as a
        /// missing fragment in a later assertion.
        /// </summary>
        private static string Call(FinxTestServer finx, HttpMethod method, string path, string json = null) =>
            finx.SignedCall(method, path, Tenant, Teamspace, User, json).Content.ReadAsStringAsync().Result;

        [Fact]
        public void CredentialsOfATeamspaceConnectionAreListed()
        {
            using (var finx = Start())
            {
                // The connection's ScopeRefId is the seeded teamspace. The response is not
                // checked, so if the post fails, the following Contains fails instead.
                Call(finx, HttpMethod.Post, "api/v1/ug/sap", "{\"ConnectionName\":\"DEV\",\"ScopeId\":1,\"ScopeRefId\":\"" + Teamspace + "\",\"ServerTypeId\":0,\"SystemId\":\"DEV\",\"Client\":\"100\",\"LogonType\":1,\"LogonOptions\":{\"ApplicationServerHost\":\"sap.corp.example\",\"InstanceNo\":\"00\"}}");
                // The SAP service (what publishing and runs resolve a name with) takes it for the teamspace's connection.
                Assert.Contains("\"ConnectionName\":\"DEV\"", Call(finx, HttpMethod.Get, "api/v1/ug/teamspaces/" + Teamspace + "/SAP/DEV"));
                // Stores credentials under the same connection name DEV for the calling user; this
                // must happen before the OData listing below.
                Call(finx, HttpMethod.Post, "api/v1/ug/user/UserCreds", "{\"ConnectionName\":\"DEV\",\"IsEncrypted\":false,\"ConnectionDetail\":{\"SAPUserName\":\"TESTER\",\"SAPPassWord\":\"secret\",\"Language\":\"EN\"}}");
                // The OData GetCreds function must list the credentials just stored, found by
                // their connection name.
                Assert.Contains("\"ConnectionName\":\"DEV\"", Call(finx, HttpMethod.Get, "odata/v1/OdataUG/GetCreds()"));
            }
        }

        [Fact]
        public void AWorkflowKeyIsListedAfterItIsMade()
        {
            using (var finx = Start())
            {
                // The body is a JSON array, so keys are posted as a batch, here with a single key.
                Call(finx, HttpMethod.Post, "api/v1/ug/defaults/workflow", "[{\"Scope\":0,\"Category\":2,\"KeyName\":\"AllowOlderVersionDrafts\",\"KeyValue\":\"true\",\"KeyAction\":4}]");
                // The read is a POST whose body is the key name as a quoted JSON string, not a
                // bare word.
                Assert.Contains("\"KeyName\":\"AllowOlderVersionDrafts\"", Call(finx, HttpMethod.Post, "api/v1/ug/defaults/workflow/get", "\"AllowOlderVersionDrafts\""));
            }
        }

        [Fact]
        public void TheCompanyBrandingReadMakesTheTenantsRowFromTheMasterOne()
        {
            using (var finx = Start())
            {
                // Start seeds no ApplicationDefaults row, so this GET must itself produce the
                // value "{}" and write the tenant's row.
                Assert.Contains("\"KeyName\":\"CompanyBranding\",\"KeyValue\":\"{}\"", Call(finx, HttpMethod.Get, "api/v1/ug/tenant/defaults/rt/0/7/Authorize/Key/CompanyBranding"));
                // Single requires exactly one CompanyBranding row for the tenant, so a duplicate
                // written by the read would fail here too.
                using (var db = finx.Db())
                    Assert.Equal("{}", db.ApplicationDefaults.Single(x => x.TenantId == Tenant && x.Key == "CompanyBranding").KeyValue);
            }
        }
    }
}
