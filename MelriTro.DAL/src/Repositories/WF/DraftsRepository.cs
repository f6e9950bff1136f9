/*
 * Reads drafts from the draft view rather than from the draft entity set. One method hands the
 * caller's filter and a projection to the database to run. The other filters by tenant, teamspace
 * and matching definition ids, then copies the rows in memory, so any further operators on its
 * result also run in memory.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities.WF;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Projections;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories.WF
{
    /// <summary>
    /// To work with WD.DraftsView
    /// </summary>
    public class DraftsRepository : Repository<Draft>, IDraftsRepository
    {
        public DraftsRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        /// <summary>
        /// The caller's condition and the projection are both translated to SQL, so only the listed
        /// columns are read. The projection maps the view's SolutionId to ComposerPkgID and its
        /// ScriptSolutionId to SolutionId.
        /// </summary>
        public IQueryable<DraftProjection> GetDraftsWithoutRespectingProcDefId(Expression<Func<DraftView, bool>> condition)
        {
            return context.DraftView
            .Where(condition)
            .Select(draft => new DraftProjection
            {
                CreationDate = draft.CreationDate,
                DataItemId = draft.DataItemId,
                DefaultViewName = draft.DefaultViewName,
                Description = draft.Description,
                HasZenteVexPreProcessView = draft.HasZenteVexPreProcessView,
                Id = draft.Id,
                Name = draft.Name,
                DefDescription = draft.DefDescription,
                DefinitionId = draft.DefinitionId,
                Status = draft.Status,
                ComposerPkgID = draft.SolutionId,
                ModifiedDate = draft.ModifiedDate,
                SolutionId = draft.ScriptSolutionId,
                FileName = draft.FileName,
                LibraryId = draft.LibraryId
            })
            .AsQueryable();
        }

        public IQueryable<DraftView> GetDraftsRespectingProcDefId(Guid TenantId, Guid TeamspaceId)
        {
            // Only rows whose ProcDefId equals their DefinitionId are kept. AsEnumerable ends the
            // database query at that point, so the rows are copied in memory into new DraftView
            // objects that the context does not track. Columns that are not listed keep their
            // default values, and AsQueryable only wraps the in-memory sequence.
            return context.DraftView
            .Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.ProcDefId == x.DefinitionId)
            .AsEnumerable()
            .Select(draft => new DraftView
            {
                CreatedBy = draft.CreatedBy,
                CreationDate = draft.CreationDate,
                DataItemId = draft.DataItemId,
                DefaultViewName = draft.DefaultViewName,
                DefinitionId = draft.DefinitionId,
                Description = draft.Description,
                HasZenteVexPreProcessView = draft.HasZenteVexPreProcessView,
                Id = draft.Id,
                Name = draft.Name,
                ProcDefId = draft.ProcDefId,
                Status = draft.Status,
                TeamspaceId = draft.TeamspaceId,
                TenantId = draft.TenantId,
                Version = draft.Version
            })
            .AsQueryable();
        }
    }
}
