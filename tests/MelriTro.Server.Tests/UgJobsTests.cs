/*
 * Exercises the user-and-group routes against a server whose rows each test seeds itself. Start
 * adds a tenant, a user, a teamspace and a profile, then grants the user a teamspace role and a
 * tenant role by their SSIDs. Call signs every request as that user in that teamspace. Most tests
 * make one call that should succeed, check its body or the database, then make one call the server
 * should refuse. Start inserts rows with the same static ids every time, so each test depends on
 * every FinxTestServer having a store of its own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The UG jobs (groups 1-4) through the started server on the SQLite FinxDB: each group's main call on
    /// rows the test makes, and one refused call.
    /// </summary>
    public class UgJobsTests
    {
        /// <summary>
        /// The SSIDs are what Grant targets, while TenantId, TeamspaceId and UserId are the row
        /// keys used to sign calls. Being static, one set of values serves every test in the run.
        /// </summary>
        private static readonly Guid TenantSsid = Guid.NewGuid(), TeamspaceSsid = Guid.NewGuid(), TenantId = Guid.NewGuid(), UserId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid();

        /// <summary>A tenant, its teamspace and the user CORP\alice, who may manage users (mask 1 on the tenant, as application admin, not the tenant itself) and open the teamspace (16, as its user).</summary>
        private static FinxTestServer Start()
        {
            var finx = new FinxTestServer();
            using (var db = finx.Db())
            {
                db.Tenant.Add(new Tenant { TenantId = TenantId, Name = "Contoso", SSID = TenantSsid, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.User.Add(new User { UserId = UserId, TenantId = TenantId, UserName = "CORP\\alice", DisplayName = "Alice", FirstName = "Alice", Email = "alice@corp", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.TeamSpace.Add(new TeamSpace { TeamSpaceId = TeamspaceId, TenantId = TenantId, Name = "Finance", Description = "Finance", SSID = TeamspaceSsid, CreatedBy = UserId, ModifiedBy = UserId, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = UserId, TenantId = TenantId });
                db.SaveChanges();
            }
            // Grants come after SaveChanges, because they refer to the rows just stored. The
            // tenant-level role gives the user-management permission checked in the first test,
            // but not tenant management.
            finx.Grant(TenantId, UserId, TeamspaceSsid, "TeamSpaceUser");
            finx.Grant(TenantId, UserId, TenantSsid, "CentralApplicationAdmin");
            return finx;
        }

        /// <summary>
        /// Every call carries the seeded tenant, teamspace and user, so permission checks run
        /// against the grants made in Start.
        /// </summary>
        private static HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, TenantId, TeamspaceId, UserId, json);

        [Fact]
        public void SignInThenTheUsersTenantPermissionsAndAnUnsignedCallIsRefused()
        {
            using (var finx = Start())
            {
                var login = finx.Send(HttpMethod.Post, "api/v1/ug/auth/login", "CORP\\alice", new StringContent("{\"ApplicationName\":\"Studio\"}", Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.OK, login.StatusCode);
                // Only the presence of the IdentifierId key is checked, not its value.
                Assert.Contains("\"IdentifierId\":", Body(login));
                var permissions = Call(finx, HttpMethod.Get, "api/v1/ug/auth/PermissionsForTenant");
                Assert.Equal(HttpStatusCode.OK, permissions.StatusCode);
                // The tenant-level admin role shows as ManageUserAndGroups true and ManageTenant
                // false. Compare the tenant route's own administrator, who gets ManageTenant in a
                // later test.
                Assert.Contains("\"ManageUserAndGroups\":true", Body(permissions));
                Assert.Contains("\"ManageTenant\":false", Body(permissions));
                // The same route with no identity must answer 401.
                Assert.Equal(HttpStatusCode.Unauthorized, finx.Send(HttpMethod.Get, "api/v1/ug/auth/PermissionsForTenant").StatusCode);
            }
        }

        [Fact]
        public void DepartmentIsCreatedInTheUsersTenantTheTeamspaceIsReadAndAnUnknownTeamspaceIsNotFound()
        {
            using (var finx = Start())
            {
                // The name is sent padded with spaces and must be stored trimmed. The check reads
                // the tenant's only department, so Single fails if the call made two.
                var created = Call(finx, HttpMethod.Post, "api/v1/ug/department", "{\"Name\":\" Audit \"}");
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                using (var db = finx.Db())
                    Assert.Equal("Audit", db.Department.Single(d => d.TenantId == TenantId).Name);
                var teamspace = Call(finx, HttpMethod.Get, "api/v1/ug/Teamspaces/" + TeamspaceId);
                Assert.Equal(HttpStatusCode.OK, teamspace.StatusCode);
                Assert.Contains("\"Name\":\"Finance\"", Body(teamspace));
                // A random teamspace id must answer 404, not OK with an empty body.
                Assert.Equal(HttpStatusCode.NotFound, Call(finx, HttpMethod.Get, "api/v1/ug/Teamspaces/" + Guid.NewGuid()).StatusCode);
            }
        }

        [Fact]
        public void MyTeamspacesListsTheTeamspaceTheUserReachesAndNotAnother()
        {
            using (var finx = Start())
            {
                using (var db = finx.Db())
                {
                    // This second teamspace gets no grant, so it must not appear in the user's
                    // list.
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Guid.NewGuid(), TenantId = TenantId, Name = "Payroll", Description = "Payroll", SSID = Guid.NewGuid(), CreatedBy = UserId, ModifiedBy = UserId, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                var mine = Call(finx, HttpMethod.Get, "api/v1/ug/Teamspaces/MyTeamspaces");
                Assert.Equal(HttpStatusCode.OK, mine.StatusCode);
                // Checks TeamspaceId and Name next to each other in that order, so a change to the
                // serialized field order fails this test.
                Assert.Contains("\"TeamspaceId\":\"" + TeamspaceId + "\",\"Name\":\"Finance\"", Body(mine));
                Assert.DoesNotContain("Payroll", Body(mine));
            }
        }

        [Fact]
        public void UserIsCreatedAndAddedToANewGroupAndAUserWithoutEmailIsRefused()
        {
            using (var finx = Start())
            {
                // In JSON the user name has its backslash escaped. DeveloperProficiency is sent as
                // a number.
                var user = Call(finx, HttpMethod.Post, "api/v1/ug/users", "{\"DisplayName\":\"Carol\",\"Email\":\"carol@corp\",\"UserName\":\"CORP\\\\carol\",\"DeveloperProficiency\":1}");
                Assert.Equal(HttpStatusCode.Created, user.StatusCode);
                Guid carol;
                using (var db = finx.Db()) carol = db.User.Single(u => u.UserName == "CORP\\carol").UserId;
                var group = Call(finx, HttpMethod.Post, "api/v1/ug/groups", "{\"Name\":\"Approvers\",\"Description\":\"Sign-off\"}");
                Assert.Equal(HttpStatusCode.Created, group.StatusCode);
                // IndexOf finds the GroupId key, and adding 11 skips its 11 characters: quote,
                // GroupId, quote, colon and the opening quote of the value. Then 36 characters are
                // taken, the length of a Guid in its hyphenated form.
                string groupId = Body(group).Substring(Body(group).IndexOf("\"GroupId\":\"") + 11, 36);
                // Members are added by sending a JSON array of user ids.
                Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Post, "api/v1/ug/groups/" + groupId + "/users", "[\"" + carol + "\"]").StatusCode);
                // The listed member's name appears JSON-escaped, with a doubled backslash.
                Assert.Contains("\"UserName\":\"CORP\\\\carol\"", Body(Call(finx, HttpMethod.Get, "api/v1/ug/groups/" + groupId + "/users")));
                // The same request without an Email must answer 400.
                Assert.Equal(HttpStatusCode.BadRequest, Call(finx, HttpMethod.Post, "api/v1/ug/users", "{\"DisplayName\":\"Dave\",\"UserName\":\"CORP\\\\dave\",\"DeveloperProficiency\":1}").StatusCode);
            }
        }

        [Fact]
        public void MyLicenceInfoListsTheAssignedLicenceAndCheckoutStaysRefused()
        {
            using (var finx = Start())
            {
                Guid product = Guid.NewGuid(), family = Guid.NewGuid(), type = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // Seeds one licence chain: a capability, a product family, a product, a
                    // licence type, and a licence assigned to the user with capability mask 1 that
                    // stays valid for a year.
                    db.Capabilities.Add(new Capability { CapabilityId = Guid.NewGuid(), Name = "Runner", IsEnabled = true, BaseWeight = 1 });
                    db.ProductFamilies.Add(new ProductFamily { ProductFamilyId = family, Name = "Studio" });
                    db.Products.Add(new Product { ProductId = product, Name = "Studio", CreatedDate = DateTime.UtcNow });
                    db.LicenseType.Add(new LicenseType { LicenseTypeId = type, Name = "Named", CRMLicenseType = "Named", CreatedDate = DateTime.UtcNow });
                    db.Licenses.Add(new License { LicenseId = Guid.NewGuid(), ProductId = product, ProductFamilyId = family, LicenseTypeId = type, TenantId = TenantId, UserId = UserId, LicenseOwnerId = UserId,
                        IsAssigned = true, IsEnabled = true, Capabilities = 1, StartDate = DateTime.UtcNow, ExpiryDate = DateTime.UtcNow.AddYears(1), MaintenanceExpDate = DateTime.UtcNow.AddYears(1),
                        RenewalNotificationDate = DateTime.UtcNow, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                var mine = Call(finx, HttpMethod.Get, "api/v1/ug/license/MyLicenseInfo");
                Assert.Equal(HttpStatusCode.OK, mine.StatusCode);
                // LicenseName comes from the licence type's Name, and Status true reflects the
                // assigned, enabled, unexpired licence.
                Assert.Contains("\"LicenseName\":\"Named\"", Body(mine));
                Assert.Contains("\"Status\":true", Body(mine));
                var checkout = Call(finx, HttpMethod.Post, "api/v1/ug/license/checkout", "{\"ProductFamily\":\"Studio\",\"MachineSignature\":\"m1\",\"IPAddress\":\"127.0.0.1\",\"ClientVersion\":\"1.0\"}");
                // Only a non-success answer is required, whatever its code.
                Assert.False(checkout.IsSuccessStatusCode);
            }
        }

        [Fact]
        public void TenantIsMadeByTheFirstWindowsCallAndItsAdministratorSignsInHoldingTheTenantsPermissions()
        {
            // Uses a bare server without Start, so the tenant exists only once the tenant route
            // creates it.
            using (var finx = new FinxTestServer())
            {
                var created = finx.Send(HttpMethod.Post, "api/v1/ug/Tenant/", "CORP\\setup", Json("{\"SystemAdminUserName\":\"CORP\\\\alice\",\"SystemAdminDisplayName\":\"Alice\",\"SystemAdminEmail\":\"alice@corp\",\"Language\":\"en\",\"ActivationCode\":\"none\"}"));
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                // The created tenant's id arrives as a quoted JSON string.
                Guid tenant = Guid.Parse(Body(created).Trim('"')), admin, adminTeamspace;
                using (var db = finx.Db())
                {
                    admin = db.User.Single(u => u.UserName == "CORP\\alice" && u.TenantId == tenant).UserId;
                    // The tenant route also made the administrator's user row and one Type 0
                    // teamspace, and both are found through the new tenant's id.
                    adminTeamspace = db.TeamSpace.Single(t => t.TenantId == tenant && t.Type == 0).TeamSpaceId;
                }
                Assert.Equal(HttpStatusCode.OK, finx.Send(HttpMethod.Post, "api/v1/ug/auth/login", "CORP\\alice", Json("{\"ApplicationName\":\"Studio\"}")).StatusCode);
                // Signed as the administrator in the administration teamspace, the permissions
                // include tenant and licence management, unlike the user seeded by Start.
                var permissions = Body(finx.SignedCall(HttpMethod.Get, "api/v1/ug/auth/PermissionsForTenant", tenant, adminTeamspace, admin));
                Assert.Contains("\"ManageTenant\":true", permissions);
                Assert.Contains("\"ManageLicense\":true", permissions);
            }
        }

        [Fact]
        public void TeamspaceIsMadeWithItsAdministratorWhoThenListsIt()
        {
            using (var finx = Start())
            {
                // Only the name in each body is checked, not the status code. The listing shows
                // the creator can reach the new teamspace.
                var created = Call(finx, HttpMethod.Post, "api/v1/ug/Teamspaces", "{\"Name\":\"Audit\",\"Description\":\"Audit team\",\"LanguageId\":\"en\",\"AdminUsers\":[{\"UserId\":\"" + UserId + "\"}]}");
                Assert.Contains("\"Name\":\"Audit\"", Body(created));
                Assert.Contains("\"Name\":\"Audit\"", Body(Call(finx, HttpMethod.Get, "api/v1/ug/Teamspaces/MyTeamspaces")));
            }
        }

        [Fact]
        public void UsersByPermissionAndByRoleAreTheGroupsMemberAndNotAUserOutsideIt()
        {
            using (var finx = Start())
            {
                // One new user gets the Viewer role on the teamspace, while the other user is
                // added without any grant.
                Guid carol = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.User.Add(new User { UserId = carol, TenantId = TenantId, UserName = "CORP\\carol", DisplayName = "Carol", Email = "carol@corp", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.User.Add(new User { UserId = Guid.NewGuid(), TenantId = TenantId, UserName = "CORP\\dave", DisplayName = "Dave", Email = "dave@corp", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                finx.Grant(TenantId, carol, TeamspaceSsid, "Viewer");
                // Both the permission route and the role route must return the granted user and
                // leave out the other user.
                foreach (string path in new[] { "api/v1/ug/users/View/permissions", "api/v1/ug/roles/getusersbyrolename/Viewer" })
                {
                    string users = Body(Call(finx, HttpMethod.Get, path));
                    Assert.Contains("CORP\\\\carol", users);
                    // The check is case-sensitive, so it matches the ungranted user's user name
                    // and email, but not the capitalised display name.
                    Assert.DoesNotContain("dave", users);
                }
            }
        }

        [Fact]
        public void TheDefaultTeamspaceIsOneTheUserMayOpenAndAnotherIsRefused()
        {
            using (var finx = Start())
            {
                Guid other = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = other, TenantId = TenantId, Name = "Payroll", Description = "Payroll", SSID = Guid.NewGuid(), CreatedBy = UserId, ModifiedBy = UserId, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // The teamspace id is posted as a JSON string. The answer must echo it as
                // DefaultTeamspaceId, since the user holds a grant on it.
                Assert.Contains("\"DefaultTeamspaceId\":\"" + TeamspaceId + "\"", Body(Call(finx, HttpMethod.Post, "api/v1/ug/users/teamspace/default", "\"" + TeamspaceId + "\"")));
                var refused = Call(finx, HttpMethod.Post, "api/v1/ug/users/teamspace/default", "\"" + other + "\"");
                // A teamspace without a grant answers 400 carrying UNAUTHORIZED_ACCESS in the
                // body, not 401 or 403.
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains("UNAUTHORIZED_ACCESS", Body(refused));
            }
        }

        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        private static string Body(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;
    }
}
