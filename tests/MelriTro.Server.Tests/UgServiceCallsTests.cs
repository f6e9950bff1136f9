/*
 * Tests that drive the server through signed HTTP calls for four behaviours. Unregistering an
 * infrastructure service deletes its row. Teamspace names list only the calling user's tenant.
 * Deleting a SAP connection by name removes only the calling tenant's policies on it. Renaming a
 * title to another title's name is refused with 409 Conflict and the old name is kept. Start seeds
 * one tenant, user, teamspace and profile and grants no roles; each test adds its own rows through
 * Db() first and then reads the outcome through a new context.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>UG calls: a service's unregistration, the teamspace names, a connection's policies and a title's rename.</summary>
    public class UgServiceCallsTests
    {
        /// <summary>
        /// Shared by every test, by Start and by Call; the signed identity of each call is built
        /// from these.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        /// <summary>A started server with the user alice of Contoso and its teamspace Finance.</summary>
        private static FinxTestServer Start()
        {
            var finx = new FinxTestServer();
            using (var db = finx.Db())
            {
                db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", SSID = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", FirstName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, TenantId = Tenant, Name = "Finance", Description = "Finance", SSID = Guid.NewGuid(), Type = 2, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                db.SaveChanges();
            }
            // No roles are granted here, unlike a plain seed-and-grant setup, so every call runs
            // with only the seeded user's signed identity.
            return finx;
        }

        /// <summary>
        /// Returns the raw response so tests can check StatusCode, as the title test does, or read
        /// the body through Body.
        /// </summary>
        private static HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, Tenant, Teamspace, User, json);

        /// <summary>
        /// Blocks on Result; an empty body gives an empty string.
        /// </summary>
        private static string Body(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;

        [Fact]
        public void AnUnregisteredServiceIsGone()
        {
            using (var finx = Start())
            {
                // The service row points at the node through NodeId, so both are added in the same
                // SaveChanges.
                Guid node = Guid.NewGuid(), service = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.InfraNodeDetails.Add(new MelriTro.DAL.Entities.UG.InfraNodeDetails { Id = node, NodeName = "web1", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, NodeParamUpdatedOn = DateTime.UtcNow });
                    db.InfraServiceDetails.Add(new MelriTro.DAL.Entities.UG.InfraServiceDetails { Id = service, NodeId = node, ServiceName = "Web Server", ServiceAccount = "CORP\\finx", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, LastUpTime = DateTime.UtcNow, LastPingReceivedDateTime = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // The endpoint answers with the JSON literal true on success, and the comparison
                // is exact.
                Assert.Equal("true", Body(Call(finx, HttpMethod.Post, "api/v1/common/infra/service/" + service + "/unregister")));
                // A new context reads the store, not entities tracked by the context that added
                // them.
                using (var db = finx.Db())
                    Assert.False(db.InfraServiceDetails.Any(s => s.Id == service));
            }
        }

        [Fact]
        public void TeamspaceNamesAreThoseOfTheUsersTenant()
        {
            using (var finx = Start())
            {
                using (var db = finx.Db())
                {
                    // A second tenant with a teamspace named Payroll. Its name must not appear in
                    // the answer, even though its CreatedBy is the calling user.
                    Guid other = Guid.NewGuid();
                    db.Tenant.Add(new Tenant { TenantId = other, Name = "Fabrikam", SSID = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Guid.NewGuid(), TenantId = other, Name = "Payroll", Description = "Payroll", SSID = Guid.NewGuid(), Type = 2, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // Exact equality: the answer must be a JSON array holding only "Finance", so any
                // extra name fails the test.
                Assert.Equal("[\"Finance\"]", Body(Call(finx, HttpMethod.Get, "api/v1/ug/Teamspaces/names")));
            }
        }

        [Fact]
        public void DeletingTheTenantsConnectionLeavesThePolicyOfAnotherTenantsConnectionOfTheSameName()
        {
            using (var finx = Start())
            {
                Guid other = Guid.NewGuid(), payroll = Guid.NewGuid(), theirs = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // Time zone 1 is seeded because both policies below carry TimeZoneId = 1.
                    db.TimeZones.Add(new MelriTro.DAL.TimeZone { TimeZoneId = 1, TimeZoneValue = "(UTC+01:00) Berlin", UtcTimeOffset = 60 });
                    // The only connection row is the calling tenant's DEV, whose ScopeRefId is the
                    // tenant itself.
                    db.SapServerConfiguration.Add(new SapServerConfiguration { ConnectionName = "DEV", TenantId = Tenant, ScopeId = 0, ScopeRefId = Tenant, SystemId = "DEV", Client = "100", LogonOptions = "{}", CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.Tenant.Add(new Tenant { TenantId = other, Name = "Fabrikam", SSID = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = payroll, TenantId = other, Name = "Payroll", Description = "Payroll", SSID = Guid.NewGuid(), Type = 2, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    // Two policies share the connection name DEV: one in the calling tenant's
                    // teamspace and one in the other tenant's teamspace.
                    db.Policy.Add(new Policy { PolicyId = Guid.NewGuid(), Name = "Ours", TenantId = Tenant, TeamspaceId = Teamspace, PolicyRule = "{}", ConnectionName = "DEV", TimeZoneId = 1, CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.Policy.Add(new Policy { PolicyId = theirs, Name = "Theirs", TenantId = other, TeamspaceId = payroll, PolicyRule = "{}", ConnectionName = "DEV", TimeZoneId = 1, CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // The delete takes a JSON array of connection names.
                Assert.Equal("true", Body(Call(finx, HttpMethod.Post, "api/v1/ug/sap/delete", "[\"DEV\"]")));
                // Exactly one policy id may remain, and it must be the other tenant's; the calling
                // tenant's "Ours" is deleted with the connection.
                using (var db = finx.Db())
                    Assert.Equal(new[] { theirs }, db.Policy.Select(p => p.PolicyId).ToArray());
            }
        }

        [Fact]
        public void ATitleCanNotBeRenamedToTheNameOfAnother()
        {
            using (var finx = Start())
            {
                Guid clerk = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // Both titles belong to the same tenant, so the rename target's name is
                    // already taken within it.
                    db.Title.Add(new Title { TitleId = Guid.NewGuid(), Name = "Manager", TenantId = Tenant });
                    db.Title.Add(new Title { TitleId = clerk, Name = "Clerk", TenantId = Tenant });
                    db.SaveChanges();
                }
                // The update posts only a Name, and it must be refused with 409.
                Assert.Equal(HttpStatusCode.Conflict, Call(finx, HttpMethod.Post, "api/v1/ug/title/" + clerk + "/update", "{\"Name\":\"Manager\"}").StatusCode);
                // The refused update must leave the stored name untouched.
                using (var db = finx.Db())
                    Assert.Equal("Clerk", db.Title.Single(t => t.TitleId == clerk).Name);
            }
        }
    }
}
