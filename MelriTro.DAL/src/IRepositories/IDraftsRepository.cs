/*
 * Extends the generic Draft repository with one query that filters over DraftView and returns
 * composable DraftProjection results.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities.WF;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL.IRepositories
{
    public interface IDraftsRepository : IRepository<Draft>
    {
        IQueryable<DraftProjection> GetDraftsWithoutRespectingProcDefId(Expression<Func<DraftView, bool>> condition);
    }
}
