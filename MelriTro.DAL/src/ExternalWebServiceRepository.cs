/*
 * Reads external web service settings as deferred queries. Get filters the service rows,
 * left-joins them to tenants and projects only service fields, and GetWebServicesTeamspace narrows
 * that result to one teamspace. Neither method runs a query; the database is read only when a
 * caller enumerates the returned IQueryable.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class ExternalWebServiceRepository : Repository<ExternalWebServices>, IExternalWebServiceRepository
    {
        public ExternalWebServiceRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
        public IQueryable<Projections.ExternalWebServicesProjection> Get(Expression<Func<ExternalWebServices, bool>> condition, int accountScope)
        {
            // A tenant matches when its TenantId equals the row's TenantId and the row's ScopeId
            // equals accountScope. With accountScope 1, a row with ScopeId 2 matches no tenant yet
            // still appears once, and a row matching two tenants appears twice, since every
            // projected field comes from the service row.
            return finxDbContext.ExternalWebServices.Where(condition)
               .GroupJoin(finxDbContext.Tenant, x => new { accountSAP = x.TenantId, AccountScopeId = x.ScopeId }, account => new { accountSAP = account.TenantId, AccountScopeId = accountScope }, (x, Accounts) => new { x, Accounts })
                .SelectMany(x => x.Accounts.DefaultIfEmpty(), (x, accountJoin) => new Projections.ExternalWebServicesProjection{ ConnectionName = x.x.ConnectionName, URL = x.x.URL, APIKey = x.x.APIKey, ModifiedDate = x.x.ModifiedDate, ModifiedBy = x.x.ModifiedBy, CreatedBy = x.x.CreatedBy, CreatedDate = x.x.CreatedDate, TenantId = x.x.TenantId, ScopeId = x.x.ScopeId, ScopeRefId = x.x.ScopeRefId }).AsQueryable();
        }

        /// <summary>
        /// As Get; web services at the teamspace scope are kept only for the given teamspace.
        /// </summary>
        public IQueryable<Projections.ExternalWebServicesProjection> GetWebServicesTeamspace(Expression<Func<ExternalWebServices, bool>> condition, int accountScope, int teamSpaceScope, Guid teamSpaceId)
        {
            // Rows outside teamSpaceScope pass unchanged; with teamSpaceScope 3, a row with
            // ScopeId 3 is kept only when its ScopeRefId equals teamSpaceId.
            return Get(condition, accountScope).Where(x => x.ScopeId != teamSpaceScope || x.ScopeRefId == teamSpaceId);
        }
    }
}
