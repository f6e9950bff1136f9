/*
 * Builds queries that read SAP server configurations and shape them into SAPProjection rows. Get
 * applies the caller's filter, left-joins tenants on tenant id and scope, and copies configuration
 * fields. GetSAPRunner adds a scope filter on top of Get's query. Both return deferred queries
 * that run only when enumerated.
 */
#region Namespace
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Projections;
using MelriTro.DAL.Repositories;
#endregion
namespace MelriTro.DAL
{
    /// <summary>
    /// Provide CRUD methods for entity
    /// </summary>
    public class SAPRepository : Repository<SapServerConfiguration>, ISAPRepository
    {
        public SAPRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
        /// <summary>
        /// Get SAP list
        /// </summary>
        public IQueryable<SAPProjection> Get(Expression<Func<SapServerConfiguration, bool>> condition, int accountScope)
        {
            // The caller's condition is applied before the join, so it is written against the
            // entity, not the projection.
            var SAPDetails = finxDbContext.Set<SapServerConfiguration>().Where(condition);
            // A tenant matches only when its TenantId equals the configuration's and the
            // configuration's ScopeId equals accountScope. The projection reads only configuration
            // fields, so the join changes just the row count: one row per matching tenant, or one
            // row when none match. ScopeRefName is always 0.
            var result = SAPDetails.GroupJoin(finxDbContext.Set<Tenant>(),
                    sap => new { accountSAP = sap.TenantId, AccountScopeId = sap.ScopeId },
                    account => new { accountSAP = account.TenantId, AccountScopeId = accountScope },
                    (sap, Accounts) => new { sap, Accounts }
                    ).SelectMany(h => h.Accounts.DefaultIfEmpty(),
                    (cs, accountJoin) => new SAPProjection
                    {
                        ConnectionName = cs.sap.ConnectionName,
                        ScopeId = cs.sap.ScopeId,
                        ScopeRefName = 0,
                        ScopeRefId = cs.sap.ScopeRefId,
                        ServerTypeId = cs.sap.ServerTypeId,
                        SystemId = cs.sap.SystemId,
                        Client = cs.sap.Client,
                        Description = cs.sap.Description,
                        SncMode = cs.sap.SncMode,
                        AuthType = cs.sap.AuthType,
                        LogonType = cs.sap.LogonType,
                        CreatedBy = cs.sap.CreatedBy,
                        CreatedDate = cs.sap.CreatedDate,
                        ModifiedBy = cs.sap.ModifiedBy,
                        ModifiedDate = cs.sap.ModifiedDate,
                        TenantId = cs.sap.TenantId,
                        LogonOptions = cs.sap.LogonOptions,
                        AuthOptions = cs.sap.AuthOptions
                    }
                  );
            return result;
        }

        /// <summary>
        /// As Get; configurations at the teamspace (Runner) scope are kept only for the given teamspace.
        /// </summary>
        public IQueryable<SAPProjection> GetSAPRunner(Expression<Func<SapServerConfiguration, bool>> condition, int accountScope, int teamSpaceScope, Guid teamSpaceId)
        {
            // With teamSpaceScope 3, a ScopeId 3 row stays only if its ScopeRefId equals
            // teamSpaceId. A ScopeId 1 row stays whatever its ScopeRefId.
            return Get(condition, accountScope).Where(x => x.ScopeId != teamSpaceScope || x.ScopeRefId == teamSpaceId);
        }
    }
}
