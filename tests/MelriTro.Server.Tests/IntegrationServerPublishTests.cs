/*
 * Checks that publishing with an empty Scripts array is refused with 400 and an error code in the
 * body, after seeding a tenant, a user and a teamspace and granting the tenant-wide and teamspace
 * roles that the publish route's caller has in IntegrationServerJobsTests.
 */
using System;
using System.Net;
using System.Net.Http;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>The integration server's publish checks its request (README "FinX jobs", group 9).</summary>
    public class IntegrationServerPublishTests
    {
        [Fact]
        public void APublishWithoutScriptsIsRefused()
        {
            using (var finx = new FinxTestServer())
            {
                Guid tenant = Guid.NewGuid(), teamspace = Guid.NewGuid(), user = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The tenant's SSID is Guid.Empty and the teamspace's SSID is its own id, so
                    // the grants below match their scopes.
                    db.Tenant.Add(new Tenant { TenantId = tenant, Name = "Contoso", SSID = Guid.Empty, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new User { UserId = user, TenantId = tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = teamspace, TenantId = tenant, Name = "Finance", Description = "Finance", SSID = teamspace, CreatedBy = user, ModifiedBy = user, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                finx.Grant(tenant, user, Guid.Empty, "CentralApplicationAdmin");
                finx.Grant(tenant, user, teamspace, "TeamSpaceUser");
                // The service and connection names are given, but the Scripts array is empty.
                var answer = finx.SignedCall(HttpMethod.Post, "api/v1/is/Publish", tenant, teamspace, user, "{\"PublishProperties\":{\"ServiceName\":\"CreateOrder\",\"ConnectionName\":\"DEV\"},\"Scripts\":[]}");
                Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                // The refusal is reported by this ErrorCode in the JSON body.
                Assert.Contains("\"ErrorCode\":\"Scripts_Cannot_Be_Emtpy\"", answer.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
