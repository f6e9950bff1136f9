/*
 * Extends the workflow definition repository with methods that attach performers, transitions and
 * activities to a ProcDef, queryable projections of Excel and form solutions, and a lookup by
 * tenant, teamspace name, library name and definition name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;

namespace MelriTro.DAL
{
    /// <summary>
    /// Interface to define contracts related to Workflow definitions
    /// </summary>
    public interface IProcDefRepository : IRepository<ProcDef>
    {
        void AddPerformer(ProcDef proc, PerformerDef perf);

        void AddTrans(ProcDef proc, TransDef trans);

        void AddActivity(ProcDef proc, ActDef act);


        IQueryable<ExcelSolutionProjection> GetExcelSolutionQuery(Expression<Func<ExcelSolutionDetails, bool>> condition);
        /// <summary>
        /// The condition is written against ProcDefWithPermissionView fields, but the result is
        /// FormSolutionProjection.
        /// </summary>
        IQueryable<FormSolutionProjection> GetFormSolutionQuery(Expression<Func<ProcDefWithPermissionView, bool>> condition);
        ProcDef GetProcessDefinationByName(Guid TenantId, string teamspaceName, string libraryName, string Name);
    }
}
