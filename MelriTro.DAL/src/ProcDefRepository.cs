/*
 * Gives data access to process definitions on top of the generic base repository. The three Add
 * methods attach a performer, transition or activity to the in-memory collection of a given
 * definition and save nothing. The two query methods filter a view by a caller's expression and
 * return deferred projections that run only when enumerated. GetProcessDefinationByName looks up
 * one definition at once.
 */
#region

using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Projections;
using MelriTro.DAL.Repositories;

#endregion

namespace MelriTro.DAL
{
    public class ProcDefRepository : Repository<ProcDef>, IProcDefRepository
    {
        #region ctor

        public ProcDefRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        #endregion

        #region IProcDefRepository interface implementation

        public void AddPerformer(ProcDef proc, PerformerDef perf)
        {
            // Only the collection on proc changes here; no save call is made.
            proc.WFPerformerDef.Add(perf);
        }

        public void AddTrans(ProcDef proc, TransDef trans)
        {
            proc.WFTransDef.Add(trans);
        }

        public void AddActivity(ProcDef proc, ActDef act)
        {
            proc.WFActivityDef.Add(act);
        }

        #endregion

        public IQueryable<ExcelSolutionProjection> GetExcelSolutionQuery(Expression<Func<ExcelSolutionDetails, bool>> condition)
        {
            // The condition is applied before the projection, so it must be written against
            // ExcelSolutionDetails columns, not the projection.
            var query = context.ExcelQueryDetails.Where(condition).Select(tsk => new ExcelSolutionProjection
            {
                SolutionId = tsk.SolutionId,
                SolutionName = tsk.SolutionName,
                DataFileLibraryId = tsk.DataFileLibraryId,
                DataFileLibraryName = tsk.DataFileLibraryName,
                TenantId = tsk.TenantId,
                TeamspaceId = tsk.TeamspaceId
            }).AsQueryable();

         return query;
       }
    public IQueryable<FormSolutionProjection> GetFormSolutionQuery(Expression<Func<ProcDefWithPermissionView, bool>> condition)
        {

            // SolutionId is filled from ScriptSolutionId, and ComposerPkgId from the view's
            // SolutionId. A row with no favorite user gets Guid.Empty as Favorite.
            var query = context.ProcDefWithPermissionView.Where(condition).Select(tsk => new FormSolutionProjection
            {
                CreationDate = tsk.CreationDate,
                DefaultViewName = tsk.DefaultViewName,
                Description = tsk.Description,
                HasZenteVexPreProcessView = tsk.HasZenteVexPreProcessView,
                ID = tsk.ID,
                Name = tsk.Name,
                SolutionId = tsk.ScriptSolutionId,
                ComposerPkgId = tsk.SolutionId,
                FileName = tsk.FileName,
                LibraryId = tsk.LibraryId.Value,
                Favorite = tsk.Favoritesuser==null? Guid.Empty: tsk.Favoritesuser.Value,
            }).AsQueryable();

            return query;
        }

        /// <summary>
        /// The newest version of the named definition whose solution package lies in the named
        /// library of the named teamspace of the tenant; null when there is none.
        /// </summary>
        public ProcDef GetProcessDefinationByName(Guid TenantId, string teamspaceName, string libraryName, string Name)
        {
            // All joins are inner, so a definition with no latest package, or whose package's
            // library or teamspace name does not match, is dropped. If versions 1, 2 and 3 all
            // match, the descending sort makes FirstOrDefault return version 3.
            return (from proc in context.ProcDef.Where(x => x.TenantId == TenantId && x.Name == Name)
                    join pkg in context.FR_FileInfo_ComposerPkg.Where(x => x.IsLatest) on proc.SolutionId equals pkg.ExcelSolutionId.Value
                    join lib in context.FrLibraries.Where(x => x.Name == libraryName) on pkg.LibraryId equals lib.id
                    join ts in context.TeamSpace.Where(x => x.Name == teamspaceName) on pkg.TeamspaceID equals ts.TeamSpaceId
                    orderby proc.Version descending
                    select proc).FirstOrDefault();
        }
    }
}
