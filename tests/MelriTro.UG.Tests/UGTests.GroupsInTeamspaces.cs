/*
 * Checks that looking up a group's users by group name and teamspace name answers NotFound when
 * the teamspace cannot be found, even though a group of that name exists in the tenant.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.UG.Services;
using Xunit;

namespace MelriTro.UG.Tests
{
    public partial class UGTests
    {
        [Fact]
        public void UsersOfAGroupInAnUnknownTeamspaceAreNotFound()
        {
            Guid tenant = Guid.NewGuid();
            var groups = new Groups();
            groups.Rows.Add(new Group { GroupId = Guid.NewGuid(), Name = "Approvers", TenantId = tenant, State = 0 });
            var service = new GroupService(groups, null, new FinxContext { TenantId = tenant }, NullLogger<GroupService>.Instance,
                null, Fake<ITeamSpaceRepository>.Of((m, a) => Task.FromResult<TeamSpace>(null)), null, null, null);

            var response = service.GetUserInGroupByNameAndTeamspaceName("Approvers", "Finance").Result;

            Assert.Equal(ResponseStatus.NotFound, response.ResponseStatus);
        }
    }
}
