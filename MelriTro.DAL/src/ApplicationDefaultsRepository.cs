/*
 * Reads application defaults that match a caller's filter. Each one is left-joined to the latest
 * script file whose ScriptId equals its SolutionId, and to the library holding that file. The file
 * and library names are projected beside the default's own fields. The query is returned
 * unexecuted, so it runs only when enumerated and needs the context still alive.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// Application Defaults Repository
    /// </summary>
    public class ApplicationDefaultsRepository : Repository<ApplicationDefaults>, IApplicationDefaultsRepository
    {
        /// <summary>
        /// Hands the context to the base Repository, whose context member the query below reads.
        /// </summary>
        public ApplicationDefaultsRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        /// <summary>
        /// Workflow configuration defaults with the names of the solution and its library
        /// (empty when the default is not tied to a solution).
        /// </summary>
        public IQueryable<ApplicationDefaultsForWorkflow> GetWorkflowConfigOptions(Expression<Func<ApplicationDefaults, bool>> condition)
        {
            // DefaultIfEmpty makes both joins outer, so a default with no latest script keeps its
            // row with null names, and the s != null test stops a library matching then. Several
            // latest files for one solution would repeat the default.
            return from d in context.ApplicationDefaults.Where(condition)
                   from s in context.FR_FileInfo_ScriptFiles.Where(s => s.ScriptId == d.SolutionId && s.IsLatest).DefaultIfEmpty()
                   from l in context.FrLibraries.Where(l => s != null && l.id == s.StoreId).DefaultIfEmpty()
                   select new ApplicationDefaultsForWorkflow
                   {
                       ApplicationDefaultsId = d.ApplicationDefaultsId,
                       TenantId = d.TenantId,
                       TeamspaceId = d.TeamspaceId,
                       UserId = d.UserId,
                       SolutionId = d.SolutionId,
                       ResourceType = d.ResourceType,
                       Scope = d.Scope,
                       KeyCategory = d.KeyCategory,
                       Key = d.Key,
                       KeyValue = d.KeyValue,
                       Solutionname = s.FileName,
                       Libraryname = l.Name
                   };
        }
    }
}
