/*
 * Extends the SAP server configuration repository with a Get overload that adds an int account
 * scope and returns SAPProjection, and a runner query that also takes a teamspace scope and id.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL
{
    public interface ISAPRepository : IRepository<SapServerConfiguration>
    {
        IQueryable<SAPProjection> Get(Expression<System.Func<SapServerConfiguration, bool>> condition, int accountScope);

        IQueryable<SAPProjection> GetSAPRunner(Expression<System.Func<SapServerConfiguration, bool>> condition, int accountScope, int teamSpaceScope, System.Guid teamSpaceId);
    }
}
