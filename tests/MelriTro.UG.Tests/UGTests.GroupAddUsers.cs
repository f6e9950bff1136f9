/*
 * Checks that AddUsersToGroup reports back only on bob, the user it was asked to add, even though
 * the group already holds alice. The group repository's answer is keyed on the called method's
 * name: GetSingle and GetUsersInGroup return the group, and any other call returns a completed
 * task of 0. The user repository filters alice and bob with the condition expression it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.UG.Services;
using Xunit;

namespace MelriTro.UG.Tests
{
    /// <summary>Users added to a group that already has members.</summary>
    public partial class UGTests
    {
        [Fact]
        public async Task AddingAUserAnswersOnlyForTheRequestedUser()
        {
            Guid tenant = Guid.NewGuid();
            User alice = new User { UserId = Guid.NewGuid(), TenantId = tenant }, bob = new User { UserId = Guid.NewGuid(), TenantId = tenant };
            // Alice is already in the group's Users list and bob is not, so the two users reach
            // different paths in the service.
            var group = new Group { GroupId = Guid.NewGuid(), Name = "Approvers", TenantId = tenant, Users = new List<User> { alice } };
            var groups = Fake<IGroupRepository>.Of((m, a) => m == "GetSingle" ? Task.FromResult(group) : m == "GetUsersInGroup" ? Task.FromResult(new List<Group> { group }) : (object)Task.FromResult(0));
            // The service's own condition expression is applied to an in-memory queryable of both
            // users, so that expression decides which users the service finds.
            var users = Fake<IUserRepository>.Of((m, a) => new[] { alice, bob }.AsQueryable().Where((Expression<Func<User, bool>>)a[0]));
            var service = new GroupService(groups, users, new FinxContext { TenantId = tenant }, NullLogger<GroupService>.Instance,
                null, Fake<ITeamSpaceRepository>.Of((m, a) => Task.FromResult(new TeamSpace())), null, null, Fake<IAuditLog>.Of((m, a) => false));

            var response = await service.AddUsersToGroup(new[] { bob.UserId }, group.GroupId);

            // The result must hold exactly one entry, bob marked Newly_Added; any entry for alice,
            // the existing member, would make the dictionaries unequal.
            Assert.Equal(new Dictionary<Guid, string> { [bob.UserId] = APIResponse.Newly_Added.ToString() }, response.Result);
        }
    }
}
