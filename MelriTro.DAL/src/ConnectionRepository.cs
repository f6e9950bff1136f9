/*
 * Builds deferred queries over stored database connections, each reshaped into a
 * DatabaseProjection. Get applies the caller's condition and joins tenants. GetConnectionTeamspace
 * adds a filter on top of Get's query, so nothing runs until the result is enumerated.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Projections;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
  public  class ConnectionRepository : Repository<Databases>, IConnectionRepository
    {
        public ConnectionRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
        /// <summary>
        /// Fetch databases by account id scope 
        /// </summary>
        /// <param name="condition">Expression passed from Controller that is applicable for the query.</param>
        /// <param name="accountScope">Account scope id.</param>
        /// <returns>Database collection.</returns>
        public IQueryable<DatabaseProjection> Get(Expression<Func<Databases, bool>> condition, int accountScope)
        {
            
            // This is a left outer join to Tenant on both TenantId and the connection's ScopeId
            // equalling accountScope. DefaultIfEmpty keeps a connection even when no tenant
            // matches, so the join never drops rows that passed the condition.
            var val =  from connection in FinxDbContext.Databases.Where(condition)
                   join accountJoin in FinxDbContext.Tenant on
                    new { accountSAP = connection.TenantId, AccountScopeId = connection.ScopeId } equals
                    new { accountSAP = accountJoin.TenantId, AccountScopeId = accountScope } into Accounts
                   from account in Accounts.DefaultIfEmpty()
                   select new DatabaseProjection
                   {
                       // Each projected field is copied one to one from the connection row.
                       ConnectionName = connection.ConnectionName,
                       ScopeId    = connection.ScopeId,
                       ScopeRefId =  connection.ScopeRefId,
                       ConnectionType =  connection.ConnectionType,
                       ServerName =  connection.ServerName,
                       AuthenticationType =  connection.AuthenticationType,
                       DatabaseName =  connection.DatabaseName,
                       AppliesToComposer =  connection.AppliesToComposer,
                       AppliesToSQL =  connection.AppliesToSQL,
                       Domain  =  connection.Domain,
                       Username = connection.Username,
                       Password = connection.Password,
                       ConnectionString = connection.ConnectionString,
                       ModifiedDate = connection.ModifiedDate,
                       ModifiedBy = connection.ModifiedBy,
                       CreatedBy = connection.CreatedBy,
                       CreatedDate = connection.CreatedDate,
                       TenantId  =  connection.TenantId
                   };
            return val.AsQueryable();           
        }

        /// <summary>
        /// As Get; connections at the teamspace scope are kept only for the given teamspace.
        /// </summary>
        public IQueryable<DatabaseProjection> GetConnectionTeamspace(Expression<Func<Databases, bool>> condition, int accountScope, int teamSpaceScope, Guid teamSpaceId)
        {
            // Rows outside the teamspace scope pass unchanged, and teamspace-scope rows pass only
            // when ScopeRefId equals teamSpaceId. For example, with teamSpaceScope 3, a row with
            // ScopeId 3 and another teamspace's id is dropped, while a row with ScopeId 1 is kept
            // whatever its ScopeRefId. The filter joins Get's query rather than running
            // separately.
            return Get(condition, accountScope).Where(x => x.ScopeId != teamSpaceScope || x.ScopeRefId == teamSpaceId);
        }
    }
}
