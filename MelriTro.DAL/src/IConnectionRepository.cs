/*
 * Repository contract for database connections that returns DatabaseProjection queries filtered by
 * condition and account scope. A second form also takes a teamspace scope and a teamspace id.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL
{
    public interface IConnectionRepository : IRepository<Databases>
    {
        IQueryable<MelriTro.DAL.Projections.DatabaseProjection> Get(Expression<Func<Databases, bool>> condition, int accountScope);
        IQueryable<MelriTro.DAL.Projections.DatabaseProjection> GetConnectionTeamspace(Expression<Func<Databases, bool>> condition, int accountScope, int teamSpaceScope, Guid teamSpaceId);
    }
}
