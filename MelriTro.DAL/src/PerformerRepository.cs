/*
 * Reads and updates WF_Performer rows through the shared context. UpdatePerformers saves its
 * change immediately, while UpdatePerformerforBulk leaves saving to the caller. GetLocalPerformers
 * filters only entities already tracked in memory and sends no query to the database. Other
 * lookups join performers to activity definitions or call a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;

using System.Threading.Tasks;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class PerformerRepository :   Repository<WF_Performer>, IPerformerRepository
    {
        public PerformerRepository(FinxDbContext bradadorDbContext) : base(bradadorDbContext)
        {

        }

        /// <summary>
        /// Returns the number of matching rows rather than a bool, so 0 means none exist.
        /// </summary>
        public async Task<int> IfExists(Expression<Func<WF_Performer, bool>> condition)
        {
            return await context.WFPerformer.Where(condition).CountAsync();
        }

        public int UpdatePerformers(Expression<Func<WF_Performer, bool>> condition, Guid procID)
        {
            context.WFPerformer.Where(condition).ToList().ForEach(x => x.ProcId = procID);
            // The returned count covers every pending change in the context, not only the
            // performers updated here.
            return context.SaveChanges();
        }


        public IEnumerable<WF_Performer> GetLocalPerformers(Func<WF_Performer, bool> condition)
        {
            return context.Set<WF_Performer>().Local.Where(condition).ToList();
        }


        public void UpdatePerformerforBulk(System.Linq.Expressions.Expression<Func<WF_Performer, bool>> condition, Guid procID)
        {
            // Same update as UpdatePerformers, but without SaveChanges, so several calls can be
            // committed together.
            context.WFPerformer.Where(condition).ToList().ForEach(x => x.ProcId = procID);
        }


        public WFPerformerProjection GetTopPerformerForSwimlane(int internalTag, Guid procId, Guid procDefId)
        {
            // Joins on the performer definition name. With no ordering, the row returned when
            // several match is not fixed, and the result is null when none match.
            return (from wp in context.WFPerformer join wa in context.ActDef on wp.PerformerDefName equals wa.Performer where wa.InternalTag == internalTag && wp.ProcId == procId && wa.ProcDefID == procDefId select new WFPerformerProjection { Name = wp.Name, PerformerDefName = wp.PerformerDefName, Email = wp.Email, LookupKey = wp.LookupKey, ProcId = wp.ProcId, FullName = wp.FullName, ID = wp.ID, OriginalProcId = wp.OriginalProcId, UserId = wp.UserId }).FirstOrDefault();
        }

        public string GetRecentActorOfActivity(Guid procId, Guid procDefId, string activityName)
        {
            string errMsg = "";
            // Returns the first string of the procedure's result, or null if it returns no rows.
            return context.Database.SqlQuery<string>("exec ws_GetRecentActorByActivityName  @ProcDefId, @ProcessId, @ActivityName,@Error_MSG", new SqlParameter("@ProcDefId", procDefId), new SqlParameter("@ProcessId", procId), new SqlParameter("@ActivityName", activityName), new SqlParameter("@Error_MSG", errMsg)).FirstOrDefault();
        }
    }
}
