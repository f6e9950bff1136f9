/*
 * In-memory replacements for FinxDB repositories and services let tests run code without a
 * database. ListRepository keeps rows in a public list that Get filters through LINQ; saves change
 * nothing and report 0, so added rows are visible at once. Fake builds any interface from one
 * callback keyed by method name, and members a test doesn't need throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.Tests
{
    /// <summary>Rows in a list in place of FinxDB.</summary>
    internal class ListRepository<T> : IRepository<T> where T : class
    {
        /// <summary>
        /// Tests seed and inspect this list directly, and it is the only store these repositories
        /// have.
        /// </summary>
        public readonly List<T> Rows = new List<T>();
        /// <summary>
        /// Includes are ignored, since list rows already hold whatever navigation values the test
        /// set on them.
        /// </summary>
        public IQueryable<T> Get(Expression<Func<T, bool>> condition, List<Expression<Func<T, object>>> includes) => Get(condition);
        /// <summary>
        /// The query is deferred: the condition runs over the list each time the result is
        /// enumerated, so rows added after Get still show up.
        /// </summary>
        public IQueryable<T> Get(Expression<Func<T, bool>> condition) => Rows.AsQueryable().Where(condition);
        public Task<ICollection<T>> GetAllAsync(Expression<Func<T, bool>> condition) => Task.FromResult<ICollection<T>>(Get(condition).ToList());
        /// <summary>
        /// SingleOrDefault gives null when nothing matches and throws on two or more matches, so
        /// duplicate rows surface as an exception.
        /// </summary>
        public Task<T> GetSingle(Expression<Func<T, bool>> condition) => Task.FromResult(Get(condition).SingleOrDefault());
        public T Add(T entity) { Rows.Add(entity); return entity; }
        public T Update(T entity) => entity;
        public T Delete(T entity) { Rows.Remove(entity); return entity; }
        /// <summary>
        /// ToList copies the input first, so passing Rows itself doesn't change the list while it
        /// is being enumerated; the original sequence is returned.
        /// </summary>
        public IEnumerable<T> DeleteRange(IEnumerable<T> entity) { foreach (var e in entity.ToList()) Rows.Remove(e); return entity; }
        public Task<int> SaveChangesAsync() => Task.FromResult(0);
        public int SaveChanges() => 0;
        public bool IsTransactionRunning() => false;
        public IFinxDBTransactionManager BeginTransManaged() => throw new NotSupportedException();
    }

    internal class SystemConfigurations : ListRepository<SystemConfiguration>, ISystemConfigurationRepository { }

    internal class SchedulerJobs : ListRepository<SchedulerJobDetails>, ISchedulerJobDetailsRepository
    {
        public IScheduledJobsHistoryRepository scheduledJobsHistoryRepository { get; set; }
    }

    internal class Groups : ListRepository<Group>, IGroupRepository
    {
        public Task<List<Group>> GetUsersInGroup(Expression<Func<Group, bool>> condition) => throw new NotSupportedException();
        public Task<List<Group>> GetUsersAndPoliciesInGroup(Expression<Func<Group, bool>> condition) => throw new NotSupportedException();
        public Task<List<UsersForPermission>> GetUserinGroupByNameAndTeamspace(string GroupName, Guid TenantId, Guid teamspaceId) => throw new NotSupportedException();
    }

    /// <summary>Audit entries kept in a list, auditing on.</summary>
    internal class AuditEntries : IAuditLog
    {
        public readonly List<Guid> ResourceIds = new List<Guid>();
        /// <summary>
        /// Only each call's resource id is kept, in call order, for tests to assert on; the other
        /// arguments are dropped.
        /// </summary>
        public void Audit(Guid? userId, EnumResourceType resourceType, Guid resourceId, string oldValues, string newValues, string description, EnumActivity activity) => ResourceIds.Add(resourceId);
        public bool IsAuditEnabled() => true;
    }

    /// <summary>Any interface, answered by method name (null when not answered).</summary>
    internal class Fake<T> : RealProxy
    {
        private readonly Func<string, object[], object> answer;
        /// <summary>
        /// base(typeof(T)) makes the proxy present T, which RealProxy requires to be an interface
        /// or a MarshalByRefObject type.
        /// </summary>
        private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
        /// <summary>
        /// Callers get the transparent proxy cast to T, and every call on it lands in Invoke.
        /// </summary>
        public static T Of(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // The callback gets the method name and arguments, and its result becomes the return
            // value with no out arguments; overloads that share a name share one answer.
            return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
        }
    }

    internal class IdentityConfigurations : IAuthorizationRepository
    {
        public readonly List<IdentityConfiguration> Rows = new List<IdentityConfiguration>();
        /// <summary>
        /// The list itself is returned, not a copy, so a caller that changes it changes the fake's
        /// rows.
        /// </summary>
        public List<IdentityConfiguration> GetIdentityConfig() => Rows;
        public bool CheckPermission(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, string permissionToCheck, int scope) => throw new NotSupportedException();
        public bool CheckPermissionOnParameter(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, int solutionAuthLevel, string ParamValue, string permissionToCheck) => throw new NotSupportedException();
        public string GetUserNameFromUserId(Guid? UserId, Guid? TenantId) => throw new NotSupportedException();
        public bool CheckCreatedByOnItem(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, Guid? ItemId) => throw new NotSupportedException();
        public User GetUserIdFromUserName(string username) => throw new NotSupportedException();
        public bool CheckWindowsUserPermission(string UserName) => throw new NotSupportedException();
        public List<UserPermissionMaskDetails> GetUserPermission(Guid userId) => throw new NotSupportedException();
        public SigningKeys GetSigningKey(string Key) => throw new NotSupportedException();
        public bool isWindowsAuth(string HostName) => throw new NotSupportedException();
        public Identifiers GetRandomIdentifier() => throw new NotSupportedException();
        public string GetPrivateKeyById(Guid IdentifierId) => throw new NotSupportedException();
        public List<Identifiers> GetAllIdentifiers() => throw new NotSupportedException();
        public List<DataModelValidation> GetDataModelValidator() => throw new NotSupportedException();
    }
}
