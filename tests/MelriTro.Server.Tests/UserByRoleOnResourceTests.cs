/*
 * Checks that a user granted two roles on two resources reads back as two rows of
 * GetUserByRoleOnResource, one per role and SSID. It uses the bare FinxTestServer, adds the user
 * row itself and grants each role through a group of its own.
 */
using System;
using System.Linq;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    public class UserByRoleOnResourceTests
    {
        [Fact]
        public void AUserWithTwoRolesOnTwoResourcesIsReadAsTwoRows()
        {
            Guid tenant = Guid.NewGuid(), user = Guid.NewGuid(), finance = Guid.NewGuid(), sales = Guid.NewGuid();
            using (var finx = new FinxTestServer())
            {
                using (var db = finx.Db())
                {
                    db.User.Add(new User { UserId = user, TenantId = tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                finx.Grant(tenant, user, finance, "Creator");
                finx.Grant(tenant, user, sales, "Viewer");

                using (var db = finx.Db())
                {
                    // The rows are sorted in memory after ToList, so Creator comes before Viewer
                    // whatever order the query returns them in.
                    var rows = db.GetUserByRoleOnResource.Where(x => x.UserId == user).ToList().OrderBy(x => x.RoleCodeName).Select(x => x.RoleCodeName + "@" + x.SSID);
                    Assert.Equal(new[] { "Creator@" + finance, "Viewer@" + sales }, rows);
                }
            }
        }
    }
}
